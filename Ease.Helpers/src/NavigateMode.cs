/*
 * Internal navigation modes: Normal, which is zero and the default, or Descendant.
 */
namespace Ease.Helpers
{
	internal enum NavigateMode
	{
		Normal,
		Descendant,
	}
}
