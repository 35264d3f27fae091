using System.IO;

namespace Ease.Helpers
{
	///<summary>Represents a method to write the request body to the specified stream.</summary>
	/// <param name="reqStream">代表用于写入请求体的流。</param>
	/// <param name="count">代表当前已经写入的“字节数”，其可能大于缓冲区大小。</param>
	public delegate void ProcessRequestDelegate<T>(Stream reqStream, T pd, long offset, ref long count);
}
