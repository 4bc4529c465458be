/*
 * Drives the main window as a user would. Open writes a seed profile to profile.xml in a fresh
 * home, sets the licence edition and a Windows Forms synchronization context, then shows a
 * MainForm. Tests act through public members, buttons found by their text and private fields read
 * by reflection, and wait on background work with Pump, which processes messages until a condition
 * holds. Saved re-reads profile.xml, so checks see what reached disk. UiTest restores the context
 * and licence that Open replaces, and audio steps set the stub speaker or microphone variables
 * only inside try/finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using BrabeRixLicensing;
using NAudio.Wave;
using TestSupport;
using Xunit;

namespace NorreZo.Tests
{
    // Restores the thread's SynchronizationContext and the licence, which the window tests replace, after each test.
    public abstract class UiTest : IDisposable
    {
        /// <summary>
        /// Captured when xUnit constructs the test instance, before any test body changes them;
        /// Dispose, which xUnit calls after each test, puts both back.
        /// </summary>
        readonly SynchronizationContext before = SynchronizationContext.Current;
        readonly LicenseInfo licence = LicenseGate.Current;
        public void Dispose() { SynchronizationContext.SetSynchronizationContext(before); LicenseGate.Current = licence; }
    }

    public class MainWindowTests : UiTest
    {
        /// <summary>
        /// Writes a mono 16-bit 440 Hz sine at half amplitude; 0.3 s at 44100 Hz is 13230 samples.
        /// </summary>
        internal static string Wav(string path, double seconds, int rate = 44100)
        {
            using (var w = new WaveFileWriter(path, new WaveFormat(rate, 16, 1)))
                for (int i = 0; i < seconds * rate; i++) w.WriteSample(0.5f * (float)Math.Sin(i * 2 * Math.PI * 440 / rate));
            return path;
        }

        /// <summary>
        /// Reads a field by name whatever its visibility. A wrong name makes GetField return null,
        /// and the call then throws.
        /// </summary>
        internal static object Get(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        /// <summary>
        /// Polls every 10 ms while processing queued messages, so continuations posted to the
        /// window's context can run. Once the deadline passes (15 s by default), the final assert
        /// fails with "timed out".
        /// </summary>
        internal static void Pump(Func<bool> until, int ms = 15000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!until() && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
            Assert.True(until(), "timed out");
        }

        // A fresh home whose profile.xml holds the given profile, and the main window over it, shown, under the test's own licence.
        static MainForm Open(AppProfile seed, LicenseEdition edition = LicenseEdition.Pro)
        {
            TestHome.Fresh();
            LicenseGate.Current = new LicenseInfo { Edition = edition };
            // Installs a Windows Forms context, so awaits inside the window resume on this thread
            // when messages are pumped.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // File.Create does not create missing folders, so the data folder must exist first.
            Directory.CreateDirectory(AppEdition.DataFolder);
            using (var fs = File.Create(MainForm.ProfilePath)) new XmlSerializer(typeof(AppProfile)).Serialize(fs, seed);
            var form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Deserializes profile.xml afresh, so assertions see the saved file, not the window's
        /// objects.
        /// </summary>
        static AppProfile Saved() { using (var fs = File.OpenRead(MainForm.ProfilePath)) return (AppProfile)new XmlSerializer(typeof(AppProfile)).Deserialize(fs); }

        static Track T(string name) => new Track { FilePath = "/music/" + name + ".mp3", Title = name, Artist = "A" };

        // The profile is read from profile.xml, every screen has its tab, the guide is shown; a moved row (the playlist viewer) is written back.
        [Fact]
        public void MainWindowReadsProfileShowsEveryTabAndSaves()
        {
            using (MainForm form = Open(new AppProfile { Playlist = { T("one"), T("two") }, FileDoctorRepairBitrate = 256 }))
            {
                Assert.Equal(new[] { "one", "two" }, form.Playlist.Select(t => t.Title));
                Assert.Equal(2, form.PlaylistGrid.Rows.Count);
                Assert.Equal(256, form.Profile.FileDoctorRepairBitrate);
                // The seven tabs must come in this order, because later tests index them: 2 voice
                // track, 3 music box, 4 file doctor, 5 audio inspector, 6 guide.
                Assert.Equal(new[] { "CONSOLE", "SCHEDULE", "VOICE TRACK", "MUSIC BOX", "FILE DOCTOR", "AUDIO INSPECTOR", "USER GUIDE" },
                    form.Tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
                var guide = (TextBox)form.Tabs.TabPages[6].Controls[0];
                Assert.True(guide.ReadOnly);
                Assert.Equal(UserGuideText.Value, guide.Text);
                Assert.IsType<MusicBoxControl>(form.Tabs.TabPages[3].Controls[0]);
                Assert.IsType<FileDoctorControl>(form.Tabs.TabPages[4].Controls[0]);

                // With two rows, moving 1 to 0 succeeds. A target of 2 or a source of -1 is out of
                // range and returns false.
                Assert.True(form.MoveTrack(1, 0));
                Assert.False(form.MoveTrack(0, 2));
                Assert.False(form.MoveTrack(-1, 0));
                Assert.Equal(new[] { "two", "one" }, Saved().Playlist.Select(t => t.Title));
            }
        }

        // In Light the Pro tabs hold the upgrade note, PRELISTEN plays nothing, a sixth new event is refused
        // while an edit is saved; a Pro licence shows the screens at the next tab change.
        [Fact]
        public void LightLicenceKeepsProScreensBehindNote()
        {
            var seed = new AppProfile { Playlist = { T("one") } };
            // Five events reach the Light limit before the window opens.
            for (int i = 0; i < 5; i++) seed.Schedule.Add(new ScheduleEvent { Name = "E" + i, Hours = i.ToString() });
            string speaker = TestHome.Temp();
            using (MainForm form = Open(seed, LicenseEdition.Light))
            {
                // Tabs 2 to 5 are the four Pro screens. Each must hold a single note panel with
                // its text first and the upgrade button second.
                foreach (TabPage page in form.Tabs.TabPages.Cast<TabPage>().Skip(2).Take(4))
                {
                    Control note = page.Controls.Cast<Control>().Single();
                    Assert.Equal(page.Text + " is a BrabeRix Pro feature. A Pro or Station license turns it on.", note.Controls[0].Text);
                    Assert.Equal("LICENSE / UPGRADE", note.Controls[1].Text);
                }
                // With this variable set, prelistening leaves files in the folder (the playlist
                // test waits for them), so an empty folder here means nothing was played.
                Environment.SetEnvironmentVariable("NORREZO_STUB_SPEAKER", speaker);
                try
                {
                    Assert.StartsWith("PRELISTEN is a BrabeRix Pro feature.", ModalDialog.Messages(() => Bar(form, 0, "PRELISTEN").PerformClick()).Single());
                    // Gives any playback that did start 300 ms and a message pump to reach the
                    // folder.
                    Thread.Sleep(300);
                    Application.DoEvents();
                    Assert.Empty(Directory.GetFiles(speaker));
                }
                finally { Environment.SetEnvironmentVariable("NORREZO_STUB_SPEAKER", null); }

                bool saved = true;
                // The lambda assigns saved, so the refused sixth add leaves it false.
                Assert.StartsWith("BrabeRix Light allows five scheduled events.", ModalDialog.Messages(() => saved = form.SaveEvent(null, new ScheduleEvent { Name = "Sixth", Hours = "9" })).Single());
                Assert.False(saved);
                // Replacing an existing event at the limit is accepted and written in place of the
                // first one.
                Assert.True(form.SaveEvent(form.Profile.Schedule[0], new ScheduleEvent { Name = "Edited", Hours = "0" }));
                Assert.Equal(new[] { "Edited", "E1", "E2", "E3", "E4" }, Saved().Schedule.Select(e => e.Name));

                // Station rights show at a tab change: selecting tab 3 swaps the note for the real
                // control, and tab 2 then holds the window's VoiceTrack instance.
                LicenseGate.Current = new LicenseInfo { Edition = LicenseEdition.Station };
                form.Tabs.SelectedIndex = 3;
                Assert.IsType<MusicBoxControl>(form.Tabs.TabPages[3].Controls.Cast<Control>().Single());
                Assert.Same(form.VoiceTrack, form.Tabs.TabPages[2].Controls[0]);
            }
        }

        // An .m3u becomes the playlist (names and lengths from #EXTINF, paths beside the list) and is saved; a row prelistens.
        [Fact]
        public void LoadPlaylistFillsGridAndPrelistens()
        {
            using (MainForm form = Open(new AppProfile { Playlist = { T("old") } }))
            {
                string dir = TestHome.Temp(), speaker = TestHome.Temp();
                Wav(Path.Combine(dir, "a.wav"), 0.3);
                string m3u = Path.Combine(dir, "show.m3u");
                // One entry has #EXTINF (185 s, "artist - title"); the other is a bare relative
                // path into a subfolder that need not exist.
                File.WriteAllLines(m3u, new[] { "#EXTM3U", "#EXTINF:185,Kim - First", "a.wav", "sub/Lee - Second.mp3" });
                form.LoadPlaylist(m3u);
                // 185 s shows as 3:05. The bare entry takes its artist from the file name before "
                // - ", keeps the whole name as title and shows 0:00. Both paths resolve against
                // the list's folder.
                Assert.Equal(new[] { "Kim/First/3:05/" + Path.Combine(dir, "a.wav"), "Lee/Lee - Second/0:00/" + Path.Combine(dir, "sub", "Lee - Second.mp3") },
                    form.Playlist.Select(t => t.Artist + "/" + t.Title + "/" + t.Length + "/" + t.FilePath));
                Assert.Equal(2, form.PlaylistGrid.Rows.Count);
                // Loading saves at once, so the first saved title is already the new one.
                Assert.Equal("First", Saved().Playlist[0].Title);

                Environment.SetEnvironmentVariable("NORREZO_STUB_SPEAKER", speaker);
                try
                {
                    form.PlaylistGrid.CurrentCell = form.PlaylistGrid.Rows[0].Cells[0];
                    Bar(form, 0, "PRELISTEN").PerformClick();
                    // Waits until the stub speaker has written output, then stops prelistening.
                    Pump(() => Directory.GetFiles(speaker).Length > 0);
                    Bar(form, 0, "STOP PRELISTEN").PerformClick();
                }
                finally { Environment.SetEnvironmentVariable("NORREZO_STUB_SPEAKER", null); }
            }
        }

        /// <summary>
        /// Looks only in FlowLayoutPanels placed directly on the tab; Single throws unless exactly
        /// one button there has this text.
        /// </summary>
        static Button Bar(MainForm form, int tab, string text) =>
            form.Tabs.TabPages[tab].Controls.OfType<FlowLayoutPanel>().SelectMany(b => b.Controls.OfType<Button>()).Single(b => b.Text == text);

        // A take recorded through the microphone engine becomes a 44.1 kHz stereo MP3 draft; SAVE & INSERT puts it after the selected row.
        [Fact]
        public void VoiceTakeIsSavedAndInsertedAfterOutgoingSong()
        {
            string voice = TestHome.Temp();
            // The 3 s 48 kHz mono source differs in rate and channels from the draft expected
            // below, so the asserts show that conversion happened.
            Environment.SetEnvironmentVariable("NORREZO_STUB_MIC", Wav(Path.Combine(TestHome.Temp(), "mic.wav"), 3, 48000));
            try
            {
                using (MainForm form = Open(new AppProfile { Playlist = { T("one"), T("two"), T("three") }, VoiceTrackFolder = voice }))
                {
                    VoiceTrackControl vt = form.VoiceTrack;
                    // Waits for the recorder-ready flag before recording starts.
                    Pump(() => (bool)Get(vt, "browserRecorderReady"));
                    // Row 1 ("two") is selected before the tab switch and RefreshPlaylistContext,
                    // and the insert below lands after that row.
                    form.PlaylistGrid.CurrentCell = form.PlaylistGrid.Rows[1].Cells[0];
                    form.Tabs.SelectedIndex = 2;
                    vt.RefreshPlaylistContext();
                    ((Button)Get(vt, "recordButton")).PerformClick();
                    Pump(() => (bool)Get(vt, "browserRecording"));
                    // Records about 600 ms; the length check allows 0.3 to 3 s.
                    Thread.Sleep(600);
                    ((Button)Get(vt, "stopRecordButton")).PerformClick();
                    // The wait ends only when recording has stopped and the draft file exists; no
                    // leftover WAV may remain beside it.
                    Pump(() => !(bool)Get(vt, "browserRecording") && File.Exists((string)Get(vt, "draftPath")));
                    string draft = (string)Get(vt, "draftPath");
                    Assert.StartsWith(Path.Combine(voice, "Voice Track Drafts"), draft);
                    Assert.EndsWith(".mp3", draft);
                    using (var mp3 = new AudioFileReader(draft))
                    {
                        Assert.Equal(44100, mp3.WaveFormat.SampleRate);
                        Assert.Equal(2, mp3.WaveFormat.Channels);
                        Assert.InRange(mp3.TotalTime.TotalSeconds, 0.3, 3);
                    }
                    Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(draft), "*.wav"));

                    ((Button)Get(vt, "saveInsertButton")).PerformClick();
                    var saved = Saved().Playlist;
                    // The take lands at index 2, after "two", with a title naming that song,
                    // artist VOICE TRACK, and its file directly in the voice folder rather than
                    // the drafts subfolder.
                    Assert.Equal(new[] { "one", "two", "Voice Track after two", "three" }, saved.Select(t => t.Title));
                    Assert.Equal("VOICE TRACK", saved[2].Artist);
                    Assert.Equal(voice, Path.GetDirectoryName(saved[2].FilePath));
                    Assert.True(File.Exists(saved[2].FilePath));
                    // The window's playlist and the profile's playlist hold the same track object.
                    Assert.Same(form.Playlist[2], form.Profile.Playlist[2]);
                }
            }
            finally { Environment.SetEnvironmentVariable("NORREZO_STUB_MIC", null); }
        }

        // AUDIO INSPECTOR analyses a file through the shared File Doctor and shows the analysis.
        [Fact]
        public void AudioInspectorShowsAnalysis()
        {
            using (MainForm form = Open(new AppProfile()))
            {
                string wav = Wav(Path.Combine(TestHome.Temp(), "take.wav"), 1.5);
                var inspector = (AudioInspectorControl)form.Tabs.TabPages[5].Controls[0];
                // Sets the private selected path directly and invokes the private Analyze, which
                // returns a Task to wait on.
                inspector.GetType().GetField("selectedPath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(inspector, wav);
                var run = (Task)inspector.GetType().GetMethod("Analyze", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(inspector, null);
                Pump(() => run.IsCompleted);
                object view = ((PropertyGrid)Get(inspector, "details")).SelectedObject;
                Func<string, object> p = n => view.GetType().GetProperty(n).GetValue(view);
                Assert.Equal("take.wav", p("Filename"));
                Assert.Equal(44100, p("SampleRate"));
                // 1.5 s shows as 00:00:01, so the duration is truncated, not rounded.
                Assert.Equal("00:00:01", p("Duration"));
                // The WAV carries no tags, so its metadata is incomplete and it is classed
                // suspicious for the missing artist.
                Assert.Equal("INCOMPLETE", p("MetadataCondition"));
                Assert.Equal("SUSPICIOUS", p("Classification"));
                Assert.StartsWith("SUSPICIOUS: Artist metadata is missing.", ((Label)Get(inspector, "status")).Text);
                // The inspector's run is recorded in the window's FileDoctor history.
                Assert.Equal(wav, form.FileDoctor.History.Single().FilePath);
            }
        }

        // The scheduler dialog writes what was entered into the event, which then joins the schedule and profile.xml.
        [Fact]
        public void ScheduleDialogSavesEventIntoSchedule()
        {
            string audio = Path.Combine(TestHome.Temp(), "news.mp3");
            // The chosen file exists on disk but holds text, not audio.
            File.WriteAllText(audio, "x");
            using (MainForm form = Open(new AppProfile()))
            {
                var ev = new ScheduleEvent();
                using (var dialog = new ModernScheduleDialog(ev, new[] { "News" }, new string[0]))
                {
                    // Sets the private controls: a padded name, the file, hour box 9 and minute
                    // 30. The dialog edits ev itself, as the asserts after disposal show.
                    dialog.Show();
                    ((TextBox)Get(dialog, "name")).Text = " News ";
                    ((TextBox)Get(dialog, "file")).Text = audio;
                    ((CheckBox[])Get(dialog, "hourChecks"))[9].Checked = true;
                    ((NumericUpDown)Get(dialog, "minute")).Value = 30;
                    Find(dialog, "Save").PerformClick();
                }
                // The name is trimmed, the single hour becomes "9", and group and action keep
                // their defaults.
                Assert.Equal(new object[] { "News", audio, "9", 30, "General", "Play Audio" }, new object[] { ev.Name, ev.FilePath, ev.Hours, ev.Minute, ev.Group, ev.Action });
                Assert.True(form.SaveEvent(null, ev));
                Assert.Same(ev, form.ScheduleList.Items.Cast<ScheduleEvent>().Single());
                Assert.Equal("News", Saved().Schedule.Single().Name);
            }
        }

        /// <summary>
        /// Depth-first search that checks each child and then its descendants in order, returning
        /// the first button with this text or null.
        /// </summary>
        internal static Button Find(Control c, string text) =>
            c.Controls.Cast<Control>().Select(x => x is Button b && b.Text == text ? b : Find(x, text)).FirstOrDefault(x => x != null);
    }
}
