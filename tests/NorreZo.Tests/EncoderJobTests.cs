/*
 * Tests the encoder settings export and import and the live streaming session. The transfer tests
 * build settings with the Enc helper and push the text through Export, ExportAll, Parse and
 * ParseAny, sometimes editing the XML first so that import must refuse it. The streaming test
 * starts a local icecast2 server on a generated config and feeds it a generated tone. It checks
 * login, listening, metadata and loss of the connection for the Icecast session, then repeats the
 * login against the SHOUTcast v1 port.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using NAudio.Wave;
using Xunit;

namespace NorreZo.Tests
{
    /// <summary>
    /// Each test is independent. Only StreamsToIcecast needs an icecast2 binary and free loopback
    /// ports.
    /// </summary>
    public class EncoderJobTests
    {
        /// <summary>
        /// The defaults give a valid encoder. Callers override the host, port, bitrate or type to
        /// make one that import must refuse.
        /// </summary>
        static EncoderSettings Enc(string host = "radio.example.org", int port = 8000, int bitrate = 128, string type = "Icecast", string password = "s3cret")
        {
            // The non-ASCII name checks that text survives the round trip. Id and Public are set
            // so the import assertions can show which fields come back and which are cleared.
            return new EncoderSettings { Host = host, Port = port, Bitrate = bitrate, Type = type, Password = password, Mount = "/live", Name = "Станция", Id = "4", Public = true };
        }

        // One encoder and a set go out and come back, with and without the password; nothing starts, no number kept.
        [Fact]
        public void ExportImportOneAndSet()
        {
            // The password is included, yet its plain text must not appear in the export, so it is
            // stored in a protected form.
            string text = EncoderTransfer.Export(Enc(), true, "2.0", "Station");
            Assert.DoesNotContain("s3cret", text);
            var one = EncoderTransfer.Parse(text);
            Assert.True(one.PasswordIncluded);
            // On import, Enabled comes back false and Id comes back empty, even though Enc set an
            // Id of "4".
            Assert.Equal(new object[] { "radio.example.org", 8000, "/live", "s3cret", "Станция", true, false, "" },
                new object[] { one.Encoder.Host, one.Encoder.Port, one.Encoder.Mount, one.Encoder.Password, one.Encoder.Name, one.Encoder.Public, one.Encoder.Enabled, one.Encoder.Id });
            // ParseAny also accepts a single-encoder file and returns one result. An export
            // without the password imports with an empty password.
            one = EncoderTransfer.ParseAny(EncoderTransfer.Export(Enc(), false, "2.0", "Station")).Single();
            Assert.False(one.PasswordIncluded);
            Assert.Equal("", one.Encoder.Password);
            string set = EncoderTransfer.ExportAll(new[] { Enc(), Enc("10.0.0.2", 8010, 320, "SHOUTcast v1") }, true, "2.0", "Station");
            var all = EncoderTransfer.ParseAny(set);
            Assert.Equal(new[] { "Icecast", "SHOUTcast v1" }, all.Select(r => r.Encoder.Type));
            Assert.Equal(new[] { "s3cret", "s3cret" }, all.Select(r => r.Encoder.Password));
            // Parse accepts only a single encoder, so a set file is refused with a message that
            // names the reason.
            Assert.Contains("several encoders", Assert.Throws<InvalidDataException>(() => EncoderTransfer.Parse(set)).Message);
            // Exporting an empty set is an error in the caller, not a data error, hence the
            // different exception type.
            Assert.Throws<InvalidOperationException>(() => EncoderTransfer.ExportAll(new EncoderSettings[0], true, "", ""));
            var sw = new StringWriter();
            // Plain XmlSerializer output of EncoderSettings, without the export wrapper, is still
            // accepted and is flagged Legacy.
            new System.Xml.Serialization.XmlSerializer(typeof(EncoderSettings)).Serialize(sw, Enc());
            one = EncoderTransfer.Parse(sw.ToString());
            Assert.True(one.Legacy && one.PasswordIncluded && !one.Encoder.Enabled);
        }

        // Tampered, newer, broken and invalid files are refused with the reason.
        [Theory]
        [InlineData("", "", false, "The file is empty.")]
        [InlineData("<Port>8000</Port>", "<Port>8001</Port>", false, "changed after it was exported")]
        [InlineData("<FormatVersion>1</FormatVersion>", "<FormatVersion>2</FormatVersion>", false, "newer version of BrabeRix (file format 2)")]
        [InlineData("<Count>2</Count>", "<Count>3</Count>", true, "should hold 3 encoders but holds 2")]
        [InlineData("<Host>radio.example.org</Host>", "<Host>a b</Host>", true, "Encoder 1 of 2: The file is damaged or was changed")]
        [InlineData("<?xml", "<!DOCTYPE x [<!ENTITY e \"e\">]><?xml", false, "damaged or is not a BrabeRix encoder file")]
        [InlineData("BrabeRixEncoderExport", "Other", false, "not a BrabeRix encoder file")]
        public void ImportRefusesBadFiles(string find, string replace, bool asSet, string message)
        {
            // The last three cases build a two-encoder set and the rest build a single export.
            // Each case rewrites one fragment of the exported XML.
            string text = asSet ? EncoderTransfer.ExportAll(new[] { Enc(), Enc() }, true, "", "") : EncoderTransfer.Export(Enc(), true, "", "");
            // An empty find string stands for an empty file: the whole text becomes whitespace.
            text = find == "" ? "  " : text.Replace(find, replace);
            // ParseAny is used for both shapes, so the message must name the exact reason. For
            // example, the Count case rewrites 2 to 3 and expects "should hold 3 encoders but
            // holds 2".
            Assert.Contains(message, Assert.Throws<InvalidDataException>(() => EncoderTransfer.ParseAny(text)).Message);
        }

        // An exported encoder with an unusable server, port, bitrate or type is refused on import.
        [Theory]
        [InlineData("", 8000, 128, "Icecast", "no server address")]
        [InlineData("a host", 8000, 128, "Icecast", "server address in the file is not valid")]
        [InlineData("h", 0, 128, "Icecast", "port in the file (0)")]
        [InlineData("h", 8000, 600, "Icecast", "bitrate in the file (600 kbps)")]
        [InlineData("h", 8000, 128, "icecast", "server type in the file (\"icecast\")")]
        public void ImportValidatesSettings(string host, int port, int bitrate, string type, string message)
        {
            // Export accepts these invalid values without complaint. Only import validates them.
            // The type check is case-sensitive, so "icecast" is refused.
            string text = EncoderTransfer.Export(Enc(host, port, bitrate, type), false, "", "");
            Assert.Contains(message, Assert.Throws<InvalidDataException>(() => EncoderTransfer.Parse(text)).Message);
        }

        // The protected password is salted afresh each time and any changed byte is caught.
        [Fact]
        public void ProtectedPasswordIsSaltedAndAuthenticated()
        {
            // Two protections of the same password differ, so each call uses fresh random input.
            string a = EncoderTransfer.ProtectPassword("pw"), b = EncoderTransfer.ProtectPassword("pw");
            Assert.NotEqual(a, b);
            Assert.Equal("pw", EncoderTransfer.UnprotectPassword(b));
            // An empty password also survives the round trip.
            Assert.Equal("", EncoderTransfer.UnprotectPassword(EncoderTransfer.ProtectPassword("")));
            // Flipping a single bit of byte 40 must make unprotection throw rather than return a
            // changed password.
            byte[] blob = Convert.FromBase64String(a);
            blob[40] ^= 1;
            Assert.Throws<CryptographicException>(() => EncoderTransfer.UnprotectPassword(Convert.ToBase64String(blob)));
            // A blob of 79 zero bytes is refused in the same way.
            Assert.Throws<CryptographicException>(() => EncoderTransfer.UnprotectPassword(Convert.ToBase64String(new byte[79])));
        }

        /// <summary>
        /// Finds a loopback port whose next port is also free, because the SHOUTcast v1 login goes
        /// to port+1. The OS picks port a, and port+1 is then bound briefly as a probe. If that
        /// fails, the loop retries and rethrows after the 22nd attempt. Both listeners are stopped
        /// before the port is returned.
        /// </summary>
        static int FreePortPair()
        {
            for (int i = 0; ; i++)
            {
                var a = new TcpListener(IPAddress.Loopback, 0); a.Start();
                int port = ((IPEndPoint)a.LocalEndpoint).Port;
                try { var b = new TcpListener(IPAddress.Loopback, port + 1); b.Start(); b.Stop(); a.Stop(); return port; }
                catch (SocketException) { a.Stop(); if (i > 20) throw; }
            }
        }

        /// <summary>
        /// Issues a GET and returns the body as text. user takes the form "name:password" and is
        /// sent as Basic authorization.
        /// </summary>
        static string Get(string url, string user = null)
        {
            var r = (HttpWebRequest)WebRequest.Create(url);
            if (user != null) r.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user));
            using (var resp = r.GetResponse()) using (var s = new StreamReader(resp.GetResponseStream())) return s.ReadToEnd();
        }

        /// <summary>
        /// Polls done every 50 ms and fails the test with "timed out" once ms milliseconds (10 s by
        /// default) pass without success.
        /// </summary>
        static void Until(Func<bool> done, int ms = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (!done()) { Assert.True(DateTime.UtcNow < end, "timed out"); Thread.Sleep(50); }
        }

        // Icecast login, MP3 reaches a listener, metadata, wrong password, killed source faults; SHOUTcast v1 on port+1.
        [Fact]
        public void StreamsToIcecast()
        {
            // The server binary is looked for in two install locations.
            string dir = TestHome.Temp(), exe = File.Exists("/usr/sbin/icecast2") ? "/usr/sbin/icecast2" : "/usr/bin/icecast2";
            // The directory is opened to all users so that the server can still write its log and
            // base directory after it changes owner when run as root.
            Process.Start("chmod", "777 " + dir).WaitForExit();
            int port = FreePortPair();
            // When the test runs as root, the config makes the server switch to the icecast2 user.
            string owner = Environment.UserName == "root" ? "<security><changeowner><user>icecast2</user><group>icecast</group></changeowner></security>" : "";
            File.WriteAllText(Path.Combine(dir, "ice.xml"), "<icecast><authentication><source-password>pw</source-password><admin-user>admin</admin-user><admin-password>adm</admin-password></authentication>"
                + "<listen-socket><port>" + port + "</port><bind-address>127.0.0.1</bind-address><shoutcast-mount>/sc</shoutcast-mount></listen-socket>"
                + "<paths><basedir>" + dir + "</basedir><logdir>" + dir + "</logdir><webroot>/usr/share/icecast2/web</webroot><adminroot>/usr/share/icecast2/admin</adminroot></paths>"
                + "<logging><errorlog>error.log</errorlog><loglevel>2</loglevel></logging>" + owner + "</icecast>");
            // Output is redirected so the server does not write into the test output.
            var ice = Process.Start(new ProcessStartInfo(exe, "-c " + Path.Combine(dir, "ice.xml")) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string url = "http://127.0.0.1:" + port;
            var log = new ConcurrentQueue<string>();
            var format = new WaveFormat(44100, 16, 2);
            // One chunk is 1/50 s of audio: 176400 / 50 = 3528 bytes, which is 882 stereo 16-bit
            // frames.
            var chunk = new byte[format.AverageBytesPerSecond / 50];
            // Each frame stores the same little-endian tone sample in the left and right channels.
            for (int i = 0; i < chunk.Length / 4; i++) { short v = (short)(AudioJobTests.Tone(i / 44100.0, 0.3) * 32767); chunk[4 * i] = chunk[4 * i + 2] = (byte)v; chunk[4 * i + 1] = chunk[4 * i + 3] = (byte)(v >> 8); }
            EncoderSession s = null;
            bool stop = false;
            // The feeder writes one 20 ms chunk, then sleeps 20 ms, which keeps the pace close to
            // real time. It writes nothing while s is still null.
            var feeder = new Thread(() => { while (!stop) { s?.Write(chunk, 0, chunk.Length); Thread.Sleep(20); } }) { IsBackground = true };
            try
            {
                // Waits until the server answers its status page before any login is tried.
                Until(() => { try { Get(url + "/status-json.xsl"); return true; } catch (WebException) { return false; } });
                var cfg = new EncoderSettings { Host = "127.0.0.1", Port = port, Password = "nope" };
                // A wrong source password must make Start throw, with the HTTP 401 status in the
                // message. The using block disposes the failed session.
                Assert.Contains("401", Assert.Throws<IOException>(() => { using (var b = new EncoderSession(cfg, format, log.Enqueue)) b.Start(); }).Message);
                cfg.Password = "pw";
                s = new EncoderSession(cfg, format, log.Enqueue);
                s.Start();
                feeder.Start();
                var listen = (HttpWebRequest)WebRequest.Create(url + "/live");
                var heard = new byte[8192];
                using (var resp = listen.GetResponse()) using (var body = resp.GetResponseStream())
                    for (int n = 0; n < heard.Length;) n += body.Read(heard, n, heard.Length - n);
                // The check passes only if the bytes 0xFF and 0xFB appear next to each other
                // somewhere in what the listener received.
                Assert.Contains(Enumerable.Range(0, heard.Length - 1), i => heard[i] == 0xFF && heard[i + 1] == 0xFB);
                s.UpdateMetadata("Artist - Song");
                // The server's status page must show the new title, and the session must also log
                // that it sent the title.
                Until(() => Get(url + "/status-json.xsl").Contains("Artist - Song"));
                Until(() => log.Contains("Metadata sent: Artist - Song"));
                // The admin request drops the source from the server side. The session must notice
                // this on its own, mark itself faulted and log the loss.
                Get(url + "/admin/killsource?mount=/live", "admin:adm");
                Until(() => s.IsFaulted);
                Assert.Contains(log, l => l.StartsWith("Encoder connection lost: "));
                s.Dispose();

                // The SHOUTcast v1 login carries a user. A wrong password must also fail Start,
                // with " | " in the message.
                cfg = new EncoderSettings { Type = "SHOUTcast v1", Host = "127.0.0.1", Port = port, User = "dj", Password = "nope" };
                Assert.Contains(" | ", Assert.Throws<IOException>(() => { using (var b = new EncoderSession(cfg, format, log.Enqueue)) b.Start(); }).Message);
                cfg.Password = "pw";
                s = new EncoderSession(cfg, format, log.Enqueue);
                s.Start();
                // Start has returned by this point, so the acceptance line must already be in the
                // log.
                Assert.Contains("SHOUTcast accepted source login: OK2", log);
                // The source appears on the server under the configured shoutcast-mount "/sc".
                Until(() => Get(url + "/status-json.xsl").Contains("/sc\""));
            }
            finally
            {
                // Stops the feeder before disposing the session it writes to. The server is killed
                // only if it is still running.
                stop = true;
                s?.Dispose();
                if (!ice.HasExited) ice.Kill();
                ice.WaitForExit(5000);
            }
        }
    }
}
