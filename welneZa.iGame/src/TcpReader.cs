/*
 * Wraps a readable stream and classifies its start. The first line is peeked, and if it looks like
 * an HTTP status line or request line, a response or request reader is built, the line and headers
 * are consumed, and ContentLength is forced to 0 for bodies that cannot exist. Anything else
 * becomes a plain TcpReader with nothing consumed. Reads then come from the shared SmartReadStream
 * until Dispose, which releases it.
 */
using System;
using System.IO;
using Ease.Helpers;

namespace welneZa.iGame {
	// TcpReader类和HttpReader类的区分不应以是否封装了Http来定义，
	// 简单地读出Socket里的数据的那个类应该对应Tcp，而把数据解析出来的类应该对应Http。
	// 为保持兼容TcpReader可单独使用，当使用TcpReader.Create()静态方法时可能返回HttpReader。
	public class TcpReader:IDisposable {
		public ReaderType Type;
		private SmartReadStream _smartReader;
		protected SmartReadStream ReaderStream { get { return _smartReader; } }
		protected TcpReader() { }
		public static TcpReader Create(Stream stream, StreamType type) {
			switch(type) {
			case StreamType.ClientRead:
			case StreamType.ServerRead: {
				bool noPayload = false;
				TcpReader reader = null;
				SmartReadStream sbr = new SmartReadStream(stream, true);
				int i = sbr.Peek();
				// Only a first byte from 'A' to 'Z' is taken as a possible HTTP line, since both
				// methods like GET and "HTTP/" start that way.
				if(i >= 'A' && i <= 'Z') {
					string line = sbr.PeekUntil("\r\n".ToCharArray(), 1024);
					// 这边要求第一行必须至少有两个空格
					int spaceAt1 = line.IndexOf(' ');
					int spaceAt2 = line.IndexOf(' ', spaceAt1 + 1);
					// At least two characters must follow the second space. "HTTP/1.1 200 OK"
					// gives spaces at 8 and 12 in a length of 15, so it splits into "HTTP/1.1",
					// "200" and "OK".
					if(spaceAt1 > 0 && spaceAt2 > spaceAt1 && spaceAt2 < line.Length - 2) {
						string[] status = new string[] { line.Substring(0, spaceAt1), line.Substring(spaceAt1 + 1, spaceAt2 - spaceAt1 - 1), line.Substring(spaceAt2 + 1) };
						if(type == StreamType.ServerRead && status[0].StartsWith("HTTP/")) {
							HttpResponseReader responseReader = new HttpResponseReader();
							responseReader.Protocol = status[0];
							// A non-numeric status code makes Convert.ToInt32 throw a
							// FormatException.
							int sn = Convert.ToInt32(status[1]);
							responseReader.StatusCode = (System.Net.HttpStatusCode)sn;
							responseReader.StatusDescription = status[2];
							switch(sn) {
							// see http://www.w3.org/Protocols/rfc2616/rfc2616-sec4.html 4.4.5 #1
							case 204:
							case 205:
							case 304:
								// Responses that have no body (204, 205, 304, and 101-199 but
								// not 100) get ContentLength 0.
								noPayload = true;
								break;
							}
							// This covers codes 101 through 199, and 100 is left out.
							if(sn > 100 && sn < 200) {
								// informational
								noPayload = true;
							}
							reader = responseReader;
							reader.Type = ReaderType.HTTP_Response;
						} else if(type == StreamType.ClientRead && status[2].StartsWith("HTTP/")) {
							// A request line like "GET /a HTTP/1.1" is passed as the target "/a",
							// the method "GET" and the version "HTTP/1.1".
							HttpRequestReader requestReader = new HttpRequestReader(status[1], status[0], status[2]);
							reader = requestReader;
							switch(status[0]) {
							case "GET":
								reader.Type = ReaderType.HTTP_Get;
								noPayload = true;
								break;
							case "POST":
								reader.Type = ReaderType.HTTP_Post;
								break;
							case "CONNECT":
								reader.Type = ReaderType.HTTP_Connect;
								requestReader.Host = status[1];
								noPayload = true;
								break;
							default:
								reader.Type = ReaderType.HTTP_Others;
								break;
							}
						}
						if(reader is HttpReader) {
							HttpReader httpReader = (HttpReader)reader;
							// The status line was only peeked, so it is read and discarded here.
							// Header lines are then read up to the first empty or null line.
							sbr.ReadLine();
							while(true) {
								line = sbr.ReadLine();
								if(string.IsNullOrEmpty(line)) break;
								httpReader.AddHeader(line, false);
							}
							if(noPayload) {
								httpReader.ContentLength = 0;
							}
						}
					}
				}
				// This also covers a well-formed line that matched neither case, such as a
				// ServerRead line not starting with "HTTP/". Nothing has been read from the stream
				// yet in that case.
				if(reader == null) {
					reader = new TcpReader();
					reader.Type = ReaderType.TCP;
				}
				reader._smartReader = sbr;
				return reader;
			}
			default:
				throw new ArgumentException("type");
			}
		}
		// 用此方法获取数据主体
		public virtual Stream GetStream() {
			return _smartReader;
		}
		public int Read(byte[] buffer, int offset = 0) { return Read(buffer, offset, buffer.Length - offset); }
		public virtual int Read(byte[] buffer, int offset, int count) {
			if(_smartReader == null) throw new ObjectDisposedException("TcpReader");
			if(buffer == null) throw new ArgumentNullException("buffer");
			// Throws if count runs past the end of buffer.
			if(offset < 0 || count < 0 || buffer.Length - offset < count) throw new ArgumentOutOfRangeException();
			if(count == 0) return 0;
			return _smartReader.Read(buffer, offset, count);
		}
		public virtual void WriteTo(Stream writer) {
			byte[] buffer = new byte[1024];
			while(true) {
				// This goes through the virtual Read, so a subclass's Read decides what gets
				// copied. Copying ends when Read returns 0 or less.
				int count = Read(buffer);
				if(count <= 0) break;
				writer.Write(buffer, 0, count);
			}
		}
		public byte[] GetUnreadBuffer() {
			return _smartReader.GetUnreadBuffer();
		}
		/// <summary>
		/// Calling this twice is harmless. After it, Read throws ObjectDisposedException.
		/// </summary>
		public void Dispose() {
			if(_smartReader != null) {
				_smartReader.Dispose();
				_smartReader = null;
			}
		}
	}
}
