/*
 * HTTP request methods GET, POST and CONNECT, numbered 0, 1 and 2.
 */
namespace Ease.Helpers
{
	public enum HttpMethod
	{
		GET,
		POST,
		CONNECT,
	}
}
