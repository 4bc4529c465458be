/*
 * Streams captured PCM audio as MP3 to Icecast and SHOUTcast servers, and moves encoder settings
 * in and out of XML export files. EncoderSession logs in over a raw TCP socket in Start. After
 * that, Write fills a bounded queue that a background thread drains through a LAME MP3 writer onto
 * the socket, while title updates go separately over HTTP on the thread pool. Write does nothing
 * until Start has succeeded, and Dispose completes the queue, waits for the pump, then releases
 * the writer and the socket. EncoderTransfer writes settings as checksummed XML with the password
 * optionally encrypted; on import it routes by root element, checks version, checksum and password
 * data, validates, and returns settings disabled with an empty Id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NAudio.Lame;
using NAudio.Wave;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using System.Security.Cryptography;

namespace NorreZo
{
    // A live connection to one encoder. Audio is queued by the callers and
    // written by a dedicated thread so an encoder rejecting or stalling us never
    // blocks playback.
    public class EncoderSession : IDisposable
    {
        /// <summary>
        /// Holds at most 192 chunks, which caps memory and latency when a server stalls; Write
        /// drops chunks rather than wait, and Pump is the only consumer.
        /// </summary>
        private readonly BlockingCollection<byte[]> queue = new BlockingCollection<byte[]>(192);
        private readonly EncoderSettings cfg;
        /// <summary>
        /// The PCM format of every chunk passed to Write; the LAME writer is built for this format,
        /// so chunks in any other format would be encoded wrongly.
        /// </summary>
        private readonly WaveFormat captureFormat;
        private TcpClient client;
        private NetworkStream net;
        /// <summary>
        /// Stays null until a login succeeds in Start, and Write returns without queuing while it
        /// is null.
        /// </summary>
        private LameMP3FileWriter lame;
        public bool IsFaulted { get { return faulted; } }
        public EncoderSettings Config { get { return cfg; } }
        private readonly Action<string> log;
        private volatile bool closed;
        /// <summary>
        /// Set by Pump on a write error; together with closed it turns Write and UpdateMetadata
        /// into no-ops, and the session never reconnects by itself.
        /// </summary>
        private volatile bool faulted;
        /// <summary>
        /// Once set it is never cleared, so only the first dropped chunk of a session is logged.
        /// </summary>
        private bool overflowReported;
        /// <summary>
        /// Suppresses repeats of the early-close metadata warning; a successful metadata send
        /// clears it so a later occurrence is reported again.
        /// </summary>
        private volatile bool metadataCloseWarningReported;
        /// <summary>
        /// The port actually connected to, which differs from cfg.Port for SHOUTcast; it is used
        /// only in log messages.
        /// </summary>
        private int effectivePort;
        private Thread worker;

        /// <summary>
        /// Only stores its arguments; nothing touches the network until Start.
        /// </summary>
        public EncoderSession(EncoderSettings c, WaveFormat f, Action<string> l)
        {
            cfg = c;
            captureFormat = f;
            log = l;
        }

        /// <summary>
        /// Runs on the caller's thread and can block for up to 8 s per connect plus 5 s per reply
        /// read; any refusal surfaces as an IOException, and the pump thread is started only after
        /// a login has been accepted.
        /// </summary>
        public void Start()
        {
            OpenConnection();
            // Used only by the Icecast branch; an empty user falls back to "source", so user ""
            // and password "pw" encode "source:pw".
            string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes((string.IsNullOrEmpty(cfg.User) ? "source" : cfg.User) + ":" + cfg.Password));
            // Type is compared as an exact string, so any value other than the two SHOUTcast
            // names, including "Icecast", takes the HTTP SOURCE branch.
            if (cfg.Type == "SHOUTcast v1")
            {
                // Try the raw password first, then user:password, using a fresh
                // socket for every login attempt.
                var candidates = new List<string>();
                candidates.Add(cfg.Password);
                // At most two attempts: the raw password always, and user:password only when a
                // user name is set.
                if (!string.IsNullOrWhiteSpace(cfg.User)) candidates.Add(cfg.User + ":" + cfg.Password);
                string reply = "";
                var errors = new List<string>();
                for (int i = 0; i < candidates.Count; i++)
                {
                    // Each later attempt gets a new socket, because the server may have closed or
                    // abandoned the connection after rejecting the previous line.
                    if (i > 0) { CloseConnection(); OpenConnection(); }
                    try
                    {
                        byte[] login = Encoding.UTF8.GetBytes(candidates[i] + "\r\n");
                        net.Write(login, 0, login.Length); net.Flush();
                        string answer = ReadReply();
                        // A reply containing OK2 anywhere, or exactly OK after trimming, counts as
                        // success and ends the loop.
                        if (answer.ToUpperInvariant().Contains("OK2") ||
                            answer.Trim().Equals("OK", StringComparison.OrdinalIgnoreCase)) { reply = answer; break; }
                        // Each refused reply or exception is kept so that the final error shows
                        // every attempt's outcome, joined with " | ".
                        errors.Add(answer.Trim());
                    }
                    catch (Exception ex) { errors.Add(ex.Message); }
                }
                // reply stays empty only when no candidate was accepted.
                if (string.IsNullOrEmpty(reply))
                    throw new IOException("SHOUTcast refused the source login. Disconnect RadioBOSS/AutoDJ, then verify the live source credentials. Server response: " + string.Join(" | ", errors.ToArray()));
                log("SHOUTcast accepted source login: " + reply.Trim());
                // After login the server expects icy headers ending in a blank line before any
                // audio; icy-url is sent empty.
                string hs = "icy-name:" + cfg.Name + "\r\nicy-genre:" + cfg.Genre + "\r\nicy-pub:" + (cfg.Public ? "1" : "0") + "\r\nicy-br:" + cfg.Bitrate + "\r\nicy-url:\r\ncontent-type:audio/mpeg\r\n\r\n";
                byte[] hb = Encoding.UTF8.GetBytes(hs);
                net.Write(hb, 0, hb.Length); net.Flush();
            }
            else
            {
                string hs;
                if (cfg.Type == "SHOUTcast v2")
                {
                    // SHOUTcast 2 source user maps to the DNAS stream ID, not a mount point.
                    string sid = cfg.Mount.Trim('/'); if (string.IsNullOrEmpty(sid)) sid = "1";
                    // The password and stream ID form the user part of the request line: password
                    // "pw" and sid "1" give "SOURCE pw:1 /stream/1 HTTP/1.0".
                    hs = "SOURCE " + cfg.Password + ":" + sid + " /stream/" + sid + " HTTP/1.0\r\nContent-Type: audio/mpeg\r\nicy-name:" + cfg.Name + "\r\nicy-genre:" + cfg.Genre + "\r\nicy-pub:" + (cfg.Public ? "1" : "0") + "\r\nicy-br:" + cfg.Bitrate + "\r\n\r\n";
                }
                else
                {
                    // Icecast takes the mount verbatim as the request path, with Basic
                    // authorization and Ice-* headers.
                    hs = "SOURCE " + cfg.Mount + " HTTP/1.0\r\nAuthorization: Basic " + auth + "\r\nContent-Type: audio/mpeg\r\nIce-Name: "
                        + cfg.Name + "\r\nIce-Genre: " + cfg.Genre + "\r\nIce-Public: " + (cfg.Public ? "1" : "0") + "\r\nIce-Bitrate: " + cfg.Bitrate + "\r\n\r\n";
                }
                byte[] hb = Encoding.UTF8.GetBytes(hs);
                net.Write(hb, 0, hb.Length); net.Flush();
                // Only the first response line, the status line, is read and checked.
                string reply = ReadReply();
                var up = reply.ToUpperInvariant();
                // The upper-cased line is accepted if it contains 200, OK2 or OK anywhere.
                if (!up.Contains("200") && !up.Contains("OK2") && !up.Contains("OK"))
                    throw new IOException("Server rejected source login: " + reply.Trim());
                log("Server accepted source login: " + reply.Trim());
            }
            // MP3 frames at cfg.Bitrate kbps go onto the socket stream through NonClosingStream;
            // the socket itself is closed separately in CloseConnection.
            lame = new LameMP3FileWriter(new NonClosingStream(net), captureFormat, cfg.Bitrate);
            // A background thread, so a session that is never disposed does not keep the process
            // running.
            worker = new Thread(Pump) { IsBackground = true, Name = "BrabeRix Encoder" };
            worker.Start();
            log("Streaming MP3 " + cfg.Bitrate + " kbps to " + cfg.Type + " " + cfg.Host + ":" + effectivePort + " (configured listener port " + cfg.Port + ")");
        }

        /// <summary>
        /// Overwrites client and net, so the caller must close the previous connection first, as
        /// the retry loop in Start does.
        /// </summary>
        private void OpenConnection()
        {
            // SHOUTcast sources connect on the configured listener port + 1.
            effectivePort = cfg.Type.StartsWith("SHOUTcast", StringComparison.OrdinalIgnoreCase) ? cfg.Port + 1 : cfg.Port;
            client = new TcpClient();
            var ar = client.BeginConnect(cfg.Host, effectivePort, null, null);
            // Waits 8 s for the connect; EndConnect then rethrows any connect error, such as a
            // refused connection.
            if (!ar.AsyncWaitHandle.WaitOne(8000)) throw new IOException("Connection timed out to encoder port " + effectivePort + ".");
            client.EndConnect(ar);
            // The 5 s read timeout bounds ReadReply, and the 10 s write timeout bounds each pump
            // write; a write that times out faults the session.
            net = client.GetStream(); net.ReadTimeout = 5000; net.WriteTimeout = 10000;
        }
        /// <summary>
        /// Swallows errors and nulls both fields, so it can run more than once, from a retry and
        /// again from Dispose.
        /// </summary>
        private void CloseConnection()
        {
            try { if (net != null) net.Dispose(); } catch { }
            try { if (client != null) client.Close(); } catch { }
            net = null; client = null;
        }

        /// <summary>
        /// Reads one byte at a time up to and including the first LF, the end of the stream or 1024
        /// bytes, so no bytes past the reply line are consumed.
        /// </summary>
        private string ReadReply()
        {
            var bytes = new List<byte>();
            while (bytes.Count < 1024)
            {
                int b = net.ReadByte();
                if (b < 0) break;
                bytes.Add((byte)b);
                if (b == 10) break;
            }
            // Zero bytes means the server closed the connection before answering.
            if (bytes.Count == 0) throw new IOException("Server closed without accepting the source login. Check password, server type, port, and stream ID.");
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        /// <summary>
        /// Returns at once and runs the request on the thread pool, so failures are only logged and
        /// several updates may finish in any order.
        /// </summary>
        public void UpdateMetadata(string song)
        {
            if (closed || faulted || string.IsNullOrWhiteSpace(song)) return;
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    string url;
                    if (cfg.Type.StartsWith("SHOUTcast", StringComparison.OrdinalIgnoreCase))
                    {
                        // SHOUTcast uses admin.cgi on the listener port, not port + 1, with the
                        // password in the query; sid is appended only when the trimmed mount is
                        // non-empty.
                        string sid = cfg.Mount.Trim('/'); url = "http://" + cfg.Host + ":" + cfg.Port + "/admin.cgi?pass=" + Uri.EscapeDataString(cfg.Password) + "&mode=updinfo&song=" + Uri.EscapeDataString(song); if (!string.IsNullOrEmpty(sid)) url += "&sid=" + Uri.EscapeDataString(sid);
                    }
                    else url = "http://" + cfg.Host + ":" + cfg.Port + "/admin/metadata?mount=" + Uri.EscapeDataString(cfg.Mount) + "&mode=updinfo&song=" + Uri.EscapeDataString(song);
                    var r = (HttpWebRequest)WebRequest.Create(url);
                    r.Method = "GET"; r.Timeout = 5000; r.ReadWriteTimeout = 5000;
                    // Only Icecast gets a Basic authorization header, using the user name or
                    // "source" when it is blank.
                    if (!cfg.Type.StartsWith("SHOUTcast", StringComparison.OrdinalIgnoreCase)) { string acct = string.IsNullOrWhiteSpace(cfg.User) ? "source" : cfg.User; r.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(acct + ":" + cfg.Password)); }
                    // The body is discarded; a non-success status makes GetResponse throw a
                    // WebException, which the handlers below catch.
                    using (var resp = (HttpWebResponse)r.GetResponse()) { }
                    // A successful update re-arms the early-close warning.
                    metadataCloseWarningReported = false;
                    log("Metadata sent: " + song);
                }
                catch (WebException x) when (x.Message.IndexOf("connection was closed", StringComparison.OrdinalIgnoreCase) >= 0 || x.Message.IndexOf("closed unexpectedly", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Some servers close the administrative response early. The track
                    // update has normally been applied, so report it once per
                    // connection instead of repeatedly.
                    if (!metadataCloseWarningReported)
                    {
                        metadataCloseWarningReported = true;
                        log("Metadata server-response warning for " + cfg.Type + " " + cfg.Host + ":" + cfg.Port + ": the server closed the administrative response after receiving the update. The update may still have been applied; streaming audio is unaffected. Further identical warnings are suppressed for this connection. " + x.Message);
                    }
                }
                catch (Exception x) { log("Metadata update failed for " + cfg.Type + " " + cfg.Host + ":" + cfg.Port + ": " + x.Message); }
            });
        }

        /// <summary>
        /// The only consumer of the queue; it ends when the queue is completed and drained, or at
        /// the first write error.
        /// </summary>
        private void Pump()
        {
            try
            {
                // Blocks while the queue is empty and encodes and writes each chunk synchronously,
                // so a slow server stalls only this thread while the queue fills.
                foreach (var b in queue.GetConsumingEnumerable()) lame.Write(b, 0, b.Length);
            }
            catch (Exception x)
            {
                // After Dispose has set closed, errors caused by closing the socket are expected
                // and are not reported as a fault.
                if (!closed) { faulted = true; log("Encoder connection lost: " + x.Message); }
            }
        }
        /// <summary>
        /// Called from the audio thread; the range is copied because the caller may reuse its
        /// buffer once this returns.
        /// </summary>
        public void Write(byte[] b, int o, int n)
        {
            if (closed || faulted || lame == null) return; // skip this encoder only
            // With o = 100 and n = 4, the copy holds bytes 100 to 103 of b.
            var copy = new byte[n];
            Buffer.BlockCopy(b, o, copy, 0, n);
            // TryAdd without a timeout never blocks the audio thread; when the queue is full this
            // chunk is dropped. A Dispose that completed the queue after the check above ends it here.
            bool added;
            try { added = queue.TryAdd(copy); } catch (InvalidOperationException) { return; }
            // A false result means the queue was full and this chunk is lost.
            if (!added && !overflowReported)
            {
                overflowReported = true;
                log("Encoder cannot keep up; increase buffering or reduce bitrate.");
            }
        }

        /// <summary>
        /// The order matters: flag, then stop the pump, then dispose the writer, then close the
        /// socket.
        /// </summary>
        public void Dispose()
        {
            // Set first, so Write and UpdateMetadata stop and the pump's error from the closing
            // socket is not logged as a lost connection.
            closed = true;
            // Stop pulling audio first; do not let module cleanup wait forever. A pump still writing
            // after 2.5 s has its socket closed, so its write fails, and it ends before the writer is
            // disposed.
            try { queue.CompleteAdding(); if (worker != null && !worker.Join(2500)) { CloseConnection(); worker.Join(); } } catch { }
            // Runs after the pump has ended, so the writer is never used from two threads at once;
            // errors are swallowed because the socket may already be closed.
            try { if (lame != null) lame.Dispose(); } catch { }
            CloseConnection();
        }
    }

    /// <summary>
    /// Port is the listener port, and SHOUTcast sources connect one above it; Id and Enabled are
    /// cleared on every import.
    /// </summary>
    [Serializable]
    public class EncoderSettings
    {
        public bool Public;
        public string Id = "";
        /// <summary>
        /// Compared as an exact string by EncoderSession and by import validation, which accepts
        /// only the three KnownTypes.
        /// </summary>
        public string Type = "Icecast";
        public string Host = "localhost";
        /// <summary>
        /// For SHOUTcast this becomes the stream ID after slashes are trimmed.
        /// </summary>
        public string Mount = "/live";
        /// <summary>
        /// Blank means "source" for the Icecast login and metadata requests.
        /// </summary>
        public string User = "source";
        public string Password = "";
        public string Name = "BrabeRix";
        public string Genre = "Various";
        public int Port = 8000;
        /// <summary>
        /// Passed to LAME in kbps and announced to the server; import accepts only 8 to 512.
        /// </summary>
        public int Bitrate = 128;
        public bool Enabled = true;
        public bool AutoReconnect = true;
    }

    // ─────────────────── Import / Export settings ───────────────────
    // A single encoder is a .rcencoder file. A set of them is a .rcencoders file.
    //
    // The file carries its own checksum, and a scrambled file or one with an
    // invalid server, port, bitrate or type is refused rather than imported.

    /// <summary>
    /// Versioned, checksummed export format. PasswordIncluded is explicit data rather
    /// than inferred from an empty password.
    /// </summary>
    [Serializable, XmlRoot("BrabeRixEncoderExport")]
    public class EncoderExportFile
    {
        /// <summary>
        /// Import refuses a value above CurrentFormatVersion or below 1.
        /// </summary>
        public int FormatVersion = 1;
        /// <summary>
        /// Only when this is true is ProtectedPassword decrypted; otherwise the imported password
        /// is empty.
        /// </summary>
        public bool PasswordIncluded;
        public string AppVersion = "";
        public string Edition = "";
        /// <summary>
        /// AppVersion, Edition and this timestamp are left out of the checksum, so changing them
        /// does not block an import.
        /// </summary>
        public string ExportedUtc = "";
        /// <summary>
        /// Base64 blob from ProtectPassword, or empty when no password was exported.
        /// </summary>
        public string ProtectedPassword = "";
        public EncoderExportSettings Encoder = new EncoderExportSettings();
        /// <summary>
        /// Lowercase hex SHA-256 over the fields joined in Checksum; an empty or different value
        /// refuses the import.
        /// </summary>
        public string Checksum = "";
    }

    /// <summary>An export file that holds several encoders.</summary>
    [Serializable, XmlRoot("BrabeRixEncoderSet")]
    public class EncoderExportSet
    {
        public int FormatVersion = 1;
        public string AppVersion = "";
        public string Edition = "";
        public string ExportedUtc = "";
        /// <summary>
        /// Must equal Encoders.Count on import, or the whole set is refused.
        /// </summary>
        public int Count;
        /// <summary>
        /// Each entry is written under the same element name as a single-file root.
        /// </summary>
        [XmlArrayItem("BrabeRixEncoderExport")]
        public List<EncoderExportFile> Encoders = new List<EncoderExportFile>();
    }

    /// <summary>Deliberately mirrors EncoderSettings fields only; no runtime-only state.</summary>
    [Serializable]
    public class EncoderExportSettings
    {
        /// <summary>
        /// Has no Password, Id or Enabled; the password travels only in ProtectedPassword.
        /// </summary>
        public string Type = "Icecast";
        public string Host = "";
        public int Port = 8000;
        public string Mount = "/live";
        public string User = "source";
        public string Name = "";
        public string Genre = "";
        public int Bitrate = 128;
        public bool Public = false;
        public bool AutoReconnect = true;
    }

    /// <summary>
    /// When Legacy is true, PasswordIncluded just means the plain password was non-empty, and
    /// AppVersion is "older version".
    /// </summary>
    public sealed class EncoderImportResult
    {
        public EncoderSettings Encoder;
        public bool PasswordIncluded;
        public bool Legacy;
        public string Edition = "";
        public string AppVersion = "";
    }

    public static class EncoderTransfer
    {
        /// <summary>
        /// The highest file format version that import accepts.
        /// </summary>
        public const int CurrentFormatVersion = 1;
        public const string Extension = ".rcencoder";
        public const string SetExtension = ".rcencoders";
        /// <summary>
        /// Validate needs an exact, case-sensitive match, so "icecast" is refused.
        /// </summary>
        private static readonly string[] KnownTypes = { "Icecast", "SHOUTcast v1", "SHOUTcast v2" };
        // Key material for the exported stream password — this file is a transfer
        // convenience, not a vault.
        private const string KeyPhrase = "YOUR_EXPORT_KEY_PHRASE";

        /// <summary>Forces UTF-8 in the XML declaration, so a Cyrillic/Greek station name survives.</summary>
        private sealed class Utf8StringWriter : StringWriter
        {
            /// <summary>
            /// The text itself does not change; only the declared encoding becomes utf-8 without a
            /// BOM, so the string should be saved as UTF-8 to match.
            /// </summary>
            public override Encoding Encoding { get { return new UTF8Encoding(false); } }
        }

        /// <summary>
        /// Reads cfg without changing it; a fresh random salt and IV mean two exports of the same
        /// password produce different files.
        /// </summary>
        public static string Export(EncoderSettings cfg, bool includePassword, string appVersion, string edition)
        {
            var file = BuildFile(cfg, includePassword, appVersion, edition);
            using (var sw = new Utf8StringWriter()) { new XmlSerializer(typeof(EncoderExportFile)).Serialize(sw, file); return sw.ToString(); }
        }

        /// <summary>
        /// Each entry gets its own checksum and timestamp; the set itself carries no checksum, only
        /// Count.
        /// </summary>
        public static string ExportAll(IList<EncoderSettings> list, bool includePassword, string appVersion, string edition)
        {
            if (list == null || list.Count == 0) throw new InvalidOperationException("There are no encoders to export.");
            var set = new EncoderExportSet
            {
                AppVersion = appVersion ?? "",
                Edition = edition ?? "",
                ExportedUtc = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                Count = list.Count,
                Encoders = System.Linq.Enumerable.ToList(
                    System.Linq.Enumerable.Select(list, e => BuildFile(e, includePassword, appVersion, edition))),
            };
            using (var sw = new Utf8StringWriter()) { new XmlSerializer(typeof(EncoderExportSet)).Serialize(sw, set); return sw.ToString(); }
        }

        /// <summary>Reads a single encoder file, a set file, or an older list file.</summary>
        public static List<EncoderImportResult> ParseAny(string xml)
        {
            // Throws InvalidDataException for empty or malformed XML.
            var root = RootName(xml);
            // The older list format is filtered, validated and disabled inside ParseLegacyList.
            if (root == "ArrayOfEncoderSettings")
            {
                var all = ParseLegacyList(xml);
                // Also reached when entries existed but none passed the filter.
                if (all.Length == 0) throw new InvalidDataException("No encoder settings were found in that file.");
                return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(all, e =>
                    new EncoderImportResult
                    {
                        Encoder = e,
                        PasswordIncluded = !string.IsNullOrEmpty(e.Password),
                        Legacy = true,
                        AppVersion = "older version",
                    }));
            }
            // Every other root, including unknown ones, goes to Parse, which produces the specific
            // error.
            if (root != "BrabeRixEncoderSet")
                return new List<EncoderImportResult> { Parse(xml) };

            EncoderExportSet set;
            // Any deserializer error is reported with the same message.
            try { using (var sr = new StringReader(xml)) set = (EncoderExportSet)new XmlSerializer(typeof(EncoderExportSet)).Deserialize(sr); }
            catch (Exception) { throw new InvalidDataException("The file is damaged and cannot be read."); }

            if (set == null || set.Encoders == null || set.Encoders.Count == 0)
                throw new InvalidDataException("The file has no encoder settings in it.");
            // Checks the set's own version; each entry's version is checked again in FromFile.
            if (set.FormatVersion > CurrentFormatVersion)
                throw new InvalidDataException("This file was made by a newer version of BrabeRix (file format " + set.FormatVersion + "). Update BrabeRix to import it.");
            if (set.FormatVersion < 1) throw new InvalidDataException("This file's format version is not supported.");
            // Nothing imported until every encoder in the file checks out: half a set
            // silently becoming encoders is worse than a refused import.
            if (set.Count != set.Encoders.Count)
                throw new InvalidDataException("The file is damaged (it should hold " + set.Count + " encoders but holds " + set.Encoders.Count + "), so it was not imported.");

            var results = new List<EncoderImportResult>();
            // All or nothing: the first bad entry throws with its 1-based position, such as
            // "Encoder 2 of 3: ...", and nothing is returned.
            for (int i = 0; i < set.Encoders.Count; i++)
            {
                try
                {
                    var one = FromFile(set.Encoders[i]);
                    Validate(one.Encoder);
                    // Like single import: nothing starts and no number clashes in the Encoders tab.
                    one.Encoder.Enabled = false;
                    one.Encoder.Id = "";
                    results.Add(one);
                }
                catch (InvalidDataException ex)
                {
                    throw new InvalidDataException("Encoder " + (i + 1) + " of " + set.Encoders.Count + ": " + ex.Message);
                }
            }
            return results;
        }

        /// <summary>
        /// Prohibiting DTDs makes a document that contains one throw, so it is reported as damaged;
        /// MoveToContent skips the declaration, comments and whitespace to reach the root element.
        /// </summary>
        private static string RootName(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml)) throw new InvalidDataException("The file is empty.");
            try
            {
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit };
                using (var sr = new StringReader(xml)) using (var reader = XmlReader.Create(sr, settings))
                { reader.MoveToContent(); return reader.LocalName; }
            }
            catch (Exception) { throw new InvalidDataException("The file is damaged or is not a BrabeRix encoder file."); }
        }

        /// <summary>
        /// Null fields become defaults, with Type null becoming "Icecast"; the checksum is computed
        /// last because it covers ProtectedPassword and the encoder fields.
        /// </summary>
        private static EncoderExportFile BuildFile(EncoderSettings cfg, bool includePassword, string appVersion, string edition)
        {
            var f = new EncoderExportFile
            {
                AppVersion = appVersion ?? "",
                Edition = edition ?? "",
                ExportedUtc = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                PasswordIncluded = includePassword,
            };
            // With includePassword false the blob is empty, and the password is never written in
            // plain text.
            f.ProtectedPassword = includePassword ? ProtectPassword(cfg.Password ?? "") : "";
            f.Encoder = new EncoderExportSettings
            {
                Type = cfg.Type ?? "Icecast",
                Host = cfg.Host ?? "",
                Port = cfg.Port,
                Mount = cfg.Mount ?? "",
                User = cfg.User ?? "",
                Name = cfg.Name ?? "",
                Genre = cfg.Genre ?? "",
                Bitrate = cfg.Bitrate,
                Public = cfg.Public,
                AutoReconnect = cfg.AutoReconnect,
            };
            f.Checksum = Checksum(f);
            return f;
        }

        /// <summary>Reads an export file and hands back a fresh settings object; never mutates what is being exported.</summary>
        public static EncoderImportResult Parse(string xml)
        {
            // Repeats RootName's checks inline so that direct callers get the same messages.
            if (string.IsNullOrWhiteSpace(xml)) throw new InvalidDataException("The file is empty.");

            string root;
            try
            {
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit };
                using (var sr = new StringReader(xml)) using (var reader = XmlReader.Create(sr, settings))
                { reader.MoveToContent(); root = reader.LocalName; }
            }
            catch (Exception) { throw new InvalidDataException("The file is damaged or is not a BrabeRix encoder file."); }

            EncoderImportResult result;
            // The root element alone chooses the parser; set and list roots are refused here
            // because only ParseAny handles them.
            if (root == "BrabeRixEncoderExport") result = ParseCurrent(xml);
            else if (root == "EncoderSettings") result = ParseLegacy(xml);
            else if (root == "ArrayOfEncoderSettings" || root == "BrabeRixEncoderSet")
                throw new InvalidDataException("This file holds several encoders. Use IMPORT… to bring them in.");
            else throw new InvalidDataException("This is not a BrabeRix encoder file.");

            // Trims and fills the fields in place, or throws InvalidDataException on a bad host,
            // port, bitrate or type.
            Validate(result.Encoder);
            // An imported encoder never starts by itself, and gets a fresh number so
            // it can never clash with one already in the list.
            result.Encoder.Enabled = false;
            result.Encoder.Id = "";
            return result;
        }

        /// <summary>
        /// Reads a list file written by an older version. Only the entries
        /// MainForm.EncoderIsUsed accepts are kept; each is validated and starts disabled.
        /// </summary>
        public static EncoderSettings[] ParseLegacyList(string xml)
        {
            try
            {
                using (var sr = new StringReader(xml))
                {
                    // A null result from the deserializer is treated as an empty list.
                    var all = (EncoderSettings[])new XmlSerializer(typeof(EncoderSettings[])).Deserialize(sr) ?? new EncoderSettings[0];
                    var used = System.Linq.Enumerable.ToArray(
                        System.Linq.Enumerable.Where(all, MainForm.EncoderIsUsed));
                    // Validate's InvalidDataException passes through the first catch unchanged,
                    // keeping its specific message; any other error becomes the generic message.
                    foreach (var e in used) { Validate(e); e.Enabled = false; e.Id = ""; }
                    return used;
                }
            }
            catch (InvalidDataException) { throw; }
            catch (Exception) { throw new InvalidDataException("The file is damaged or is not a BrabeRix encoder file."); }
        }

        private static EncoderImportResult ParseCurrent(string xml)
        {
            EncoderExportFile file;
            // Any deserializer failure becomes a single damaged-file message.
            try { using (var sr = new StringReader(xml)) file = (EncoderExportFile)new XmlSerializer(typeof(EncoderExportFile)).Deserialize(sr); }
            catch (Exception) { throw new InvalidDataException("The file is damaged and cannot be read."); }

            return FromFile(file);
        }

        /// <summary>
        /// Turns one already-deserialised export file into settings. Format version,
        /// checksum and password decoding are checked here, so single and set import
        /// refuse exactly the same mistakes.
        /// </summary>
        private static EncoderImportResult FromFile(EncoderExportFile file)
        {
            // Shared by single and set import: version, then checksum, then password.
            if (file == null || file.Encoder == null) throw new InvalidDataException("The file has no encoder settings in it.");
            if (file.FormatVersion > CurrentFormatVersion)
                throw new InvalidDataException("This file was made by a newer version of BrabeRix (file format " + file.FormatVersion + "). Update BrabeRix to import it.");
            if (file.FormatVersion < 1) throw new InvalidDataException("This file's format version is not supported.");

            // A checksum guards against a file scrambled in transit, not against a
            // deliberate edit — whoever can export outright has the stream password too.
            if (string.IsNullOrEmpty(file.Checksum) || !string.Equals(file.Checksum, Checksum(file), StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("The file is damaged or was changed after it was exported, so it was not imported.");

            string password = "";
            if (file.PasswordIncluded)
            {
                // Bad base64, a MAC mismatch and padding errors all become one message.
                try { password = UnprotectPassword(file.ProtectedPassword); }
                catch (Exception) { throw new InvalidDataException("The stream password in the file is damaged, so the file was not imported."); }
            }

            var e = file.Encoder;
            // Builds a new EncoderSettings, so Enabled starts true and Id empty here; the callers
            // then clear Enabled.
            return new EncoderImportResult
            {
                PasswordIncluded = file.PasswordIncluded,
                Edition = file.Edition ?? "",
                AppVersion = file.AppVersion ?? "",
                Encoder = new EncoderSettings
                {
                    Type = e.Type, Host = e.Host, Port = e.Port, Mount = e.Mount, User = e.User, Password = password,
                    Name = e.Name, Genre = e.Genre, Bitrate = e.Bitrate, Public = e.Public, AutoReconnect = e.AutoReconnect,
                },
            };
        }

        /// <summary>
        /// Older single files carry no version or checksum, and their password is read in plain
        /// text.
        /// </summary>
        private static EncoderImportResult ParseLegacy(string xml)
        {
            EncoderSettings e;
            try { using (var sr = new StringReader(xml)) e = (EncoderSettings)new XmlSerializer(typeof(EncoderSettings)).Deserialize(sr); }
            catch (Exception) { throw new InvalidDataException("The file is damaged and cannot be read."); }
            if (e == null) throw new InvalidDataException("The file has no encoder settings in it.");
            return new EncoderImportResult
            {
                Encoder = e,
                PasswordIncluded = !string.IsNullOrEmpty(e.Password),
                Legacy = true,
                AppVersion = "older version",
            };
        }

        /// <summary>Normalises the fields and rejects a file with no usable server, port, bitrate or server type.</summary>
        private static void Validate(EncoderSettings e)
        {
            // Normalises in place, so callers keep the trimmed values and non-null strings.
            e.Host = (e.Host ?? "").Trim();
            e.Mount = (e.Mount ?? "").Trim();
            e.User = e.User ?? ""; e.Name = e.Name ?? ""; e.Genre = e.Genre ?? ""; e.Password = e.Password ?? "";

            if (e.Host.Length == 0) throw new InvalidDataException("The file has no server address.");
            // A host such as "my host", or one longer than 255 characters, is refused.
            if (e.Host.Length > 255 || System.Linq.Enumerable.Any(e.Host, char.IsWhiteSpace))
                throw new InvalidDataException("The server address in the file is not valid.");
            // Values such as 0 or 70000 are refused.
            if (e.Port < 1 || e.Port > 65535) throw new InvalidDataException("The port in the file (" + e.Port + ") is not valid.");
            if (e.Bitrate < 8 || e.Bitrate > 512) throw new InvalidDataException("The bitrate in the file (" + e.Bitrate + " kbps) is not supported.");
            if (!System.Linq.Enumerable.Contains(KnownTypes, e.Type))
                throw new InvalidDataException("The server type in the file (\"" + e.Type + "\") is not supported.");
        }

        private static string Checksum(EncoderExportFile f)
        {
            // A null encoder is hashed as if it had the default values.
            var e = f.Encoder ?? new EncoderExportSettings();
            // \u001F separators so ("ab","c") and ("a","bc") can never produce the same bytes.
            string payload = string.Join("\u001F", new[]
            {
                f.FormatVersion.ToString(CultureInfo.InvariantCulture),
                f.PasswordIncluded ? "1" : "0",
                f.ProtectedPassword ?? "",
                e.Type ?? "", e.Host ?? "", e.Port.ToString(CultureInfo.InvariantCulture), e.Mount ?? "",
                e.User ?? "", e.Name ?? "", e.Genre ?? "", e.Bitrate.ToString(CultureInfo.InvariantCulture),
                e.Public ? "1" : "0", e.AutoReconnect ? "1" : "0",
            });
            // Produces 64 lowercase hex characters.
            using (var sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(payload))).Replace("-", "").ToLowerInvariant();
        }

        // ── Password protection ─────────────────────────────────
        // Format: base64( salt16 | iv16 | AES-256-CBC(password) | HMAC-SHA256 ), keys
        // derived from KeyPhrase by PBKDF2. This keeps an export file from carrying the
        // stream password in the clear.

        public static string ProtectPassword(string password)
        {
            var salt = new byte[16]; var iv = new byte[16];
            // A fresh salt and IV for each call.
            using (var rng = RandomNumberGenerator.Create()) { rng.GetBytes(salt); rng.GetBytes(iv); }
            // Keys come from KeyPhrase and the salt, so changing KeyPhrase or the iteration count
            // makes passwords in existing files unreadable.
            byte[] encKey, macKey; DeriveKeys(salt, out encKey, out macKey);

            byte[] cipher;
            using (var aes = Aes.Create())
            {
                aes.Key = encKey; aes.IV = iv; aes.Mode = CipherMode.CBC; aes.Padding = PaddingMode.PKCS7;
                // PKCS7 padding rounds the ciphertext up to whole 16-byte blocks: a 5-byte
                // password gives 16 bytes, and a 16-byte password gives 32.
                using (var enc = aes.CreateEncryptor()) { var p = Encoding.UTF8.GetBytes(password); cipher = enc.TransformFinalBlock(p, 0, p.Length); }
            }

            // body is salt | IV | cipher, and the MAC below covers all three.
            var body = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(System.Linq.Enumerable.Concat(salt, iv), cipher));
            byte[] mac;
            using (var h = new HMACSHA256(macKey)) mac = h.ComputeHash(body);
            // For a 5-byte password: 16 + 16 + 16 + 32 = 80 bytes, which is 108 base64 characters.
            return Convert.ToBase64String(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(body, mac)));
        }

        public static string UnprotectPassword(string protectedText)
        {
            // Null becomes an empty blob and fails the length check; invalid base64 throws
            // FormatException.
            byte[] blob = Convert.FromBase64String(protectedText ?? "");
            // The minimum is salt, IV, one cipher block and the 32-byte MAC, 80 bytes in all.
            if (blob.Length < 16 + 16 + 16 + 32) throw new CryptographicException("Too short.");
            // The last 32 bytes are the MAC, and everything before them is the body.
            var body = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(blob, blob.Length - 32));
            var mac = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Skip(blob, blob.Length - 32));
            var salt = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(body, 16));
            var iv = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(System.Linq.Enumerable.Skip(body, 16), 16));
            var cipher = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Skip(body, 32));

            byte[] encKey, macKey; DeriveKeys(salt, out encKey, out macKey);
            byte[] expected;
            using (var h = new HMACSHA256(macKey)) expected = h.ComputeHash(body);
            // ORs the differences of all 32 bytes instead of stopping at the first mismatch.
            int diff = 0; for (int i = 0; i < 32; i++) diff |= expected[i] ^ mac[i];
            // The MAC is checked before decrypting, so altered data is refused without being
            // decrypted.
            if (diff != 0) throw new CryptographicException("Password data was changed.");

            using (var aes = Aes.Create())
            {
                aes.Key = encKey; aes.IV = iv; aes.Mode = CipherMode.CBC; aes.Padding = PaddingMode.PKCS7;
                using (var dec = aes.CreateDecryptor()) { var p = dec.TransformFinalBlock(cipher, 0, cipher.Length); return Encoding.UTF8.GetString(p); }
            }
        }

        private static void DeriveKeys(byte[] salt, out byte[] encKey, out byte[] macKey)
        {
            // 20000 iterations; the first 32 bytes become the AES key and the next 32 the HMAC
            // key, so both calls must stay in this order for old files to decrypt.
            using (var d = new Rfc2898DeriveBytes(KeyPhrase, salt, 20000))
            { encKey = d.GetBytes(32); macKey = d.GetBytes(32); }
        }
    }
}
