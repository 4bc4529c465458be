// Stand-in plumbing shared by the device stand-ins (WaveOutEvent, WasapiCapture, the WebView2
// renderer stand-in). There is no sound card here: the stand-in microphone plays the WAV file
// named by NORREZO_STUB_MIC (silence when unset), and where NORREZO_STUB_SPEAKER names a folder,
// each stand-in output writes what it played there as a WAV.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace Stubs
{
    internal static class StandInAudio
    {
        public const string MicName = "Stand-in Microphone (NORREZO_STUB_MIC)";
        public const string MicId = "{stand-in}.capture.0";
        public const string SpeakerName = "Stand-in Speaker (NORREZO_STUB_SPEAKER)";
        private static int counter;

        /// <summary>A WAV writer in the speaker folder, or null when NORREZO_STUB_SPEAKER is unset.</summary>
        public static WaveFileWriter OpenSpeaker(string who, WaveFormat format)
        {
            string folder = Environment.GetEnvironmentVariable("NORREZO_STUB_SPEAKER");
            if (string.IsNullOrWhiteSpace(folder)) return null;
            Directory.CreateDirectory(folder);
            string name = who + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Interlocked.Increment(ref counter) + ".wav";
            return new WaveFileWriter(Path.Combine(folder, name), format);
        }

        /// <summary>The stand-in microphone as endless float samples at the given rate and channel count.</summary>
        public static ISampleProvider OpenMicrophone(int sampleRate, int channels)
        {
            string path = Environment.GetEnvironmentVariable("NORREZO_STUB_MIC");
            return new MicSource(string.IsNullOrWhiteSpace(path) ? null : new AudioFileReader(path), sampleRate, channels);
        }

        /// <summary>Maps the file's channels and rate to the wanted format; silence once the file ends.</summary>
        private sealed class MicSource : ISampleProvider
        {
            private AudioFileReader file;
            private ISampleProvider source;
            private readonly int inChannels;
            private float[] scratch = new float[0];
            public WaveFormat WaveFormat { get; }

            public MicSource(AudioFileReader reader, int rate, int channels)
            {
                WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(rate, channels);
                if (reader == null) return;
                file = reader;
                inChannels = reader.WaveFormat.Channels;
                source = reader.WaveFormat.SampleRate == rate ? (ISampleProvider)reader : new WdlResamplingSampleProvider(reader, rate);
            }

            public int Read(float[] buffer, int offset, int count)
            {
                int outCh = WaveFormat.Channels, frames = count / outCh, got = 0;
                if (source != null)
                {
                    if (scratch.Length < frames * inChannels) scratch = new float[frames * inChannels];
                    while (got < frames)
                    {
                        int n = source.Read(scratch, got * inChannels, (frames - got) * inChannels) / inChannels;
                        if (n <= 0) { source = null; file.Dispose(); file = null; break; }
                        got += n;
                    }
                    for (int f = 0; f < got; f++)
                        for (int c = 0; c < outCh; c++)
                        {
                            float v;
                            if (outCh == 1) { v = 0; for (int i = 0; i < inChannels; i++) v += scratch[f * inChannels + i]; v /= inChannels; }
                            else v = scratch[f * inChannels + Math.Min(c, inChannels - 1)];
                            buffer[offset + f * outCh + c] = v;
                        }
                }
                Array.Clear(buffer, offset + got * outCh, (frames - got) * outCh);
                return frames * outCh;
            }
        }
    }

    /// <summary>Keeps a producer at real-time pace; pauses are not counted.</summary>
    internal sealed class Pacer
    {
        private readonly Stopwatch clock = new Stopwatch();
        private double seconds;

        public void Pause() { clock.Stop(); }

        /// <summary>Adds the length of one chunk and waits until the clock reaches it; false when stop was signalled.</summary>
        public bool Wait(double chunkSeconds, WaitHandle stop)
        {
            clock.Start();
            seconds += chunkSeconds;
            int ms = (int)(seconds * 1000 - clock.ElapsedMilliseconds);
            return !stop.WaitOne(Math.Max(0, ms));
        }
    }
}
