// Stand-in for NAudio.Wave.WaveOutEvent and NAudio.Wave.WaveOut (NAudio.WinMM, which drives Windows
// sound devices; there is no sound card here). WaveOut lists one stand-in output device.
// WaveOutEvent pulls its provider at real-time pace on its own thread and raises PlaybackStopped
// at the end or on Stop; where NORREZO_STUB_SPEAKER names a folder it writes what it played there
// as a WAV.
using System;
using System.Threading;
using Stubs;

namespace NAudio.Wave
{
    /// <summary>
    /// The real WaveOut.DeviceCount reports the output devices Windows has; this stub always
    /// reports one.
    /// </summary>
    public struct WaveOutCapabilities
    {
        public string ProductName { get; internal set; }
    }

    public static class WaveOut
    {
        public static int DeviceCount => 1;

        public static WaveOutCapabilities GetCapabilities(int devNumber)
        {
            if (devNumber < -1 || devNumber >= DeviceCount) throw new ArgumentOutOfRangeException(nameof(devNumber));
            // Every accepted number, -1 included, gives the same fixed name here, whereas the real
            // GetCapabilities reads the capabilities of that device.
            return new WaveOutCapabilities { ProductName = StandInAudio.SpeakerName };
        }
    }

    public class WaveOutEvent : IWavePlayer
    {
        private readonly object sync = new object();
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly ManualResetEvent stop = new ManualResetEvent(false);
        private readonly ManualResetEvent running = new ManualResetEvent(true);
        private IWaveProvider provider;
        private Thread thread;
        private volatile PlaybackState state;

        public int DeviceNumber { get; set; } = -1;
        public int DesiredLatency { get; set; } = 300;
        /// <summary>
        /// Volume is only stored here and never scales what is pulled or written, whereas the real
        /// WaveOutEvent applies it to the device's output volume.
        /// </summary>
        public float Volume { get; set; } = 1f;
        public PlaybackState PlaybackState => state;
        public WaveFormat OutputWaveFormat => provider?.WaveFormat;
        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public void Init(IWaveProvider waveProvider)
        {
            lock (sync)
            {
                if (state != PlaybackState.Stopped) throw new InvalidOperationException("Can't re-initialize during playback");
                provider = waveProvider ?? throw new ArgumentNullException(nameof(waveProvider));
            }
        }

        public void Play()
        {
            lock (sync)
            {
                if (provider == null) throw new InvalidOperationException("Must call Init first");
                if (state == PlaybackState.Playing) return;
                if (state == PlaybackState.Paused) { state = PlaybackState.Playing; running.Set(); return; }
                if (thread != null && thread.IsAlive) thread.Join();
                state = PlaybackState.Playing;
                stop.Reset();
                running.Set();
                thread = new Thread(Pump) { IsBackground = true, Name = "Stand-in WaveOutEvent" };
                thread.Start();
            }
        }

        public void Pause()
        {
            lock (sync) if (state == PlaybackState.Playing) { state = PlaybackState.Paused; running.Reset(); }
        }

        public void Stop()
        {
            lock (sync)
            {
                if (state == PlaybackState.Stopped) return;
                state = PlaybackState.Stopped;
                stop.Set();
                running.Set();
            }
        }

        private void Pump()
        {
            Exception error = null;
            WaveFormat format = provider.WaveFormat;
            WaveFileWriter speaker = null;
            try
            {
                speaker = StandInAudio.OpenSpeaker("WaveOutEvent-device" + DeviceNumber, format);
                int chunkMs = Math.Max(10, Math.Min(100, DesiredLatency / 2));
                int chunk = Math.Max(format.BlockAlign, format.AverageBytesPerSecond * chunkMs / 1000 / format.BlockAlign * format.BlockAlign);
                byte[] buffer = new byte[chunk];
                var pacer = new Pacer();
                while (!stop.WaitOne(0))
                {
                    if (!running.WaitOne(0)) { pacer.Pause(); running.WaitOne(); continue; }
                    int n = provider.Read(buffer, 0, buffer.Length);
                    if (n <= 0) break;
                    speaker?.Write(buffer, 0, n);
                    if (!pacer.Wait((double)n / format.AverageBytesPerSecond, stop)) break;
                }
            }
            catch (Exception ex) { error = ex; }
            finally
            {
                try { speaker?.Dispose(); } catch (Exception ex) { error = error ?? ex; }
                state = PlaybackState.Stopped;
            }
            Raise(new StoppedEventArgs(error));
        }

        private void Raise(StoppedEventArgs e)
        {
            EventHandler<StoppedEventArgs> handler = PlaybackStopped;
            if (handler == null) return;
            if (context == null) handler(this, e);
            else context.Post(_ => handler(this, e), null);
        }

        public void Dispose()
        {
            Stop();
            Thread t = thread;
            if (t != null && t != Thread.CurrentThread) t.Join(2000);
        }
    }
}
