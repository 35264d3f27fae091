/*
 * Checks that TcpReader.Create looks at the first bytes of a stream and returns an HTTP request
 * reader, an HTTP response reader or a plain TCP reader, chosen by those bytes and by the
 * StreamType passed in. Every stream is built in memory from ASCII text. The HTTP readers parse
 * the start line and headers up front, then bound the body by Content-Length. Bytes after the body
 * stay unread, so a following message on the same connection can be read next.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using welneZa.iGame;
using Xunit;

namespace Tests
{
    public class TcpReaderTests
    {
        /// <summary>
        /// ClientRead is the default, the side from which requests are expected.
        /// </summary>
        static TcpReader Create(string text, StreamType type = StreamType.ClientRead)
        {
            return TcpReader.Create(new MemoryStream(Encoding.ASCII.GetBytes(text)), type);
        }

        /// <summary>
        /// WriteTo copies only the message body, so this returns what the reader treats as its
        /// content.
        /// </summary>
        static string Body(TcpReader reader)
        {
            var ms = new MemoryStream();
            reader.WriteTo(ms);
            return Encoding.ASCII.GetString(ms.ToArray());
        }

        static string ReadToEnd(Stream stream)
        {
            return new StreamReader(stream, Encoding.ASCII).ReadToEnd();
        }

        [Fact]
        public void ReadsARequestsHeadersAndBody()
        {
            // The trailing NEXT stands for the start of a following message and must not be read
            // as body.
            using (var post = (HttpRequestReader)Create("POST /p?x=1 HTTP/1.0\r\nHost: h.com\r\nX-A: 1\r\nX-A: 2\r\nContent-Length: 5\r\n\r\nhelloNEXT"))
            {
                Assert.Equal(ReaderType.HTTP_Post, post.Type);
                Assert.Equal("POST", post.Method);
                Assert.Equal("/p?x=1", post.Url);
                Assert.Equal("HTTP/1.0", post.Protocol);
                Assert.Equal("h.com", post.Headers[HttpHeader.Host]);
                // Header names match ignoring case, and the values of a repeated header are joined
                // with a comma.
                Assert.Equal("1,2", post.Headers["x-a"]);
                Assert.Equal(5, post.ContentLength);
                // Before the body is consumed, the unread buffer holds the body and everything
                // after it; once WriteTo has copied the five body bytes, only NEXT is left.
                Assert.Equal("helloNEXT", Encoding.ASCII.GetString(post.GetUnreadBuffer()));
                Assert.Equal("hello", Body(post));
                Assert.Equal("NEXT", Encoding.ASCII.GetString(post.GetUnreadBuffer()));
            }

            // A GET with no Content-Length has an empty body, so Read returns 0 even though
            // another request follows.
            using (var get = (HttpRequestReader)Create("GET http://h.com/ HTTP/1.1\r\nHost: h.com\r\n\r\nGET /next HTTP/1.1"))
            {
                Assert.Equal(ReaderType.HTTP_Get, get.Type);
                Assert.Equal(0, get.ContentLength);
                Assert.Equal(0, get.Read(new byte[10]));
            }

            // After CONNECT, the remaining bytes belong to the tunnel, and the reader reports no
            // body.
            using (var connect = (HttpRequestReader)Create("CONNECT h.com:443 HTTP/1.1\r\n\r\n\x16\x03"))
            {
                Assert.Equal(ReaderType.HTTP_Connect, connect.Type);
                Assert.Equal("h.com:443", connect.Host);
                Assert.Equal("", Body(connect));
            }

            Assert.Equal(ReaderType.HTTP_Others, Create("PUT /x HTTP/1.1\r\n\r\n").Type);

            // the body stream ends where the body does
            Assert.Equal("ok", ReadToEnd(Create("POST / HTTP/1.1\r\nContent-Length: 2\r\n\r\nokXY").GetStream()));
            // Read to its end, the POST stream yields the two body bytes and leaves XY behind; a
            // bodiless GET yields nothing.
            Assert.Equal("", ReadToEnd(Create("GET / HTTP/1.1\r\n\r\nXY").GetStream()));
        }

        [Fact]
        public void ReadsAResponse()
        {
            using (var ok = (HttpResponseReader)Create("HTTP/1.1 200 OK\r\nContent-Length: 3\r\n\r\nabcdef", StreamType.ServerRead))
            {
                Assert.Equal(ReaderType.HTTP_Response, ok.Type);
                Assert.Equal("HTTP/1.1", ok.Protocol);
                Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
                Assert.Equal("OK", ok.StatusDescription);
                var buffer = new byte[10];
                // The second argument is an offset into the buffer; the read stops at the
                // three-byte Content-Length, and the next read returns 0.
                Assert.Equal(3, ok.Read(buffer, 2));
                Assert.Equal("abc", Encoding.ASCII.GetString(buffer, 2, 3));
                Assert.Equal(0, ok.Read(buffer));
            }

            // A 304 response carries no body even without a Content-Length.
            var notModified = (HttpResponseReader)Create("HTTP/1.1 304 Not Modified\r\nETag: x\r\n\r\nnext", StreamType.ServerRead);
            Assert.Equal(HttpStatusCode.NotModified, notModified.StatusCode);
            Assert.Equal("", Body(notModified));

            // Without Content-Length, a response reports -1 and its body runs to the end of the
            // stream.
            var unknownLength = (HttpResponseReader)Create("HTTP/1.0 200 OK\r\n\r\nall of it", StreamType.ServerRead);
            Assert.Equal(-1, unknownLength.ContentLength);
            Assert.Equal("all of it", Body(unknownLength));
            // A status code that is not a number throws FormatException while the header is read.
            Assert.Throws<FormatException>(() => Create("HTTP/1.1 2x0 OK\r\n\r\n", StreamType.ServerRead));
        }

        [Fact]
        public void OtherBytesArePlainTcp()
        {
            // The binary bytes and the unstructured text are not HTTP, and a request read as
            // ServerRead is not taken as a response, so each case becomes a plain TcpReader that
            // passes every byte through.
            foreach (var text in new[] { "\x16\x03\x01 hello", "ABC DEF GHI", "GET / HTTP/1.1\r\n\r\n" })
            {
                var type = text.StartsWith("GET") ? StreamType.ServerRead : StreamType.ClientRead;
                using (TcpReader reader = Create(text, type))
                {
                    Assert.IsType<TcpReader>(reader);
                    Assert.Equal(ReaderType.TCP, reader.Type);
                    Assert.Equal(text, Body(reader));
                }
            }

            TcpReader disposed = Create("xyz");
            // GetStream starts at the first byte of the data, so it reads x.
            Assert.Equal((int)'x', disposed.GetStream().ReadByte());
            disposed.Dispose();
            Assert.Throws<ObjectDisposedException>(() => disposed.Read(new byte[1]));
            // Create refuses LocalFile.
            Assert.Throws<ArgumentException>(() => Create("xyz", StreamType.LocalFile));
        }
    }
}
