/*
 * Exercises the voice-take recorder, the preview player, the file doctor and the internal program
 * bus against synthetic audio files. Small helpers write float WAVs and tagged MP3s from a sample
 * function, measure each channel's peak and the duration of a file, and poll a condition until a
 * deadline. Device tests point NORREZO_STUB_MIC or NORREZO_STUB_SPEAKER at these files or at a
 * temporary folder, then clear the variable in finally so later tests see no device input or
 * output. Events are collected into blocking or locked collections, because they arrive on worker
 * threads while the test thread waits.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.Lame;
using NAudio.Wave;
using Xunit;

namespace NorreZo.Tests
{
    public class AudioJobTests
    {
        /// <summary>
        /// A 440 Hz sine whose peak equals amp, so the peak checks compare against amp with room
        /// for resampling and MP3 loss.
        /// </summary>
        internal static float Tone(double t, double amp) { return (float)(amp * Math.Sin(2 * Math.PI * 440 * t)); }

        /// <summary>
        /// Writes (int)(seconds * rate) frames of IEEE float, calling f once per channel with the
        /// frame's time; for example 22050 Hz for 6 s gives 132300 frames. It returns the path so
        /// that callers can build a file inline.
        /// </summary>
        internal static string Wav(string path, int rate, int ch, double seconds, Func<double, int, float> f)
        {
            using (var w = new WaveFileWriter(path, WaveFormat.CreateIeeeFloatWaveFormat(rate, ch)))
                for (int i = 0; i < (int)(seconds * rate); i++) for (int c = 0; c < ch; c++) w.WriteSample(f((double)i / rate, c));
            return path;
        }

        static string Mp3(string path, double seconds, Func<double, float> f, string artist)
        {
            // Mono samples at 44.1 kHz; BlockCopy then reinterprets the floats as bytes, 4 per
            // sample, in the layout the float WaveFormat given to the writer expects.
            var samples = Enumerable.Range(0, (int)(seconds * 44100)).Select(i => f(i / 44100.0)).ToArray();
            var bytes = new byte[samples.Length * 4];
            Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
            using (var w = new LameMP3FileWriter(path, WaveFormat.CreateIeeeFloatWaveFormat(44100, 1), 128)) w.Write(bytes, 0, bytes.Length);
            // Tags are written only when artist is non-null, and they set both performer and
            // title, so a tagged file is complete for the file doctor's metadata check.
            if (artist != null) using (var t = TagLib.File.Create(path)) { t.Tag.Performers = new[] { artist }; t.Tag.Title = "Song"; t.Save(); }
            return path;
        }

        // Peak of each channel and length in seconds.
        static Tuple<float[], double> Peaks(string path)
        {
            using (var r = new AudioFileReader(path))
            {
                int ch = r.WaveFormat.Channels; var peak = new float[ch]; var buf = new float[ch * 4096]; long n = 0; int got;
                // Samples are interleaved, so sample i belongs to channel i % ch; n counts samples
                // over all channels, so the duration divides by both ch and the rate, and 88200
                // stereo samples at 44100 Hz give 1 s.
                while ((got = r.Read(buf, 0, buf.Length)) > 0) { for (int i = 0; i < got; i++) peak[i % ch] = Math.Max(peak[i % ch], Math.Abs(buf[i])); n += got; }
                return Tuple.Create(peak, (double)n / ch / r.WaveFormat.SampleRate);
            }
        }

        static void Until(Func<bool> done, int ms = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            // done runs before the deadline check, so a condition that already holds passes at
            // once; each call to done may consume an item, as the bus test's TryTake does.
            while (!done()) { Assert.True(DateTime.UtcNow < end, "timed out"); Thread.Sleep(20); }
        }

        // A take from the stand-in microphone becomes a 44.1 kHz stereo MP3; refusals and a failed encode.
        [Fact]
        public void VoiceTakeBecomesStereoMp3()
        {
            // With no context, components that capture SynchronizationContext.Current, as
            // WaveOutEvent does, raise their events directly on their worker threads instead of
            // posting them to a context.
            SynchronizationContext.SetSynchronizationContext(null);
            string dir = TestHome.Temp();
            // Two seconds of 48 kHz mono tone at 0.5; the microphone plays it once and then gives
            // silence, so the 600 ms take below falls within the tone.
            Environment.SetEnvironmentVariable("NORREZO_STUB_MIC", Wav(Path.Combine(dir, "mic.wav"), 48000, 1, 2, (t, c) => Tone(t, 0.5)));
            try
            {
                string mic = new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active).First().ID;
                var s = new VoiceTrackAudioSession(null);
                var done = new BlockingCollection<string>(); var levels = new List<int>(); var status = new List<string>();
                s.RecordingStopped += p => done.Add(p ?? ""); s.LevelChanged += l => { lock (levels) levels.Add(l); }; s.StatusChanged += status.Add;
                // A blank device id is refused with InvalidOperationException and an unknown one
                // with any exception; after both, IsRecording is still false.
                Assert.Throws<InvalidOperationException>(() => s.StartRecording(" ", Path.Combine(dir, "x.mp3"), 192));
                Assert.ThrowsAny<Exception>(() => s.StartRecording("{no-such-device}", Path.Combine(dir, "x.mp3"), 192));
                Assert.False(s.IsRecording);
                string take = Path.Combine(dir, "takes", "take.mp3");
                s.StartRecording(mic, take, 96);
                // A second start while a take is running is refused rather than replacing the
                // take.
                Assert.Throws<InvalidOperationException>(() => s.StartRecording(mic, take, 96));
                Thread.Sleep(600);
                s.StopRecording();
                Assert.True(done.TryTake(out string got, 10000));
                Assert.Equal(take, got);
                Assert.False(s.IsRecording);
                Assert.False(File.Exists(take + ".capture.wav"));
                using (var r = new AudioFileReader(take)) { Assert.Equal(44100, r.WaveFormat.SampleRate); Assert.Equal(2, r.WaveFormat.Channels); }
                var p = Peaks(take);
                // Duration is checked against a wide 0.4 to 1.5 s window around the 600 ms take,
                // which leaves room for start-up and stop latency and for encoder padding.
                Assert.InRange(p.Item2, 0.4, 1.5);
                // Both output channels peak near 0.5, which shows the mono input copied to left
                // and right rather than halved or left on one side.
                Assert.All(p.Item1, x => Assert.InRange(x, 0.42, 0.58));
                // The reported level peaks at 48 to 52 for the 0.5 tone, about 50 per cent of full
                // scale, and the last report after stopping is 0.
                lock (levels) { Assert.InRange(levels.Max(), 48, 52); Assert.Equal(0, levels.Last()); }
                Assert.Contains("VOICE TAKE READY: take.mp3", status);

                // An MP3 that cannot be written leaves the raw capture in place.
                string blocked = Path.Combine(dir, "blocked.mp3");
                // A directory at the MP3 path makes the encode fail; RecordingStopped then passes
                // null, which the handler records as "", and the raw capture stays beside it,
                // larger than a bare 44-byte WAV header.
                Directory.CreateDirectory(blocked);
                s.StartRecording(mic, blocked, 192);
                Thread.Sleep(200);
                s.StopRecording();
                Assert.True(done.TryTake(out got, 10000));
                Assert.Equal("", got);
                Assert.True(new FileInfo(blocked + ".capture.wav").Length > 44);
                Assert.Equal("VOICE TRACK ENCODE FAILED - RAW CAPTURE RETAINED", status.Last());
            }
            finally { Environment.SetEnvironmentVariable("NORREZO_STUB_MIC", null); }
        }

        // Mono 48 kHz becomes 44.1 kHz stereo on both sides; of three channels the first two are kept; bitrate floor 128.
        [Fact]
        public void EncodeStereoMp3MapsChannelsAndRate()
        {
            string dir = TestHome.Temp(), mp3 = Path.Combine(dir, "mono.mp3");
            // Asking for 32 kbit/s still encodes at the 128 floor: 128000 / 8 = 16000 bytes per
            // second, so the 1 s file must fall between 14000 and 20000 bytes.
            VoiceTrackAudioSession.EncodeStereoMp3(Wav(Path.Combine(dir, "mono.wav"), 48000, 1, 1, (t, c) => Tone(t, 0.5)), mp3, 32);
            var p = Peaks(mp3);
            using (var r = new AudioFileReader(mp3)) { Assert.Equal(44100, r.WaveFormat.SampleRate); Assert.Equal(2, r.WaveFormat.Channels); }
            Assert.InRange(p.Item2, 0.98, 1.1);
            Assert.All(p.Item1, x => Assert.InRange(x, 0.45, 0.55));
            Assert.InRange(new FileInfo(mp3).Length, 14000, 20000);
            // The three channels peak at 0.5, 0.25 and 0.9; output peaks of about 0.5 and 0.25
            // show that the first two are kept and the 0.9 channel is neither mixed in nor kept.
            VoiceTrackAudioSession.EncodeStereoMp3(Wav(Path.Combine(dir, "three.wav"), 44100, 3, 1, (t, c) => Tone(t, new[] { 0.5, 0.25, 0.9 }[c])), mp3, 192);
            p = Peaks(mp3);
            Assert.InRange(p.Item1[0], 0.45, 0.55);
            Assert.InRange(p.Item1[1], 0.2, 0.3);
        }

        // Preview of the head, the tail and the whole file; a new preview stops the running one.
        [Fact]
        public void PreviewPlaysHeadTailAndWhole()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            string dir = TestHome.Temp(), speaker = Path.Combine(dir, "speaker");
            // One second of 8 kHz mono, 0.2 for the first half and 0.8 for the second, so each
            // played file shows which part of the file a preview covered.
            string file = Wav(Path.Combine(dir, "vt.wav"), 8000, 1, 1, (t, c) => t < 0.5 ? 0.2f : 0.8f);
            Environment.SetEnvironmentVariable("NORREZO_STUB_SPEAKER", speaker);
            try
            {
                var s = new VoiceTrackAudioSession(null);
                var status = new BlockingCollection<string>();
                s.StatusChanged += status.Add;
                // A missing file throws before any status is raised, so the first status taken
                // below belongs to the next call.
                Assert.Throws<FileNotFoundException>(() => s.PlayPreview(Path.Combine(dir, "none.wav"), 0, false, 0));
                Func<string> next = () => { Assert.True(status.TryTake(out string m, 5000)); return m; };
                s.PlayPreview(file, 0, false, 0);
                // Starting this preview stops the one just begun, which gives the order checked
                // next: started, stopped, started, completed.
                s.PlayPreview(file, 0, false, 0.3);
                foreach (var e in new[] { "PREVIEWING ON SECONDARY OUTPUT: vt.wav", "Preview stopped.", "PREVIEWING ON SECONDARY OUTPUT: vt.wav", "Preview completed." }) Assert.Equal(e, next());
                s.PlayPreview(file, 0, true, 0.3);
                next(); Assert.Equal("Preview completed.", next());
                s.PlayPreview(file, 0, true, 0);
                next(); Assert.Equal("Preview completed.", next());
                // OpenSpeaker ends every file name with a process-wide counter, so sorting on the
                // last dash-separated part gives creation order; Skip(1) drops the partial file of
                // the preview that was stopped.
                var played = Directory.GetFiles(speaker).OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Split('-').Last())).Skip(1).Select(f =>
                {
                    using (var r = new WaveFileReader(f)) { var b = new float[(int)r.SampleCount]; r.ToSampleProvider().Read(b, 0, b.Length); return b; }
                }).ToArray();
                // Lengths are rounded to hundreds of samples: 2400 + 50 = 2450, / 100 = 24, so
                // 2400 samples (0.3 s at 8 kHz) for each short preview and 8000 (the whole second)
                // for the last one.
                Assert.Equal(new[] { 24, 24, 80 }, played.Select(b => (b.Length + 50) / 100));
                Assert.All(played[0], x => Assert.Equal(0.2f, x));
                Assert.All(played[1], x => Assert.Equal(0.8f, x));
                // The whole-file preview starts in the 0.2 half and ends in the 0.8 half; the two
                // short ones hold only 0.2 and only 0.8 respectively.
                Assert.Equal(new[] { 0.2f, 0.8f }, new[] { played[2][0], played[2].Last() });
            }
            finally { Environment.SetEnvironmentVariable("NORREZO_STUB_SPEAKER", null); }
        }

        static FileDoctorService Doctor(AppProfile profile, List<string> status = null)
        {
            // TestHome.Fresh runs before the service is built, so the service starts from whatever
            // state Fresh leaves in TestHome.
            TestHome.Fresh();
            // The profile is read through a delegate, so changes a test makes to the profile
            // object later, such as switching the mode, reach the service.
            var d = new FileDoctorService(null, () => profile);
            // The lock is needed because status messages can be raised from worker threads while
            // the test reads the list.
            if (status != null) d.StatusChanged += m => { lock (status) status.Add(m); };
            return d;
        }

        // A queued WAV with 4 s leading silence is EXCESS SILENCE; a clean tagged MP3 is HEALTHY.
        [Fact]
        public void FileDoctorAnalysesQueuedAndDirectFiles()
        {
            string dir = TestHome.Temp();
            using (var d = Doctor(new AppProfile()))
            {
                var results = new BlockingCollection<FileDoctorResult>();
                d.ResultCompleted += results.Add;
                // Four seconds of silence at 22050 Hz before a 2 s tone; Queue returns true when
                // the file is accepted, and its result arrives through ResultCompleted with the
                // trigger "Automatic".
                Assert.True(d.Queue(Wav(Path.Combine(dir, "a.wav"), 22050, 1, 6, (t, c) => t < 4 ? 0 : Tone(t, 0.5)), ""));
                Assert.True(results.TryTake(out FileDoctorResult r, 10000));
                Assert.Equal("EXCESS SILENCE", r.Classification);
                Assert.Equal("Automatic", r.TriggerReason);
                Assert.InRange(r.LeadingSilenceSeconds, 3.99, 4.01);
                Assert.Contains("Excessive leading silence: 4.0 seconds.", r.Diagnosis);
                // Direct analysis returns its result as a task; its trigger reason is given as
                // "Manual".
                r = d.AnalyzeAsync(Mp3(Path.Combine(dir, "b.mp3"), 2, t => Tone(t, 0.5), "Artist"), "Manual").Result;
                Assert.Equal("HEALTHY", r.Classification);
                Assert.Equal("Artist", r.Artist);
                Assert.Equal(44100, r.SampleRate);
                Assert.InRange(r.DurationSeconds, 1.9, 2.2);
                // History holds both the queued and the direct analysis.
                Assert.Equal(2, d.History.Count);
            }
        }

        // Trailing silence, internal silence, missing tags, total silence and an undecodable file.
        [Theory]
        [InlineData(0, 4, false, "EXCESS SILENCE", "Excessive trailing silence: 4.0")]
        [InlineData(3.5, 0, false, "SUSPICIOUS", "internal silence reported (never auto-trimmed): 3.5")]
        [InlineData(0, 0, false, "SUSPICIOUS", "Artist metadata is missing. Title metadata is missing.")]
        [InlineData(0, 0, true, "EXCESS SILENCE", "Excessive leading silence: 3.0")]
        [InlineData(-1, 0, false, "CORRUPT", "")]
        public void FileDoctorClassifies(double gap, double trail, bool silent, string cls, string diagnosis)
        {
            string path = Path.Combine(TestHome.Temp(), gap < 0 ? "x.mp3" : "x.wav");
            // A negative gap selects the undecodable case: plain text saved with an .mp3 name.
            if (gap < 0) File.WriteAllText(path, "not audio at all");
            else Wav(path, 22050, 2, 2 + gap + trail + (silent ? 1 : 0), (t, c) => silent || (t >= 1 && t < 1 + gap) || t >= 2 + gap ? 0 : Tone(t, 0.5));
            using (var d = Doctor(new AppProfile()))
            {
                var r = d.AnalyzeAsync(path, "Manual").Result;
                Assert.Equal(cls, r.Classification);
                Assert.Contains(diagnosis, r.Diagnosis);
                // An all-silent file counts its whole length as trailing silence as well as
                // leading.
                if (silent) Assert.Equal(r.DurationSeconds, r.TrailingSilenceSeconds);
                if (gap < 0) Assert.Equal("UNREPAIRABLE", r.FinalResult);
            }
        }

        // RUN NOW in AUTO REPAIR trims an MP3, archives and replaces it, writes history; the original is restored.
        [Fact]
        public void FileDoctorRepairsAndRestores()
        {
            string dir = TestHome.Temp(), archive = Path.Combine(dir, "archive"), track = Path.Combine(dir, "music", "t.mp3");
            Directory.CreateDirectory(Path.GetDirectoryName(track));
            // Six seconds of MP3 with 4 s of leading silence; the original bytes are kept to
            // compare with the archive and with the restore.
            byte[] original = File.ReadAllBytes(Mp3(track, 6, t => t < 4 ? 0 : Tone(t, 0.5), "Artist"));
            using (var d = Doctor(new AppProfile { FileDoctorMode = "AUTO REPAIR", FileDoctorArchiveFolder = archive }))
            {
                var r = d.RunNowAsync(track, "Manual").Result;
                Assert.Equal("REPAIRED", r.FinalResult);
                Assert.StartsWith(Path.Combine(archive, DateTime.Now.ToString("yyyy-MM-dd")), r.ArchivePath);
                Assert.Equal(original, File.ReadAllBytes(r.ArchivePath));
                // After the repair about 4 s are gone: a lead-in of 0.2 to 0.35 s is left and the
                // file lasts 2.1 to 2.5 s.
                Assert.InRange(r.LeadingSilenceSeconds, 0.2, 0.35);
                // Exactly one file remains in the music folder, so the repair replaced the track
                // in place and left no extra files there.
                Assert.Single(Directory.GetFiles(Path.GetDirectoryName(track)));
                using (var t = TagLib.File.Create(track)) { Assert.Equal("Artist", t.Tag.FirstPerformer); Assert.InRange(t.Properties.Duration.TotalSeconds, 2.1, 2.5); }
                Assert.Contains("<FinalResult>REPAIRED</FinalResult>", File.ReadAllText(Path.Combine(AppEdition.DataFolder, "FileDoctorHistory.xml")));
                // A new service built from a fresh profile sees the same archive path, so the
                // history entry was read back from the XML file on disk.
                using (var again = new FileDoctorService(null, () => new AppProfile())) Assert.Equal(r.ArchivePath, again.History.Single().ArchivePath);
                byte[] repaired = File.ReadAllBytes(track);
                d.RestoreOriginalAsync(r).Wait();
                Assert.Equal(original, File.ReadAllBytes(track));
                // Restoring keeps the repaired file as *_BEFORE_RESTORE.mp3 in the archive's dated
                // folder before the original goes back.
                Assert.Equal(repaired, File.ReadAllBytes(Directory.GetFiles(Path.GetDirectoryName(r.ArchivePath), "*_BEFORE_RESTORE.mp3").Single()));
            }
        }

        // Missing files and an OFF doctor are refused; HEALTHY, non-MP3 and all-silent files are left untouched.
        [Fact]
        public void FileDoctorRefusals()
        {
            string dir = TestHome.Temp(), missing = Path.Combine(dir, "gone.mp3");
            var profile = new AppProfile { FileDoctorMode = "OFF", FileDoctorArchiveFolder = Path.Combine(dir, "archive") };
            var status = new List<string>();
            using (var d = Doctor(profile, status))
            {
                string healthy = Mp3(Path.Combine(dir, "h.mp3"), 1, t => Tone(t, 0.5), "A");
                // With the mode OFF, Queue refuses even a healthy file and reports why; because
                // the profile is read through the delegate, the change on the next line takes
                // effect at once.
                Assert.False(d.Queue(healthy, "x"));
                Assert.Equal("FILE DOCTOR IS OFF", status.Last());
                profile.FileDoctorMode = "AUTO REPAIR";
                Assert.False(d.Queue(missing, "x"));
                // RunNowAsync throws FileNotFoundException from the call itself, while
                // RestoreOriginalAsync(null) faults its task, so Wait wraps the error in an
                // AggregateException.
                Assert.IsType<FileNotFoundException>(Record.Exception(new Action(() => d.RunNowAsync(missing, "x"))));
                Assert.IsType<FileNotFoundException>(Assert.Throws<AggregateException>(() => d.RestoreOriginalAsync(null).Wait()).InnerException);
                var cases = new[]
                {
                    Tuple.Create(healthy, "HEALTHY - no repair needed"),
                    Tuple.Create(Wav(Path.Combine(dir, "w.wav"), 22050, 1, 5, (t, c) => t < 4 ? 0 : Tone(t, 0.5)), "UNREPAIRABLE - automatic rebuild is limited to MP3 files"),
                    Tuple.Create(Mp3(Path.Combine(dir, "s.mp3"), 4, t => 0, "A"), "UNREPAIRABLE - original preserved"),
                };
                foreach (var c in cases)
                {
                    byte[] before = File.ReadAllBytes(c.Item1);
                    Assert.Equal(c.Item2, d.RunNowAsync(c.Item1, "x").Result.FinalResult);
                    Assert.Equal(before, File.ReadAllBytes(c.Item1));
                }
                // Only h.mp3, w.wav and s.mp3 exist, so none of the refusals created the archive
                // folder or wrote any file next to the inputs.
                Assert.Equal(3, Directory.GetFileSystemEntries(dir).Length);
            }
        }

        /// <summary>
        /// An endless source that repeats one constant per channel, with one channel for each value
        /// given.
        /// </summary>
        class Level : ISampleProvider
        {
            readonly float[] values;
            public Level(int rate, params float[] v) { values = v; WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(rate, v.Length); }
            public WaveFormat WaveFormat { get; }
            public int Read(float[] b, int o, int n) { for (int i = 0; i < n; i++) b[o + i] = values[i % values.Length]; return n; }
        }

        // Mono 44.1 kHz and stereo 48 kHz mixed into 20 ms 48 kHz stereo blocks, clipped at 1; monitor mute; detach; 6 channels refused.
        [Fact]
        public void ProgramBusMixesClipsAndMutesMonitorOnly()
        {
            var blocks = new BlockingCollection<float[]>();
            // The bus hands the callback raw bytes; n / 4 floats are copied out, one per IEEE
            // float sample.
            using (var bus = new InternalProgramBus((b, n) => { var f = new float[n / 4]; Buffer.BlockCopy(b, 0, f, 0, n); blocks.Add(f); }))
            {
                // A six-channel source is refused with NotSupportedException.
                Assert.Throws<NotSupportedException>(() => bus.Attach(new Level(48000, 0, 0, 0, 0, 0, 0), out IDisposable none));
                var mono = bus.Attach(new Level(44100, 0.6f), out IDisposable monoHandle);
                var stereo = bus.Attach(new Level(48000, 0.7f, -0.2f), out IDisposable stereoHandle);
                // Each attach returns a provider in the bus output format, whatever the source's
                // rate and channel count.
                Assert.Equal(InternalProgramBus.OutputFormat.ToString(), mono.WaveFormat.ToString());
                bus.SetMonitorMuted(true);
                var heard = new float[9600];
                stereo.Read(heard, 0, heard.Length);
                // While the monitor is muted, reads from the returned provider give only silence.
                Assert.All(heard, x => Assert.Equal(0f, x));
                bus.SetMonitorMuted(false);
                mono.Read(heard, 0, heard.Length);
                // Index 9598 is the left sample of the last frame read; after resampling 44.1 kHz
                // mono it is back at about 0.6.
                Assert.InRange(heard[9598], 0.59f, 0.61f);
                // 960 and 961 are the left and right samples of frame 480: left 0.6 + 0.7 = 1.3 is
                // clipped to exactly 1, right 0.6 - 0.2 = 0.4.
                Func<float[], bool> mixed = f => Math.Abs(f[960] - 1f) < 1e-6 && Math.Abs(f[961] - 0.4f) < 0.02f;
                float[] block = null;
                Until(() => blocks.TryTake(out block, 100) && mixed(block), 3000);
                // A block holds 1920 floats, that is 960 stereo frames, or 20 ms at 48 kHz.
                Assert.Equal(1920, block.Length);
                mono.Read(new float[96000], 0, 96000);
                monoHandle.Dispose();
                var gone = DateTime.UtcNow;
                Until(() => blocks.TryTake(out block, 100) && block.All(x => x == 0), 3000);
                // An all-silent block must arrive within 500 ms of disposing the mono handle.
                Assert.True(DateTime.UtcNow - gone < TimeSpan.FromMilliseconds(500));
            }
        }
    }
}
