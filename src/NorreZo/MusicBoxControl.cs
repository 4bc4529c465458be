/*
 * Builds a Windows Forms panel that scans a music folder, draws a timed playlist at random under
 * spacing rules, checks the result and writes it out as an M3U file. Scan reads tags on a worker
 * thread into the library list. Generate draws from that list into the bound playlist, and for
 * each candidate it asks Eligible about timelines of files, titles, lead artists and listed last
 * names kept for that run. ShuffleSavedPlaylist instead reorders an existing playlist file through
 * MusicBoxRules and then hands off to Export. Settings travel as XML presets; the last ones are
 * saved when the handle is destroyed and restored on Load, together with the paths of the previous
 * playlist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace NorreZo
{
    /// <summary>
    /// The playlist binding list is the shared result that the grid, the summary line, rule checks,
    /// removal and export all read. Generate and the shuffle each replace its contents, and the
    /// clear button empties it.
    /// </summary>
    public class MusicBoxControl : UserControl
    {
        /// <summary>
        /// Optional callback that receives every log line with a prefix. It may be null, and
        /// anything it throws is swallowed in Log.
        /// </summary>
        private readonly Action<string> diagnosticSink;
        /// <summary>
        /// Per-run timeline keyed by last-name key, holding the elapsed seconds at which a listed
        /// last name was last placed. It stays null until the first Generate, and Eligible checks
        /// for that before reading it.
        /// </summary>
        private Dictionary<string, double> lastSurnameUsed;
        /// <summary>
        /// Full path of the playlist file the current contents were shuffled from, or null after
        /// Generate or Clear. Export uses it to suggest a new name and to refuse to overwrite that
        /// file.
        /// </summary>
        private string shuffledFrom;
        private TextBox folder = new TextBox();
        private TextBox log = new TextBox();
        /// <summary>
        /// The target length is in hours with one decimal place, from 0.1 to 168. The other hour
        /// fields allow 0, and repeatTracks is a whole number of tracks up to 10000.
        /// </summary>
        private NumericUpDown hours = N(4, 0.1M, 168, 1);
        private NumericUpDown repeatHours = N(4, 0, 168, 1);
        private NumericUpDown repeatTracks = N(25, 0, 10000, 0);
        private NumericUpDown titleHours = N(4, 0, 168, 1);
        private NumericUpDown artistHours = N(1, 0, 168, 1);
        private CheckBox limitHours = C("Limit playlist to hours");
        private CheckBox useAll = C("Use all files in folder");
        private CheckBox recursive = C("Include subfolders");
        private CheckBox excludeLast = C("New playlist: exclude tracks used last time");
        private CheckBox noRepeatHours = C("Same file: minimum hours");
        private CheckBox noRepeatTracks = C("Same file: minimum tracks");
        private CheckBox noTitle = C("Same title: minimum hours");
        private CheckBox noArtist = C("Same artist: minimum hours");
        private CheckBox noLastName = C("Same last name: minimum hours");
        private NumericUpDown lastNameHours = N(1, 0, 168, 1);
        private TextBox lastNamesBox = new TextBox();
        private DataGridView grid = new DataGridView();
        /// <summary>
        /// Bound to the grid as its data source, so adding, removing or resetting items redraws the
        /// rows and, through ListChanged, refreshes the summary.
        /// </summary>
        private BindingList<MusicBoxTrack> playlist = new BindingList<MusicBoxTrack>();
        private List<MusicBoxTrack> library = new List<MusicBoxTrack>();
        /// <summary>
        /// Paths of the last generated playlist, compared without regard to case. It is written to
        /// the history file after each Generate and read back on Load for the exclusion option.
        /// </summary>
        private HashSet<string> lastGenerated = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private Random random = new Random();
        private ProgressBar scanProgress = new ProgressBar { Minimum = 0, Maximum = 100, Value = 0, Dock = DockStyle.Fill, Height = 18 };
        private ProgressBar generateProgress = new ProgressBar { Minimum = 0, Maximum = 100, Value = 0, Dock = DockStyle.Fill, Height = 18 };
        private Button scan = B("Scan Folder");
        private Button generate = B("Generate Playlist");
        private Button export = B("Save / Export M3U");
        private Button remove = B("Remove Selected");
        private Button clear = B("Clear Playlist");
        private Button savePreset = B("Save Preset");
        private Button loadPreset = B("Load Preset");
        private Button shuffleSaved = B("Shuffle Playlist…");
        private Label summary = new Label();
        /// <summary>
        /// Last names parsed from the text box at the start of each Generate or shuffle. Only
        /// surnames in this set are recorded in lastSurnameUsed.
        /// </summary>
        private HashSet<string> chosenLastNames = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// The sink is stored first because Log, called at the end of the constructor, already
        /// forwards to it.
        /// </summary>
        public MusicBoxControl(Action<string> diagnosticSink = null)
        {
            this.diagnosticSink = diagnosticSink;
            Text = "Music Box Pro";
            Dock = DockStyle.Fill;
            MinimumSize = new Size(600, 420);
            Font = new Font("Segoe UI", 9f);
            BackColor = Color.FromArgb(242, 246, 252);
            AutoScaleMode = AutoScaleMode.Dpi;
            Button browse = B("Browse…");
            Style(browse, Color.FromArgb(120, 205, 245), Color.FromArgb(15, 45, 70));
            Style(scan, Color.FromArgb(205, 50, 55), Color.White);
            Style(generate, Color.FromArgb(245, 205, 45), Color.FromArgb(45, 35, 0));
            Style(export, Color.FromArgb(205, 50, 55), Color.White);
            Style(remove, Color.FromArgb(190, 145, 95), Color.FromArgb(45, 25, 10));
            Style(clear, Color.FromArgb(190, 145, 95), Color.FromArgb(45, 25, 10));
            Style(savePreset, Color.FromArgb(205, 50, 55), Color.White);
            Style(loadPreset, Color.FromArgb(238, 130, 35), Color.FromArgb(45, 22, 0));
            // Two columns: setup panels on the left, playlist on the
            // right, instead of one long stack that runs off the window.
            TableLayoutPanel left = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, Padding = new Padding(10, 6, 8, 8), Margin = new Padding(0) };
            left.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            left.RowCount = 0;
            // Each call adds an auto-sized row and places the control in it, so controls stack in
            // the order they are passed. RowCount doubles as the index of the next free row.
            Action<Control> row = c => { left.RowStyles.Add(new RowStyle(SizeType.AutoSize)); left.Controls.Add(c, 0, left.RowCount); left.RowCount++; };
            Func<string, Label> caption = t => new Label { Text = t, AutoSize = true, Font = new Font("Segoe UI Semibold", 9f), Margin = new Padding(0, 8, 0, 2) };

            // Three columns: the path box takes all spare width, and the Browse and Scan buttons
            // size to their text.
            TableLayoutPanel folderRow = new TableLayoutPanel {
                AutoSize = true, Dock = DockStyle.Fill, ColumnCount = 3, Margin = new Padding(0),
            };
            folderRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            folderRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            folderRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            folder.Dock = DockStyle.Fill;
            folder.Margin = new Padding(0, 6, 6, 3);
            browse.Margin = new Padding(0, 0, 6, 0);
            scan.Margin = new Padding(0);
            folderRow.Controls.Add(folder, 0, 0);
            folderRow.Controls.Add(browse, 1, 0);
            folderRow.Controls.Add(scan, 2, 0);
            row(caption("MUSIC FOLDER"));
            row(folderRow);

            // Each option sits in its own cell, left-aligned next to its number.
            Func<TableLayoutPanel> optionGrid = () => new TableLayoutPanel {
                AutoSize = true, Dock = DockStyle.Fill, ColumnCount = 4, Margin = new Padding(0),
                ColumnStyles = {
                    new ColumnStyle(SizeType.Percent, 50), new ColumnStyle(SizeType.AutoSize),
                    new ColumnStyle(SizeType.Percent, 50), new ColumnStyle(SizeType.AutoSize),
                },
            };
            // C creates every check box already checked, so the options that should start off are
            // cleared here and at excludeLast below.
            noLastName.Checked = false;
            foreach (CheckBox c in new[] { limitHours, useAll, recursive, excludeLast, noRepeatHours, noRepeatTracks, noTitle, noArtist, noLastName })
                c.Margin = new Padding(3, 5, 3, 3);
            foreach (NumericUpDown n in new[] { hours, repeatHours, repeatTracks, titleHours, artistHours, lastNameHours })
            { n.Margin = new Padding(3, 2, 14, 2); n.Width = 70; }

            excludeLast.Checked = false;
            excludeLast.Text = "Exclude tracks used last time";
            TableLayoutPanel g1 = optionGrid();
            g1.Controls.Add(limitHours, 0, 0);
            g1.Controls.Add(hours, 1, 0);
            g1.Controls.Add(useAll, 2, 0);
            g1.Controls.Add(recursive, 0, 1);
            g1.Controls.Add(excludeLast, 2, 1);
            // Spanning two columns lets these longer labels use the cell where a number box would
            // otherwise sit.
            g1.SetColumnSpan(recursive, 2);
            g1.SetColumnSpan(excludeLast, 2);
            row(caption("PLAYLIST"));
            row(g1);

            TableLayoutPanel g2 = optionGrid();
            g2.Controls.Add(noRepeatHours, 0, 0); g2.Controls.Add(repeatHours, 1, 0);
            g2.Controls.Add(noRepeatTracks, 2, 0); g2.Controls.Add(repeatTracks, 3, 0);
            g2.Controls.Add(noTitle, 0, 1); g2.Controls.Add(titleHours, 1, 1);
            g2.Controls.Add(noArtist, 2, 1); g2.Controls.Add(artistHours, 3, 1);
            g2.Controls.Add(noLastName, 0, 2); g2.Controls.Add(lastNameHours, 1, 2);
            lastNamesBox.Dock = DockStyle.Fill;
            lastNamesBox.Margin = new Padding(3, 3, 3, 3);
            g2.Controls.Add(lastNamesBox, 2, 2);
            g2.SetColumnSpan(lastNamesBox, 2);
            new ToolTip().SetToolTip(lastNamesBox, "Last names to keep apart, separated by commas — for example: Cash, Carter, Williams (any capitalization)");
            // The hint is sent to the native text box through SendMessage, which needs a window
            // handle. It is therefore applied once the handle exists, not in the constructor.
            lastNamesBox.HandleCreated += (a, b) => SetCue(lastNamesBox, "Last names: Cash, Carter, Williams");
            row(caption("RULES — strictly kept · same artist = lead artist (\"A with B\" counts as A)"));
            row(g2);

            // Progress: scanning files and generating the playlist.
            TableLayoutPanel prog = new TableLayoutPanel {
                Dock = DockStyle.Fill, AutoSize = true, ColumnCount = 4,
                Margin = new Padding(0, 8, 0, 0),
                ColumnStyles = { new ColumnStyle(SizeType.AutoSize), new ColumnStyle(SizeType.Percent, 50),
                                  new ColumnStyle(SizeType.AutoSize), new ColumnStyle(SizeType.Percent, 50) },
            };
            prog.Controls.Add(new Label { Text = "Scan", AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3, 3, 6, 3) }, 0, 0);
            prog.Controls.Add(scanProgress, 1, 0);
            prog.Controls.Add(new Label { Text = "Generate", AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(12, 3, 6, 3) }, 2, 0);
            prog.Controls.Add(generateProgress, 3, 0);
            scanProgress.Margin = new Padding(0, 5, 3, 5);
            generateProgress.Margin = new Padding(0, 5, 3, 5);
            row(prog);

            // seven buttons in two tidy rows that share the panel width evenly
            TableLayoutPanel btns = new TableLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, ColumnCount = 4, Margin = new Padding(0, 6, 0, 2) };
            // Four equal columns. The seven buttons go to column i % 4 and row i / 4, so generate,
            // shuffle, export and save preset fill the first row, and remove, clear and load
            // preset take the first three cells of the second.
            for (int i = 0; i < 4; i++) btns.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25));
            Style(shuffleSaved, Color.FromArgb(120, 205, 245), Color.FromArgb(15, 45, 70));
            Button[] buttons = { generate, shuffleSaved, export, savePreset, remove, clear, loadPreset };
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].AutoSize = false; buttons[i].Dock = DockStyle.Fill; buttons[i].Height = 34; buttons[i].Margin = new Padding(3);
                btns.Controls.Add(buttons[i], i % 4, i / 4);
            }
            row(btns);

            row(caption("GENERATION LOG"));
            // The log row is the only percent-sized row of the left column, so it absorbs whatever
            // height the auto-sized rows above leave over.
            left.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            left.Controls.Add(log, 0, left.RowCount); left.RowCount++;

            // Right side: running summary above the playlist.
            grid.Dock = DockStyle.Fill;
            // Columns are defined by hand, so only the listed MusicBoxTrack properties appear. The
            // grid is read-only and changes only through the playlist list.
            grid.AutoGenerateColumns = false; grid.AllowUserToAddRows = false; grid.ReadOnly = true;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect; grid.MultiSelect = true;
            grid.BackgroundColor = Color.White; grid.BorderStyle = BorderStyle.None; grid.RowHeadersVisible = false;
            grid.DataSource = playlist;
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "#", Width = 48 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Artist", DataPropertyName = "Artist", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = 20 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Title", DataPropertyName = "Title", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = 25 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Album", DataPropertyName = "Album", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = 20 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Duration", DataPropertyName = "DisplayDuration", Width = 82 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "File", DataPropertyName = "Path", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = 35 });
            // The # column has no bound property. Its value is produced here from the row
            // position, so numbering follows the current order after removals or a shuffle; row 0
            // shows 1.
            grid.CellFormatting += (s, e) => { if (e.ColumnIndex == 0 && e.RowIndex >= 0) e.Value = e.RowIndex + 1; };
            log.Dock = DockStyle.Fill; log.Multiline = true; log.ReadOnly = true; log.ScrollBars = ScrollBars.Vertical;
            log.BackColor = Color.FromArgb(15, 25, 45); log.ForeColor = Color.FromArgb(175, 220, 255); log.Font = new Font("Consolas", 9f);
            // Keep the log readable by making it the flexible row of the
            // left column, scrolling both ways so every line can be read
            // in full.
            log.Dock = DockStyle.Fill;
            log.Multiline = true; log.ReadOnly = true; log.ScrollBars = ScrollBars.Both;
            log.WordWrap = false;
            log.MinimumSize = new Size(0, 80);
            log.BackColor = Color.FromArgb(15, 25, 45); log.ForeColor = Color.FromArgb(175, 220, 255);
            log.Font = new Font("Consolas", 9f);

            TableLayoutPanel right = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 2, Padding = new Padding(8, 8, 10, 8), Margin = new Padding(0) };
            right.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            right.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            right.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            summary.AutoSize = true; summary.Font = new Font("Segoe UI Semibold", 9.5f); summary.Margin = new Padding(0, 10, 0, 6);
            right.Controls.Add(summary, 0, 0);
            right.Controls.Add(grid, 0, 1);

            TableLayoutPanel container = new TableLayoutPanel {
                Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1, Margin = new Padding(0), Padding = new Padding(0),
            };
            // The setup column is fixed at 600 pixels, the same as the control's minimum width,
            // and the playlist side takes whatever is left.
            container.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 600));
            container.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            container.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            container.Controls.Add(left, 0, 0);
            container.Controls.Add(right, 1, 0);
            Controls.Add(container);

            playlist.ListChanged += (a, b) => UpdateSummary();
            UpdateSummary();
            // The hour target only applies when the limit is checked and all files are not used.
            // Generate uses the same test to choose between a timed run and an all-files run.
            // Calling the handler once here sets the initial enabled state.
            EventHandler update = (a, b) => { hours.Enabled = limitHours.Checked && !useAll.Checked; };
            useAll.CheckedChanged += update; limitHours.CheckedChanged += update; update(this, EventArgs.Empty);
            browse.Click += (a, b) => Browse();
            scan.Click += async (a, b) => await Scan();
            generate.Click += (a, b) => Generate();
            export.Click += (a, b) => Export();
            shuffleSaved.Click += (a, b) => ShuffleSavedPlaylist();
            remove.Click += (a, b) => Remove();
            // Clearing also forgets the shuffle source, so a later export is treated as an
            // ordinary new playlist.
            clear.Click += (a, b) => { playlist.Clear(); shuffledFrom = null; Log("Playlist cleared."); };
            savePreset.Click += (a, b) => SavePreset();
            loadPreset.Click += (a, b) => LoadPreset();
            // Current settings are written when the window handle goes away and read back on Load,
            // along with the previous playlist's paths.
            HandleDestroyed += (a, b) => SaveLast();
            Load += (a, b) => { LoadLast(); LoadHistory(); };
            Log("Ready. Choose a music folder and click Scan Folder.");
        }

        /// <summary>
        /// Sums the durations in seconds and formats the total. For example, three tracks totalling
        /// 754 seconds read "PLAYLIST — 3 tracks · 12:34", and a single track drops the plural s.
        /// </summary>
        private void UpdateSummary()
        {
            double sec = playlist.Sum(x => x.Duration.TotalSeconds);
            summary.Text = "PLAYLIST — " + playlist.Count + " track" + (playlist.Count == 1 ? "" : "s") + " · " + Format(sec);
        }

        private void Log(string s)
        {
            // Appends on the calling thread, so it must run on the UI thread; Scan routes
            // background messages here through Progress.
            log.AppendText(DateTime.Now.ToString("HH:mm:ss") + "  " + s + Environment.NewLine);
            try { if (diagnosticSink != null) diagnosticSink("MUSIC BOX: " + s); } catch { }
        }

        private void Browse()
        {
            string picked = FolderPicker.Pick(this, "Select the folder containing music", folder.Text);
            if (!string.IsNullOrEmpty(picked)) folder.Text = picked;
        }

        /// <summary>
        /// The folder and the subfolder choice are read on the UI thread before the worker starts,
        /// since the worker must not touch controls. The library is replaced only when the scan
        /// completes: if ScanFiles throws, the await rethrows before the assignment, and the
        /// previous library stays.
        /// </summary>
        private async Task Scan()
        {
            string root = folder.Text.Trim();
            if (!Directory.Exists(root)) { MessageBox.Show("Select a valid music folder.", Text); return; }
            bool includeSubfolders = recursive.Checked;
            scanProgress.Value = 0;
            SetBusy(true);
            Log("Scanning " + root + " …");
            // UI strings: marshal whatever thread reports progress back to the
            // control's owning thread, so Log()/AppendText never runs off-UI and
            // never raises InvalidOperationException mid-scan.
            var progress = new Progress<string>(Log);
            // Like the log reporter, the bar reporter runs its callback on this thread, and it
            // clamps each value to 0–100 before setting it.
            var bar = new Progress<int>(v => scanProgress.Value = Math.Max(0, Math.Min(100, v)));
            try
            {
                library = await Task.Run(() => ScanFiles(root, includeSubfolders, progress, bar));
                scanProgress.Value = 100;
                Log("Scan complete: " + library.Count + " readable tracks, " + Format(library.Sum(x => x.Duration.TotalSeconds)) + " total.");
                if (library.Count == 0) MessageBox.Show("No readable audio files were found. Supported formats include MP3, FLAC, WAV, M4A, AAC, OGG, WMA, AIFF, APE, and Opus.", Text);
            }
            catch (Exception ex) { Log("Scan failed: " + ex.Message); MessageBox.Show(ex.Message, Text); }
            finally { SetBusy(false); }
        }

        /// <summary>
        /// Runs on a worker thread, touches no controls and reports only through the two progress
        /// objects. Folders are walked with an explicit stack, so nesting depth is not limited by
        /// the call stack. The extension set ignores case, so ".MP3" matches.
        /// </summary>
        private List<MusicBoxTrack> ScanFiles(string root, bool includeSubfolders, IProgress<string> p, IProgress<int> bar)
        {
            HashSet<string> exts = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".mp3", ".flac", ".wav", ".m4a", ".mp4", ".aac", ".ogg", ".wma", ".aif", ".aiff", ".ape", ".opus" };
            List<MusicBoxTrack> tracks = new List<MusicBoxTrack>();
            List<string> candidates = new List<string>();
            Stack<string> folders = new Stack<string>(); folders.Push(root);
            int denied = 0;
            while (folders.Count > 0)
            {
                string dir = folders.Pop();
                try
                {
                    // Only the directory's own files are taken here. Subfolders are pushed
                    // afterwards, and only when the option is on, so with it off the loop ends
                    // after the root.
                    candidates.AddRange(Directory.EnumerateFiles(dir).Where(x => exts.Contains(Path.GetExtension(x))));
                    if (!includeSubfolders) continue;
                    foreach (string sub in Directory.EnumerateDirectories(dir)) folders.Push(sub);
                }
                // A single unreadable/protected directory (Windows' recycle
                // bin, system volume information, anything that needs
                // elevation) is skipped so the rest of the tree is still
                // scanned.
                catch (UnauthorizedAccessException) { denied++; }
                catch (IOException) { denied++; }
            }
            if (denied > 0) p.Report("Skipped " + denied + " inaccessible folder(s).");
            p.Report("Found " + candidates.Count + " candidate audio file(s); reading metadata …");
            int unreadable = 0, handled = 0;
            // Each candidate counts toward progress in the finally block, whether it was read,
            // skipped for zero length or failed, so the bar reaches 100 at the last file. For
            // example, the third of eight files reports 3 * 100 / 8 = 37; the long multiply keeps
            // the product from overflowing int.
            foreach (string path in candidates)
            {
                try
                {
                    using (TagLib.File tf = TagLib.File.Create(path))
                    {
                        TimeSpan d = tf.Properties.Duration;
                        // Files whose tags report no duration cannot be timed into a playlist, so
                        // they are counted as unreadable and not added.
                        if (d.TotalSeconds <= 0) { unreadable++; continue; }
                        string title = Clean(tf.Tag.Title) ?? Path.GetFileNameWithoutExtension(path);
                        // The artist falls back from the first performer to the first album
                        // artist, then to MusicBoxRules.ArtistFromFileName, and finally to a fixed
                        // placeholder. The title falls back to the file name without its
                        // extension.
                        string artist = Clean(tf.Tag.FirstPerformer) ?? Clean(tf.Tag.FirstAlbumArtist) ?? MusicBoxRules.ArtistFromFileName(path) ?? "Unknown Artist";
                        string album = Clean(tf.Tag.Album) ?? "Unknown Album";
                        tracks.Add(new MusicBoxTrack { Path = path, Title = title, Artist = artist, Album = album, Duration = d });
                    }
                }
                catch { unreadable++; }
                finally
                {
                    handled++;
                    bar.Report(candidates.Count == 0 ? 100 : (int)(handled * 100L / candidates.Count));
                }
            }
            if (unreadable > 0) p.Report("Skipped " + unreadable + " unreadable or zero-length files.");
            return tracks;
        }

        /// <summary>
        /// Turns blank or whitespace-only tag values into null so the ?? chains above move on to
        /// the next source, and trims everything else.
        /// </summary>
        private static string Clean(string s) { return string.IsNullOrWhiteSpace(s) ? null : s.Trim(); }

        /// <summary>
        /// Draws tracks one at a time from a shuffled copy of the pool. At each step it picks
        /// uniformly among the tracks that pass Eligible at the current position and elapsed time,
        /// and it stops at the target length, an empty pool or the failure limit. In all-files mode
        /// each track is removed once placed and the target is the pool's total length. In timed
        /// mode tracks stay in the pool and may recur when the rules allow.
        /// </summary>
        private void Generate()
        {
            // This return leaves the current playlist untouched. The empty-pool return below comes
            // after the playlist has already been cleared.
            if (library.Count == 0) { MessageBox.Show("Scan a folder first.", Text); return; }
            // Reset the generate bar so a fresh run animates cleanly from 0.
            generateProgress.Value = 0;
            playlist.Clear();
            shuffledFrom = null;
            // With the exclusion option, the pool drops every path from the previous playlist,
            // compared without regard to case.
            List<MusicBoxTrack> pool = excludeLast.Checked ? library.Where(x => !lastGenerated.Contains(x.Path)).ToList() : library.ToList();
            int removed = library.Count - pool.Count;
            if (removed > 0) Log("Excluded " + removed + " track(s) used in the previous playlist.");
            if (pool.Count == 0) { MessageBox.Show("All scanned tracks were used in the previous playlist. Uncheck the exclusion option or scan a folder with additional music.", Text); Log("No tracks available after excluding the previous playlist."); return; }
            List<MusicBoxTrack> candidates = pool.OrderBy(x => random.Next()).ToList();
            bool allFiles = useAll.Checked || !limitHours.Checked;
            // In a timed run, 2.5 hours gives 9000 seconds. The loop stops after the first
            // placement that brings elapsed to 9000 or more, so the last track can run past the
            // target.
            double targetSeconds = allFiles ? candidates.Sum(x => x.Duration.TotalSeconds) : (double)hours.Value * 3600d;

            // lastFile records when each file was placed; titles, lead
            // artists and last names keep their own timelines.
            Dictionary<string, Tuple<int, double>> lastFile = new Dictionary<string, Tuple<int, double>>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, double> lastTitle = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, double> lastArtist = new Dictionary<string, double>(StringComparer.Ordinal);
            // A fresh surname timeline for each run, so placements from an earlier run or shuffle
            // never block this one.
            lastSurnameUsed = new Dictionary<string, double>(StringComparer.Ordinal);
            chosenLastNames = MusicBoxRules.ParseLastNames(lastNamesBox.Text);
            WarnIfNoLastNames();
            double elapsed = 0; int index = 0, exhaustedAttempts = 0;
            // The loop ends at whichever comes first: the target length is reached, the pool runs
            // dry, or enough consecutive placements fail. The failure limit is at least 100, or
            // three times the remaining candidates if that is larger.
            // Messages are pumped during the run, so the buttons that would start another run or
            // clear or replace the playlist stay off until it ends.
            SetBusy(true); clear.Enabled = shuffleSaved.Enabled = false;
            while (elapsed < targetSeconds && candidates.Count > 0 && exhaustedAttempts < Math.Max(100, candidates.Count * 3))
            {
                // Eligibility is recomputed for every remaining candidate at each placement,
                // because the elapsed time and index move after each pick.
                List<MusicBoxTrack> eligible = candidates.Where(t => Eligible(t, index, elapsed, lastFile, lastTitle, lastArtist)).ToList();
                if (eligible.Count == 0)
                {
                    exhaustedAttempts++;
                    if (!allFiles) continue;
                    break;
                }
                MusicBoxTrack chosen = eligible[random.Next(eligible.Count)];
                playlist.Add(chosen);
                // The file timeline stores both the position and the start time, because the file
                // rules count tracks and hours separately. Every timeline records the start time
                // of the placed track, not its end.
                lastFile[chosen.Path] = Tuple.Create(index, elapsed);
                lastTitle[chosen.Title] = elapsed;
                lastArtist[MusicBoxRules.LeadArtistKey(chosen.Artist)] = elapsed;
                string surname = MusicBoxRules.LastNameKey(chosen.Artist);
                // Only surnames listed in the text box are recorded, so an unlisted last name
                // never makes a track ineligible.
                if (chosenLastNames.Contains(surname)) lastSurnameUsed[surname] = elapsed;
                // Advance by the actual placed duration.
                elapsed += chosen.Duration.TotalSeconds;
                index++;
                // The failure counter counts consecutive empty rounds and restarts after every
                // successful placement.
                exhaustedAttempts = 0;
                // When using all files each track is placed only once.
                if (allFiles) candidates.Remove(chosen);
                // In all-files mode, progress is tracks placed over pool size: 37 of 150 gives 24.
                // In timed mode it is elapsed over target: 4500 of 9000 seconds gives 50.
                generateProgress.Value = Math.Max(0, Math.Min(100, allFiles
                    ? (int)((long)index * 100 / pool.Count)
                    : (int)(elapsed * 100d / targetSeconds)));
                if (index % 10 == 0) Application.DoEvents();
            }
            SetBusy(false); clear.Enabled = shuffleSaved.Enabled = true;
            generateProgress.Value = 100;
            // The placed paths become the exclusion set for the next run and are saved right away.
            lastGenerated = new HashSet<string>(playlist.Select(x => x.Path), StringComparer.OrdinalIgnoreCase);
            SaveHistory();
            // A nonzero failure counter after the loop means the run ended on empty rounds, not on
            // the target or an empty pool.
            Log("Generated " + playlist.Count + " tracks (" + Format(elapsed) + ")." + (exhaustedAttempts > 0 ? " Rules prevented adding more tracks." : ""));
            CheckRules("Rule check");
        }

        /// <summary>
        /// Rechecks the whole playlist through MusicBoxRules.Breaks, passing 0 for each unchecked
        /// rule, and logs at most 50 breaks plus a count of the rest. Last names are parsed from
        /// the text box again, so edits made after generating are used. The returned count lets
        /// Remove decide whether to warn.
        /// </summary>
        private int CheckRules(string heading)
        {
            List<string> breaks = MusicBoxRules.Breaks(
                playlist.ToList(),
                noRepeatHours.Checked ? (double)repeatHours.Value : 0,
                noRepeatTracks.Checked ? (int)repeatTracks.Value : 0,
                noTitle.Checked ? (double)titleHours.Value : 0,
                noArtist.Checked ? (double)artistHours.Value : 0,
                noLastName.Checked ? (double)lastNameHours.Value : 0,
                MusicBoxRules.ParseLastNames(lastNamesBox.Text));
            if (breaks.Count == 0) Log(heading + ": every checked rule is kept.");
            else
            {
                Log(heading + ": " + breaks.Count + " rule break(s):");
                foreach (string b in breaks.Take(50)) Log("   " + b);
                if (breaks.Count > 50) Log("   … and " + (breaks.Count - 50) + " more.");
            }
            UpdateSummary();
            return breaks.Count;
        }

        private void WarnIfNoLastNames()
        {
            if (noLastName.Checked && chosenLastNames.Count == 0)
                Log("Note: Same last name is checked but no last names are entered, so it does nothing.");
        }

        /// <summary>
        /// Tests one candidate at placement index i, starting at sec seconds, and returns false on
        /// the first checked rule it would break. Hour rules compare the gap since the previous
        /// start with the limit times 3600. With same file set to 4 hours, a file started at 1000 s
        /// is refused until elapsed reaches 15400 s.
        /// </summary>
        private bool Eligible(MusicBoxTrack t, int i, double sec, Dictionary<string, Tuple<int, double>> lastFile, Dictionary<string, double> lastTitle, Dictionary<string, double> lastArtist)
        {
            Tuple<int, double> prev;
            if (noRepeatHours.Checked && lastFile.TryGetValue(t.Path, out prev) && sec - prev.Item2 < (double)repeatHours.Value * 3600) return false;
            // The track rule uses an inclusive bound. With 25 tracks, a file placed at index 10 is
            // refused through index 35 (35 − 10 = 25) and allowed again at index 36.
            if (noRepeatTracks.Checked && lastFile.TryGetValue(t.Path, out prev) && i - prev.Item1 <= (int)repeatTracks.Value) return false;
            double prevTime;
            if (noTitle.Checked && lastTitle.TryGetValue(t.Title, out prevTime) && sec - prevTime < (double)titleHours.Value * 3600) return false;
            // Artists are compared by LeadArtistKey, so all names that map to the same key share
            // one timeline. The dictionary itself compares those keys case-sensitively.
            if (noArtist.Checked && lastArtist.TryGetValue(MusicBoxRules.LeadArtistKey(t.Artist), out prevTime) && sec - prevTime < (double)artistHours.Value * 3600) return false;
            // Reads the field rather than a parameter, so it depends on Generate having set
            // lastSurnameUsed for this run. The null test covers calls made before any run.
            if (noLastName.Checked && lastSurnameUsed != null && lastSurnameUsed.TryGetValue(MusicBoxRules.LastNameKey(t.Artist), out prevTime) && sec - prevTime < (double)lastNameHours.Value * 3600) return false;
            return true;
        }

        /// <summary>
        /// Builds an extended M3U text. For each track it writes an #EXTINF line, the track's own
        /// extra line if it has one, and then the path. Seconds are rounded, so 215.6 s is written
        /// as 216.
        /// </summary>
        private void Export()
        {
            if (playlist.Count == 0) { MessageBox.Show("Generate a playlist first.", Text); return; }
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = shuffledFrom == null ? "Export playlist" : "Save the shuffled playlist with a new name";
            dlg.Filter = "UTF-8 M3U playlist (*.m3u8)|*.m3u8|M3U playlist (*.m3u)|*.m3u";
            dlg.FileName = "Music Box Pro Playlist.m3u8";
            // Shuffled playlists export next to the original, with a
            // default name that is always different from it.
            if (shuffledFrom != null)
            {
                try
                {
                    // Path methods can throw on a malformed stored path; the try then keeps the
                    // plain defaults. The suggested name adds SHUFFLED and the current date and
                    // time to the original file name.
                    dlg.InitialDirectory = Path.GetDirectoryName(shuffledFrom);
                    dlg.FileName = Path.GetFileNameWithoutExtension(shuffledFrom) + " SHUFFLED " + DateTime.Now.ToString("yyyy-MM-dd HHmm") + ".m3u8";
                }
                catch { }
            }
            using (dlg)
            {
                // The loop repeats when a shuffled export would overwrite its source or the file
                // cannot be written. Cancel leaves without writing anything.
                while (dlg.ShowDialog() == DialogResult.OK)
                {
                    // enforce NEW file names for shuffled playlists — the
                    // original playlist is never overwritten. Re-prompt
                    // until a different name is chosen (or the user
                    // Cancels), instead of quitting after one mistake.
                    if (shuffledFrom != null && string.Equals(Path.GetFullPath(dlg.FileName), Path.GetFullPath(shuffledFrom), StringComparison.OrdinalIgnoreCase))
                    {
                        MessageBox.Show("That is the original playlist. Choose a new name so the original is kept.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        continue;
                    }
                    StringBuilder sb = new StringBuilder("#EXTM3U\r\n");
                    foreach (MusicBoxTrack t in playlist)
                    {
                        sb.Append("#EXTINF:").Append((int)Math.Round(t.Duration.TotalSeconds)).Append(',').Append(t.Artist).Append(" - ").Append(t.Title).Append("\r\n");
                        // Keep any extra metadata line the track carries.
                        if (!string.IsNullOrEmpty(t.MetaLine)) sb.Append(t.MetaLine).Append("\r\n");
                        sb.Append(t.Path).Append("\r\n");
                    }
                    // The encoder writes a UTF-8 byte order mark only for .m3u8 names; .m3u files
                    // are written as UTF-8 without one.
                    try { File.WriteAllText(dlg.FileName, sb.ToString(), new UTF8Encoding(dlg.FileName.EndsWith(".m3u8", StringComparison.OrdinalIgnoreCase))); }
                    catch (Exception ex) { MessageBox.Show("The playlist could not be saved: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); continue; }
                    Log("Exported playlist: " + dlg.FileName);
                    break;
                }
            }
        }

        /// <summary>
        /// Reads a saved playlist and fills in missing lengths from the audio files. It then
        /// reorders the tracks with MusicBoxRules.CompliantShuffle under the checked rules, shows
        /// the result and opens Export with the source remembered. Tracks the shuffle cannot place
        /// are left out and listed in the log. If reading fails or the file has no tracks, the
        /// current playlist is not changed.
        /// </summary>
        private void ShuffleSavedPlaylist()
        {
            string source;
            using (OpenFileDialog open = new OpenFileDialog { Title = "Choose the playlist to shuffle", Filter = "Playlists (*.m3u8;*.m3u)|*.m3u8;*.m3u|All files (*.*)|*.*" })
            {
                if (open.ShowDialog() != DialogResult.OK) return;
                source = open.FileName;
            }
            List<MusicBoxTrack> tracks;
            try { tracks = MusicBoxRules.ReadPlaylist(File.ReadAllLines(source), Path.GetDirectoryName(source)); }
            catch (Exception ex) { MessageBox.Show("The playlist could not be read: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            if (tracks.Count == 0) { MessageBox.Show("That playlist has no tracks.", Text); return; }

            Cursor = Cursors.WaitCursor;
            try
            {
                generateProgress.Value = 0;
                int zeroLength = 0;
                // Tracks without a known length get it from their own file
                // when that file exists.
                foreach (var t in tracks.Where(x => x.Duration.TotalSeconds <= 0))
                {
                    // Reading a length is best effort: a missing or unreadable file keeps its zero
                    // duration and is counted on the next line.
                    try { if (File.Exists(t.Path)) using (var tf = TagLib.File.Create(t.Path)) t.Duration = tf.Properties.Duration; } catch { }
                    if (t.Duration.TotalSeconds <= 0) zeroLength++;
                }
                int missing = tracks.Count(x => !File.Exists(x.Path));
                Log("Loaded " + tracks.Count + " tracks from " + source + " (" + Format(tracks.Sum(x => x.Duration.TotalSeconds)) + ").");
                if (missing > 0) Log("Note: " + missing + " file(s) in this playlist are missing; they are shuffled and saved as listed.");
                if (zeroLength > 0) Log("Note: " + zeroLength + " track(s) have no known length; their times count as 0:00.");
                Log("Shuffling with the checked rules: " + RulesText());
                chosenLastNames = MusicBoxRules.ParseLastNames(lastNamesBox.Text);
                WarnIfNoLastNames();
                List<MusicBoxTrack> omitted;
                var shuffled = MusicBoxRules.CompliantShuffle(tracks,
                    noRepeatHours.Checked ? (double)repeatHours.Value : 0,
                    noRepeatTracks.Checked ? (int)repeatTracks.Value : 0,
                    noTitle.Checked ? (double)titleHours.Value : 0,
                    noArtist.Checked ? (double)artistHours.Value : 0,
                    random, out omitted, 40, noLastName.Checked ? (double)lastNameHours.Value : 0,
                    MusicBoxRules.ParseLastNames(lastNamesBox.Text));
                // Change events are switched off during the refill, so the grid and summary
                // refresh once on ResetBindings instead of for every added track.
                playlist.RaiseListChangedEvents = false;
                playlist.Clear();
                foreach (var t in shuffled) playlist.Add(t);
                playlist.RaiseListChangedEvents = true;
                playlist.ResetBindings();
                generateProgress.Value = 100;
                // Set only after a successful shuffle, so the Export that follows suggests a new
                // name next to this file and refuses to overwrite it.
                shuffledFrom = source;
                Log("Shuffled " + shuffled.Count + " of " + tracks.Count + " tracks (" + Format(shuffled.Sum(x => x.Duration.TotalSeconds)) + ").");
                if (omitted.Count > 0)
                {
                    Log("Left out " + omitted.Count + " track(s) that could not be placed without breaking a rule:");
                    foreach (var t in omitted.Take(100)) Log("   " + t.Artist + " - " + t.Title);
                    if (omitted.Count > 100) Log("   … and " + (omitted.Count - 100) + " more.");
                }
                CheckRules("Rule check");
            }
            finally { Cursor = Cursors.Default; }
            // Ask for where to save the shuffled playlist right away; the
            // dialog already suggests a new name based on the original one.
            Export();
        }

        /// <summary>
        /// Describes the checked rules for the log, listing the entered last names in sorted order,
        /// or says that no rule is checked.
        /// </summary>
        private string RulesText()
        {
            List<string> done = new List<string>();
            if (noRepeatHours.Checked) done.Add("same file " + repeatHours.Value + " h");
            if (noRepeatTracks.Checked) done.Add("same file " + repeatTracks.Value + " tracks");
            if (noTitle.Checked) done.Add("same title " + titleHours.Value + " h");
            if (noArtist.Checked) done.Add("same artist " + artistHours.Value + " h");
            if (noLastName.Checked) done.Add("same last name " + lastNameHours.Value + " h (" + (MusicBoxRules.ParseLastNames(lastNamesBox.Text).Count == 0 ? "no names entered" : string.Join(", ", MusicBoxRules.ParseLastNames(lastNamesBox.Text).OrderBy(x => x))) + ")");
            return done.Count == 0 ? "none (plain shuffle)" : string.Join(", ", done);
        }

        private void Remove()
        {
            // Rows are removed from the highest index down, so each removal leaves the indexes of
            // the rows still to be removed unchanged. For example, removing rows 2 and 5 takes row
            // 5 first.
            List<DataGridViewRow> rows = grid.SelectedRows.Cast<DataGridViewRow>().OrderByDescending(r => r.Index).ToList();
            foreach (var r in rows)
                if (r.Index >= 0 && r.Index < playlist.Count) playlist.RemoveAt(r.Index);
            Log("Removed " + rows.Count + " selected track(s).");
            // The warning appears only when something was removed and the recheck finds breaks,
            // because removing tracks shortens the gaps between the ones that remain.
            if (rows.Count > 0 && CheckRules("Rule check after removing") > 0)
                MessageBox.Show("Removing those tracks moved songs closer together, so some rules are now broken. The breaks are listed in the generation log. Remove the listed tracks or generate the playlist again.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Takes a snapshot of every control's setting as a preset; the track count is stored as an
        /// int.
        /// </summary>
        private MusicBoxPreset Current()
        {
            return new MusicBoxPreset { Folder = folder.Text, Hours = hours.Value, LimitHours = limitHours.Checked, UseAll = useAll.Checked, Recursive = recursive.Checked,
                ExcludeLast = excludeLast.Checked, NoRepeatHours = noRepeatHours.Checked, RepeatHours = repeatHours.Value, NoRepeatTracks = noRepeatTracks.Checked,
                RepeatTracks = (int)repeatTracks.Value, NoTitleHours = noTitle.Checked, TitleHours = titleHours.Value, NoArtistHours = noArtist.Checked, ArtistHours = artistHours.Value,
                NoLastNameHours = noLastName.Checked, LastNameHours = lastNameHours.Value, LastNames = lastNamesBox.Text };
        }

        /// <summary>
        /// Numeric values pass through Clamp because setting a NumericUpDown Value outside its
        /// range throws, so a preset with 500 hours loads as 168. A null last-name list becomes an
        /// empty box. Changing limitHours or useAll here also fires the handler that enables the
        /// hour box.
        /// </summary>
        private void Apply(MusicBoxPreset p)
        {
            folder.Text = p.Folder; hours.Value = Clamp(p.Hours, hours); limitHours.Checked = p.LimitHours; useAll.Checked = p.UseAll; recursive.Checked = p.Recursive;
            excludeLast.Checked = p.ExcludeLast; noRepeatHours.Checked = p.NoRepeatHours; repeatHours.Value = Clamp(p.RepeatHours, repeatHours); noRepeatTracks.Checked = p.NoRepeatTracks;
            repeatTracks.Value = Clamp(p.RepeatTracks, repeatTracks); noTitle.Checked = p.NoTitleHours; titleHours.Value = Clamp(p.TitleHours, titleHours);
            noArtist.Checked = p.NoArtistHours; artistHours.Value = Clamp(p.ArtistHours, artistHours);
            noLastName.Checked = p.NoLastNameHours; lastNameHours.Value = Clamp(p.LastNameHours, lastNameHours);
            lastNamesBox.Text = p.LastNames ?? "";
        }
        private static decimal Clamp(decimal v, NumericUpDown n) { return Math.Max(n.Minimum, Math.Min(n.Maximum, v)); }

        /// <summary>
        /// Both preset commands report failures in a message box; choosing Cancel does nothing.
        /// </summary>
        private void SavePreset() { using (SaveFileDialog dlg = new SaveFileDialog { Filter = "Music Box Pro preset (*.mbpreset)|*.mbpreset", FileName = "My Playlist Preset.mbpreset" }) if (dlg.ShowDialog() == DialogResult.OK) { try { Serialize(dlg.FileName, Current()); Log("Saved preset: " + dlg.FileName); } catch (Exception ex) { MessageBox.Show("Could not save preset: " + ex.Message, Text); } } }
        private void LoadPreset() { using (OpenFileDialog dlg = new OpenFileDialog { Filter = "Music Box Pro preset (*.mbpreset)|*.mbpreset" }) if (dlg.ShowDialog() == DialogResult.OK) { try { Apply(Deserialize(dlg.FileName)); Log("Loaded preset: " + dlg.FileName); } catch (Exception ex) { MessageBox.Show("Could not load preset: " + ex.Message, Text); } } }
        private static void Serialize(string path, MusicBoxPreset p) { using (FileStream f = File.Create(path)) new XmlSerializer(typeof(MusicBoxPreset)).Serialize(f, p); }
        /// <summary>
        /// Presets are plain XmlSerializer documents of MusicBoxPreset. Reading goes through an
        /// XmlReader that ignores DTDs and has no resolver set.
        /// </summary>
        private static MusicBoxPreset Deserialize(string path) { using (FileStream f = File.OpenRead(path)) using (XmlReader r = XmlReader.Create(f, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null })) return (MusicBoxPreset)new XmlSerializer(typeof(MusicBoxPreset)).Deserialize(r); }

        /// <summary>
        /// All automatic files live in a Music Box Pro folder under the user's application data.
        /// The settings file uses the preset format, and the history file holds one path per line.
        /// </summary>
        private string DataFolder() { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Music Box Pro"); }
        private string LastPath() { return Path.Combine(DataFolder(), "last.mbpreset"); }
        private string HistoryPath() { return Path.Combine(DataFolder(), "last-playlist.txt"); }
        /// <summary>
        /// Automatic saving and loading swallow every error, so a missing or damaged file leaves
        /// the current settings as they are. Only a failed history write is logged, and that
        /// happens from Generate.
        /// </summary>
        private void SaveLast() { try { Directory.CreateDirectory(DataFolder()); Serialize(LastPath(), Current()); } catch { } }
        private void LoadLast() { try { if (File.Exists(LastPath())) Apply(Deserialize(LastPath())); } catch { } }
        private void SaveHistory() { try { Directory.CreateDirectory(DataFolder()); File.WriteAllLines(HistoryPath(), lastGenerated.ToArray(), new UTF8Encoding(false)); } catch (Exception ex) { Log("Could not save previous-playlist history: " + ex.Message); } }
        private void LoadHistory() { try { if (File.Exists(HistoryPath())) lastGenerated = new HashSet<string>(File.ReadAllLines(HistoryPath()), StringComparer.OrdinalIgnoreCase); } catch { } }

        /// <summary>
        /// Negative input counts as 0, and seconds are rounded before splitting. 3725 gives
        /// 1:02:05, while 125 gives 2:05 with no hour part.
        /// </summary>
        private static string Format(double seconds)
        {
            if (seconds < 0) seconds = 0;
            long total = (long)Math.Round(seconds);
            long h = total / 3600, m = (total % 3600) / 60, s = total % 60;
            return h > 0 ? h + ":" + m.ToString("00") + ":" + s.ToString("00") : m + ":" + s.ToString("00");
        }
        /// <summary>
        /// The busy state covers only Scan and Generate; Generate turns Clear and Shuffle off
        /// itself.
        /// </summary>
        private void SetBusy(bool b) { UseWaitCursor = b; scan.Enabled = !b; generate.Enabled = !b; }
        /// <summary>
        /// The increment is 1 for whole-number boxes and 0.5 otherwise. The initializer assigns
        /// Value before Minimum and Maximum, so a default value must fit the control's default
        /// range when it is set.
        /// </summary>
        private static NumericUpDown N(decimal v, decimal min, decimal max, int places) { return new NumericUpDown { Value = v, Minimum = min, Maximum = max, DecimalPlaces = places, Increment = places == 0 ? 1 : 0.5M, Width = 78 }; }
        /// <summary>
        /// Any failure while sending the hint, including getting the handle, is ignored, and the
        /// box simply shows no hint.
        /// </summary>
        private static void SetCue(TextBox box, string hint)
        {
            try { SendMessage(box.Handle, 0x1501, (IntPtr)1, hint); }
            catch { }
        }

        /// <summary>
        /// Every check box starts checked and anchored left so it lines up next to its number box.
        /// </summary>
        private static CheckBox C(string s) { return new CheckBox { Text = s, AutoSize = true, Checked = true, Anchor = AnchorStyles.Left }; }
        /// <summary>
        /// Buttons are created as MusicBoxThreeDButton, and Style relies on that to set BaseColor;
        /// a plain Button would only get the text color.
        /// </summary>
        private static Button B(string s) { return new MusicBoxThreeDButton { Text = s, AutoSize = true, Height = 34, Padding = new Padding(10, 0, 10, 0), Font = new Font("Segoe UI Semibold", 9f) }; }
        private static void Style(Button b, Color color, Color textColor) { MusicBoxThreeDButton raised = b as MusicBoxThreeDButton; if (raised != null) raised.BaseColor = color; b.ForeColor = textColor; }
        [DllImport("user32.dll", CharSet=CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);
    }
}
