/*
 * Regression tests for edge cases across several features: the voice-track recorder and capture
 * meters given the minimum 16-bit sample, schedule rundown printing, startup queue recovery, the
 * File Doctor history grid and archive retention, the schedule dialog's refused save, and the
 * header grip drawing. Several tests reach private fields and handlers through reflection and the
 * Get, Pump, Find and Wav helpers imported from MainWindowTests. UI tests install a
 * WindowsFormsSynchronizationContext before they create controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using TestSupport;
using Xunit;
using static NorreZo.Tests.MainWindowTests;

namespace NorreZo.Tests
{
    public class FaultTests : UiTest
    {
        /// <summary>
        /// Lets reflection find both public and non-public instance members, as the private
        /// handlers and fields below require.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        // A loud take holding the sample -32768 is kept, its meter at full scale.
        [Fact]
        public void VoiceTakeWithMinimumSampleIsKept()
        {
            TestHome.Fresh();
            // Clears the stub-microphone variable so that this test does not run with it set.
            Environment.SetEnvironmentVariable("NORREZO_STUB_MIC", null);
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var profile = new AppProfile { VoiceTrackFolder = TestHome.Temp() };
            using (var form = new Form())
            {
                var vt = new VoiceTrackControl(() => profile, () => { }, _ => { }, () => null, (a, b, c, d) => { }, _ => { }, () => { });
                form.Controls.Add(vt);
                form.Show();
                // Pump waits on the private ready flag before the record button is clicked.
                Pump(() => (bool)Get(vt, "browserRecorderReady"));
                ((Button)Get(vt, "recordButton")).PerformClick();
                Pump(() => (bool)Get(vt, "browserRecording"));
                // The event args have no public constructor, so one is built by reflection. The
                // base64 payload holds three little-endian 16-bit samples: -32768, 32767 and 0.
                var loud = (CoreWebView2WebMessageReceivedEventArgs)Activator.CreateInstance(typeof(CoreWebView2WebMessageReceivedEventArgs), Any, null,
                    new object[] { "{\"type\":\"audio\",\"data\":\"" + Convert.ToBase64String(new byte[] { 0, 0x80, 0xFF, 0x7F, 0, 0 }) + "\"}" }, null);
                // Calls the private message handler directly, as the browser recorder would.
                vt.GetType().GetMethod("BrowserRecorderMessage", Any).Invoke(vt, new object[] { null, loud });
                // The minimum sample must drive the meter to 100, not overflow it.
                Assert.Equal(100, ((ProgressBar)Get(vt, "inputLevel")).Value);
                ((Button)Get(vt, "stopRecordButton")).PerformClick();
                Pump(() => !(bool)Get(vt, "browserRecording"));
                // The take is kept: stopping leaves a draft file on disk.
                Assert.True(File.Exists((string)Get(vt, "draftPath")));
            }
        }

        // A 16-bit WASAPI buffer holding -32768 reports a full-scale level instead of throwing.
        [Fact]
        public void CaptureBufferWithMinimumSampleReportsFullLevel()
        {
            TestHome.Fresh();
            Environment.SetEnvironmentVariable("NORREZO_STUB_MIC", null);
            var levels = new List<int>();
            using (var session = new VoiceTrackAudioSession(_ => { }))
            {
                session.LevelChanged += levels.Add;
                // Single requires exactly one active capture device on the test machine.
                string id = new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active).Single().ID;
                session.StartRecording(id, Path.Combine(TestHome.Temp(), "take.mp3"), 192);
                var capture = (WasapiCapture)typeof(VoiceTrackAudioSession).GetField("capture", Any).GetValue(session);
                // Forces a 16-bit mono format so the 4-byte buffer reads as two samples, 0 and
                // -32768.
                capture.WaveFormat = new WaveFormat(48000, 16, 1);
                typeof(VoiceTrackAudioSession).GetMethod("CaptureData", Any).Invoke(session, new object[] { capture, new WaveInEventArgs(new byte[] { 0, 0, 0, 0x80 }, 4) });
                // The last reported level, from that buffer, must be full scale.
                Assert.Equal(100, levels.Last());
            }
        }

        // A repeat that first falls inside its page's window is printed.
        [Fact]
        public void RepeatingEventPrintedWhenItsRepeatsMeetThePage()
        {
            DateTime day = new DateTime(2026, 3, 2);
            // The page window runs from 365 to 370 minutes into the day, that is 06:05 to 06:10.
            var page = new EventPage { Name = "Drive", Windows = { new EventPageWindow { Start = day.AddMinutes(365), End = day.AddMinutes(370) } } };
            // The event repeats every 15 minutes from 06:07. Only its time of day is expected to
            // matter, since the line is expected on the tested day.
            var ev = new ScheduleEvent { Name = "Promo", Page = "Drive", StartTime = new DateTime(2000, 1, 1, 6, 7, 0), RepeatMinutes = 15 };
            var line = ScheduleRundown.ForDay(new[] { ev }, new[] { page }, day, true).Single();
            // The first occurrence, 06:07 (367 minutes), falls inside the window. Single shows
            // that it is the only line printed.
            Assert.Equal(day.AddMinutes(367), line.Time);
            Assert.Equal("Drive", line.Page);
        }

        // Waiting items with equal queue times keep their trigger order after the earlier one.
        [Fact]
        public void RecoveryKeepsOrderOfEqualQueueTimes()
        {
            DateTime now = new DateTime(2026, 3, 2, 10, 5, 0);
            // Builds a scheduled track queued m minutes before now.
            Func<string, int, Track> s = (n, m) => new Track { FilePath = n, IsScheduled = true, QueuedAt = now.AddMinutes(-m) };
            var tracks = new List<Track> { new Track { FilePath = "song" }, s("first", 5), s("second", 5), s("earlier", 15), new Track { FilePath = "next" } };
            // Recovery starts with "song" current at index 0.
            var r = StartupScheduleRecovery.Recover(tracks, 0, "song", -1, null, now, false);
            // "earlier" was queued 15 minutes ago and comes first. "first" and "second" share a
            // queue time of 5 minutes ago and keep the order they were triggered in.
            Assert.Equal(new[] { "earlier", "first", "second" }, r.Waiting.Select(t => t.FilePath));
            // The list is reordered in place: the waiting items follow the current song, and
            // "next" stays last.
            Assert.Equal(new[] { "song", "earlier", "first", "second", "next" }, tracks.Select(t => t.FilePath));
        }

        // The File Doctor history grid shows a row per result.
        [Fact]
        public void FileDoctorHistoryGridShowsResults()
        {
            TestHome.Fresh();
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var profile = new AppProfile();
            using (var service = new FileDoctorService(_ => { }, () => profile))
            using (var form = new Form())
            {
                string wav = Wav(Path.Combine(TestHome.Temp(), "a.wav"), 0.5);
                // Two analyses of the same file give two history results.
                service.AnalyzeAsync(wav, "test").Wait();
                service.AnalyzeAsync(wav, "test").Wait();
                var doctor = new FileDoctorControl(service, () => profile, () => { });
                form.Controls.Add(doctor);
                form.Show();
                // Lets the new control run its pending UI work before the grid is read.
                Application.DoEvents();
                var grid = (DataGridView)Get(doctor, "results");
                Assert.Equal(2, grid.Rows.Count);
                // The first row holds the analyzed file's path.
                Assert.Equal(wav, grid.Rows[0].Cells["FilePath"].Value);
            }
        }

        // The archive of a track last written years ago survives KEEP FOR DAYS.
        [Fact]
        public void FreshArchiveOfOldTrackSurvivesRetention()
        {
            TestHome.Fresh();
            string dir = TestHome.Temp(), mp3 = Path.Combine(dir, "old.mp3");
            VoiceTrackAudioSession.EncodeStereoMp3(Wav(Path.Combine(dir, "old.wav"), 1), mp3, 128);
            // Sets the source file's write time far more than 30 days in the past.
            File.SetLastWriteTime(mp3, new DateTime(2015, 6, 1));
            var profile = new AppProfile { FileDoctorArchiveFolder = TestHome.Temp(), FileDoctorArchiveRetention = "KEEP FOR DAYS", FileDoctorArchiveRetentionValue = 30 };
            using (var service = new FileDoctorService(_ => { }, () => profile))
            {
                FileDoctorResult r = service.RepairAsync(mp3, "test").Result;
                Assert.Equal("REPAIRED", r.FinalResult);
                // The archive written by the repair must still exist after retention applies, even
                // though the source's timestamp is older than the 30-day limit.
                Assert.True(File.Exists(r.ArchivePath));
            }
        }

        // Save with an empty name shows its message and leaves the dialog open with what was typed; a name then saves and closes it.
        [Fact]
        public void ScheduleDialogStaysOpenWhenSaveRefuses()
        {
            string audio = Path.Combine(TestHome.Temp(), "news.mp3");
            // The audio file only needs to exist. Its content is irrelevant.
            File.WriteAllText(audio, "x");
            var ev = new ScheduleEvent();
            bool openAfterRefusal = false;
            using (var dialog = new ModernScheduleDialog(ev, new string[0], new string[0]))
            {
                TextBox name = (TextBox)Get(dialog, "name"), file = (TextBox)Get(dialog, "file");
                Button save = Find(dialog, "Save");
                // ModalDialog.Show runs each action in turn while the dialog is modal and returns
                // the message texts shown. The first click has a file but no name, and the second
                // supplies the name.
                var messages = ModalDialog.Show(dialog, () => { file.Text = audio; save.PerformClick(); },
                    () => { openAfterRefusal = dialog.Visible && file.Text == audio; name.Text = "News"; save.PerformClick(); });
                // Exactly one message appears, from the refused save.
                Assert.Equal(new[] { "Enter a task name." }, messages);
                Assert.True(openAfterRefusal);
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
            // Only the accepted save writes the name and file back into the event.
            Assert.Equal(new[] { "News", audio }, new[] { ev.Name, ev.FilePath });
        }

        // A header grip of the default 40 pixels draws seven rows of dots.
        [Fact]
        public void HeaderGripDrawsSevenRows()
        {
            using (var grip = new HeaderGrip())
            using (var bitmap = new Bitmap(grip.Width, grip.Height))
            {
                grip.DrawToBitmap(bitmap, new Rectangle(0, 0, grip.Width, grip.Height));
                // A row counts as part of a dot when the pixel at x=1 differs from the one at x=0.
                Func<int, bool> dot = y => bitmap.GetPixel(1, y) != bitmap.GetPixel(0, y);
                // Counts each row where a dot starts, that is a dot row whose previous row is not
                // a dot. The default 40-pixel height must give 7 starts.
                Assert.Equal(7, Enumerable.Range(1, grip.Height - 1).Count(y => dot(y) && !dot(y - 1)));
            }
        }
    }
}
