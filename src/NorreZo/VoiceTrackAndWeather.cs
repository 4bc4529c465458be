/*
 * Records a voice take from a chosen WASAPI input into a raw WAV file, then turns it into a 44.1
 * kHz stereo MP3 once capture stops, and plays previews on a chosen output device. It also holds a
 * playlist viewer form, a hover window for weather text, and the weather data classes.
 * StartRecording opens the device and writer under one lock. CaptureData appends each buffer and
 * reports a peak level. CaptureStopped takes the recording state out of the shared fields,
 * releases it and encodes through EncodeStereoMp3, which upmixes with
 * VoiceTrackStereoSampleProvider. The same lock guards the recording fields and the preview
 * fields, and events are raised outside it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using NAudio.CoreAudioApi;
using NAudio.Lame;
using NAudio.Dsp;
using System.Xml.XPath;

namespace NorreZo
{
    /// <summary>
    /// Holds at most one recording and one preview at a time. LevelChanged is raised from the
    /// capture data callback, so a UI handler must marshal to its own thread.
    /// </summary>
    public sealed class VoiceTrackAudioSession : IDisposable
    {
        /// <summary>
        /// Guards capture, recordingDevice, writer, both paths, recordingBitrate, previewOutput and
        /// previewReader. Every event is invoked after the lock is released, so a handler can call
        /// back into the session.
        /// </summary>
        private readonly object sync = new object();
        private readonly Action<string> log;
        private WasapiCapture capture;
        private MMDevice recordingDevice;
        private WaveFileWriter writer;
        /// <summary>
        /// rawCapturePath is recordingPath plus ".capture.wav". It is deleted after a good encode
        /// and kept if encoding fails.
        /// </summary>
        private string recordingPath, rawCapturePath;
        private int recordingBitrate;
        private WaveOutEvent previewOutput;
        private AudioFileReader previewReader;

        /// <summary>
        /// Receives a 0 to 100 peak percentage for each capture buffer, and 0 once recording has
        /// stopped.
        /// </summary>
        public event Action<int> LevelChanged;
        public event Action<string> StatusChanged;
        /// <summary>
        /// Receives the finished MP3 path on success, or null when capture or encoding failed.
        /// </summary>
        public event Action<string> RecordingStopped;
        /// <summary>
        /// Becomes false as soon as CaptureStopped clears capture, which happens before encoding
        /// starts.
        /// </summary>
        public bool IsRecording { get { lock (sync) return capture != null; } }

        public VoiceTrackAudioSession(Action<string> diagnosticLog) { log = diagnosticLog; }

        /// <summary>
        /// Throws if a take is already running or deviceId is blank. Device and file errors are
        /// rethrown after rollback. The path must include a directory part, because that directory
        /// is created first.
        /// </summary>
        public void StartRecording(string deviceId, string path, int bitrate)
        {
            lock (sync)
            {
                if (capture != null) throw new InvalidOperationException("A voice take is already recording.");
                if (string.IsNullOrWhiteSpace(deviceId)) throw new InvalidOperationException("Select a Voice Track microphone.");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var enumerator = new MMDeviceEnumerator();
                MMDevice device = null;
                WasapiCapture recorder = null;
                WaveFileWriter file = null;
                // For example, "D:\takes\intro.mp3" is captured to
                // "D:\takes\intro.mp3.capture.wav".
                string raw = path + ".capture.wav";
                try
                {
                    device = enumerator.GetDevice(deviceId);
                    // WASAPI capture uses the Windows endpoint's native mix format; MP3 writing
                    // remains the internal format boundary.
                    recorder = new WasapiCapture(device);
                    file = new WaveFileWriter(raw, recorder.WaveFormat);
                    // Handlers are attached before the fields are set. CaptureData waits on the
                    // lock held here, so it sees the fields only once they are complete.
                    recorder.DataAvailable += CaptureData;
                    recorder.RecordingStopped += CaptureStopped;
                    capture = recorder;
                    recordingDevice = device;
                    writer = file;
                    recordingPath = path;
                    rawCapturePath = raw;
                    // Clamps the bitrate into 128 to 320 kbps: 96 becomes 128 and 400 becomes 320.
                    recordingBitrate = Math.Max(128, Math.Min(320, bitrate));
                    recorder.StartRecording();
                    // Nulling the locals hands ownership to the fields. From here on, only
                    // CaptureStopped disposes these objects.
                    recorder = null;
                    file = null;
                    device = null;
                }
                catch
                {
                    // The catch disposes only what is still held locally, newest first. Errors
                    // from disposal are swallowed so the original exception is the one rethrown,
                    // and the fields are reset so IsRecording reads false.
                    try { file?.Dispose(); } catch { }
                    try { recorder?.Dispose(); } catch { }
                    try { device?.Dispose(); } catch { }
                    capture = null;
                    recordingDevice = null;
                    writer = null;
                    recordingPath = null;
                    rawCapturePath = null;
                    throw;
                }
                finally { enumerator.Dispose(); }
            }
            // Logging and status run after the lock is released.
            if (log != null) log("VOICE TRACK: Recording started on isolated WASAPI input - " + path);
            if (StatusChanged != null) StatusChanged("RECORDING VOICE TAKE - FINAL OUTPUT WILL BE 44.1 KHZ STEREO MP3");
        }

        /// <summary>
        /// Does nothing when no take is running. It only requests the stop; closing the file and
        /// encoding happen later in CaptureStopped, which takes the lock itself.
        /// </summary>
        public void StopRecording()
        {
            WasapiCapture recorder;
            lock (sync) recorder = capture;
            if (recorder != null) recorder.StopRecording();
        }

        /// <summary>
        /// Writes each buffer to the raw file and flushes it, then scans the whole buffer for its
        /// largest absolute sample. Buffers from any recorder other than the current one are
        /// dropped.
        /// </summary>
        private void CaptureData(object sender, WaveInEventArgs e)
        {
            int detectedPeak = 0;
            lock (sync)
            {
                if (writer == null || sender != capture) return;
                writer.Write(e.Buffer, 0, e.BytesRecorded);
                writer.Flush();
                // Publish the strongest sample in the WASAPI buffer, not merely buffer byte zero.
                if (capture.WaveFormat.Encoding == WaveFormatEncoding.IeeeFloat && capture.WaveFormat.BitsPerSample == 32)
                {
                    // In 32-bit float, a sample of -0.5 gives level 16383. Values above 1.0 are
                    // capped at 32767.
                    for (int offset = 0; offset + 3 < e.BytesRecorded; offset += 4)
                    {
                        float sample = Math.Abs(BitConverter.ToSingle(e.Buffer, offset));
                        int level = (int)Math.Min(32767f, sample * 32767f);
                        if (level > detectedPeak) detectedPeak = level;
                    }
                }
                else if (capture.WaveFormat.BitsPerSample == 16)
                {
                    for (int offset = 0; offset + 1 < e.BytesRecorded; offset += 2)
                    {
                        // This assembles a little-endian 16-bit sample. The absolute value is taken
                        // in int, so -32768 gives 32768.
                        int level = Math.Abs((int)(short)(e.Buffer[offset] | (e.Buffer[offset + 1] << 8)));
                        if (level > detectedPeak) detectedPeak = level;
                    }
                }
            }
            Action<int> callback = LevelChanged;
            // Scales the peak to a percentage: 16383 gives 49, 32767 gives 100, and 32768 is
            // capped at 100.
            if (callback != null) callback((int)Math.Min(100, (detectedPeak * 100L) / 32767L));
        }

        /// <summary>
        /// Runs once per stop, whether requested or caused by a device error. It moves every
        /// recording field into locals under the lock, releases the objects outside it, and then
        /// either reports the error or encodes.
        /// </summary>
        private void CaptureStopped(object sender, StoppedEventArgs e)
        {
            WasapiCapture openRecorder;
            MMDevice openDevice;
            WaveFileWriter openWriter;
            string finalPath, tempPath;
            int bitrate;
            lock (sync)
            {
                // Stop events from a recorder that is not the current capture are ignored.
                if (sender != capture) return;
                openRecorder = capture;
                openDevice = recordingDevice;
                openWriter = writer;
                finalPath = recordingPath;
                tempPath = rawCapturePath;
                bitrate = recordingBitrate;
                // Clearing the fields here lets a new StartRecording succeed while this take is
                // still encoding.
                capture = null;
                recordingDevice = null;
                writer = null;
                recordingPath = null;
                rawCapturePath = null;
                recordingBitrate = 0;
            }
            // The writer must be closed before encoding so that AudioFileReader can open a
            // finished WAV file.
            try { openWriter?.Dispose(); } catch { }
            try { openRecorder?.Dispose(); } catch { }
            try { openDevice?.Dispose(); } catch { }
            if (LevelChanged != null) LevelChanged(0);
            // After a capture error the raw file is left on disk and is not encoded.
            if (e.Exception != null)
            {
                if (log != null) log("VOICE TRACK RECORDING ERROR: " + e.Exception.Message);
                if (StatusChanged != null) StatusChanged("VOICE RECORDING FAILED: " + e.Exception.Message);
                if (RecordingStopped != null) RecordingStopped(null);
                return;
            }
            try
            {
                if (StatusChanged != null) StatusChanged("ENCODING 44.1 KHZ STEREO MP3...");
                // Encoding runs synchronously on the thread that raised the stop event.
                EncodeStereoMp3(tempPath, finalPath, bitrate);
                try { File.Delete(tempPath); } catch { }
                if (log != null) log("VOICE TRACK: Stereo MP3 ready - " + finalPath);
                if (StatusChanged != null) StatusChanged("VOICE TAKE READY: " + Path.GetFileName(finalPath));
                if (RecordingStopped != null) RecordingStopped(finalPath);
            }
            catch (Exception ex)
            {
                if (log != null) log("VOICE TRACK ENCODE ERROR: " + ex.Message + " - raw capture retained at " + tempPath);
                if (StatusChanged != null) StatusChanged("VOICE TRACK ENCODE FAILED - RAW CAPTURE RETAINED");
                if (RecordingStopped != null) RecordingStopped(null);
            }
        }

        /// <summary>
        /// Reads the source as float samples and makes them stereo. It resamples to 44100 Hz only
        /// when the rate differs, then converts to 16-bit PCM for LAME. For example, a 48 kHz mono
        /// capture is duplicated to stereo, resampled to 44.1 kHz and written at the clamped
        /// bitrate.
        /// </summary>
        public static void EncodeStereoMp3(string sourcePath, string destinationPath, int bitrate)
        {
            using (var reader = new AudioFileReader(sourcePath))
            {
                ISampleProvider stereo = new VoiceTrackStereoSampleProvider(reader);
                if (stereo.WaveFormat.SampleRate != 44100)
                {
                    stereo = new WdlResamplingSampleProvider(stereo, 44100);
                }
                IWaveProvider pcm = new SampleToWaveProvider16(stereo);
                using (var writer = new LameMP3FileWriter(destinationPath, pcm.WaveFormat, Math.Max(128, Math.Min(320, bitrate))))
                {
                    var buffer = new byte[32768];
                    int read;
                    while ((read = pcm.Read(buffer, 0, buffer.Length)) > 0) writer.Write(buffer, 0, read);
                }
            }
        }

        /// <summary>
        /// A missing file throws before any current preview is stopped. With tail set it plays the
        /// last seconds, otherwise the first seconds; seconds of 0 or less plays the whole file.
        /// For example, a 90 s file with tail and 10 s starts at 80 s, while 120 s gives Max(0,
        /// -30) and starts at 0.
        /// </summary>
        public void PlayPreview(string path, int deviceNumber, bool tail, double seconds)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("Preview audio is unavailable.", path);
            StopPreview();
            AudioFileReader reader = null;
            WaveOutEvent output = null;
            try
            {
                reader = new AudioFileReader(path);
                if (tail && seconds > 0) reader.CurrentTime = TimeSpan.FromSeconds(Math.Max(0, reader.TotalTime.TotalSeconds - seconds));
                ISampleProvider source = reader;
                if (!tail && seconds > 0) source = new OffsetSampleProvider(reader) { Take = TimeSpan.FromSeconds(seconds) };
                // deviceNumber is the WaveOut device index, and playback uses a 200 ms buffer
                // latency.
                output = new WaveOutEvent { DeviceNumber = deviceNumber, DesiredLatency = 200 };
                output.Init(new SampleToWaveProvider(source));
                // The handler captures this exact output. A PlaybackStopped from an older output
                // then cannot release a newer preview, because CleanupPreview compares against
                // previewOutput.
                WaveOutEvent expected = output;
                output.PlaybackStopped += delegate { CleanupPreview(expected); };
                // Ownership passes to the fields before Play. If Play throws, the catch sees null
                // locals and the objects stay in the fields for StopPreview to release.
                lock (sync) { previewReader = reader; previewOutput = output; }
                reader = null;
                output = null;
                previewOutput.Play();
                if (log != null) log("VOICE TRACK PREVIEW: " + Path.GetFileName(path) + " on isolated output device " + deviceNumber);
                if (StatusChanged != null) StatusChanged("PREVIEWING ON SECONDARY OUTPUT: " + Path.GetFileName(path));
            }
            catch
            {
                if (output != null) output.Dispose();
                if (reader != null) reader.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Swaps the preview fields out under the lock, then stops and disposes outside it. Stop
        /// raises PlaybackStopped, but CleanupPreview then finds previewOutput no longer matches
        /// and returns, so nothing is disposed twice and "Preview completed." is not reported.
        /// </summary>
        public void StopPreview()
        {
            WaveOutEvent output;
            AudioFileReader reader;
            lock (sync) { output = previewOutput; reader = previewReader; previewOutput = null; previewReader = null; }
            try { if (output != null) output.Stop(); } catch { }
            try { if (output != null) output.Dispose(); } catch { }
            try { if (reader != null) reader.Dispose(); } catch { }
            // "Preview stopped." is reported only when a preview was actually playing.
            if (output != null && StatusChanged != null) StatusChanged("Preview stopped.");
        }

        /// <summary>
        /// Handles playback reaching its end. It releases the output and reader only if they are
        /// still the current preview.
        /// </summary>
        private void CleanupPreview(WaveOutEvent expected)
        {
            AudioFileReader reader = null;
            lock (sync)
            {
                if (previewOutput != expected) return;
                previewOutput = null;
                reader = previewReader;
                previewReader = null;
            }
            try { expected.Dispose(); } catch { }
            try { if (reader != null) reader.Dispose(); } catch { }
            if (StatusChanged != null) StatusChanged("Preview completed.");
        }

        /// <summary>
        /// Stops any preview and requests the recording stop. It does not wait; a running take is
        /// still finished and encoded in CaptureStopped.
        /// </summary>
        public void Dispose()
        {
            StopPreview();
            WasapiCapture recorder;
            lock (sync) recorder = capture;
            if (recorder != null) { try { recorder.StopRecording(); } catch { } }
        }
    }

    /// <summary>
    /// Turns any channel count into interleaved stereo at the source sample rate. Mono is copied to
    /// both sides, and from two or more channels only the first two are kept. For example, a
    /// six-channel frame [a,b,c,d,e,f] becomes [a,b].
    /// </summary>
    internal sealed class VoiceTrackStereoSampleProvider : ISampleProvider
    {
        private readonly ISampleProvider source;
        private readonly int sourceChannels;
        private readonly float[] sourceBuffer;
        public WaveFormat WaveFormat { get; private set; }

        public VoiceTrackStereoSampleProvider(ISampleProvider sourceProvider)
        {
            source = sourceProvider ?? throw new ArgumentNullException("sourceProvider");
            sourceChannels = Math.Max(1, source.WaveFormat.Channels);
            // The staging buffer holds 16384 source frames, so one Read returns at most 16384
            // stereo frames whatever count asks for.
            sourceBuffer = new float[16384 * sourceChannels];
            WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(source.WaveFormat.SampleRate, 2);
        }

        public int Read(float[] buffer, int offset, int count)
        {
            // Example: count 1000 with a four-channel source asks for 500 frames, or 2000 source
            // samples. If all of them arrive, 1000 stereo samples are returned. An odd count
            // leaves its last slot unused.
            int requestedFrames = count / 2;
            int requestedSamples = Math.Min(sourceBuffer.Length, requestedFrames * sourceChannels);
            int samplesRead = source.Read(sourceBuffer, 0, requestedSamples);
            // Trailing samples that do not fill a whole source frame are dropped. A source
            // returning 0 makes this return 0, which ends the caller's read loop.
            int frames = samplesRead / sourceChannels;
            for (int frame = 0; frame < frames; frame++)
            {
                int input = frame * sourceChannels;
                float left = sourceBuffer[input];
                float right = sourceChannels > 1 ? sourceBuffer[input + 1] : left;
                buffer[offset + frame * 2] = left;
                buffer[offset + frame * 2 + 1] = right;
            }
            return frames * 2;
        }
    }

    /// <summary>
    /// Shows the owner's track list bound to a grid and highlights the index reported by
    /// currentIndex. Reordering and choosing the outgoing track are left to the delegates passed
    /// in. moveTrack returns whether a move happened, and only then does the selection follow.
    /// </summary>
    public sealed class VoiceTrackPlaylistViewerForm : Form
    {
        private readonly BindingList<Track> tracks;
        private readonly Func<int> currentIndex;
        private readonly Func<int, int, bool> moveTrack;
        private readonly Action<int> selectOutgoing;
        private readonly DataGridView grid = new DataGridView();
        /// <summary>
        /// Repaints twice a second so the highlight follows the playing index even when the list
        /// itself raises no change.
        /// </summary>
        private readonly System.Windows.Forms.Timer refreshTimer = new System.Windows.Forms.Timer { Interval = 500 };
        /// <summary>
        /// -1 means no row is a drag candidate.
        /// </summary>
        private int dragRow = -1;
        private Point dragStart;

        public VoiceTrackPlaylistViewerForm(BindingList<Track> playlist, Func<int> getCurrentIndex, Func<int, int, bool> move, Action<int> useOutgoing)
        {
            tracks = playlist;
            currentIndex = getCurrentIndex;
            moveTrack = move;
            selectOutgoing = useOutgoing;
            Text = "BrabeRix — VOICE TRACK PLAYLIST VIEWER";
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(760, 560);
            MinimumSize = new Size(520, 360);
            ShowInTaskbar = false;
            Build();
            refreshTimer.Tick += delegate { RefreshPlayingTrack(); };
            refreshTimer.Start();
        }

        private void Build()
        {
            grid.Dock = DockStyle.Fill;
            grid.AutoGenerateColumns = false;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowDrop = true;
            grid.ReadOnly = true;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false;
            grid.RowHeadersVisible = false;
            grid.BackgroundColor = Color.FromArgb(12, 18, 24);
            // The "#" column is unbound. CellFormatting fills it with the 1-based row number.
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "#", Width = 48 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "TITLE", DataPropertyName = "Title", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, MinimumWidth = 180 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "ARTIST", DataPropertyName = "Artist", Width = 210, MinimumWidth = 120 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "LENGTH", DataPropertyName = "Length", Width = 80 });
            grid.DataSource = tracks;
            grid.CellFormatting += delegate(object s, DataGridViewCellFormattingEventArgs e)
            {
                if (e.RowIndex < 0) return;
                if (e.ColumnIndex == 0) e.Value = e.RowIndex + 1;
                // currentIndex is called for every painted cell, so the highlight always matches
                // its latest value.
                bool playing = e.RowIndex == currentIndex();
                if (playing)
                {
                    e.CellStyle.BackColor = Color.FromArgb(16, 185, 129);
                    e.CellStyle.ForeColor = Color.Black;
                    e.CellStyle.SelectionBackColor = Color.FromArgb(52, 211, 153);
                    e.CellStyle.SelectionForeColor = Color.Black;
                }
                else
                {
                    e.CellStyle.BackColor = Color.FromArgb(15, 38, 50);
                    e.CellStyle.ForeColor = Color.White;
                    e.CellStyle.SelectionBackColor = Color.FromArgb(14, 139, 205);
                    e.CellStyle.SelectionForeColor = Color.White;
                }
            };
            grid.MouseDown += delegate(object s, MouseEventArgs e)
            {
                DataGridView.HitTestInfo hit = grid.HitTest(e.X, e.Y);
                // HitTest gives -1 for the header or empty space, so a press there starts no drag.
                dragRow = hit.RowIndex;
                dragStart = e.Location;
            };
            grid.MouseMove += delegate(object s, MouseEventArgs e)
            {
                if (e.Button != MouseButtons.Left || dragRow < 0) return;
                Size drag = SystemInformation.DragSize;
                // A drag starts after half the system drag size in either axis. With a 4 by 4 drag
                // size, a 2-pixel move is enough.
                if (Math.Abs(e.X - dragStart.X) >= drag.Width / 2 || Math.Abs(e.Y - dragStart.Y) >= drag.Height / 2)
                {
                    // DoDragDrop returns only after the drop ends. Resetting dragRow stops further
                    // mouse moves from starting a second drag.
                    grid.DoDragDrop(dragRow, DragDropEffects.Move);
                    dragRow = -1;
                }
            };
            // Only an int payload, meaning a row index, is accepted as a move.
            grid.DragEnter += delegate(object s, DragEventArgs e) { e.Effect = e.Data.GetDataPresent(typeof(int)) ? DragDropEffects.Move : DragDropEffects.None; };
            grid.DragDrop += delegate(object s, DragEventArgs e)
            {
                if (!e.Data.GetDataPresent(typeof(int))) return;
                int from = (int)e.Data.GetData(typeof(int));
                // Drop coordinates arrive in screen space and must be converted before the hit
                // test.
                Point client = grid.PointToClient(new Point(e.X, e.Y));
                DataGridView.HitTestInfo hit = grid.HitTest(client.X, client.Y);
                // Dropping below the last row or on empty space moves the track to the end of the
                // list.
                int to = hit.RowIndex < 0 ? tracks.Count - 1 : hit.RowIndex;
                MoveAndSelect(from, to);
            };

            FlowLayoutPanel buttons = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 52,
                Padding = new Padding(7),
                WrapContents = false
            };
            Button up = MakeButton("MOVE UP");
            Button down = MakeButton("MOVE DOWN");
            Button current = MakeButton("CURRENT");
            Button outgoing = MakeButton("USE AS OUTGOING");
            outgoing.Width = 150;
            Button close = MakeButton("CLOSE");
            // On row 0 this asks to move 0 to 0. Whether that counts as a move is up to moveTrack.
            up.Click += delegate { if (grid.CurrentRow != null) MoveAndSelect(grid.CurrentRow.Index, Math.Max(0, grid.CurrentRow.Index - 1)); };
            down.Click += delegate { if (grid.CurrentRow != null) MoveAndSelect(grid.CurrentRow.Index, Math.Min(tracks.Count - 1, grid.CurrentRow.Index + 1)); };
            current.Click += delegate { SelectRow(currentIndex()); };
            // The window title changes to show that an outgoing track was chosen.
            outgoing.Click += delegate { if (grid.CurrentRow != null) { selectOutgoing(grid.CurrentRow.Index); Text = "BrabeRix — VOICE TRACK PLAYLIST VIEWER — OUTGOING SELECTED"; } };
            close.Click += delegate { Close(); };
            buttons.Controls.AddRange(new Control[] { up, down, current, outgoing, close });
            Controls.Add(grid);
            Controls.Add(buttons);
        }

        private void MoveAndSelect(int from, int to)
        {
            if (moveTrack(from, to)) SelectRow(to);
        }

        private void SelectRow(int index)
        {
            if (index < 0 || index >= grid.Rows.Count) return;
            grid.ClearSelection();
            grid.Rows[index].Selected = true;
            grid.CurrentCell = grid.Rows[index].Cells[0];
            // Scrolls so the row sits near the middle: with 20 visible rows, index 50 gives first
            // row 40. Setting the scroll row can throw when the grid cannot show it, so that
            // failure is ignored.
            try { grid.FirstDisplayedScrollingRowIndex = Math.Max(0, index - Math.Max(1, grid.DisplayedRowCount(false) / 2)); } catch { }
        }

        public void RefreshPlayingTrack()
        {
            // The owner may call this after the form is closed, so a disposed grid is not touched.
            if (!IsDisposed) grid.Invalidate();
        }

        private static Button MakeButton(string text)
        {
            return new Button
            {
                Text = text,
                Width = 105,
                Height = 34,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(14, 139, 205),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 8, FontStyle.Bold)
            };
        }

        /// <summary>
        /// The timer is stopped and released with the form so its Tick no longer fires.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                refreshTimer.Stop();
                refreshTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A topmost popup that is shown without taking focus. A 100 ms timer hides it once the pointer
    /// is outside both the source control and the popup itself.
    /// </summary>
    internal sealed class WeatherHoverWindow : Form
    {
        private Rectangle sourceBounds;
        private readonly RichTextBox content = new RichTextBox();
        private readonly System.Windows.Forms.Timer pointerTimer = new System.Windows.Forms.Timer();
        public WeatherHoverWindow()
        {
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            BackColor = Color.FromArgb(30, 35, 42);
            Padding = new Padding(8);
            content.Dock = DockStyle.Fill;
            content.ReadOnly = true;
            content.BorderStyle = BorderStyle.None;
            content.BackColor = BackColor;
            content.ForeColor = Color.White;
            content.Font = new Font("Segoe UI", 9F);
            content.ScrollBars = RichTextBoxScrollBars.Vertical;
            content.TabStop = false;
            Controls.Add(content);
            pointerTimer.Interval = 100;
            pointerTimer.Tick += delegate {
                Point p = Cursor.Position;
                if (!sourceBounds.Contains(p) && !Bounds.Contains(p)) HideWindow();
            };
        }
        protected override bool ShowWithoutActivation { get { return true; } }
        protected override CreateParams CreateParams { get { CreateParams cp = base.CreateParams; cp.ExStyle |= 0x08000000; cp.ExStyle |= 0x00000080; return cp; } }
        public void ShowFor(Control source, string text)
        {
            // A null or disposed source, or blank text, hides the window instead of showing it.
            if (source == null || source.IsDisposed || string.IsNullOrWhiteSpace(text)) { HideWindow(); return; }
            sourceBounds = source.RectangleToScreen(source.ClientRectangle);
            content.Text = text;
            Size measured = TextRenderer.MeasureText(text, content.Font, new Size(500, 1000), TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak);
            // Clamps the size to 360–540 by 105–440 px. A 200×60 measurement gives 360×105, and
            // 600×500 gives 540×440.
            Size = new Size(Math.Max(360, Math.Min(540, measured.Width + 38)), Math.Max(105, Math.Min(440, measured.Height + 38)));
            Rectangle screen = Screen.FromControl(source).WorkingArea;
            // Shifts left so the right edge stays inside the working area, but never past its left
            // edge.
            int x = Math.Min(sourceBounds.Left, screen.Right - Width);
            int y = sourceBounds.Bottom + 4;
            // If the window would run past the bottom, it is placed above the source instead.
            if (y + Height > screen.Bottom) y = Math.Max(screen.Top, sourceBounds.Top - Height - 4);
            Location = new Point(Math.Max(screen.Left, x), y);
            // It is shown owned by the source's form on first use; if already visible it is only
            // repainted.
            if (!Visible) Show(source.FindForm()); else Invalidate();
            pointerTimer.Start();
        }
        public void HideWindow()
        {
            pointerTimer.Stop();
            if (Visible) Hide();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing) pointerTimer.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Per-location settings, with serializable defaults of disabled, "F / MPH" units and a
    /// 15-minute refresh.
    /// </summary>
    [Serializable]
    public class WeatherLocationProfile
    {
        public bool Enabled;
        public string Location = "";
        public string ResolvedLocation = "";
        public string DisplayCity = "";
        public double Latitude, Longitude;
        public string Units = "F / MPH";
        public bool UseNearbyStationForMissingData;
        public int RefreshMinutes = 15;
        public bool ShowInHeader;
        public string TabColor = "";
    }
    internal sealed class WeatherRuntimeState
    {
        public DateTime LastRefreshUtc = DateTime.MinValue;
        public int RequestActive;
        public WeatherPostData LastPost;
        public string CurrentTemperature = "";
    }
    internal sealed class WeatherSnapshot
    {
        public DateTime UpdatedUtc;
        public WeatherPostData Post;
        public string Title = "";
        public string Details = "";
        public string ExtendedDetails = "";
        public string AlertDetails = "";
        public string LogDetails = "";
        public string CurrentTemperature = "";
    }
    public class WeatherPostDay { public string Name = ""; public string Short = ""; public int? High, Low; }
    public class WeatherAlertBrief { public string Event = ""; public DateTime Ends = DateTime.MinValue; public string Sender = ""; }
    public class WeatherPostData
    {
        /// <summary>
        /// A null number means no value is known.
        /// </summary>
        public int? Temperature, High, Low;
        public string City = "", Condition = "", Unit = "°F", Wind = "";
        /// <summary>
        /// Defaults to local time at construction.
        /// </summary>
        public DateTime UpdatedLocal = DateTime.Now;
        public string Sunrise = "", Sunset = "";
        public List<WeatherPostDay> Days = new List<WeatherPostDay>();
        public List<WeatherAlertBrief> Alerts = new List<WeatherAlertBrief>();
    }
    public class WeatherPostOptions
    {
        /// <summary>
        /// Every section and flag is on by default, and the sign-off and sponsor texts start empty.
        /// </summary>
        public bool Current = true, Today = true, ThreeDay = true, Alerts = true, Sun = true, Emojis = true, SignOff = true;
        public string SignOffText = "", Sponsor = "";
    }
}
