// Replacement for NAudio.Wave.AudioFileReader from the NAudio umbrella package, which cannot be
// restored for net48 here and decodes MP3 only through Windows codecs. This stand-in reads a file
// as 32-bit float samples at the file's own rate and channel count: MP3 through NLayer, WAV (PCM
// or float) and AIFF through NAudio.Core's readers. Any other file throws, as an unreadable file does.
using System;
using System.IO;
using NLayer;

namespace NAudio.Wave
{
    public class AudioFileReader : WaveStream, ISampleProvider
    {
        private readonly object sync = new object();
        private readonly WaveStream pcm;          // WAV / AIFF source
        private readonly ISampleProvider pcmSamples;
        private readonly MpegFile mpeg;           // MP3 source
        private readonly long length;             // in bytes of float output
        private long mpegPosition;                // in bytes of float output
        private readonly WaveFormat format;
        private float[] scratch = new float[0];

        public AudioFileReader(string fileName)
        {
            byte[] head = new byte[4];
            using (FileStream f = File.OpenRead(fileName)) f.Read(head, 0, 4);
            string magic = System.Text.Encoding.ASCII.GetString(head);
            try
            {
                // The reader is chosen by the first four bytes, with the .mp3 extension only as a
                // last hint. NAudio picks by extension and hands unknown files to Media Foundation
                // instead of throwing.
                if (magic == "RIFF" || magic == "RF64") pcm = new WaveFileReader(fileName);
                else if (magic == "FORM") pcm = new AiffFileReader(fileName);
                else if (magic.StartsWith("ID3") || (head[0] == 0xFF && (head[1] & 0xE0) == 0xE0) || fileName.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
                    mpeg = new MpegFile(fileName);
                else throw new InvalidDataException("Unsupported audio file: " + fileName);
                if (pcm != null)
                {
                    WaveFormat w = pcm.WaveFormat;
                    // A WAVE_FORMAT_EXTENSIBLE header is read as the plain format its sub-format names.
                    bool extensible = w.Encoding == WaveFormatEncoding.Extensible;
                    int tag = (int)w.Encoding;
                    if (w is WaveFormatExtensible x) tag = BitConverter.ToUInt16(x.SubFormat.ToByteArray(), 0);
                    else if (extensible && w is WaveFormatExtraData e && e.ExtraData.Length >= 8) tag = BitConverter.ToUInt16(e.ExtraData, 6);
                    bool isFloat = tag == (int)WaveFormatEncoding.IeeeFloat;
                    if (!isFloat && tag != (int)WaveFormatEncoding.Pcm) throw new InvalidDataException("Unsupported WAV encoding " + w.Encoding + ": " + fileName);
                    IWaveProvider plain = !extensible ? (IWaveProvider)pcm : new Plain(pcm, isFloat
                        ? WaveFormat.CreateIeeeFloatWaveFormat(w.SampleRate, w.Channels) : new WaveFormat(w.SampleRate, w.BitsPerSample, w.Channels));
                    pcmSamples = plain.ToSampleProvider();
                    format = WaveFormat.CreateIeeeFloatWaveFormat(w.SampleRate, w.Channels);
                    length = pcm.Length / w.BlockAlign * format.BlockAlign;
                }
                else
                {
                    if (mpeg.SampleRate <= 0 || mpeg.Channels <= 0) throw new InvalidDataException("No MPEG audio in " + fileName);
                    format = WaveFormat.CreateIeeeFloatWaveFormat(mpeg.SampleRate, mpeg.Channels);
                    length = (long)Math.Round(mpeg.Duration.TotalSeconds * mpeg.SampleRate) * format.BlockAlign;
                }
            }
            catch
            {
                pcm?.Dispose();
                mpeg?.Dispose();
                throw;
            }
        }

        public override WaveFormat WaveFormat => format;
        public override long Length => length;

        public override long Position
        {
            get { lock (sync) return pcm != null ? pcm.Position / pcm.WaveFormat.BlockAlign * format.BlockAlign : mpegPosition; }
            set
            {
                lock (sync)
                {
                    long frame = Math.Max(0, Math.Min(length, value)) / format.BlockAlign;
                    if (pcm != null) pcm.Position = frame * pcm.WaveFormat.BlockAlign;
                    else
                    {
                        mpeg.Time = TimeSpan.FromSeconds((double)frame / format.SampleRate);
                        mpegPosition = frame * format.BlockAlign;
                    }
                }
            }
        }

        public int Read(float[] buffer, int offset, int count)
        {
            lock (sync)
            {
                count -= count % format.Channels;
                if (pcm != null) return pcmSamples.Read(buffer, offset, count);
                int n = mpeg.ReadSamples(buffer, offset, count);
                mpegPosition += n * 4L;
                return n;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (sync)
            {
                int floats = count / 4;
                if (scratch.Length < floats) scratch = new float[floats];
                int n = Read(scratch, 0, floats);
                Buffer.BlockCopy(scratch, 0, buffer, offset, n * 4);
                return n * 4;
            }
        }

        private sealed class Plain : IWaveProvider
        {
            private readonly IWaveProvider source;
            public Plain(IWaveProvider source, WaveFormat format) { this.source = source; WaveFormat = format; }
            public WaveFormat WaveFormat { get; }
            public int Read(byte[] buffer, int offset, int count) => source.Read(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                pcm?.Dispose();
                mpeg?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
