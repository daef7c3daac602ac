/*
 * Serves one binary column of a reader's current row as a forward-only read stream, optionally
 * preceded by the ASCII bytes of a code string. Read first drains that prefix without touching the
 * reader, then pulls column bytes with GetBytes from a running column offset until GetBytes
 * returns zero or the column is null. Position counts prefix and column bytes together, and
 * seeking, length and writing are refused.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace AppUow.Helpers
{
    /// <summary>
    /// A read-only stream over one binary column of the current row of a reader (opened with
    /// SequentialAccess), read piece by piece with GetBytes so the blob is never held in memory.
    /// With a code, the stream first delivers the code's ASCII bytes and then the column.
    /// Closing the stream closes the reader.
    /// </summary>
    public class SqlStreamDownload : Stream
    {
        private readonly SqlDataReader _reader;
        private readonly int _column;
        private readonly byte[] _prefix;
        private int _prefixPosition;
        /// <summary>
        /// Offset into the column for the next GetBytes call; unlike _position it leaves out the
        /// prefix, so a 4-byte code followed by 10 column bytes leaves this at 10 and _position at
        /// 14.
        /// </summary>
        private long _dataOffset;
        private long _position;
        private bool _ended;

        /// <summary>
        /// Column ordinal 1 is the row's second column; no prefix.
        /// </summary>
        public SqlStreamDownload(SqlDataReader reader)
            : this(reader, 1, null)
        {
        }

        public SqlStreamDownload(SqlDataReader reader, int column)
            : this(reader, column, null)
        {
        }

        public SqlStreamDownload(SqlDataReader reader, int column, string code)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
            _column = column;
            _prefix = code == null ? new byte[0] : Encoding.ASCII.GetBytes(code);
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => _position;
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0)
                return 0;

            var read = 0;
            // A call that copies prefix bytes returns only those, even if count has room left: a
            // 3-byte code with count 8 returns 3, and the next call starts on the column.
            if (_prefixPosition < _prefix.Length)
            {
                read = Math.Min(count, _prefix.Length - _prefixPosition);
                Buffer.BlockCopy(_prefix, _prefixPosition, buffer, offset, read);
                _prefixPosition += read;
                _position += read;
                return read;
            }

            if (_ended)
                return 0;
            // Nullness is checked only before the first column byte; a null column ends the stream
            // right after the prefix.
            if (_dataOffset == 0 && _reader.IsDBNull(_column))
            {
                _ended = true;
                return 0;
            }

            read = (int)_reader.GetBytes(_column, _dataOffset, buffer, offset, count);
            // Once GetBytes returns zero, _ended makes every later call return zero without
            // reading again.
            if (read == 0)
                _ended = true;
            _dataOffset += read;
            _position += read;
            return read;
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

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_reader.IsClosed)
                _reader.Close();
            base.Dispose(disposing);
        }
    }
}
