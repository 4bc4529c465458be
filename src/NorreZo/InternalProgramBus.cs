/*
 * Mixes any number of audio sources into one 48 kHz stereo float feed, delivered in 20 ms blocks.
 * Attach converts a source and registers a SourceState ring buffer. It wraps the source in a
 * TapProvider, which copies each sample read into that buffer, and then in a gate that can silence
 * the caller's copy. The worker thread drains each buffer once per block, so a source reaches the
 * feed only while something keeps reading it. Disposing the Attach handle unregisters the source.
 */
using System;
using System.Diagnostics;
using System.Threading;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace NorreZo
{
  // Internal program feed. Attached sources are converted to 48 kHz stereo and copy their samples
  // into a ring buffer as they are read. A 20 ms runner mixes those buffers, clips the mix and
  // hands it to the output callback.
  internal sealed class InternalProgramBus : IDisposable
  {
    internal static readonly WaveFormat OutputFormat = WaveFormat.CreateIeeeFloatWaveFormat(48000, 2);
    /// <summary>
    /// 960 frames times 2 channels gives 1920 floats, or 7680 bytes, per delivery.
    /// </summary>
    private const int FramesPerBlock = 960;  // 20 ms at 48 kHz
    private readonly Action<byte[], int> deliver;
    private readonly object sourcesSync = new object();
    private readonly System.Collections.Generic.List<SourceState> sources = new System.Collections.Generic.List<SourceState>();
    private readonly Thread worker;
    /// <summary>
    /// These are read by other threads without a lock. The worker polls stopping every block, and
    /// each gate Read checks monitorMuted.
    /// </summary>
    private volatile bool stopping;
    private volatile bool monitorMuted;

    internal InternalProgramBus(Action<byte[], int> output)
    {
      if (output == null) throw new ArgumentNullException("output");
      deliver = output;
      worker = new Thread(Work);
      worker.IsBackground = true;
      worker.Name = "BrabeRix Internal Program Bus";
      worker.Priority = ThreadPriority.AboveNormal;
      worker.Start();
    }

    /// <summary>
    /// Only reads through the returned provider feed the bus. The handle is the tap itself.
    /// </summary>
    internal ISampleProvider Attach(ISampleProvider source, out IDisposable handle)
    {
      if (source == null) throw new ArgumentNullException("source");
      ISampleProvider normalized = Normalize(source);
      SourceState state = new SourceState();
      lock (sourcesSync) sources.Add(state);
      TapProvider tap = new TapProvider(this, state, normalized);
      handle = tap;
      return new MonitorGateProvider(this, tap);
    }

    internal void SetMonitorMuted(bool muted)
    {
      monitorMuted = muted;
    }

    internal bool MonitorMuted
    {
      get { return monitorMuted; }
    }

    private static ISampleProvider Normalize(ISampleProvider source)
    {
      ISampleProvider normalized = source;
      // Mono is duplicated to two channels, and more than two channels are refused. Resampling
      // comes after that, so the resampler receives stereo.
      if (normalized.WaveFormat.Channels == 1)
        normalized = new MonoToStereoSampleProvider(normalized);
      else if (normalized.WaveFormat.Channels != 2)
        throw new NotSupportedException("The internal program bus supports mono and stereo sources.");
      if (normalized.WaveFormat.SampleRate != OutputFormat.SampleRate)
        normalized = new WdlResamplingSampleProvider(normalized, OutputFormat.SampleRate);
      return normalized;
    }

    private void Remove(SourceState state)
    {
      lock (state.Sync) state.Closed = true;
      // Removal takes effect from the next snapshot. A snapshot already taken may still mix this
      // buffer once.
      lock (sourcesSync) sources.Remove(state);
    }

    private void Work()
    {
      float[] mixed = new float[FramesPerBlock * 2];
      byte[] bytes = new byte[mixed.Length * sizeof(float)];
      Stopwatch clock = Stopwatch.StartNew();
      long block = 0;
      while (!stopping)
      {
        // Deadlines are absolute from the stopwatch start, with block n due at n × 20 ms. A late
        // block is therefore followed by shorter sleeps instead of drift.
        long due = (++block) * 20;
        Array.Clear(mixed, 0, mixed.Length);
        SourceState[] snapshot;
        // Copying the list under the lock keeps Attach and Remove from waiting while the mix runs.
        lock (sourcesSync) snapshot = sources.ToArray();
        foreach (SourceState state in snapshot)
        {
          lock (state.Sync) state.AddTo(mixed, mixed.Length);
        }
        for (int i = 0; i < mixed.Length; i++)
          mixed[i] = Math.Max(-1f, Math.Min(1f, mixed[i]));
        Buffer.BlockCopy(mixed, 0, bytes, 0, bytes.Length);
        // An exception from the output callback is discarded so the loop keeps running.
        try { deliver(bytes, bytes.Length); } catch { }
        int wait = (int)(due - clock.ElapsedMilliseconds);
        if (wait > 0) Thread.Sleep(wait);
        else if (wait < -1000) { clock.Restart(); block = 0; }
      }
    }

    public void Dispose()
    {
      stopping = true;
      if (worker != null && worker.IsAlive) worker.Join(500);
      lock (sourcesSync) sources.Clear();
    }

    private sealed class SourceState
    {
      internal readonly object Sync = new object();
      /// <summary>
      /// At 1920 floats per block, these 288,000 floats hold 150 blocks.
      /// </summary>
      internal readonly float[] Samples = new float[OutputFormat.SampleRate * 2 * 3]; // 3 seconds
      internal int ReadIndex;
      internal int WriteIndex;
      internal int Count;
      internal bool Closed;

      /// <summary>
      /// When the buffer is full, each new sample overwrites the oldest one and ReadIndex advances
      /// with it. A source read faster than it is drained keeps only its latest 3 seconds.
      /// </summary>
      internal void Write(float[] source, int offset, int count)
      {
        for (int i = 0; i < count; i++)
        {
          Samples[WriteIndex] = source[offset + i];
          WriteIndex = (WriteIndex + 1) % Samples.Length;
          if (Count < Samples.Length) Count++;
          else ReadIndex = (ReadIndex + 1) % Samples.Length;
        }
      }

      internal void AddTo(float[] destination, int count)
      {
        // A source with fewer queued floats than the block adds only those, at the block's start.
        // For example, 500 queued floats fill positions 0 to 499 and Count falls to 0.
        int n = Math.Min(count, Count);
        for (int i = 0; i < n; i++)
        {
          destination[i] += Samples[ReadIndex];
          ReadIndex = (ReadIndex + 1) % Samples.Length;
        }
        Count -= n;
      }
    }

    private sealed class TapProvider : ISampleProvider, IDisposable
    {
      private readonly InternalProgramBus owner;
      private readonly SourceState state;
      private readonly ISampleProvider source;
      internal TapProvider(InternalProgramBus bus, SourceState sourceState, ISampleProvider sampleSource)
      {
        owner = bus;
        state = sourceState;
        source = sampleSource;
      }
      public WaveFormat WaveFormat { get { return source.WaveFormat; } }
      public int Read(float[] buffer, int offset, int count)
      {
        int n = source.Read(buffer, offset, count);
        // Only samples actually returned are copied, under the lock the worker also holds during
        // AddTo.
        if (n > 0) lock (state.Sync) state.Write(buffer, offset, n);
        return n;
      }
      public void Dispose() { owner.Remove(state); }
    }

    private sealed class MonitorGateProvider : ISampleProvider
    {
      private readonly InternalProgramBus owner;
      private readonly ISampleProvider source;
      internal MonitorGateProvider(InternalProgramBus bus, ISampleProvider sampleSource)
      {
        owner = bus;
        source = sampleSource;
      }
      public WaveFormat WaveFormat { get { return source.WaveFormat; } }
      public int Read(float[] buffer, int offset, int count)
      {
        int n = source.Read(buffer, offset, count);
        // The tap has already copied the real samples to the bus, so muting silences only the
        // caller's buffer.
        if (owner.monitorMuted && n > 0) Array.Clear(buffer, offset, n);
        return n;
      }
    }
  }
}
