/*
 * Callback that may replace its input string in place, given a context object, and returns a bool.
 */
namespace Ease.Helpers
{
	public delegate bool DataProcessDelegate(ref string input, object context);
}
