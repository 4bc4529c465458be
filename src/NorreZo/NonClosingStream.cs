using System;
using System.IO;

namespace NorreZo
{
    /// <summary>
    /// Passes writes through to another stream but never closes it, so a writer can be disposed
    /// (flushing its last bytes) while the stream underneath stays open for its owner.
    /// </summary>
    public sealed class NonClosingStream : Stream
    {
        readonly Stream inner;
        public NonClosingStream(Stream inner) { this.inner = inner; }
        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return inner.CanWrite; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }
        public override void Flush() { inner.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
        protected override void Dispose(bool disposing) { if (disposing) inner.Flush(); base.Dispose(disposing); }
    }
}
