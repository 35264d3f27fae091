/*
 * Reads an HTTP message on top of TcpReader. Header lines go in one at a time through AddHeader,
 * which also picks up Content-Length. Body bytes then come out of Read, which caps each request so
 * no more than that length is returned. GetStream wraps the reader in a read-only, non-seekable
 * stream whose reads pass through the same cap. Headers must therefore be added before the body is
 * read. Request and response subclasses only add the start-line fields.
 */
using System;
using System.IO;
using System.Net;

namespace welneZa.iGame {
	// Http流阅读器：解析出头部，并按 Content-Length 读取包体
	public class HttpReader:TcpReader {
		private WebHeaderCollection _headers = new WebHeaderCollection();
		private long _contentLength = -1;
		/// <summary>
		/// Counts body bytes returned by Read; setting ContentLength does not reset it.
		/// </summary>
		private long _bodyRead = 0;

		protected HttpReader() { }

		public WebHeaderCollection Headers { get { return _headers; } }

		// 包体长度，未知时为 -1
		public long ContentLength { get { return _contentLength; } set { _contentLength = value; } }

		// 解析 "Name: value" 形式的一行头部；replace 为 true 时替换同名头部，否则追加
		public void AddHeader(string line, bool replace) {
			int colon = line.IndexOf(':');
			// A colon at index 0 means an empty name, so such lines are skipped just like lines
			// with no colon.
			if(colon <= 0) return;
			string name = line.Substring(0, colon).Trim();
			string value = line.Substring(colon + 1).Trim();
			if(replace)
				_headers.Set(name, value);
			else
				_headers.Add(name, value);
			// Matched case-insensitively, so a later Content-Length line overrides an earlier one.
			// A non-numeric value makes Convert.ToInt64 throw after the header has already been
			// stored.
			if(string.Equals(name, HttpHeader.ContentLength, StringComparison.OrdinalIgnoreCase))
				_contentLength = Convert.ToInt64(value);
		}

		public override int Read(byte[] buffer, int offset, int count) {
			// With a known length the read stops at the end of the body, whatever follows it.
			if(_contentLength >= 0)
				count = (int)Math.Min(count, _contentLength - _bodyRead);
			// Example: a length of 100 with 60 already read turns a 4096-byte request into 40;
			// once all 100 are read, count becomes 0.
			int read = base.Read(buffer, offset, count);
			_bodyRead += read;
			return read;
		}

		// The body stream reads through Read, so it ends where Read ends.
		public override Stream GetStream() { return new BodyStream(this); }

		/// <summary>
		/// Length, Position, Seek, SetLength and Write all throw NotSupportedException, and Flush
		/// does nothing.
		/// </summary>
		private class BodyStream:Stream {
			private readonly HttpReader _reader;
			public BodyStream(HttpReader reader) { _reader = reader; }
			public override int Read(byte[] buffer, int offset, int count) { return _reader.Read(buffer, offset, count); }
			public override bool CanRead { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return false; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
			public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		}
	}

	public class HttpRequestReader:HttpReader {
		public string Url { get; private set; }
		public string Method { get; private set; }
		public string Protocol { get; private set; }
		public string Host { get; set; }

		public HttpRequestReader(string url, string method, string protocol) {
			Url = url;
			Method = method;
			Protocol = protocol;
		}
	}

	public class HttpResponseReader:HttpReader {
		public string Protocol { get; set; }
		public HttpStatusCode StatusCode { get; set; }
		public string StatusDescription { get; set; }
	}
}
