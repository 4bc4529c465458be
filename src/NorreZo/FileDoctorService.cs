/*
 * Checks audio files and, when the profile asks for it, repairs MP3 edge silence. Files arrive
 * either through Queue, whose path and reason pairs are drained by one background worker started
 * in the constructor, or through the Async methods, which run straight on the thread pool. Analyze
 * fully decodes a file, reads its tags, measures silence against profile thresholds and classifies
 * it. Repair builds on Analyze: it rebuilds a trimmed MP3 in a staging file, validates it,
 * archives the original and only then swaps the file in. Every result goes through Publish, which
 * appends it to an XML-persisted history under a lock and raises the events. The worker,
 * RunNowAsync and RepairAsync share a one-slot semaphore so file changes never overlap;
 * AnalyzeAsync and RestoreOriginalAsync do not take it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace NorreZo
{
    public sealed class FileDoctorService : IDisposable
    {
        private readonly Action<string> log;
        /// <summary>
        /// Called again on every use rather than cached, so a settings change applies to the next
        /// analysis or repair, even in the middle of a queue.
        /// </summary>
        private readonly Func<AppProfile> profileProvider;
        /// <summary>
        /// Items are (file path, trigger reason); Item2 is never blank because Queue substitutes
        /// "Automatic".
        /// </summary>
        private readonly BlockingCollection<Tuple<string, string>> queue = new BlockingCollection<Tuple<string, string>>();
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly object historySync = new object();
        /// <summary>
        /// One slot, so at most one gated analysis or repair runs at a time.
        /// </summary>
        private readonly SemaphoreSlim operationGate = new SemaphoreSlim(1, 1);
        private readonly string historyPath;
        private List<FileDoctorResult> history = new List<FileDoctorResult>();
        public event Action<FileDoctorResult> ResultCompleted;
        public event Action<string> StatusChanged;
        public event Action<string, int> ProgressChanged;

        public FileDoctorService(Action<string> diagnosticLog, Func<AppProfile> getProfile)
        {
            log = diagnosticLog;
            profileProvider = getProfile;
            // A single-argument Combine returns the data folder unchanged.
            string root = Path.Combine(AppEdition.DataFolder);
            historyPath = Path.Combine(root, "FileDoctorHistory.xml");
            // History is loaded before the worker starts, so no Publish can run against a list
            // that is about to be replaced.
            LoadHistory();
            // The worker task is not kept; it ends when Dispose cancels the token.
            Task.Run(new Action(Worker));
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while Publish keeps
        /// adding.
        /// </summary>
        public IList<FileDoctorResult> History { get { lock (historySync) return history.ToList(); } }

        /// <summary>
        /// Returns false without queuing when the file is missing or the mode is OFF; the mode is
        /// read again when the worker takes the item, so it decides then between repair and
        /// analysis.
        /// </summary>
        public bool Queue(string path, string reason)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return false;
            if (string.Equals(profileProvider().FileDoctorMode, "OFF", StringComparison.OrdinalIgnoreCase))
            {
                SafeStatus("FILE DOCTOR IS OFF");
                return false;
            }
            queue.Add(Tuple.Create(path, string.IsNullOrWhiteSpace(reason) ? "Automatic" : reason));
            SafeLog("FILE DOCTOR: Track queued for analysis - " + Path.GetFileName(path));
            SafeStatus("QUEUED: " + Path.GetFileName(path));
            return true;
        }

        /// <summary>
        /// A missing file throws here, synchronously, before any task exists.
        /// </summary>
        public Task<FileDoctorResult> RunNowAsync(string path, string reason)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) throw new FileNotFoundException("The selected audio file is unavailable.", path);
            return Task.Run(delegate
            {
                // The wait sits outside the try, so if Dispose cancels it the semaphore is not
                // released without having been taken.
                operationGate.Wait(cancellation.Token);
                try
                {
                    SafeStatus("RUNNING NOW: " + Path.GetFileName(path));
                    // Only the exact mode AUTO REPAIR (any case) repairs; every other value, OFF
                    // included, just analyzes.
                    FileDoctorResult result = string.Equals(profileProvider().FileDoctorMode, "AUTO REPAIR", StringComparison.OrdinalIgnoreCase)
                        ? Repair(path, reason) : Analyze(path, reason);
                    Publish(result);
                    return result;
                }
                finally { operationGate.Release(); }
            });
        }

        /// <summary>
        /// No gate and no file check: analysis only reads, and a missing path comes back as a
        /// CORRUPT result from Analyze rather than an exception.
        /// </summary>
        public Task<FileDoctorResult> AnalyzeAsync(string path, string reason)
        {
            return Task.Run(delegate { FileDoctorResult r = Analyze(path, reason); Publish(r); return r; });
        }

        public Task<FileDoctorResult> RepairAsync(string path, string reason)
        {
            // The same gate as the worker and RunNowAsync, so a queued item is never repaired twice
            // at once.
            return Task.Run(delegate { operationGate.Wait(cancellation.Token); try { FileDoctorResult r = Repair(path, reason); Publish(r); return r; } finally { operationGate.Release(); } });
        }

        /// <summary>
        /// Throws for a null item or a missing archive; otherwise copies the archived original back
        /// over the working file.
        /// </summary>
        public Task RestoreOriginalAsync(FileDoctorResult item)
        {
            return Task.Run(delegate
            {
                if (item == null || !File.Exists(item.ArchivePath)) throw new FileNotFoundException("The archived original is unavailable.");
                // Waits up to about two minutes for exclusive access before touching anything.
                WaitUntilReleased(item.FilePath, cancellation.Token);
                FileDoctorResult validation = Analyze(item.ArchivePath, "Restore validation");
                // The archive must decode and report a positive duration, or nothing is changed.
                if (validation.Classification == "CORRUPT" || validation.DurationSeconds <= 0) throw new InvalidOperationException("The archived original did not pass validation and was not restored.");
                // The staging copy sits in the target's folder, so File.Replace works within one
                // volume; the GUID keeps concurrent restores apart.
                string staging = Path.Combine(Path.GetDirectoryName(item.FilePath), "." + Path.GetFileName(item.FilePath) + ".restore." + Guid.NewGuid().ToString("N"));
                File.Copy(item.ArchivePath, staging, false);
                string repairedCopy = Path.Combine(Path.GetDirectoryName(item.ArchivePath), Path.GetFileNameWithoutExtension(item.FilePath) + "_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + "_BEFORE_RESTORE" + Path.GetExtension(item.FilePath));
                // The file being overwritten, usually the repaired one, is kept beside the archive
                // first. Overwrite is false, so a second restore in the same second throws before
                // anything is replaced, and the staging copy is deleted.
                try
                {
                    File.Copy(item.FilePath, repairedCopy, false);
                    // Null backup name: the current file was already saved as repairedCopy, and
                    // the staging file is moved into place.
                    File.Replace(staging, item.FilePath, null, true);
                }
                catch { File.Delete(staging); throw; }
                SafeLog("FILE DOCTOR: Archived original restored - " + Path.GetFileName(item.FilePath));
            });
        }

        /// <summary>
        /// Blocks until an item arrives; each item holds the gate for its whole analysis or repair.
        /// </summary>
        private void Worker()
        {
            foreach (Tuple<string, string> item in queue.GetConsumingEnumerable(cancellation.Token))
            {
                // Tracks whether the wait succeeded, so the finally releases only a slot this item
                // actually took.
                bool lockHeld = false;
                try
                {
                    operationGate.Wait(cancellation.Token);
                    lockHeld = true;
                    SafeStatus("ANALYZING: " + Path.GetFileName(item.Item1));
                    FileDoctorResult result = string.Equals(profileProvider().FileDoctorMode, "AUTO REPAIR", StringComparison.OrdinalIgnoreCase)
                        ? Repair(item.Item1, item.Item2) : Analyze(item.Item1, item.Item2);
                    Publish(result);
                }
                catch (OperationCanceledException) { return; }
                catch (Exception ex)
                {
                    // Analyze and Repair record their own failures in the result, so this catches
                    // the rest, such as a failing profile provider; the loop goes on with the next
                    // item.
                    SafeLog("FILE DOCTOR: Background analysis failed; original preserved - " + ex.Message);
                }
                finally
                {
                    if (lockHeld) operationGate.Release();
                }
            }
        }

        private FileDoctorResult Analyze(string path, string reason)
        {
            FileDoctorResult r = new FileDoctorResult { DateTime = DateTime.Now, FilePath = path, TriggerReason = reason };
            SafeProgress(path, 0);
            // A missing file gives a CORRUPT result without throwing.
            if (!File.Exists(path)) { r.Classification = "CORRUPT"; r.Diagnosis = "File is missing."; r.FinalResult = "UNREPAIRABLE"; return r; }
            try
            {
                FileInfo fi = new FileInfo(path);
                r.FileSize = fi.Length;
                using (TagLib.File tags = TagLib.File.Create(path))
                {
                    r.Artist = tags.Tag.FirstPerformer ?? "";
                    r.Title = tags.Tag.Title ?? "";
                    r.Album = tags.Tag.Album ?? "";
                    r.Year = tags.Tag.Year;
                    // Duration comes from the tag reader's header data, not from the decoded
                    // sample count.
                    if (tags.Properties != null) r.DurationSeconds = tags.Properties.Duration.TotalSeconds;
                }
                float[] buf = new float[8192];
                // sample counts interleaved values across all channels, so positions are in
                // samples times channels.
                long total = 0, sample = 0, firstAudible = -1, lastAudible = -1, currentQuiet = 0, largestQuiet = 0;
                // Turns the dB setting into linear amplitude: -50 dB gives 10^(-2.5), about
                // 0.0032.
                double threshold = Math.Pow(10, profileProvider().FileDoctorSilenceThresholdDb / 20.0);
                using (NAudio.Wave.AudioFileReader reader = new NAudio.Wave.AudioFileReader(path))
                {
                    r.SampleRate = reader.WaveFormat.SampleRate;
                    r.Channels = reader.WaveFormat.Channels;
                    int reportedProgress = -1;
                    while (true)
                    {
                        int read = reader.Read(buf, 0, buf.Length);
                        if (read <= 0) break;
                        total += read;
                        for (int i = 0; i < read; i++, sample++)
                        {
                            bool audible = Math.Abs(buf[i]) >= threshold;
                            // A quiet run counts as internal only when an audible sample closes it
                            // after audio has begun, so leading silence and the final trailing run
                            // never reach largestQuiet.
                            if (audible) { bool seenAudible = firstAudible >= 0; if (!seenAudible) firstAudible = sample; lastAudible = sample; if (seenAudible && currentQuiet > largestQuiet) largestQuiet = currentQuiet; currentQuiet = 0; }
                            else currentQuiet++;
                        }
                        // Held at 99 at most while reading and reported only on steps of two or
                        // more points; 100 is sent once classification is done.
                        int progress = reader.Length <= 0 ? 0 : (int)Math.Min(99L, reader.Position * 100L / reader.Length);
                        if (progress >= reportedProgress + 2) { reportedProgress = progress; SafeProgress(path, progress); }
                    }
                }
                // Samples per second over all channels; the floor of 1 avoids division by zero.
                double rate = Math.Max(1, r.SampleRate * r.Channels);
                // With no audible sample at all, both edges equal the whole tag duration, so the
                // file is EXCESS SILENCE whenever that duration reaches the minimum.
                r.LeadingSilenceSeconds = firstAudible < 0 ? r.DurationSeconds : firstAudible / rate;
                // At 44100 Hz stereo the rate is 88200; with 882000 values read and the last
                // audible at 793799, trailing is (882000-793799-1)/88200 = 1.0 second.
                r.TrailingSilenceSeconds = lastAudible < 0 ? r.DurationSeconds : Math.Max(0, sample - lastAudible - 1) / rate;
                r.LongestInternalSilenceSeconds = largestQuiet / rate;
                List<string> reasons = new List<string>();
                if (r.FileSize <= 0 || total <= 0) reasons.Add("No decodable audio data.");
                if (r.SampleRate < 8000 || r.SampleRate > 192000) reasons.Add("Unusual sample rate.");
                if (r.Channels < 1 || r.Channels > 8) reasons.Add("Unusual channel configuration.");
                if (string.IsNullOrWhiteSpace(r.Artist) || r.Artist.Equals("Unknown Artist", StringComparison.OrdinalIgnoreCase)) reasons.Add("Artist metadata is missing.");
                if (string.IsNullOrWhiteSpace(r.Title) || r.Title.Equals("Unknown Title", StringComparison.OrdinalIgnoreCase)) reasons.Add("Title metadata is missing.");
                // Minimum seconds is at least 1, so a zero or negative setting cannot flag every
                // file.
                int minimum = Math.Max(1, profileProvider().FileDoctorMinimumSilenceSeconds);
                if (r.LeadingSilenceSeconds >= minimum) reasons.Add("Excessive leading silence: " + r.LeadingSilenceSeconds.ToString("0.0") + " seconds.");
                if (r.TrailingSilenceSeconds >= minimum) reasons.Add("Excessive trailing silence: " + r.TrailingSilenceSeconds.ToString("0.0") + " seconds.");
                if (r.LongestInternalSilenceSeconds >= minimum) reasons.Add("Suspicious internal silence reported (never auto-trimmed): " + r.LongestInternalSilenceSeconds.ToString("0.0") + " seconds.");
                // Edge silence takes precedence; internal silence, odd formats and missing tags
                // only make a file SUSPICIOUS.
                r.Classification = r.LeadingSilenceSeconds >= minimum || r.TrailingSilenceSeconds >= minimum
                    ? "EXCESS SILENCE" : (reasons.Count == 0 ? "HEALTHY" : "SUSPICIOUS");
                r.Diagnosis = reasons.Count == 0 ? "File opened and decoded completely." : string.Join(" ", reasons);
                r.Validation = "Complete decode succeeded";
                r.FinalResult = r.Classification;
                SafeProgress(path, 100);
            }
            catch (Exception ex) { r.Classification = "CORRUPT"; r.Diagnosis = ex.Message; r.Validation = "Decode failed"; r.FinalResult = "UNREPAIRABLE"; }
            return r;
        }

        private FileDoctorResult Repair(string path, string reason)
        {
            FileDoctorResult r = Analyze(path, reason);
            // SUSPICIOUS and CORRUPT results go on too; when neither edge passes the minimum,
            // start is 0 and end is the full duration, so the whole file is re-encoded.
            if (r.Classification == "HEALTHY") { r.FinalResult = "HEALTHY - no repair needed"; return r; }
            // Looked up before the extension check; a null result falls back to the bundled
            // encoder below.
            string ffmpeg = FindTool("ffmpeg.exe");
            if (!string.Equals(Path.GetExtension(path), ".mp3", StringComparison.OrdinalIgnoreCase))
            { r.RepairAction = "Not attempted"; r.FinalResult = "UNREPAIRABLE - automatic rebuild is limited to MP3 files"; return r; }
            string extension = Path.GetExtension(path);
            // Hidden-style name in the same folder as the file, keeping its extension so the
            // encoder writes MP3 output and File.Replace stays within one volume.
            string staging = Path.Combine(Path.GetDirectoryName(path), "." + Path.GetFileNameWithoutExtension(path) + ".filedoctor." + Guid.NewGuid().ToString("N") + extension);
            try
            {
                // Bitrate is clamped to 64 to 320 kbps.
                int bitrate = Math.Max(64, Math.Min(320, profileProvider().FileDoctorRepairBitrate));
                int minimum = Math.Max(1, profileProvider().FileDoctorMinimumSilenceSeconds);
                double before = Math.Max(0.0, (double)profileProvider().FileDoctorPreserveBeforeSeconds);
                double after = Math.Max(0.0, (double)profileProvider().FileDoctorPreserveAfterSeconds);
                // With 5.0 s leading silence, 0.5 s kept before and a 2 s minimum, start is 4.5;
                // with 200 s duration, 10 s trailing and 1 s kept after, end is 191, so 186.5 s
                // remain.
                double start = r.LeadingSilenceSeconds >= minimum ? Math.Max(0.0, r.LeadingSilenceSeconds - before) : 0.0;
                double end = r.TrailingSilenceSeconds >= minimum ? Math.Min(r.DurationSeconds, r.DurationSeconds - r.TrailingSilenceSeconds + after) : r.DurationSeconds;
                // Also stops results whose durations are zero, such as files the tag reader could
                // not open.
                if (end <= start + 0.1) throw new InvalidOperationException("The detected audible section is too short to trim safely.");
                SafeStatus("REBUILDING: " + Path.GetFileName(path));
                if (ffmpeg != null)
                {
                    // Invariant culture so ffmpeg always gets a dot as the decimal separator.
                    string ss = start.ToString("0.000", CultureInfo.InvariantCulture);
                    string length = (end - start).ToString("0.000", CultureInfo.InvariantCulture);
                    // -ss before -i seeks the input, -map_metadata 0 copies tags from it, and -vn
                    // drops video streams such as embedded cover art.
                    ProcessStartInfo psi = new ProcessStartInfo(ffmpeg, "-v error -y -ss " + ss + " -i \"" + path + "\" -t " + length + " -map_metadata 0 -vn -codec:a libmp3lame -b:a " + bitrate + "k \"" + staging + "\"") { UseShellExecute = false, CreateNoWindow = true, RedirectStandardError = true };
                    using (Process proc = Process.Start(psi))
                    {
                        // Stderr is read to its end before WaitForExit, so a full pipe cannot
                        // stall ffmpeg while this thread waits.
                        string err = proc.StandardError.ReadToEnd(); proc.WaitForExit();
                        if (proc.ExitCode != 0 || !File.Exists(staging)) throw new InvalidOperationException("Audio rebuild failed. " + err);
                    }
                }
                else RebuildMp3WithBundledEncoder(path, staging, bitrate, start, end);
                SafeStatus("VALIDATING REPAIR: " + Path.GetFileName(path));
                FileDoctorResult validation = Analyze(staging, "Repair validation");
                // The rebuilt file must decode, last longer than zero, and no longer carry edge
                // silence at or above the minimum.
                if (validation.Classification == "CORRUPT" || validation.DurationSeconds <= 0) throw new InvalidOperationException("Replacement did not pass complete decode validation.");
                if (validation.LeadingSilenceSeconds >= minimum || validation.TrailingSilenceSeconds >= minimum)
                    throw new InvalidOperationException("Repair incomplete - excessive edge silence remains after validation.");
                // Exclusive access must be free before the original is archived and replaced.
                WaitUntilReleased(path, cancellation.Token);
                // Archiving comes first; if it throws, the catch below removes the staging file
                // and the original is untouched.
                string archive = ArchiveOriginal(path);
                File.Replace(staging, path, null, true);
                r.Classification = "REPAIRED";
                r.RepairAction = "Leading/trailing silence trimmed with safety margins; audio rebuilt at " + bitrate + " kbps; original archived at " + archive;
                r.ArchivePath = archive;
                r.Validation = "Replacement opened and decoded completely";
                r.FinalResult = "REPAIRED";
                // The result now reports the repaired file's measurements instead of the
                // original's.
                r.DurationSeconds = validation.DurationSeconds;
                r.LeadingSilenceSeconds = validation.LeadingSilenceSeconds;
                r.TrailingSilenceSeconds = validation.TrailingSilenceSeconds;
                r.LongestInternalSilenceSeconds = validation.LongestInternalSilenceSeconds;
                r.Diagnosis = "Validated edge-silence repair. Leading silence: " + validation.LeadingSilenceSeconds.ToString("0.00") + " seconds. Trailing silence: " + validation.TrailingSilenceSeconds.ToString("0.00") + " seconds.";
                SafeLog("FILE DOCTOR: Repair validated; repaired file returned to service - " + Path.GetFileName(path));
                // Retention runs only after a successful repair and logs its own failures.
                ApplyArchiveRetention();
            }
            catch (Exception ex)
            {
                // The staging file is removed on any failure; the original path was replaced only
                // if the swap itself succeeded.
                r.RepairAction = "Repair failed"; r.Validation = ex.Message; r.FinalResult = "UNREPAIRABLE - original preserved";
                SafeLog("FILE DOCTOR: Repair failed; original preserved - " + Path.GetFileName(path) + " - " + ex.Message);
                try { if (File.Exists(staging)) File.Delete(staging); }
                catch { }
            }
            return r;
        }

        private static void RebuildMp3WithBundledEncoder(string source, string destination, int bitrate, double trimStartSeconds, double trimEndSeconds)
        {
            // Preserve embedded metadata/artwork with TagLib around the managed MP3 encoder.
            string performer = "", title = "", album = ""; uint year = 0; TagLib.IPicture[] pictures = null;
            // Tag read failures are ignored; the audio is still rebuilt, with empty tags.
            try { using (TagLib.File tags = TagLib.File.Create(source)) { performer = tags.Tag.FirstPerformer; title = tags.Tag.Title; album = tags.Tag.Album; year = tags.Tag.Year; pictures = tags.Tag.Pictures; } } catch { }
            using (NAudio.Wave.AudioFileReader reader = new NAudio.Wave.AudioFileReader(source))
            {
                // Seeks to the trim start before any audio is read.
                reader.CurrentTime = TimeSpan.FromSeconds(Math.Max(0.0, trimStartSeconds));
                // Number of interleaved float values to keep: 1.5 s at 44100 Hz stereo is 132300.
                long limit = (long)Math.Ceiling(Math.Max(0.0, trimEndSeconds - trimStartSeconds) * reader.WaveFormat.SampleRate * reader.WaveFormat.Channels);
                NAudio.Wave.IWaveProvider source16 = new NAudio.Wave.SampleProviders.SampleToWaveProvider16(reader);
                using (NAudio.Lame.LameMP3FileWriter writer = new NAudio.Lame.LameMP3FileWriter(destination, source16.WaveFormat, bitrate, null))
                {
                    // The 16-bit wrapper yields two bytes per value, so 132300 values mean 264600
                    // bytes.
                    byte[] buffer = new byte[32768]; long remaining = limit * 2L; int count;
                    // Each read asks for no more than what remains, so the output stops at the
                    // trim end.
                    while (remaining > 0 && (count = source16.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining))) > 0) { writer.Write(buffer, 0, count); remaining -= count; }
                }
            }
            try
            {
                using (TagLib.File outFile = TagLib.File.Create(destination))
                {
                    // A blank performer is written as an empty performer list.
                    outFile.Tag.Performers = string.IsNullOrWhiteSpace(performer) ? new string[0] : new string[] { performer };
                    outFile.Tag.Title = title; outFile.Tag.Album = album; outFile.Tag.Year = year;
                    if (pictures != null) outFile.Tag.Pictures = pictures;
                    outFile.Save();
                }
            }
            catch { }
        }

        /// <summary>
        /// Copies the original into a per-day folder under the configured archive root, defaulting
        /// to the data folder; the name carries the _ORIGINAL marker that retention searches for.
        /// </summary>
        private string ArchiveOriginal(string path)
        {
            string root = profileProvider().FileDoctorArchiveFolder;
            if (string.IsNullOrWhiteSpace(root)) root = Path.Combine(AppEdition.DataFolder, "File Doctor Archive");
            string day = Path.Combine(root, DateTime.Now.ToString("yyyy-MM-dd"));
            Directory.CreateDirectory(day);
            // Overwrite is false, so a second archive of the same file within one second throws,
            // and Repair keeps the original.
            string dest = Path.Combine(day, Path.GetFileNameWithoutExtension(path) + "_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + "_ORIGINAL" + Path.GetExtension(path));
            // A copy keeps the original's write time; the archive is dated by when it was made, so
            // retention ages it from today.
            File.Copy(path, dest, false); File.SetLastWriteTimeUtc(dest, DateTime.UtcNow); SafeLog("FILE DOCTOR: Original archived - " + dest); return dest;
        }
        private void ApplyArchiveRetention()
        {
            try
            {
                // A blank policy means KEEP FOREVER, which deletes nothing; an unknown policy also
                // returns below without deleting.
                AppProfile p = profileProvider(); string policy = string.IsNullOrWhiteSpace(p.FileDoctorArchiveRetention) ? "KEEP FOREVER" : p.FileDoctorArchiveRetention; if (string.Equals(policy, "KEEP FOREVER", StringComparison.OrdinalIgnoreCase)) return;
                string root = p.FileDoctorArchiveFolder; if (string.IsNullOrWhiteSpace(root)) root = Path.Combine(AppEdition.DataFolder, "File Doctor Archive"); if (!Directory.Exists(root)) return;
                int retentionValue = Math.Max(1, p.FileDoctorArchiveRetentionValue);
                // Any file whose name contains _ORIGINAL anywhere under the root, newest first by
                // write time, so Skip keeps the most recent ones.
                List<FileInfo> archived = Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).Where(x => Path.GetFileNameWithoutExtension(x).IndexOf("_ORIGINAL", StringComparison.OrdinalIgnoreCase) >= 0).Select(x => new FileInfo(x)).OrderByDescending(x => x.LastWriteTimeUtc).ToList();
                IEnumerable<FileInfo> expired;
                if (string.Equals(policy, "KEEP FOR DAYS", StringComparison.OrdinalIgnoreCase)) expired = archived.Where(x => x.LastWriteTimeUtc < DateTime.UtcNow.AddDays(-retentionValue));
                else if (string.Equals(policy, "KEEP LAST ORIGINAL FILES", StringComparison.OrdinalIgnoreCase)) expired = archived.Skip(retentionValue);
                else return;
                int removed = 0;
                // The list is materialized before deleting; one failed delete is logged and the
                // others still go ahead.
                foreach (FileInfo old in expired.ToList()) { try { old.Delete(); removed++; } catch (Exception deleteEx) { SafeLog("FILE DOCTOR ARCHIVE RETENTION WARNING: Unable to remove " + old.FullName + " - " + deleteEx.Message); } }
                if (removed > 0) SafeLog("FILE DOCTOR ARCHIVE RETENTION: Removed " + removed + " expired archived original file(s). Working repaired files were not affected.");
            }
            catch (Exception ex) { SafeLog("FILE DOCTOR ARCHIVE RETENTION WARNING: " + ex.Message); }
        }
        /// <summary>
        /// Looks in Tools\FFmpeg under the base directory, then in the base directory itself;
        /// returns null when neither holds the file.
        /// </summary>
        private string FindTool(string name)
        {
            return new[] {
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tools", "FFmpeg", name),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name)
            }.FirstOrDefault(File.Exists);
        }
        private static void WaitUntilReleased(string path, CancellationToken token)
        {
            // Tries an exclusive open up to 120 times, one second apart; only IOException retries,
            // so other errors such as access denial propagate at once, and cancellation is checked
            // before each try.
            for (int i = 0; i < 120; i++) { token.ThrowIfCancellationRequested(); try { using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) return; } catch (IOException) { Thread.Sleep(1000); } }
            throw new IOException("File remained in use; repair deferred.");
        }
        private void Publish(FileDoctorResult result)
        {
            // Adding and saving share the lock, so history writes never interleave; events are
            // raised outside it.
            lock (historySync) { history.Add(result); SaveHistory(); }
            SafeLog("FILE DOCTOR: " + result.Classification + " - " + Path.GetFileName(result.FilePath) + " - " + result.Diagnosis);
            SafeStatus("COMPLETED: " + Path.GetFileName(result.FilePath) + " - " + result.FinalResult);
            // A subscriber's exception is swallowed so a failing handler cannot undo a finished
            // result.
            try { var handler = ResultCompleted; if (handler != null) handler(result); } catch { }
        }
        private void LoadHistory()
        {
            try
            {
                // No file leaves the empty list; unreadable XML falls back to an empty list in the
                // catch.
                if (File.Exists(historyPath)) using (FileStream fs = File.OpenRead(historyPath)) history = (List<FileDoctorResult>)new XmlSerializer(typeof(List<FileDoctorResult>)).Deserialize(fs);
            }
            catch { history = new List<FileDoctorResult>(); }
        }
        private void SaveHistory()
        {
            // Writes a temporary file and then replaces or moves it into place, so a failed write
            // leaves the previous history intact.
            try { Directory.CreateDirectory(Path.GetDirectoryName(historyPath)); string temp = historyPath + ".tmp"; using (FileStream fs = File.Create(temp)) new XmlSerializer(typeof(List<FileDoctorResult>)).Serialize(fs, history); if (File.Exists(historyPath)) File.Replace(temp, historyPath, null); else File.Move(temp, historyPath); }
            catch (Exception ex) { SafeLog("FILE DOCTOR: History save warning - " + ex.Message); }
        }
        /// <summary>
        /// The wrappers swallow handler exceptions, so logging or UI code can never fail an
        /// analysis or repair.
        /// </summary>
        private void SafeLog(string message) { try { if (log != null) log(message); } catch { } }
        private void SafeStatus(string message) { try { var handler = StatusChanged; if (handler != null) handler(message); } catch { } }
        /// <summary>
        /// Sends only the file name and clamps the percentage to 0 to 100.
        /// </summary>
        private void SafeProgress(string path, int percent) { try { var handler = ProgressChanged; if (handler != null) handler(Path.GetFileName(path), Math.Max(0, Math.Min(100, percent))); } catch { } }
        /// <summary>
        /// Further Queue calls throw after CompleteAdding; cancelling ends the worker's wait and
        /// any pending gate or file-release waits.
        /// </summary>
        public void Dispose() { queue.CompleteAdding(); cancellation.Cancel(); queue.Dispose(); cancellation.Dispose(); }
    }
}
