using System;
using System.IO;
using System.Text;

namespace Ease.Helpers
{
    /// <summary>
    /// A read-only stream over another that buffers what it reads, so that bytes can be peeked
    /// at before they are consumed. Text is read one byte to one character (ISO-8859-1), as
    /// protocol headers are.
    /// </summary>
    public class SmartReadStream : Stream
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        private Stream _inner;
        private readonly bool _leaveOpen;
        private byte[] _buffer = new byte[4096];
        private int _pos;
        private int _len;

        public SmartReadStream(Stream inner, bool leaveOpen)
        {
            _inner = inner;
            _leaveOpen = leaveOpen;
        }

        /// <summary>
        /// Makes at least count unread bytes buffered, unless the inner stream ends first; gives
        /// how many are buffered.
        /// </summary>
        private int Fill(int count)
        {
            if (_len - _pos >= count)
                return _len - _pos;

            if (_pos > 0)
            {
                Buffer.BlockCopy(_buffer, _pos, _buffer, 0, _len - _pos);
                _len -= _pos;
                _pos = 0;
            }
            if (count > _buffer.Length)
                Array.Resize(ref _buffer, Math.Max(count, _buffer.Length * 2));

            while (_len < count)
            {
                int read = _inner.Read(_buffer, _len, _buffer.Length - _len);
                if (read <= 0)
                    break;
                _len += read;
            }
            return _len;
        }

        /// <summary>
        /// The next byte, or -1 at the end, without consuming it.
        /// </summary>
        public int Peek()
        {
            return Fill(1) > 0 ? _buffer[_pos] : -1;
        }

        /// <summary>
        /// The text before the first of the stop characters, looking at no more than max
        /// characters and consuming none.
        /// </summary>
        public string PeekUntil(char[] stops, int max)
        {
            int i = 0;
            while (i < max && Fill(i + 1) > i && Array.IndexOf(stops, (char)_buffer[_pos + i]) < 0)
                ++i;
            return Latin1.GetString(_buffer, _pos, i);
        }

        /// <summary>
        /// Consumes one line and gives it without its CR/LF; null at the end of the stream.
        /// </summary>
        public string ReadLine()
        {
            int i = 0;
            while (Fill(i + 1) > i)
            {
                if (_buffer[_pos + i] == '\n')
                {
                    int len = (i > 0 && _buffer[_pos + i - 1] == '\r') ? i - 1 : i;
                    string line = Latin1.GetString(_buffer, _pos, len);
                    _pos += i + 1;
                    return line;
                }
                ++i;
            }

            if (i == 0)
                return null;
            string rest = Latin1.GetString(_buffer, _pos, i);
            _pos += i;
            return rest;
        }

        /// <summary>
        /// The bytes already buffered and not yet read.
        /// </summary>
        public byte[] GetUnreadBuffer()
        {
            byte[] unread = new byte[_len - _pos];
            Buffer.BlockCopy(_buffer, _pos, unread, 0, unread.Length);
            return unread;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_pos < _len)
            {
                int n = Math.Min(count, _len - _pos);
                Buffer.BlockCopy(_buffer, _pos, buffer, offset, n);
                _pos += n;
                return n;
            }
            return _inner.Read(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _inner != null && !_leaveOpen)
                _inner.Dispose();
            _inner = null;
            base.Dispose(disposing);
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
