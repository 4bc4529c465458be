// Stand-in for NAudio.CoreAudioApi (NAudio.Wasapi: MMDeviceEnumerator, MMDevice, DataFlow,
// DeviceState, WasapiCapture), which drives Windows sound devices; there is no sound card here.
// The enumerator lists one capture endpoint, the stand-in microphone. WasapiCapture delivers it
// as 48 kHz 32-bit float stereo at real-time pace: the WAV named by NORREZO_STUB_MIC, else silence.
using System;
using System.Collections.Generic;
using System.Threading;
using NAudio.Wave;
using Stubs;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow { Render, Capture, All }

    [Flags]
    public enum DeviceState { Active = 1, Disabled = 2, NotPresent = 4, Unplugged = 8, All = 15 }

    public class MMDevice : IDisposable
    {
        internal MMDevice() { }
        public string ID => StandInAudio.MicId;
        public string FriendlyName => StandInAudio.MicName;
        public void Dispose() { }
    }

    public class MMDeviceEnumerator : IDisposable
    {
        public IEnumerable<MMDevice> EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState dwStateMask)
        {
            var list = new List<MMDevice>();
            if (dataFlow != DataFlow.Render && (dwStateMask & DeviceState.Active) != 0) list.Add(new MMDevice());
            return list;
        }

        public MMDevice GetDevice(string id)
        {
            if (!string.Equals(id, StandInAudio.MicId, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("No audio endpoint with ID " + id, nameof(id));
            return new MMDevice();
        }

        public void Dispose() { }
    }

    public class WasapiCapture : IWaveIn
    {
        private readonly object sync = new object();
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private ManualResetEvent stop;
        private Thread thread;

        public WasapiCapture(MMDevice captureDevice) { }

        /// <summary>
        /// This starts fixed at 48 kHz float stereo, where NAudio starts with the device's mix
        /// format.
        /// </summary>
        public WaveFormat WaveFormat { get; set; } = WaveFormat.CreateIeeeFloatWaveFormat(48000, 2);
        public event EventHandler<WaveInEventArgs> DataAvailable;
        public event EventHandler<StoppedEventArgs> RecordingStopped;

        public void StartRecording()
        {
            lock (sync)
            {
                if (thread != null) throw new InvalidOperationException("Previous recording still in progress");
                WaveFormat format = WaveFormat;
                if (format.Encoding != WaveFormatEncoding.IeeeFloat || format.BitsPerSample != 32)
                    throw new ArgumentException("The stand-in capture delivers 32-bit IEEE float only.");
                ISampleProvider mic = StandInAudio.OpenMicrophone(format.SampleRate, format.Channels);
                var signal = new ManualResetEvent(false);
                stop = signal;
                thread = new Thread(() => Capture(mic, format, signal)) { IsBackground = true, Name = "Stand-in WasapiCapture" };
                thread.Start();
            }
        }

        private void Capture(ISampleProvider mic, WaveFormat format, ManualResetEvent signal)
        {
            Exception error = null;
            try
            {
                int frames = format.SampleRate / 50; // 20 ms per buffer
                float[] samples = new float[frames * format.Channels];
                var pacer = new Pacer();
                while (pacer.Wait(0.02, signal))
                {
                    int n = mic.Read(samples, 0, samples.Length);
                    byte[] bytes = new byte[n * 4];
                    Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
                    DataAvailable?.Invoke(this, new WaveInEventArgs(bytes, bytes.Length));
                }
            }
            catch (Exception ex) { error = ex; }
            lock (sync) { thread = null; stop = null; }
            signal.Dispose();
            EventHandler<StoppedEventArgs> handler = RecordingStopped;
            if (handler == null) return;
            var e = new StoppedEventArgs(error);
            if (context == null) handler(this, e);
            else context.Post(_ => handler(this, e), null);
        }

        public void StopRecording()
        {
            lock (sync) stop?.Set();
        }

        public void Dispose()
        {
            Thread t;
            lock (sync) { stop?.Set(); t = thread; }
            if (t != null && t != Thread.CurrentThread) t.Join(2000);
        }
    }
}
