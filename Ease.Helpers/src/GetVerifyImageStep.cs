/*
 * Step values passed to GetVerifyImageDelegate when a verify image is requested.
 */
namespace Ease.Helpers
{
	public enum GetVerifyImageStep
	{
		Init,
		ReGet,
		InvalidVC,
	}

}
