/*
 * Checks the licence key code and two start-up conversions. Keys are built in memory from a real
 * payload plus filler, encoded with the Base32 helper and passed to LicenseGate.Check. Payloads
 * are round-tripped and then corrupted one byte at a time. Editions are checked against the
 * running build, an encoder array is serialized and re-parsed as a legacy list, and an old data
 * folder is migrated twice under the home TestHome.Fresh returns.
 */
using System;
using System.IO;
using System.Linq;
using BrabeRixLicensing;
using Xunit;

namespace NorreZo.Tests
{
    public class LicenseAndStartTests
    {
        /// <summary>
        /// Lays a key body out as one length byte, the real payload for a fixed Station licence,
        /// and 64 bytes counting up from the payload's end that no verification accepts. The total
        /// is 1 + payload + 64 bytes, so SomeBlob(0).Length - 65 recovers the payload length. The
        /// length byte is truncated to a byte and set apart from the copied payload, so a test can
        /// make the header agree or disagree with it.
        /// </summary>
        static byte[] SomeBlob(int payloadLength)
        {
            var info = new LicenseInfo { Edition = LicenseEdition.Station, Computers = 3, Issued = new DateTime(2026, 3, 1), Serial = 4242, LicensedTo = "WXYZ Radio" };
            byte[] payload = LicenseKey.BuildPayload(info);
            byte[] blob = new byte[1 + payload.Length + 64];
            blob[0] = (byte)payloadLength;
            Array.Copy(payload, 0, blob, 1, payload.Length);
            for (int i = 1 + payload.Length; i < blob.Length; i++) blob[i] = (byte)i;
            return blob;
        }

        // The gate refuses every key it cannot verify, each with the message the dialog shows.
        [Fact]
        public void CheckRefusesMissingShortDamagedAndUnsignedKeys()
        {
            string problem;
            Assert.Null(LicenseGate.Check("", out problem));
            Assert.Contains("doesn't look like a complete BrabeRix key", problem);
            Assert.Null(LicenseGate.Check("RC1-ABCDE-FGHIJ", out problem));
            Assert.Contains("doesn't look like a complete BrabeRix key", problem);

            // Here the length byte matches the payload, so only the trailing 64 bytes can fail,
            // and the result must be the not-valid message rather than a shape message.
            byte[] good = SomeBlob(SomeBlob(0).Length - 65);
            Assert.Null(LicenseGate.Check(LicenseKey.Prefix + "-" + LicenseKey.Base32(good), out problem));
            Assert.Equal("This key is not valid. Check that it was copied exactly.", problem);

            // This claims one byte more than is present and drops the prefix, yet the gate still
            // gets as far as the length check and reports the incomplete-or-extra message.
            byte[] lying = SomeBlob(good[0] + 1);
            Assert.Null(LicenseGate.Check(LicenseKey.Base32(lying), out problem));
            Assert.Contains("incomplete or has extra characters", problem);
        }

        [Fact]
        public void PayloadAndBase32RoundTrip()
        {
            var info = new LicenseInfo { Edition = LicenseEdition.Station, Computers = 3, Issued = new DateTime(2026, 3, 1), Serial = 0xA1B2C3D4, LicensedTo = "  Käthe's Radio  " };
            LicenseInfo back = LicenseKey.ParsePayload(LicenseKey.BuildPayload(info));
            Assert.Equal(LicenseEdition.Station, back.Edition);
            Assert.Equal(3, back.Computers);
            Assert.Equal(new DateTime(2026, 3, 1), back.Issued);
            // The serial is above int range, so this checks that all 32 bits survive as an
            // unsigned value.
            Assert.Equal(0xA1B2C3D4u, back.Serial);
            // Leading and trailing spaces are dropped, while the apostrophe and the non-ASCII
            // letter are kept.
            Assert.Equal("Käthe's Radio", back.LicensedTo);

            // Dates before the epoch clamp to it; a name longer than 80 bytes is cut on a character.
            back = LicenseKey.ParsePayload(LicenseKey.BuildPayload(new LicenseInfo { Issued = new DateTime(2020, 1, 1), LicensedTo = new string('é', 60) }));
            // An issue date earlier than the earliest encodable date comes back as that earliest
            // date.
            Assert.Equal(new DateTime(2026, 1, 1), back.Issued);
            // Each 'é' is two bytes in UTF-8, so 60 of them make 120 bytes, and the 80-byte limit
            // keeps exactly 40 whole characters.
            Assert.Equal(new string('é', 40), back.LicensedTo);

            // 37 bytes is seven full 5-byte groups plus 2 left over, so the partial last group is
            // exercised.
            byte[] data = Enumerable.Range(0, 37).Select(i => (byte)(i * 7)).ToArray();
            string text = LicenseKey.Base32(data);
            Assert.Equal(data, LicenseKey.FromBase32(text));
            Assert.Null(LicenseKey.FromBase32("AB1"));
        }

        [Fact]
        public void ParsePayloadRefusesWrongShapes()
        {
            byte[] p = LicenseKey.BuildPayload(new LicenseInfo { LicensedTo = "A" });
            Assert.NotNull(LicenseKey.ParsePayload(p));
            // Nine bytes is shorter than the payload and one extra byte makes it longer. Both are
            // refused, so the parsed length must match exactly.
            Assert.Null(LicenseKey.ParsePayload(p.Take(9).ToArray()));
            Assert.Null(LicenseKey.ParsePayload(p.Concat(new byte[] { 0 }).ToArray()));
            // Byte 1 holds the edition, and 5 is not an accepted value.
            byte[] edition = (byte[])p.Clone(); edition[1] = 5;
            Assert.Null(LicenseKey.ParsePayload(edition));
            // Byte 0 holds the format version, and 2 is refused.
            byte[] version = (byte[])p.Clone(); version[0] = 2;
            Assert.Null(LicenseKey.ParsePayload(version));
        }

        [Fact]
        public void EditionsAllowedAndDescribed()
        {
            string problem;
            // The test build is not the Production build, so the Production edition must be
            // refused while the other three pass.
            Assert.False(AppEdition.Production);
            foreach (var ok in new[] { LicenseEdition.Light, LicenseEdition.Pro, LicenseEdition.Station })
                Assert.True(LicenseGate.EditionAllowed(new LicenseInfo { Edition = ok }, out problem));
            Assert.False(LicenseGate.EditionAllowed(new LicenseInfo { Edition = LicenseEdition.Production }, out problem));
            Assert.Contains("works only in BrabeRix Production", problem);
            Assert.False(LicenseGate.EditionAllowed(null, out problem));

            Assert.Equal("No license", LicenseGate.Describe(null));
            // Expected layout: product and edition, then the computer count in brackets, then
            // licensee and serial, joined by middle dots.
            Assert.Equal("BrabeRix Pro — Station license (3 computers) · Licensed to WXYZ · Serial 7",
                LicenseGate.Describe(new LicenseInfo { Edition = LicenseEdition.Station, Computers = 3, LicensedTo = "WXYZ", Serial = 7 }));
            // Station defaults to three computers and Pro to one.
            Assert.Equal(3, LicenseInfo.DefaultComputers(LicenseEdition.Station));
            Assert.Equal(1, LicenseInfo.DefaultComputers(LicenseEdition.Pro));
        }

        // Legacy list: only configured slots survive, each disabled and renumbered.
        [Fact]
        public void LegacyEncoderListKeepsOnlyUsedSlots()
        {
            // The four slots are: blank, host with id, password only, and a padded upper-case
            // host.
            var all = new[]
            {
                new EncoderSettings(),
                new EncoderSettings { Host = "stream.example.org", Id = "7" },
                new EncoderSettings { Password = "hackme" },
                new EncoderSettings { Host = " LOCALHOST " },
            };
            // EncoderIsUsed counts the second and third slots, and counts neither the blank slot
            // nor the padded-host slot.
            Assert.Equal(new[] { false, true, true, false }, all.Select(MainForm.EncoderIsUsed).ToArray());
            var sw = new StringWriter();
            new System.Xml.Serialization.XmlSerializer(typeof(EncoderSettings[])).Serialize(sw, all);
            EncoderSettings[] kept = EncoderTransfer.ParseLegacyList(sw.ToString());
            // Two slots survive the legacy parse, and the padded host comes back trimmed and
            // lower-cased.
            Assert.Equal(new[] { "stream.example.org", "localhost" }, kept.Select(e => e.Host).ToArray());
            Assert.All(kept, e => { Assert.False(e.Enabled); Assert.Equal("", e.Id); });
            Assert.Throws<InvalidDataException>(() => EncoderTransfer.ParseLegacyList("<not xml"));
        }

        // The old NORREZO folder is copied once into BrabeRix, with the profile's empty paths filled.
        [Fact]
        public void LegacyMigrationCopiesOnce()
        {
            string config = TestHome.Fresh();
            string old = Path.Combine(config, "NORREZO");
            // The old folder holds items that must not travel (a log folder and a watchdog file).
            // It also holds a cart file and a profile with an empty prefix, a set recording folder
            // and an old theme name.
            Directory.CreateDirectory(Path.Combine(old, "Logs"));
            Directory.CreateDirectory(Path.Combine(old, "Carts"));
            File.WriteAllText(Path.Combine(old, "Carts", "a.txt"), "cart");
            File.WriteAllText(Path.Combine(old, "watchdog.txt"), "w");
            File.WriteAllText(Path.Combine(old, "profile.xml"), "<AppProfile><RecordingPrefix /><RecordingFolder>D:\\Rec</RecordingFolder><ThemeName>Dark</ThemeName></AppProfile>");

            LegacyDataMigration.Run();
            string now = Path.Combine(config, "BrabeRix");
            Assert.Equal("cart", File.ReadAllText(Path.Combine(now, "Carts", "a.txt")));
            Assert.False(File.Exists(Path.Combine(now, "watchdog.txt")));
            Assert.False(Directory.Exists(Path.Combine(now, "Logs")));
            string profile = File.ReadAllText(Path.Combine(now, "profile.xml"));
            // The empty prefix is filled with the old folder's name, the set recording folder is
            // kept and the theme name is replaced.
            Assert.Contains("<RecordingPrefix>NORREZO</RecordingPrefix>", profile);
            Assert.Contains("<RecordingFolder>D:\\Rec</RecordingFolder>", profile);
            Assert.Contains("<ThemeName>BrabeRix Studio</ThemeName>", profile);
            Assert.True(File.Exists(Path.Combine(now, "migrated-from-norrezo.txt")));

            // After the first run, a changed source file is not copied again on a second run.
            File.WriteAllText(Path.Combine(old, "Carts", "a.txt"), "changed");
            LegacyDataMigration.Run();
            Assert.Equal("cart", File.ReadAllText(Path.Combine(now, "Carts", "a.txt")));
        }
    }
}
