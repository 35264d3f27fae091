/*
 * Callback reporting progress for a URL as a current count against a total length.
 */
namespace Ease.Helpers
{
	public delegate void DownloadProgressDelegate(string url, int current, int length);
}
