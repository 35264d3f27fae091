using System.Net;

namespace Ease.Helpers
{
	///<summary>Represents a method to process the response, and return the data of the type TResult.
	///</summary>
	/// <param name="resp">resp为HTTP响应对象，在实现中通过此对象获取数据流。</param>
	public delegate TResult ProcessResponseDelegate<TContext, TResult>(HttpWebResponse resp, TContext context);
}
