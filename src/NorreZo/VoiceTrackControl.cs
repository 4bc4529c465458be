/*
 * Records a spoken voice break and inserts it into the host's playlist between an outgoing and an
 * incoming song. Microphone capture runs in a hidden WebView2 page served from the application
 * folder. JSON start and stop commands go to that page, and its replies drive the starting and
 * recording flags and stream base64 PCM chunks into a temporary 48 kHz mono 16-bit WAV. When
 * capture ends, VoiceTrackAudioSession.EncodeStereoMp3 turns the WAV into a draft MP3. Previews of
 * the neighbouring songs and of the draft play on a WaveOut device through the same audio session.
 * Settings are read from and written back to the host's profile, and a loading flag stops
 * programmatic control changes from being saved.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using Microsoft.Web.WebView2.Core;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace NorreZo
{
    public sealed class VoiceTrackControl : UserControl
    {
        /// <summary>
        /// Called every time a setting is read or written, so the control always works on whatever
        /// profile object the host currently returns.
        /// </summary>
        private readonly Func<AppProfile> profileProvider;
        private readonly Action saveProfile;
        private readonly Action<string> log;
        private readonly Func<VoiceTrackPlaylistContext> contextProvider;
        /// <summary>
        /// Receives the final MP3 path, the title, the artist and the playlist insert index, in
        /// that order, from SaveAndInsert.
        /// </summary>
        private readonly Action<string, string, string, int> insertTrack;
        private readonly Action<bool> recordingStateChanged;
        private readonly Action openPlaylistViewer;
        private readonly Button recordButton;
        private readonly Button stopRecordButton;
        private readonly Button retakeButton;
        private readonly Button previewVoiceButton;
        private readonly Button saveInsertButton;
        /// <summary>
        /// Plays previews and raises level, status and recording-stopped events; the control posts
        /// those events to the UI thread through SafeUi.
        /// </summary>
        private readonly VoiceTrackAudioSession audio;
        private VoiceTrackPlaylistContext context;
        /// <summary>
        /// The current take; buttons test it with File.Exists, so null or a missing file means
        /// there is no draft to preview, retake or insert.
        /// </summary>
        private string draftPath;
        /// <summary>
        /// While true, the selection and value handlers wired in Build do not write to the profile,
        /// so filling the controls from saved settings does not save them straight back.
        /// </summary>
        private bool loading;
        private Microsoft.Web.WebView2.WinForms.WebView2 browserRecorder;
        /// <summary>
        /// Set only when the page sends "ready"; StartRecording refuses to start until then.
        /// </summary>
        private bool browserRecorderReady;
        /// <summary>
        /// True between posting "start" and receiving "started", so UpdateButtons already treats
        /// the control as busy while the page opens the microphone.
        /// </summary>
        private bool browserStarting;
        private bool browserRecording;
        /// <summary>
        /// Open only during a take; each incoming "audio" chunk is appended to it, and
        /// CompleteBrowserRecording disposes it before encoding.
        /// </summary>
        private WaveFileWriter browserWriter;
        private string browserRawPath;
        private string browserFinalPath;
        /// <summary>
        /// Taken from the bitrate box at start, so changing the box during a take does not affect
        /// how that take is encoded.
        /// </summary>
        private int browserBitrate;

        private readonly ComboBox inputDevice = new ComboBox();
        private readonly ComboBox previewDevice = new ComboBox();
        private readonly TextBox folder = new TextBox();
        /// <summary>
        /// Length of the limited outgoing and incoming previews, kept between 5 and 60 seconds with
        /// 15 as the default.
        /// </summary>
        private readonly NumericUpDown previewSeconds = new NumericUpDown
        {
            Minimum = 5,
            Maximum = 60,
            Value = 15,
            Width = 58
        };
        private readonly ComboBox bitrate = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 75 };
        private readonly TextBox artist = new TextBox { Width = 180, Text = "VOICE TRACK" };
        private readonly TextBox title = new TextBox { Width = 260 };
        private readonly Label outgoing = new Label { AutoSize = false, Height = 26, Dock = DockStyle.Top, Padding = new Padding(8, 5, 0, 0) };
        private readonly Label incoming = new Label { AutoSize = false, Height = 26, Dock = DockStyle.Top, Padding = new Padding(8, 5, 0, 0) };
        private readonly Label status = new Label { AutoSize = false, Height = 28, Dock = DockStyle.Top, Padding = new Padding(8, 6, 0, 0), Text = "Select an outgoing song in ON AIR CONSOLE, then refresh the playlist position." };
        private readonly Label timerLabel = new Label { AutoSize = false, Width = 100, Height = 29, TextAlign = ContentAlignment.MiddleCenter, Font = new Font("Consolas", 11, FontStyle.Bold), Text = "00:00" };
        private readonly ProgressBar inputLevel = new ProgressBar { Minimum = 0, Maximum = 100, Width = 220, Height = 22 };
        /// <summary>
        /// A WinForms timer, so each 200 ms tick updates the elapsed label on the UI thread without
        /// marshalling.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 200 };
        private readonly Stopwatch recordingTime = new Stopwatch();

        /// <summary>
        /// Build has to run before LoadSettings, because LoadSettings selects bitrate and device
        /// items that Build creates or wires up. InitializeBrowserRecorder is async void and
        /// returns at its first await, so the constructor finishes before the microphone page is
        /// ready. RefreshPlaylistContext runs last so the labels and the default title reflect the
        /// host's current selection.
        /// </summary>
        public VoiceTrackControl(Func<AppProfile> getProfile, Action persistProfile, Action<string> diagnosticLog, Func<VoiceTrackPlaylistContext> getContext, Action<string,string,string,int> insert, Action<bool> recordingChanged, Action showPlaylistViewer)
        {
            profileProvider = getProfile;
            saveProfile = persistProfile;
            log = diagnosticLog;
            contextProvider = getContext;
            insertTrack = insert;
            recordingStateChanged = recordingChanged;
            openPlaylistViewer = showPlaylistViewer;
            Dock = DockStyle.Fill;
            audio = new VoiceTrackAudioSession(log);
            // ProgressBar.Value throws outside 0–100, so the level is clamped before it is
            // assigned.
            audio.LevelChanged += level => SafeUi(() => { inputLevel.Value = Math.Max(0, Math.Min(100, level)); });
            audio.StatusChanged += message => SafeUi(() => { status.Text = message; });
            audio.RecordingStopped += OnRecordingStopped;

            recordButton = Button("RECORD VOICE", "record");
            stopRecordButton = Button("STOP RECORDING", "record");
            stopRecordButton.AutoSize = false;
            stopRecordButton.Width = 135;
            stopRecordButton.MinimumSize = new Size(135, 29);
            retakeButton = Button("RETAKE", "themeButton");
            previewVoiceButton = Button("PREVIEW VOICE", "themeButton");
            // A doubled ampersand shows one literal "&" on a WinForms button instead of marking a
            // mnemonic key.
            saveInsertButton = Button("SAVE && INSERT", "themeButton");
            Build();
            LoadSettings();
            InitializeBrowserRecorder();
            RefreshPlaylistContext();
        }

        /// <summary>
        /// Creates every panel and wires each event handler. The profile-saving handlers are
        /// attached only after the controls are filled, and each is still guarded by the loading
        /// flag.
        /// </summary>
        private void Build()
        {
            FlowLayoutPanel devices = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 105, Padding = new Padding(8), WrapContents = true, AutoScroll = true };
            devices.Controls.Add(Label("VOICE MICROPHONE"));
            inputDevice.DropDownStyle = ComboBoxStyle.DropDownList;
            inputDevice.Width = 250;
            devices.Controls.Add(inputDevice);
            devices.Controls.Add(Label("PREVIEW OUTPUT"));
            previewDevice.DropDownStyle = ComboBoxStyle.DropDownList;
            previewDevice.Width = 250;
            devices.Controls.Add(previewDevice);
            Button refresh = Button("REFRESH DEVICES", "themeButton");
            refresh.Click += (a, b) => PopulateDevices();
            devices.Controls.Add(refresh);
            devices.Controls.Add(Label("PREVIEW SEC"));
            devices.Controls.Add(previewSeconds);
            devices.Controls.Add(Label("MP3 KBPS"));
            // These items must exist before LoadSettings assigns bitrate.Text, because a
            // DropDownList only selects text that matches an item.
            bitrate.Items.AddRange(new object[] { "128", "192", "256", "320" });
            devices.Controls.Add(bitrate);
            devices.Controls.Add(Label("SAVE FOLDER"));
            folder.ReadOnly = true;
            folder.Width = 440;
            devices.Controls.Add(folder);
            Button browse = Button("BROWSE", "themeButton");
            browse.Click += (a, b) => BrowseFolder();
            devices.Controls.Add(browse);
            Button openFolder = Button("OPEN FOLDER", "themeButton");
            openFolder.Click += (a, b) => OpenFolder();
            devices.Controls.Add(openFolder);

            Panel contextPanel = new Panel { Dock = DockStyle.Top, Height = 86, Padding = new Padding(8), Tag = "sectionTitle" };
            Button refreshPosition = Button("REFRESH PLAYLIST POSITION", "themeButton");
            refreshPosition.Dock = DockStyle.Right;
            refreshPosition.Width = 190;
            refreshPosition.Click += (a, b) => RefreshPlaylistContext();
            Button viewer = Button("PLAYLIST VIEWER", "themeButton");
            viewer.Dock = DockStyle.Right;
            viewer.Width = 145;
            // The viewer callback may be null, so it is invoked conditionally.
            viewer.Click += (a, b) => openPlaylistViewer?.Invoke();
            contextPanel.Controls.Add(incoming);
            contextPanel.Controls.Add(outgoing);
            contextPanel.Controls.Add(refreshPosition);
            contextPanel.Controls.Add(viewer);

            FlowLayoutPanel content = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 48, Padding = new Padding(8), WrapContents = false };
            content.Controls.Add(Label("ARTIST"));
            content.Controls.Add(artist);
            content.Controls.Add(Label("TITLE"));
            content.Controls.Add(title);

            FlowLayoutPanel controls = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 96, Padding = new Padding(8), WrapContents = true, AutoScroll = true };
            Button outPreview = Button("PREVIEW OUTGOING TAIL", "themeButton");
            outPreview.Click += (a, b) => PreviewOutgoing();
            Button inPreview = Button("PREVIEW INCOMING INTRO", "themeButton");
            inPreview.Click += (a, b) => PreviewIncoming();
            Button stopPreview = Button("STOP PREVIEW", "themeButton");
            stopPreview.Click += (a, b) => audio.StopPreview();
            recordButton.Click += (a, b) => StartRecording();
            stopRecordButton.Click += (a, b) => StopRecording();
            retakeButton.Click += (a, b) => Retake();
            previewVoiceButton.Click += (a, b) => PreviewVoice();
            saveInsertButton.Click += (a, b) => SaveAndInsert();
            controls.Controls.AddRange(new Control[] { outPreview, inPreview, stopPreview, recordButton, stopRecordButton, retakeButton, previewVoiceButton, saveInsertButton, Label("MIC LEVEL"), inputLevel, timerLabel });

            Panel reference = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12) };
            Label help = new Label
            {
                Dock = DockStyle.Fill,
                AutoSize = false,
                Font = new Font("Segoe UI", 10),
                Text = "VOICE TRACK WORKFLOW\r\n\r\n1. In ON AIR CONSOLE, select the song after which the voice track should play.\r\n2. Return here and select REFRESH PLAYLIST POSITION.\r\n3. Select the dedicated microphone and the second sound card used for preview.\r\n4. Preview the outgoing song tail and incoming song intro through that preview device.\r\n5. Record the voice break. Preview music is never recorded into the voice file or sent to program output.\r\n6. Preview, retake, or SAVE & INSERT. The completed stereo MP3 is inserted between the displayed outgoing and incoming songs.\r\n\r\nVoice tracks are recorded as 44.1 kHz stereo MP3 files at the selected bitrate; 192 kbps is the standard default. Draft MP3 takes are stored in the Voice Track Drafts folder so an unexpected shutdown does not erase the take. This first isolated implementation inserts a standalone voice break; it does not overlap or alter the neighboring music files."
            };
            reference.Controls.Add(help);

            // Controls docked to the top are stacked in reverse order of addition. The devices
            // panel, added last, sits at the very top, followed by context, content, controls and
            // status. The help panel, added first, fills the remaining space.
            Controls.Add(reference);
            Controls.Add(status);
            Controls.Add(controls);
            Controls.Add(content);
            Controls.Add(contextPanel);
            Controls.Add(devices);
            // Input devices are saved by endpoint ID and name; their index is always -1 because
            // PopulateDevices builds them from Core Audio, not from WaveIn numbers.
            inputDevice.SelectedIndexChanged += (a, b) => { if (!loading && inputDevice.SelectedItem is DeviceChoice choice) { profileProvider().VoiceTrackInputDeviceIndex = choice.Index; profileProvider().VoiceTrackInputDeviceName = choice.Name; profileProvider().VoiceTrackInputDeviceId = choice.Id; saveProfile(); } };
            // Preview devices are saved by WaveOut device number and product name only;
            // SelectDevice later uses both to find the device again.
            previewDevice.SelectedIndexChanged += (a, b) => { if (!loading && previewDevice.SelectedItem is DeviceChoice choice) { profileProvider().VoiceTrackPreviewDeviceIndex = choice.Index; profileProvider().VoiceTrackPreviewDeviceName = choice.Name; saveProfile(); } };
            previewSeconds.ValueChanged += (a, b) => { if (!loading) { profileProvider().VoiceTrackPreviewSeconds = (int)previewSeconds.Value; saveProfile(); } };
            // The bitrate is saved only when the text parses as an integer; all the list items are
            // numeric, so any selected item does.
            bitrate.SelectedIndexChanged += (a, b) => { int value; if (!loading && int.TryParse(bitrate.Text, out value)) { profileProvider().VoiceTrackBitrate = value; saveProfile(); } };
            // The custom TimeSpan format "mm\:ss" needs the colon escaped and shows only the
            // minutes component. A 1 h 05 min take would display as 05:00.
            timer.Tick += (a, b) => timerLabel.Text = recordingTime.Elapsed.ToString("mm\\:ss");
            UpdateButtons();
        }

        /// <summary>
        /// Asks the host for the current outgoing and incoming tracks; a null context shows "—" for
        /// both. Whenever an outgoing track exists, the title box is overwritten. SaveAndInsert and
        /// both song previews call this first, so they reset a typed title in that case.
        /// </summary>
        public void RefreshPlaylistContext()
        {
            context = contextProvider();
            outgoing.Text = "OUTGOING: " + TrackName(context == null ? null : context.Outgoing);
            incoming.Text = "INCOMING: " + TrackName(context == null ? null : context.Incoming);
            if (context != null && context.Outgoing != null)
                title.Text = "Voice Track after " + (context.Outgoing.Title ?? Path.GetFileNameWithoutExtension(context.Outgoing.FilePath));
        }

        /// <summary>
        /// Fills the folder, preview length, bitrate and device selections from the profile with
        /// loading set. The finally block clears loading even if creating the folder throws.
        /// </summary>
        private void LoadSettings()
        {
            loading = true;
            try
            {
                string voiceFolder = profileProvider().VoiceTrackFolder;
                // With no saved folder, an existing "NORREZO Voice Tracks" folder under Documents
                // is preferred; otherwise the other named Documents folder is used. The chosen
                // path is not written back to the profile here.
                if (String.IsNullOrWhiteSpace(voiceFolder))
                {
                    string previous = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "NORREZO Voice Tracks");
                    voiceFolder = Directory.Exists(previous)
                        ? previous
                        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BrabeRix Voice Tracks");
                }
                Directory.CreateDirectory(voiceFolder);
                folder.Text = voiceFolder;
                // A stored value of 0 or less becomes 15, and the result is clamped to the box's
                // range: 90 becomes 60 and 3 becomes 5.
                previewSeconds.Value = Math.Max(previewSeconds.Minimum, Math.Min(previewSeconds.Maximum, profileProvider().VoiceTrackPreviewSeconds <= 0 ? 15 : profileProvider().VoiceTrackPreviewSeconds));
                bitrate.Text = (profileProvider().VoiceTrackBitrate <= 0 ? 192 : profileProvider().VoiceTrackBitrate).ToString();
                // A stored bitrate that is not in the list, such as 160, leaves SelectedIndex at
                // -1, so the box falls back to 192.
                if (bitrate.SelectedIndex < 0) bitrate.Text = "192";
                PopulateDevices();
            }
            finally
            {
                loading = false;
            }
        }

        /// <summary>
        /// Rebuilds both device lists and selects the saved devices again. Capture inputs come from
        /// active Core Audio endpoints, and preview outputs from WaveOut device numbers 0 to
        /// DeviceCount-1. When the REFRESH DEVICES button triggers this, loading is false, so the
        /// re-selection fires the handlers and saves the matched devices to the profile.
        /// </summary>
        private void PopulateDevices()
        {
            int savedPreview = profileProvider().VoiceTrackPreviewDeviceIndex;
            inputDevice.Items.Clear();
            previewDevice.Items.Clear();
            using (var enumerator = new MMDeviceEnumerator())
                foreach (var device in enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active))
                    inputDevice.Items.Add(new DeviceChoice { Index = -1, Id = device.ID, Name = device.FriendlyName });
            for (int i = 0; i < WaveOut.DeviceCount; i++)
                previewDevice.Items.Add(new DeviceChoice { Index = i, Name = WaveOut.GetCapabilities(i).ProductName });
            SelectInputDevice(inputDevice, profileProvider().VoiceTrackInputDeviceId, profileProvider().VoiceTrackInputDeviceName);
            SelectDevice(previewDevice, savedPreview, profileProvider().VoiceTrackPreviewDeviceName);
            status.Text = inputDevice.Items.Count + " recording input(s), " + previewDevice.Items.Count + " preview output(s) found.";
        }

        /// <summary>
        /// Holds loading true during the rebuild so the re-selection is not saved. It restores the
        /// previous value rather than false, so a call made while LoadSettings is running leaves
        /// loading set.
        /// </summary>
        public void RefreshSavedDevices()
        {
            bool wasLoading = loading;
            loading = true;
            try { PopulateDevices(); }
            finally { loading = wasLoading; }
        }

        /// <summary>
        /// Lets the host play a whole file on the selected preview device. It passes no tail flag
        /// and a 0 limit. Unlike Preview, it throws instead of showing a message when no device is
        /// selected.
        /// </summary>
        public void PrelistenFile(string path)
        {
            DeviceChoice choice = previewDevice.SelectedItem as DeviceChoice;
            if (choice == null) throw new InvalidOperationException("Select a Prelisten output device in SYSTEMS > THEME & SETTINGS.");
            audio.PlayPreview(path, choice.Index, false, 0);
        }

        public void StopPrelisten()
        {
            audio.StopPreview();
        }
        /// <summary>
        /// The first pass needs a matching device number and, if a name was saved, a matching name.
        /// The second pass matches the name alone. If saved "2: Desk" is now device 1, the first
        /// pass fails and the second finds it at 1. With no match the first item is selected; an
        /// empty list is left with no selection.
        /// </summary>
        private static void SelectDevice(ComboBox box, int index, string name)
        {
            DeviceChoice match = box.Items.Cast<DeviceChoice>().FirstOrDefault(x => x.Index == index && (String.IsNullOrWhiteSpace(name) || String.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)));
            if (match == null && !String.IsNullOrWhiteSpace(name))
                match = box.Items.Cast<DeviceChoice>().FirstOrDefault(x => String.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (match != null) box.SelectedItem = match;
            else if (box.Items.Count > 0) box.SelectedIndex = 0;
        }
        /// <summary>
        /// Matches on the Core Audio endpoint ID first, then on the friendly name, then falls back
        /// to the first item, because an endpoint ID can identify the device even if its display
        /// name changes.
        /// </summary>
        private static void SelectInputDevice(ComboBox box, string id, string name)
        {
            DeviceChoice match = !String.IsNullOrWhiteSpace(id)
                ? box.Items.Cast<DeviceChoice>().FirstOrDefault(x => String.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase))
                : null;
            if (match == null && !String.IsNullOrWhiteSpace(name))
                match = box.Items.Cast<DeviceChoice>().FirstOrDefault(x => String.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (match != null) box.SelectedItem = match;
            else if (box.Items.Count > 0) box.SelectedIndex = 0;
        }

        /// <summary>
        /// Prepares a draft path and the raw WAV writer, then asks the page to start capturing.
        /// Recording actually begins only when "started" arrives in BrowserRecorderMessage. Any
        /// exception, including the engine-not-ready case, is caught below and shown as a warning.
        /// </summary>
        private void StartRecording()
        {
            DeviceChoice choice = inputDevice.SelectedItem as DeviceChoice;
            if (choice == null)
            {
                MessageBox.Show(this, "Select a voice microphone first.", "VOICE TRACK");
                return;
            }
            try
            {
                Directory.CreateDirectory(Path.Combine(folder.Text, "Voice Track Drafts"));
                // UniquePath adds _2, _3 and so on when a draft with the same timestamped name
                // already exists.
                draftPath = UniquePath(Path.Combine(folder.Text, "Voice Track Drafts"), "VoiceTrack_Draft_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), ".mp3");
                int kbps;
                int selectedBitrate = int.TryParse(bitrate.Text, out kbps) ? kbps : 192;
                if (!browserRecorderReady || browserRecorder?.CoreWebView2 == null)
                    throw new InvalidOperationException("The Voice Track microphone engine is still loading. Wait a moment and try again.");
                browserRawPath = draftPath + ".capture.wav";
                browserFinalPath = draftPath;
                browserBitrate = selectedBitrate;
                // The WAV format has to match the chunks the page sends, because
                // BrowserRecorderMessage writes them as-is and reads their peaks as 16-bit
                // little-endian samples.
                browserWriter = new WaveFileWriter(browserRawPath, new WaveFormat(48000, 16, 1));
                browserStarting = true;
                // The deviceId value sent to the page is the device's friendly name, not its
                // endpoint ID.
                browserRecorder.CoreWebView2.PostWebMessageAsJson(new JavaScriptSerializer().Serialize(new { cmd = "start", deviceId = choice.Name }));
                status.Text = "STARTING SELECTED VOICE TRACK INPUT...";
                UpdateButtons();
            }
            catch (Exception ex)
            {
                browserStarting = false;
                try { browserWriter?.Dispose(); } catch { }
                browserWriter = null;
                MessageBox.Show(this, ex.Message, "VOICE TRACK RECORDING", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// Only posts "stop" to the page; the flags, timer and encoding are handled when the page
        /// replies with "stopped" or "error".
        /// </summary>
        private void StopRecording()
        {
            try { if (browserRecorder?.CoreWebView2 != null) browserRecorder.CoreWebView2.PostWebMessageAsJson("{\"cmd\":\"stop\"}"); }
            catch (Exception ex) { MessageBox.Show(this, ex.Message, "VOICE TRACK"); }
        }

        /// <summary>
        /// Handles the audio session's RecordingStopped event. The host is told that recording has
        /// ended before the UI work is posted through SafeUi. The given path becomes the draft
        /// whether or not the file exists, and the status line reports which case applies.
        /// </summary>
        private void OnRecordingStopped(string path)
        {
            try { recordingStateChanged?.Invoke(false); } catch { }
            SafeUi(() =>
            {
                recordingTime.Stop();
                timer.Stop();
                timerLabel.Text = recordingTime.Elapsed.ToString("mm\\:ss");
                draftPath = path;
                status.Text = File.Exists(path) ? "VOICE TAKE READY: " + Path.GetFileName(path) : "Voice recording stopped without a saved take.";
                UpdateButtons();
            });
        }

        /// <summary>
        /// Refreshes the context first, so the preview plays the song selected on the console right
        /// now.
        /// </summary>
        private void PreviewOutgoing()
        {
            RefreshPlaylistContext();
            if (context?.Outgoing == null) { MessageBox.Show(this, "Select an outgoing playlist song first.", "VOICE TRACK"); return; }
            Preview(context.Outgoing.FilePath, true, true);
        }
        private void PreviewIncoming()
        {
            RefreshPlaylistContext();
            if (context?.Incoming == null) { MessageBox.Show(this, "There is no incoming playlist song after the selected item.", "VOICE TRACK"); return; }
            Preview(context.Incoming.FilePath, false, true);
        }
        /// <summary>
        /// Plays the whole draft: limit is false, so the length argument passed on is 0.
        /// </summary>
        private void PreviewVoice()
        {
            if (!File.Exists(draftPath)) return;
            Preview(draftPath, false, false);
        }
        /// <summary>
        /// The length passed to the session is the preview-seconds value when limit is true and 0
        /// otherwise. Playback errors are shown as a warning, not thrown.
        /// </summary>
        private void Preview(string path, bool tail, bool limit = true)
        {
            DeviceChoice choice = previewDevice.SelectedItem as DeviceChoice;
            if (choice == null) { MessageBox.Show(this, "Select the second sound card for preview.", "VOICE TRACK"); return; }
            try { audio.PlayPreview(path, choice.Index, tail, limit ? (double)previewSeconds.Value : 0); }
            catch (Exception error) { MessageBox.Show(this, error.Message, "VOICE TRACK PREVIEW", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        }

        /// <summary>
        /// Asks for confirmation only when a draft file exists; answering anything but Yes keeps
        /// it. If the delete fails, draftPath is kept and the buttons stay as they are.
        /// </summary>
        private void Retake()
        {
            if (browserRecording)
            {
                MessageBox.Show(this, "Stop recording before starting a retake.", "VOICE TRACK");
                return;
            }
            if (File.Exists(draftPath) && MessageBox.Show(this, "Delete this draft take and record another?", "VOICE TRACK", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
            audio.StopPreview();
            try { if (File.Exists(draftPath)) File.Delete(draftPath); } catch (Exception ex) { MessageBox.Show(this, ex.Message, "VOICE TRACK"); return; }
            draftPath = null;
            timerLabel.Text = "00:00";
            status.Text = "Ready for a new voice take.";
            UpdateButtons();
        }

        /// <summary>
        /// Copies the draft into the save folder under a unique name and hands it to the host. The
        /// draft stays in the drafts folder because it is copied, not moved. Any exception leaves
        /// draftPath set, so the user can try again.
        /// </summary>
        private void SaveAndInsert()
        {
            if (!File.Exists(draftPath) || browserRecording) return;
            RefreshPlaylistContext();
            if (context?.Outgoing == null)
            {
                MessageBox.Show(this, "Select the outgoing playlist song and refresh the playlist position before inserting.", "VOICE TRACK");
                return;
            }
            try
            {
                Directory.CreateDirectory(folder.Text);
                string title = String.IsNullOrWhiteSpace(this.title.Text) ? "Voice Track" : this.title.Text.Trim();
                // Example: the title "AC/DC break" becomes "AC_DC break_" followed by the
                // timestamp, because SafeFileName replaces every invalid file-name character with
                // an underscore.
                string baseName = SafeFileName(title + "_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
                string final = UniquePath(folder.Text, baseName, ".mp3");
                File.Copy(draftPath, final, false);
                insertTrack(final, title, String.IsNullOrWhiteSpace(artist.Text) ? "VOICE TRACK" : artist.Text.Trim(), context.InsertIndex);
                // InsertIndex is logged plus one, so the log shows the position counting from 1.
                log?.Invoke("VOICE TRACK: Saved and inserted - " + final + " - playlist index " + (context.InsertIndex + 1));
                status.Text = "SAVED AND INSERTED: " + Path.GetFileName(final);
                // Clearing draftPath disables retake, preview and insert until the next take.
                draftPath = null;
                timerLabel.Text = "00:00";
                UpdateButtons();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "The voice take was not inserted. The draft remains available.\r\n\r\n" + ex.Message, "VOICE TRACK", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// A folder is accepted only if a test file can be created in it and deleted again. The
        /// profile is updated only after that test succeeds.
        /// </summary>
        private void BrowseFolder()
        {
            using (var browser = new FolderBrowserDialog { Description = "Select the Voice Track save folder", SelectedPath = folder.Text })
            {
                if (browser.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    Directory.CreateDirectory(browser.SelectedPath);
                    string test = Path.Combine(browser.SelectedPath, ".voice-track-write-test");
                    File.WriteAllText(test, "test");
                    File.Delete(test);
                    folder.Text = browser.SelectedPath;
                    profileProvider().VoiceTrackFolder = browser.SelectedPath;
                    saveProfile();
                }
                catch (Exception error) { MessageBox.Show(this, "That folder is not writable.\r\n\r\n" + error.Message, "VOICE TRACK", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            }
        }

        /// <summary>
        /// Creates the folder first so opening it through the shell does not fail on a missing
        /// path.
        /// </summary>
        private void OpenFolder()
        {
            try { Directory.CreateDirectory(folder.Text); Process.Start(new ProcessStartInfo(folder.Text) { UseShellExecute = true }); }
            catch (Exception error) { MessageBox.Show(this, error.Message, "VOICE TRACK"); }
        }

        /// <summary>
        /// Record is enabled only when idle and Stop only while starting or recording. Retake,
        /// preview and insert also need an existing draft file.
        /// </summary>
        private void UpdateButtons()
        {
            bool busy = browserStarting || browserRecording;
            bool hasDraft = File.Exists(draftPath);
            recordButton.Enabled = !busy;
            stopRecordButton.Enabled = busy;
            retakeButton.Enabled = !busy && hasDraft;
            previewVoiceButton.Enabled = !busy && hasDraft;
            saveInsertButton.Enabled = !busy && hasDraft;
        }

        /// <summary>
        /// Builds the hidden WebView2 microphone engine. Because this method is async void, every
        /// failure is caught here and shown in the status line instead of being thrown. The engine
        /// counts as ready only once the page sends "ready", not when this method returns.
        /// </summary>
        private async void InitializeBrowserRecorder()
        {
            try
            {
                browserRecorder = new Microsoft.Web.WebView2.WinForms.WebView2
                {
                    Size = new Size(1, 1),
                    Location = new Point(-20, -20),
                    TabStop = false
                };
                // The control is added to the form but kept 1×1 and off-screen, so it is hosted
                // without being visible.
                Controls.Add(browserRecorder);
                browserRecorder.SendToBack();
                string dataFolder = Path.Combine(AppEdition.LocalDataFolder, "Voice Track Web Audio");
                // The browser profile is kept in its own folder under the application's local data
                // folder.
                CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, dataFolder);
                await browserRecorder.EnsureCoreWebView2Async(environment);
                browserRecorder.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                browserRecorder.CoreWebView2.Settings.AreDevToolsEnabled = false;
                // Microphone requests are allowed automatically so capture starts without a
                // prompt; all other permission kinds keep their default handling.
                browserRecorder.CoreWebView2.PermissionRequested += (s, e) =>
                {
                    if (e.PermissionKind == CoreWebView2PermissionKind.Microphone)
                    {
                        e.State = CoreWebView2PermissionState.Allow;
                        e.Handled = true;
                    }
                };
                browserRecorder.CoreWebView2.WebMessageReceived += BrowserRecorderMessage;
                // Serves the application's base directory under a virtual https host, so
                // MicEngine.html is loaded from the install folder.
                browserRecorder.CoreWebView2.SetVirtualHostNameToFolderMapping(
                    "bbvoicetrack.local",
                    AppDomain.CurrentDomain.BaseDirectory,
                    CoreWebView2HostResourceAccessKind.DenyCors);
                browserRecorder.Source = new Uri("https://bbvoicetrack.local/MicEngine.html");
            }
            catch (Exception ex)
            {
                status.Text = "VOICE TRACK MICROPHONE ENGINE ERROR: " + ex.Message;
                log?.Invoke(status.Text);
            }
        }

        /// <summary>
        /// WebView2 raises this on the UI thread, so controls are updated directly. Every message
        /// is a JSON object, and its "type" value chooses the branch. An unknown type is ignored,
        /// and any parsing or writing exception ends the take through CompleteBrowserRecording.
        /// </summary>
        private void BrowserRecorderMessage(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                var message = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(e.WebMessageAsJson);
                string type = message.ContainsKey("type") ? Convert.ToString(message["type"]) : "";
                if (type == "ready")
                {
                    browserRecorderReady = true;
                    status.Text = "Voice Track microphone engine ready.";
                }
                else if (type == "audio" && browserRecording && browserWriter != null)
                {
                    byte[] samples = Convert.FromBase64String(Convert.ToString(message["data"]));
                    browserWriter.Write(samples, 0, samples.Length);
                    int peak = 0;
                    // Each pair of bytes is read as a signed little-endian 16-bit sample, and an
                    // odd trailing byte is skipped. Bytes 00 80 give -32768, whose absolute value
                    // scaled by 100/32767 is 100; the clamp below keeps the bar within range.
                    for (int i = 0; i + 1 < samples.Length; i += 2)
                    {
                        int value = Math.Abs((int)(short)(samples[i] | (samples[i + 1] << 8)));
                        if (value > peak) peak = value;
                    }
                    inputLevel.Value = Math.Max(0, Math.Min(100, peak * 100 / 32767));
                }
                else if (type == "started")
                {
                    browserStarting = false;
                    browserRecording = true;
                    recordingStateChanged?.Invoke(true);
                    recordingTime.Restart();
                    timer.Start();
                    UpdateButtons();
                    status.Text = "RECORDING VOICE TAKE FROM " + (message.ContainsKey("label") ? Convert.ToString(message["label"]) : "SELECTED INPUT");
                    log?.Invoke("VOICE TRACK: Isolated Web Audio recording started.");
                }
                else if (type == "stopped")
                {
                    // Checking the recording flag makes a second "stopped", or one arriving while
                    // not recording, do nothing.
                    if (browserRecording) CompleteBrowserRecording(null);
                }
                else if (type == "error")
                {
                    // Unlike "stopped", an error completes the take whatever the state, which also
                    // clears draftPath.
                    CompleteBrowserRecording(new InvalidOperationException(message.ContainsKey("message") ? Convert.ToString(message["message"]) : "Voice Track microphone error."));
                }
            }
            catch (Exception ex)
            {
                CompleteBrowserRecording(ex);
            }
        }

        /// <summary>
        /// Resets the capture state, then either encodes the raw WAV into the draft MP3 or reports
        /// the failure. A passed-in error is rethrown inside the try, so it shares the failure
        /// path. The finally block always tells the host recording has ended and refreshes the
        /// buttons.
        /// </summary>
        private void CompleteBrowserRecording(Exception error)
        {
            browserStarting = false;
            browserRecording = false;
            recordingTime.Stop();
            timer.Stop();
            inputLevel.Value = 0;
            // NAudio's WaveFileWriter writes the final header lengths when it is disposed, so it
            // must be closed before the file is encoded.
            try { browserWriter?.Dispose(); } catch { }
            browserWriter = null;
            try
            {
                if (error != null) throw error;
                if (String.IsNullOrWhiteSpace(browserRawPath) || String.IsNullOrWhiteSpace(browserFinalPath))
                    throw new InvalidOperationException("The Voice Track temporary recording path was unavailable.");
                VoiceTrackAudioSession.EncodeStereoMp3(browserRawPath, browserFinalPath, browserBitrate);
                // The raw capture is deleted only after a successful encode.
                try { File.Delete(browserRawPath); } catch { }
                draftPath = browserFinalPath;
                status.Text = "VOICE TAKE READY: " + Path.GetFileName(draftPath);
                log?.Invoke("VOICE TRACK: Stereo MP3 ready - " + draftPath);
            }
            catch (Exception ex)
            {
                draftPath = null;
                status.Text = "VOICE TRACK RECORDING FAILED: " + ex.Message;
                log?.Invoke(status.Text);
            }
            finally
            {
                recordingStateChanged?.Invoke(false);
                browserRawPath = null;
                browserFinalPath = null;
                UpdateButtons();
            }
        }

        /// <summary>
        /// Posts the action to the UI thread only when a handle exists and the control is not
        /// disposed; otherwise it is dropped. Exceptions from the call are swallowed so a race with
        /// disposal cannot escape.
        /// </summary>
        private void SafeUi(Action action) { try { if (!IsDisposed && IsHandleCreated) BeginInvoke(action); } catch { } }
        private static Label Label(string text) { return new Label { Text = text, AutoSize = true, Margin = new Padding(7, 8, 3, 0), Font = new Font("Segoe UI", 8, FontStyle.Bold) }; }
        private static Button Button(string text, string tag) { return new Button { Text = text, AutoSize = true, Height = 29, FlatStyle = FlatStyle.Flat, Tag = tag }; }
        /// <summary>
        /// Gives "Artist - Title" when an artist is set; otherwise the title, or the file name
        /// without extension, and "—" for no track.
        /// </summary>
        private static string TrackName(Track track) { return track == null ? "—" : String.IsNullOrWhiteSpace(track.Artist) ? (track.Title ?? Path.GetFileNameWithoutExtension(track.FilePath)) : track.Artist + " - " + track.Title; }
        private static string SafeFileName(string value) { foreach (char c in Path.GetInvalidFileNameChars()) value = value.Replace(c, '_'); return String.IsNullOrWhiteSpace(value) ? "Voice Track" : value; }
        /// <summary>
        /// Example: if "take.mp3" exists it tries "take_2.mp3", then "take_3.mp3", until it finds a
        /// free name.
        /// </summary>
        private static string UniquePath(string directory, string name, string extension) { string path = Path.Combine(directory, name + extension); int number = 2; while (File.Exists(path)) path = Path.Combine(directory, name + "_" + number++ + extension); return path; }

        /// <summary>
        /// Posts a stop if a take is in progress, then releases the writer, timer, audio session
        /// and browser. No encoding happens during disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try { if (browserRecording) StopRecording(); } catch { }
                try { browserWriter?.Dispose(); } catch { }
                timer.Stop();
                timer.Dispose();
                audio.Dispose();
                browserRecorder?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Represents one device in either combo box: capture inputs have Index -1 and are
        /// identified by Id, and WaveOut outputs by their number. ToString shows inputs by name
        /// alone and outputs as "number: name".
        /// </summary>
        private sealed class DeviceChoice
        {
            public int Index;
            public string Name;
            public string Id;
            public override string ToString() { return Index < 0 ? Name : Index + ": " + Name; }
        }
    }
}
