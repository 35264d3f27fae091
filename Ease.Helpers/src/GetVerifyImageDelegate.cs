/*
 * Callback that returns a verify image for a step, also giving a MonoImage and the verify code
 * through out parameters.
 */
using System.Drawing;

namespace Ease.Helpers
{
	public delegate Image GetVerifyImageDelegate(GetVerifyImageStep step, out MonoImage mi, out string vc);
}
