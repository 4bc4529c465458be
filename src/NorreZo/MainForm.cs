/*
 * Builds the main window and keeps the loaded profile as the one source of state for every tab.
 * The profile is read from XML once in the constructor. The playlist grid is bound to a
 * BindingList that wraps the profile's own track list, so each load, insert or move changes the
 * profile directly and is followed by SaveProfile. Pro screens are built up front but placed in
 * their tabs only while LicenseGate.IsPro holds, which is checked again on every tab change and
 * after the licence dialog. Schedule edits work on an XML copy and reach the profile only through
 * SaveEvent's checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace NorreZo
{
    /// <summary>
    /// The main window, opened once the licence gate lets the program start: one tab for each
    /// screen, all sharing the profile, the playlist and one File Doctor.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Recomputed on each access from AppEdition.DataFolder; load and save both go through it.
        /// </summary>
        internal static string ProfilePath { get { return Path.Combine(AppEdition.DataFolder, "profile.xml"); } }

        internal readonly AppProfile Profile;
        /// <summary>
        /// Wraps Profile.Playlist rather than copying it, so every Insert, RemoveAt or Clear here
        /// also changes the list that SaveProfile writes.
        /// </summary>
        internal readonly BindingList<Track> Playlist;
        internal readonly DataGridView PlaylistGrid = new DataGridView();
        internal readonly ListBox ScheduleList = new ListBox { FormattingEnabled = true };
        internal readonly TabControl Tabs = new TabControl { Dock = DockStyle.Fill };
        internal readonly VoiceTrackControl VoiceTrack;
        internal readonly FileDoctorService FileDoctor;
        readonly ToolStripStatusLabel status = new ToolStripStatusLabel();
        /// <summary>
        /// Maps each Pro tab page to its real screen, kept here even while the tab shows the
        /// upgrade note instead.
        /// </summary>
        readonly Dictionary<TabPage, Control> proScreens = new Dictionary<TabPage, Control>();

        public MainForm()
        {
            // This must run first, because Playlist wraps the list inside the loaded profile.
            Profile = LoadProfile();
            Playlist = new BindingList<Track>(Profile.Playlist);
            Text = LicenseGate.EditionTitle;
            Width = 1200; Height = 800; StartPosition = FormStartPosition.CenterScreen;

            // AutoGenerateColumns is off, so only the three columns below appear, each bound by
            // DataPropertyName to a Track property.
            PlaylistGrid.Dock = DockStyle.Fill; PlaylistGrid.AutoGenerateColumns = false; PlaylistGrid.ReadOnly = true;
            PlaylistGrid.AllowUserToAddRows = false; PlaylistGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect; PlaylistGrid.MultiSelect = false;
            PlaylistGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "TITLE", DataPropertyName = "Title", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
            PlaylistGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "ARTIST", DataPropertyName = "Artist", Width = 220 });
            PlaylistGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "LENGTH", DataPropertyName = "Length", Width = 80 });
            PlaylistGrid.DataSource = Playlist;
            // The STOP PRELISTEN lambda reads VoiceTrack when clicked, not now, so it is safe that
            // the field is assigned only further down.
            AddTab("CONSOLE", PlaylistGrid, Bar(("LOAD PLAYLIST", LoadPlaylist), ("PRELISTEN", Prelisten), ("STOP PRELISTEN", () => VoiceTrack.StopPrelisten())));

            ScheduleList.Dock = DockStyle.Fill;
            AddTab("SCHEDULE", ScheduleList, Bar(("ADD", () => EditEvent(null)), ("EDIT", () => EditEvent(ScheduleList.SelectedItem as ScheduleEvent)), ("HOUR SETS", HourSets)));
            // The list holds ScheduleEvent objects themselves, and this handler builds the text
            // shown for each one: start, name, group and action.
            ScheduleList.Format += (s, e) => { var ev = (ScheduleEvent)e.ListItem; e.Value = ScheduleDisplay.StartText(ev) + "   " + ev.Name + "   " + ev.Group + "   " + ScheduleRules.ActionOf(ev); };
            // Called after the Format handler is attached, so the first fill is already shown in
            // formatted form.
            RefreshSchedule();

            // VoiceTrackContext and InsertTrack tie the voice track screen to the current grid
            // selection and to the shared playlist.
            VoiceTrack = new VoiceTrackControl(() => Profile, SaveProfile, Log, VoiceTrackContext, InsertTrack, recording => { }, ShowPlaylistViewer);
            AddProTab("VOICE TRACK", VoiceTrack);
            AddProTab("MUSIC BOX", new MusicBoxControl(Log) { Dock = DockStyle.Fill });
            // One instance is shared by the File Doctor and Audio Inspector screens and is
            // disposed when the form closes.
            FileDoctor = new FileDoctorService(Log, () => Profile);
            var doctor = new FileDoctorControl(FileDoctor, () => Profile, SaveProfile);
            doctor.ReloadSettings();
            AddProTab("FILE DOCTOR", doctor);
            AddProTab("AUDIO INSPECTOR", new AudioInspectorControl(FileDoctor));
            AddTab("USER GUIDE", new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = true, Dock = DockStyle.Fill, Text = UserGuideText.Value });

            // Tabs is added first so it sits in front and fills the space the bottom-docked status
            // strip leaves.
            Controls.Add(Tabs);
            Controls.Add(new StatusStrip { Items = { status } });
            // Screens that are in a tab are disposed with the form's controls. A Pro screen
            // swapped out for a note has no parent, so it must be disposed here.
            FormClosed += (s, e) => { FileDoctor.Dispose(); foreach (Control screen in proScreens.Values) if (screen.Parent == null) screen.Dispose(); };
            // Re-reads the edition on every tab change, so a licence change shows up without a
            // restart.
            Tabs.Selected += (s, e) => ShowProScreens();
        }

        /// <summary>
        /// A legacy encoder slot is kept only when it was configured: its server differs from a
        /// fresh encoder's, or it has a password.
        /// </summary>
        public static bool EncoderIsUsed(EncoderSettings e)
        {
            // Null gives false. The host is trimmed and compared case-insensitively with a fresh
            // EncoderSettings' host, so " " + that host + " " still counts as unused unless a
            // password is set.
            return e != null && (!string.Equals((e.Host ?? "").Trim(), new EncoderSettings().Host, StringComparison.OrdinalIgnoreCase) || !string.IsNullOrEmpty(e.Password));
        }

        /// <summary>
        /// Any failure, such as a missing file or unreadable XML, yields an empty profile, and the
        /// next SaveProfile then writes that over the file.
        /// </summary>
        static AppProfile LoadProfile()
        {
            try
            {
                using (var fs = File.OpenRead(ProfilePath))
                    return (AppProfile)new XmlSerializer(typeof(AppProfile)).Deserialize(fs) ?? new AppProfile();
            }
            catch { return new AppProfile(); }
        }

        internal void SaveProfile()
        {
            // The folder is created first because File.Create needs it. File.Create replaces any
            // existing profile.xml.
            Directory.CreateDirectory(AppEdition.DataFolder);
            using (var fs = File.Create(ProfilePath))
                new XmlSerializer(typeof(AppProfile)).Serialize(fs, Profile);
        }

        internal void Log(string line)
        {
            // Calls from worker threads are queued onto the UI thread with BeginInvoke without
            // waiting, then re-enter Log there.
            if (InvokeRequired) { BeginInvoke((Action)(() => Log(line))); return; }
            status.Text = line;
        }

        TabPage AddTab(string title, params Control[] parts)
        {
            var page = new TabPage(title);
            page.Controls.AddRange(parts);
            Tabs.TabPages.Add(page);
            return page;
        }

        // A Pro screen stands in its tab only while the licence is Pro or Station; in Light the tab
        // holds a note with LICENSE / UPGRADE instead. The edition is read each time a tab is shown.
        void AddProTab(string title, Control screen)
        {
            // The key is the new tab page and the value is always the real screen, whichever of
            // the two went into the tab.
            proScreens[AddTab(title, LicenseGate.IsPro ? screen : ProNote(title))] = screen;
        }

        void ShowProScreens()
        {
            bool isPro = LicenseGate.IsPro;
            foreach (var pro in proScreens)
            {
                // Skips a tab whose content already matches the edition: the screen is shown
                // exactly when the licence is Pro.
                if (pro.Key.Controls.Contains(pro.Value) == isPro) continue;
                // Going Pro disposes the note, which is the tab's only control. Losing Pro only
                // removes the screen, without disposing it, so it can be put back later.
                if (isPro) pro.Key.Controls[0].Dispose(); else pro.Key.Controls.Clear();
                pro.Key.Controls.Add(isPro ? pro.Value : ProNote(pro.Key.Text));
            }
        }

        /// <summary>
        /// One wording is shared by the tab notes, the PRELISTEN prompt and the five-event schedule
        /// limit.
        /// </summary>
        static string ProNoteText(string feature) { return feature + " is a BrabeRix Pro feature. A Pro or Station license turns it on."; }

        Control ProNote(string feature)
        {
            var upgrade = new Button { Text = "LICENSE / UPGRADE", AutoSize = true };
            upgrade.Click += (s, e) => Upgrade();
            return new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(20), Controls = { new Label { Text = ProNoteText(feature), AutoSize = true }, upgrade } };
        }

        void Upgrade()
        {
            using (var form = new LicenseKeyForm(false)) form.ShowDialog(this);
            // Applies any edition change at once, rather than waiting for the next tab switch.
            ShowProScreens();
        }

        /// <summary>
        /// Each button's handler captures its own tuple, because the foreach variable is fresh on
        /// each pass.
        /// </summary>
        static FlowLayoutPanel Bar(params (string text, Action click)[] buttons)
        {
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40, Padding = new Padding(4) };
            foreach (var b in buttons)
            {
                var button = new Button { Text = b.text, AutoSize = true };
                button.Click += (s, e) => b.click();
                bar.Controls.Add(button);
            }
            return bar;
        }

        /// <summary>
        /// -1 when the grid has no current row, for example with an empty playlist.
        /// </summary>
        int SelectedRow { get { return PlaylistGrid.CurrentRow == null ? -1 : PlaylistGrid.CurrentRow.Index; } }

        void SelectRow(int index)
        {
            // Out-of-range indexes are ignored, so callers need not check bounds first.
            if (index < 0 || index >= PlaylistGrid.Rows.Count) return;
            PlaylistGrid.CurrentCell = PlaylistGrid.Rows[index].Cells[0];
        }

        void LoadPlaylist()
        {
            using (var open = new OpenFileDialog { Filter = "Playlists (*.m3u8;*.m3u)|*.m3u8;*.m3u" })
                if (open.ShowDialog(this) == DialogResult.OK) LoadPlaylist(open.FileName);
        }

        internal void LoadPlaylist(string path)
        {
            Playlist.Clear();
            // Length is display text from DisplayDuration. A track with no #EXTINF line gets a
            // zero length.
            foreach (MusicBoxTrack t in MusicBoxRules.ReadPlaylist(File.ReadAllLines(path), Path.GetDirectoryName(path)))
                Playlist.Add(new Track { FilePath = t.Path, Title = t.Title, Artist = t.Artist, Length = t.DisplayDuration });
            SaveProfile();
            Log("Playlist loaded: " + Playlist.Count + " tracks from " + Path.GetFileName(path));
        }

        void Prelisten()
        {
            if (SelectedRow < 0) return;
            // In Light the click only offers the upgrade dialog. Prelisten does not start
            // afterwards, and the user has to press it again.
            if (!LicenseGate.IsPro)
            {
                if (MessageBox.Show(this, ProNoteText("PRELISTEN") + "\n\nOpen LICENSE / UPGRADE?", "BrabeRix Light", MessageBoxButtons.YesNo) == DialogResult.Yes) Upgrade();
                return;
            }
            // Playback errors are only written to the status bar.
            try { VoiceTrack.PrelistenFile(Playlist[SelectedRow].FilePath); }
            catch (Exception ex) { Log("PRELISTEN: " + ex.Message); }
        }

        /// <summary>
        /// The selected track goes out and the next track comes in. With 5 tracks and row 4
        /// selected, Incoming is null and InsertIndex is 5, which appends. With no selection the
        /// result is null.
        /// </summary>
        VoiceTrackPlaylistContext VoiceTrackContext()
        {
            int at = SelectedRow;
            if (at < 0) return null;
            return new VoiceTrackPlaylistContext { Outgoing = Playlist[at], Incoming = at + 1 < Playlist.Count ? Playlist[at + 1] : null, InsertIndex = at + 1 };
        }

        void InsertTrack(string path, string title, string artist, int index)
        {
            // The index is clamped into 0..Count: -3 inserts first, and 99 into 10 tracks appends
            // at 10.
            Playlist.Insert(Math.Max(0, Math.Min(index, Playlist.Count)), new Track { FilePath = path, Title = title, Artist = artist });
            SaveProfile();
        }

        void ShowPlaylistViewer()
        {
            // The viewer is modeless and works on the same BindingList. Its select callback moves
            // the grid row and then refreshes the voice track context.
            new VoiceTrackPlaylistViewerForm(Playlist, () => SelectedRow, MoveTrack, index => { SelectRow(index); VoiceTrack.RefreshPlaylistContext(); }).Show(this);
        }

        /// <summary>
        /// to is the final position after removal: moving 0 to 2 in [A,B,C] removes A to give
        /// [B,C], then inserts it to give [B,C,A]. Both indexes must already exist.
        /// </summary>
        internal bool MoveTrack(int from, int to)
        {
            if (from < 0 || to < 0 || from >= Playlist.Count || to >= Playlist.Count) return false;
            Track t = Playlist[from];
            // Read before RemoveAt, which shifts the grid's current row.
            bool selected = SelectedRow == from;
            Playlist.RemoveAt(from);
            Playlist.Insert(to, t);
            if (selected) SelectRow(to);
            SaveProfile();
            return true;
        }

        void RefreshSchedule()
        {
            ScheduleList.Items.Clear();
            // Only the display is sorted, by first run time; Profile.Schedule keeps its own order.
            ScheduleList.Items.AddRange(Profile.Schedule.OrderBy(ScheduleDisplay.FirstRunSeconds).Cast<object>().ToArray());
        }

        void EditEvent(ScheduleEvent original)
        {
            // The dialog edits a deep copy made by XML round trip, so Cancel leaves the original
            // untouched. A null original starts a new event.
            var copy = original == null ? new ScheduleEvent() : (ScheduleEvent)new XmlSerializer(typeof(ScheduleEvent)).Deserialize(new StringReader(Xml(original)));
            // Existing groups and client names are passed to the dialog as choices.
            var groups = Profile.Schedule.Select(x => x.Group).Distinct();
            var clients = Profile.Schedule.Select(x => x.ClientName).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct();
            using (var dialog = new ModernScheduleDialog(copy, groups, clients))
                if (dialog.ShowDialog(this) == DialogResult.OK) SaveEvent(original, copy);
        }

        internal bool SaveEvent(ScheduleEvent original, ScheduleEvent edited)
        {
            // The five-event limit in Light applies only when adding; editing an existing event is
            // always allowed.
            if (original == null && !LicenseGate.IsPro && Profile.Schedule.Count >= 5)
            {
                MessageBox.Show(this, "BrabeRix Light allows five scheduled events. " + ProNoteText("An unlimited schedule"), "SCHEDULE");
                return false;
            }
            // The event being edited is left out, so it cannot match itself.
            ScheduleEvent duplicate = ScheduleRules.FindDuplicate(Profile.Schedule.Where(x => x != original), edited);
            if (duplicate != null)
            {
                MessageBox.Show(this, "This event is the same as \"" + duplicate.Name + "\" at the same time.", "SCHEDULE");
                return false;
            }
            // IndexOf(null) is -1, so a new event is appended, while an edited one replaces the
            // original in place.
            int at = Profile.Schedule.IndexOf(original);
            if (at >= 0) Profile.Schedule[at] = edited; else Profile.Schedule.Add(edited);
            SaveProfile();
            RefreshSchedule();
            return true;
        }

        void HourSets()
        {
            // Unlike EditEvent, this changes the selected event directly, and only after OK.
            var ev = ScheduleList.SelectedItem as ScheduleEvent;
            if (ev == null) return;
            using (var dialog = new HourSetDialog(ev.Hours, ev.Minute, ev.Second))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                ev.Hours = dialog.SelectedHours; ev.Minute = dialog.Minute; ev.Second = dialog.Second;
            }
            SaveProfile();
            RefreshSchedule();
        }

        /// <summary>
        /// Used by EditEvent to make its copy.
        /// </summary>
        static string Xml(ScheduleEvent e)
        {
            var sw = new StringWriter();
            new XmlSerializer(typeof(ScheduleEvent)).Serialize(sw, e);
            return sw.ToString();
        }
    }
}
