// Renderer stand-in for Microsoft.Web.WebView2 (the WinForms WebView2 control and the
// Microsoft.Web.WebView2.Core types VoiceTrackControl uses); the Edge runtime cannot load here.
// It plays the part of the runtime running MicEngine.html: navigating to a page that exists under
// a mapped virtual host posts {"type":"ready"}; {"cmd":"start"} asks PermissionRequested for the
// microphone, then posts {"type":"started","label"} and {"type":"audio","data":<base64 48 kHz
// 16-bit mono PCM>} chunks from the stand-in microphone (NORREZO_STUB_MIC, else silence);
// {"cmd":"stop"} posts {"type":"stopped"}; failures post {"type":"error","message"}. Messages and
// events arrive on the UI thread (the SynchronizationContext captured when the control is created).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Stubs;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2PermissionKind { UnknownPermission, Microphone, Camera }
    public enum CoreWebView2PermissionState { Default, Allow, Deny }
    public enum CoreWebView2HostResourceAccessKind { Deny, Allow, DenyCors }

    public class CoreWebView2Environment
    {
        private CoreWebView2Environment() { }
        /// <summary>
        /// Both folder arguments are ignored and the task is already complete, whereas the real
        /// CreateAsync uses them to locate the browser runtime and the user data folder.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null)
            => Task.FromResult(new CoreWebView2Environment());
    }

    public class CoreWebView2Settings
    {
        /// <summary>
        /// These settings are only stored and nothing reads them here, whereas in the real control
        /// they switch off context menus and DevTools.
        /// </summary>
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool AreDevToolsEnabled { get; set; } = true;
    }

    public class CoreWebView2PermissionRequestedEventArgs : EventArgs
    {
        internal CoreWebView2PermissionRequestedEventArgs(CoreWebView2PermissionKind kind) { PermissionKind = kind; }
        public CoreWebView2PermissionKind PermissionKind { get; }
        public CoreWebView2PermissionState State { get; set; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        internal CoreWebView2WebMessageReceivedEventArgs(string json) { WebMessageAsJson = json; }
        public string WebMessageAsJson { get; }
    }

    public class CoreWebView2
    {
        private readonly SynchronizationContext ui;
        private readonly Dictionary<string, string> hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();
        private int page;                 // navigation count; 0 while no mapped page is loaded
        private int loadedPage;
        private ManualResetEvent micStop; // set to end the running capture
        private bool closed;

        internal CoreWebView2(SynchronizationContext context) { ui = context; }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public string Source { get; private set; } = "about:blank";
        public event EventHandler<CoreWebView2PermissionRequestedEventArgs> PermissionRequested;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind)
        {
            // The access kind is ignored, so a mapped host serves its folder the same way for
            // every kind, unlike the real mapping, which applies it.
            hosts[hostName] = folderPath;
        }

        public void Navigate(string uri)
        {
            // Only a URI whose host is mapped and whose path names an existing file gives a page
            // here; any other address merely sets Source and loads nothing, whereas the real
            // control would load it.
            Uri target = new Uri(uri);
            StopCapture(false);
            Source = target.AbsoluteUri;
            int current = ++page;
            loadedPage = 0;
            string folder;
            if (!hosts.TryGetValue(target.Host, out folder)) return;
            string file = Path.Combine(folder, Uri.UnescapeDataString(target.AbsolutePath).TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
            if (!File.Exists(file)) return;
            ui.Post(_ => { if (page == current && !closed) { loadedPage = current; Send(current, new { type = "ready" }); } }, null);
        }

        public void PostWebMessageAsJson(string webMessageAsJson)
        {
            object parsed;
            try { parsed = json.DeserializeObject(webMessageAsJson); }
            catch (Exception ex) { throw new ArgumentException("The message is not valid JSON.", nameof(webMessageAsJson), ex); }
            int current = loadedPage;
            var message = parsed as Dictionary<string, object>;
            if (current == 0 || message == null || !message.ContainsKey("cmd")) return;
            string cmd = Convert.ToString(message["cmd"]);
            object deviceId;
            message.TryGetValue("deviceId", out deviceId);
            ui.Post(_ =>
            {
                if (page != current || closed) return;
                if (cmd == "start") Start(current, Convert.ToString(deviceId));
                else if (cmd == "stop" && !StopCapture(true)) Send(current, new { type = "stopped" });
            }, null);
        }

        private void Start(int current, string deviceId)
        {
            StopCapture(false);
            var request = new CoreWebView2PermissionRequestedEventArgs(CoreWebView2PermissionKind.Microphone);
            PermissionRequested?.Invoke(this, request);
            if (request.State != CoreWebView2PermissionState.Allow) { Send(current, new { type = "error", message = "NotAllowedError: Permission denied" }); return; }
            if (!string.IsNullOrEmpty(deviceId) && deviceId != StandInAudio.MicName) { Send(current, new { type = "error", message = "No audio input labelled " + deviceId }); return; }
            NAudio.Wave.ISampleProvider mic;
            try { mic = StandInAudio.OpenMicrophone(48000, 1); }
            catch (Exception ex) { Send(current, new { type = "error", message = ex.Message }); return; }
            var stop = new ManualResetEvent(false);
            micStop = stop;
            Send(current, new { type = "started", label = StandInAudio.MicName });
            new Thread(() => Capture(current, mic, stop)) { IsBackground = true, Name = "Stand-in MicEngine" }.Start();
        }

        /// <summary>One 4096-frame chunk per 85 ms. The stop command's "stopped" follows the last chunk.</summary>
        private void Capture(int current, NAudio.Wave.ISampleProvider mic, ManualResetEvent stop)
        {
            float[] samples = new float[4096];
            byte[] pcm = new byte[samples.Length * 2];
            var pacer = new Pacer();
            try
            {
                while (pacer.Wait(samples.Length / 48000.0, stop))
                {
                    int n = mic.Read(samples, 0, samples.Length);
                    for (int i = 0; i < n; i++)
                    {
                        short v = (short)Math.Round(Math.Max(-1f, Math.Min(1f, samples[i])) * 32767);
                        pcm[2 * i] = (byte)v;
                        pcm[2 * i + 1] = (byte)(v >> 8);
                    }
                    string data = Convert.ToBase64String(pcm, 0, n * 2);
                    ui.Post(_ => { if (micStop == stop) Send(current, new { type = "audio", data }); }, null);
                }
            }
            catch (Exception ex)
            {
                ui.Post(_ => { if (micStop == stop) { micStop = null; Send(current, new { type = "error", message = ex.Message }); } }, null);
                return;
            }
            ui.Post(_ => { if (micStop == stop) { micStop = null; Send(current, new { type = "stopped" }); } }, null);
        }

        /// <summary>Ends a running capture; with report the page answers "stopped" after its last chunk. False when none ran.</summary>
        private bool StopCapture(bool report)
        {
            ManualResetEvent stop = micStop;
            if (stop == null) return false;
            if (!report) micStop = null;
            stop.Set();
            return true;
        }

        private void Send(int current, object message)
        {
            if (page != current || closed) return;
            WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(json.Serialize(message)));
        }

        internal void Close()
        {
            StopCapture(false);
            closed = true;
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private readonly SynchronizationContext ui;
        private Uri source;

        public WebView2()
        {
            ui = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
        }

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            // The environment argument is ignored and the returned task is already complete,
            // whereas the real method starts the browser process and completes later.
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
            if (CoreWebView2 == null) CoreWebView2 = new CoreWebView2(ui);
            return Task.FromResult(0);
        }

        /// <summary>Setting it before initialisation initialises implicitly, as the real control does.</summary>
        public Uri Source
        {
            get => source;
            set
            {
                source = value ?? throw new ArgumentNullException(nameof(value));
                EnsureCoreWebView2Async();
                CoreWebView2.Navigate(value.AbsoluteUri);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) CoreWebView2?.Close();
            base.Dispose(disposing);
        }
    }
}
