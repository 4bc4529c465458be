// Replacement for NAudio.Lame (LameMP3FileWriter, ID3TagData), which is not served here. This
// stand-in encodes for real through Debian's libmp3lame (package libmp3lame0, soname
// libmp3lame.so.0, so the DllImport resolves under Mono without a dllmap). It accepts 16-bit PCM
// and 32-bit IEEE float, mono or stereo; disposing it flushes the last frames.
using System;
using System.IO;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace NAudio.Lame
{
    /// <summary>ID3 tag data for the writer's fourth argument. Callers pass null; no tag is written.</summary>
    public class ID3TagData { }

    public class LameMP3FileWriter : Stream
    {
        private const string Lib = "libmp3lame.so.0";
        private readonly object sync = new object();
        private readonly Stream output;
        private readonly bool ownsOutput, writeTag, isFloat;
        private readonly long startPosition;
        private readonly WaveFormat format;
        private IntPtr lame;
        private byte[] pending = new byte[0];
        private int pendingCount;
        private byte[] mp3 = new byte[0];

        public LameMP3FileWriter(string outFileName, WaveFormat format, int bitRate)
            : this(outFileName, format, bitRate, null) { }

        /// <summary>
        /// id3 is ignored here, whereas NAudio.Lame writes the tag it describes into the file.
        /// </summary>
        public LameMP3FileWriter(string outFileName, WaveFormat format, int bitRate, ID3TagData id3)
            : this(Open(outFileName, format), true, format, bitRate) { }

        public LameMP3FileWriter(Stream outStream, WaveFormat format, int bitRate)
            : this(outStream ?? throw new ArgumentNullException(nameof(outStream)), false, format, bitRate) { }

        private static Stream Open(string path, WaveFormat format)
        {
            Check(format);
            return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        private static void Check(WaveFormat f)
        {
            if (f == null) throw new ArgumentNullException("format");
            bool pcm16 = f.Encoding == WaveFormatEncoding.Pcm && f.BitsPerSample == 16;
            bool float32 = f.Encoding == WaveFormatEncoding.IeeeFloat && f.BitsPerSample == 32;
            if (!(pcm16 || float32) || f.Channels < 1 || f.Channels > 2)
                throw new ArgumentException("Only 16-bit PCM or 32-bit IEEE float, mono or stereo, can be encoded (got " + f + ").");
        }

        private LameMP3FileWriter(Stream outStream, bool owns, WaveFormat format, int bitRate)
        {
            output = outStream;
            ownsOutput = owns;
            try
            {
                Check(format);
                this.format = format;
                isFloat = format.Encoding == WaveFormatEncoding.IeeeFloat;
                writeTag = output.CanSeek;
                startPosition = writeTag ? output.Position : 0;
                lame = lame_init();
                if (lame == IntPtr.Zero) throw new InvalidOperationException("lame_init failed.");
                lame_set_in_samplerate(lame, format.SampleRate);
                lame_set_num_channels(lame, format.Channels);
                lame_set_brate(lame, bitRate);
                // The Info/Xing frame is rewritten at the start on Dispose, which needs a seekable output.
                lame_set_bWriteVbrTag(lame, writeTag ? 1 : 0);
                if (lame_init_params(lame) < 0)
                    throw new ArgumentException("LAME refused " + format.SampleRate + " Hz, " + format.Channels + " channel(s), " + bitRate + " kbps.");
            }
            catch
            {
                if (lame != IntPtr.Zero) lame_close(lame);
                lame = IntPtr.Zero;
                if (owns) output.Dispose();
                throw;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (sync)
            {
                if (lame == IntPtr.Zero) throw new ObjectDisposedException(GetType().Name);
                if (pending.Length < pendingCount + count) Array.Resize(ref pending, pendingCount + count);
                Buffer.BlockCopy(buffer, offset, pending, pendingCount, count);
                pendingCount += count;
                int frames = pendingCount / format.BlockAlign, used = frames * format.BlockAlign;
                if (frames == 0) return;
                int ch = format.Channels, size = frames * 5 / 4 + 7200;
                if (mp3.Length < size) mp3 = new byte[size];
                int n;
                if (isFloat)
                {
                    float[] all = new float[frames * ch], l = new float[frames], r = ch == 2 ? new float[frames] : l;
                    Buffer.BlockCopy(pending, 0, all, 0, used);
                    for (int i = 0; i < frames; i++) { l[i] = all[i * ch]; if (ch == 2) r[i] = all[i * 2 + 1]; }
                    n = lame_encode_buffer_ieee_float(lame, l, r, frames, mp3, mp3.Length);
                }
                else
                {
                    short[] all = new short[frames * ch], l = new short[frames], r = ch == 2 ? new short[frames] : l;
                    Buffer.BlockCopy(pending, 0, all, 0, used);
                    for (int i = 0; i < frames; i++) { l[i] = all[i * ch]; if (ch == 2) r[i] = all[i * 2 + 1]; }
                    n = lame_encode_buffer(lame, l, r, frames, mp3, mp3.Length);
                }
                pendingCount -= used;
                Buffer.BlockCopy(pending, used, pending, 0, pendingCount);
                if (n < 0) throw new IOException("LAME encoding failed (" + n + ").");
                output.Write(mp3, 0, n);
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (sync)
            {
                if (lame == IntPtr.Zero) { base.Dispose(disposing); return; }
                try
                {
                    if (disposing)
                    {
                        byte[] tail = new byte[7200 + mp3.Length];
                        int n = lame_encode_flush(lame, tail, tail.Length);
                        if (n > 0) output.Write(tail, 0, n);
                        if (writeTag)
                        {
                            int size = (int)lame_get_lametag_frame(lame, tail, (UIntPtr)tail.Length);
                            if (size > 0 && size <= tail.Length)
                            {
                                long end = output.Position;
                                output.Position = startPosition;
                                output.Write(tail, 0, size);
                                output.Position = end;
                            }
                        }
                        output.Flush();
                    }
                }
                finally
                {
                    lame_close(lame);
                    lame = IntPtr.Zero;
                    if (disposing && ownsOutput) output.Dispose();
                    base.Dispose(disposing);
                }
            }
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => lame != IntPtr.Zero;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { lock (sync) output.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        [DllImport(Lib)] static extern IntPtr lame_init();
        [DllImport(Lib)] static extern int lame_set_in_samplerate(IntPtr g, int value);
        [DllImport(Lib)] static extern int lame_set_num_channels(IntPtr g, int value);
        [DllImport(Lib)] static extern int lame_set_brate(IntPtr g, int value);
        [DllImport(Lib)] static extern int lame_set_bWriteVbrTag(IntPtr g, int value);
        [DllImport(Lib)] static extern int lame_init_params(IntPtr g);
        [DllImport(Lib)] static extern int lame_encode_buffer(IntPtr g, short[] left, short[] right, int frames, [Out] byte[] mp3, int size);
        [DllImport(Lib)] static extern int lame_encode_buffer_ieee_float(IntPtr g, float[] left, float[] right, int frames, [Out] byte[] mp3, int size);
        [DllImport(Lib)] static extern int lame_encode_flush(IntPtr g, [Out] byte[] mp3, int size);
        [DllImport(Lib)] static extern UIntPtr lame_get_lametag_frame(IntPtr g, [Out] byte[] buffer, UIntPtr size);
        [DllImport(Lib)] static extern int lame_close(IntPtr g);
    }
}
