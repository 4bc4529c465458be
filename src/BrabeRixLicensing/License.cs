/*
 * Packs a licence into a short byte payload, signs it with ECDSA P-256 over SHA-256, and writes it
 * as a prefixed, hyphen-grouped base-32 string. Create builds the payload, signs it, and stores a
 * length byte, the payload and the 64-byte signature, then encodes and groups the result. Verify
 * reverses this: it normalises and decodes the text, checks the lengths, and verifies the
 * signature with the public blob, and only then parses the payload. CreateSigningKeys makes the
 * blob pair: Create imports the private half and Verify the public half.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NorreZo;
using NAudio.CoreAudioApi;
using NAudio.Lame;
using NAudio.Wave;
using TagLib;
using Microsoft.Web.WebView2.Core;

namespace BrabeRixLicensing {
// The customer's licence, decoded and verified.
public sealed class LicenseInfo
{
    /// <summary>
    /// Defaults describe a single-computer Pro licence issued today, with serial 0 and no name;
    /// BuildPayload writes format 1 whatever FormatVersion holds.
    /// </summary>
    public int FormatVersion = 1;
    public LicenseEdition Edition = LicenseEdition.Pro;
    public int Computers = 1;
    public DateTime Issued = DateTime.Today;
    public uint Serial;
    public string LicensedTo = "";

    public string EditionName
    {
        get
        {
            // Any Edition value other than the three listed, including out-of-range casts, reads
            // as Pro.
            switch (Edition)
            {
                case LicenseEdition.Light: return "Light";
                case LicenseEdition.Station: return "Station";
                case LicenseEdition.Production: return "Production";
                default: return "Pro";
            }
        }
    }

    public static int DefaultComputers(LicenseEdition edition)
    {
        // Station allows 3 computers; every other edition allows 1.
        return edition == LicenseEdition.Station ? 3 : 1;
    }
}

// Licence keys. A key is the licence, base-32 encoded and signed with an
// ECDSA (P-256) signature made with the vendor's private key. The app carries
// only the public half, so nobody can mint keys that are accepted.
public static class LicenseKey
{
    public const string Prefix = "RC1";
    const int SignatureLength = 64; // R and S, 32 bytes each

    // Days are counted from this date to keep a key short.
    static readonly DateTime Epoch = new DateTime(2026, 1, 1);

    // ---- key pair (vendor tooling) ----

    public static void CreateSigningKeys(out byte[] privateBlob, out byte[] publicBlob)
    {
        // Plaintext export must be allowed, or the Export calls below would refuse to return the
        // private blob.
        CngKeyCreationParameters parameters = new CngKeyCreationParameters
        {
            ExportPolicy = CngExportPolicies.AllowPlaintextExport,
            KeyUsage = CngKeyUsages.Signing
        };
        // A null name creates an ephemeral key that lives only as long as this handle, so the
        // exported blobs are its only copy.
        using (CngKey key = CngKey.Create(CngAlgorithm.ECDsaP256, null, parameters))
        {
            privateBlob = key.Export(CngKeyBlobFormat.EccPrivateBlob);
            publicBlob = key.Export(CngKeyBlobFormat.EccPublicBlob);
        }
    }

    // ---- payload: a few bytes, so the key stays short ----

    // Layout: version(1) edition(1) computers(1) issueDays(2) serial(4) nameLength(1) name(n)
    const int MaxNameBytes = 80;

    public static byte[] BuildPayload(LicenseInfo info)
    {
        // The name is trimmed and cut to at most 80 UTF-8 bytes so that its length fits the single
        // length byte.
        byte[] name = TrimUtf8((info.LicensedTo ?? "").Trim(), MaxNameBytes);
        // Days since Epoch, clamped to two bytes: a date before Epoch encodes as 0, and anything
        // past 65535 days encodes as 65535.
        int days = (int)(info.Issued.Date - Epoch).TotalDays;
        if (days < 0) days = 0;
        if (days > 65535) days = 65535;
        using (MemoryStream stream = new MemoryStream())
        {
            stream.WriteByte(1);
            stream.WriteByte((byte)info.Edition);
            // Computers is clamped to 1..255, so 0 becomes 1 and 300 becomes 255.
            stream.WriteByte((byte)Math.Max(1, Math.Min(255, info.Computers)));
            // Multi-byte fields are little-endian: day 300 (0x012C) is written as 0x2C then 0x01,
            // and ParsePayload reassembles bytes in the same order.
            stream.WriteByte((byte)(days & 0xFF));
            stream.WriteByte((byte)((days >> 8) & 0xFF));
            stream.WriteByte((byte)(info.Serial & 0xFF));
            stream.WriteByte((byte)((info.Serial >> 8) & 0xFF));
            stream.WriteByte((byte)((info.Serial >> 16) & 0xFF));
            stream.WriteByte((byte)((info.Serial >> 24) & 0xFF));
            // A three-byte name such as Ann gives a 13-byte payload.
            stream.WriteByte((byte)name.Length);
            stream.Write(name, 0, name.Length);
            return stream.ToArray();
        }
    }

    public static LicenseInfo ParsePayload(byte[] p)
    {
        // A licence must be at least version, edition, computers, two bytes of
        // issue date, four bytes of serial and the name-length byte: 10 bytes.
        if (p == null || p.Length < 10 || p[0] != 1) return null;
        // Byte 9 holds the name length, and the total must match it exactly, so missing or
        // trailing bytes reject the payload.
        int nameLength = p[9];
        if (p.Length != 10 + nameLength) return null;
        if (p[1] < 1 || p[1] > 4) return null; // edition: Light..Production
        return new LicenseInfo
        {
            FormatVersion = p[0],
            Edition = (LicenseEdition)p[1],
            Computers = p[2],
            Issued = Epoch.AddDays(p[3] | (p[4] << 8)),
            Serial = (uint)(p[5] | (p[6] << 8) | (p[7] << 16) | (p[8] << 24)),
            LicensedTo = Encoding.UTF8.GetString(p, 10, nameLength)
        };
    }

    // Never cut a UTF-8 sequence in half.
    static byte[] TrimUtf8(string text, int maxBytes)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        if (bytes.Length <= maxBytes) return bytes;
        int cut = maxBytes;
        while (cut > 0 && (bytes[cut] & 0xC0) == 0x80) cut--;
        byte[] result = new byte[cut];
        Array.Copy(bytes, result, cut);
        return result;
    }

    // ---- create and verify keys ----

    public static string Create(LicenseInfo info, byte[] privateBlob)
    {
        byte[] payload = BuildPayload(info);
        byte[] signature;
        using (CngKey key = CngKey.Import(privateBlob, CngKeyBlobFormat.EccPrivateBlob))
        using (ECDsaCng ecdsa = new ECDsaCng(key))
        {
            ecdsa.HashAlgorithm = CngAlgorithm.Sha256;
            signature = ecdsa.SignData(payload);
        }
        // ECDsaCng signs as R followed by S, 64 bytes for P-256; Verify relies on this fixed
        // length to find where the payload ends.
        if (signature.Length != SignatureLength) throw new CryptographicException(
            "Unexpected signature length " + signature.Length + ".");
        // A 13-byte payload gives a 78-byte blob, 125 base-32 characters and 25 groups of five.
        byte[] blob = new byte[1 + payload.Length + signature.Length];
        blob[0] = (byte)payload.Length;
        Array.Copy(payload, 0, blob, 1, payload.Length);
        Array.Copy(signature, 0, blob, 1 + payload.Length, signature.Length);
        // The prefix and hyphens are cosmetic; Decode strips both before decoding.
        return Prefix + "-" + Group(Base32(blob), 5);
    }

    // Returns the licence, or null with a reason for the person entering it.
    public static LicenseInfo Verify(string keyText, byte[] publicBlob, out string problem)
    {
        problem = "";
        byte[] blob = Decode(keyText);
        // 75 bytes is the smallest blob: the length byte, a payload with an empty name, and the
        // signature.
        if (blob == null || blob.Length < 1 + 10 + SignatureLength)
        {
            problem = "This doesn't look like a complete BrabeRix key. " +
                "Copy the whole key, from " + Prefix + " to the end.";
            return null;
        }
        int payloadLength = blob[0];
        // The declared payload length must account for every remaining byte, so the signature is
        // always the last 64.
        if (blob.Length != 1 + payloadLength + SignatureLength)
        {
            problem = "The key is incomplete or has extra characters. Copy the whole key again.";
            return null;
        }
        byte[] payload = new byte[payloadLength];
        byte[] signature = new byte[SignatureLength];
        Array.Copy(blob, 1, payload, 0, payloadLength);
        Array.Copy(blob, 1 + payloadLength, signature, 0, SignatureLength);

        bool signed;
        try
        {
            using (CngKey key = CngKey.Import(publicBlob, CngKeyBlobFormat.EccPublicBlob))
            using (ECDsaCng ecdsa = new ECDsaCng(key))
            {
                ecdsa.HashAlgorithm = CngAlgorithm.Sha256;
                signed = ecdsa.VerifyData(payload, signature);
            }
        }
        catch (Exception e) when (e is CryptographicException || e is NotImplementedException)
        {
            signed = false;
        }
        if (!signed)
        {
            problem = "This key is not valid. Check that it was copied exactly.";
            return null;
        }

        // Parsing happens only after the signature checks out; a signed payload it still rejects,
        // such as one with another format byte or edition, is reported as coming from a newer
        // version.
        LicenseInfo info = ParsePayload(payload);
        if (info == null) problem = "This key is from a newer BrabeRix version.";
        return info;
    }

    // ---- text form ----

    // Hyphens and spacing are only for readability and are ignored. 8 is read
    // as B and 0 as O, so a misread character is repaired instead of simply
    // failing.
    static byte[] Decode(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        StringBuilder clean = new StringBuilder();
        // Uppercasing first lets lower-case input decode. Because the prefix contains no 8 or 0,
        // remapping before the prefix check cannot disturb it; for example, rc1-abcde 0 becomes
        // ABCDEO after stripping.
        string upper = text.ToUpperInvariant();
        foreach (char raw in upper)
        {
            char c = raw == '8' ? 'B' : (raw == '0' ? 'O' : raw);
            if (c == '-' || char.IsWhiteSpace(c)) continue;
            clean.Append(c);
        }
        string body = clean.ToString();
        // The prefix must be removed because its 1 is not in the alphabet and would make
        // FromBase32 fail.
        if (body.StartsWith(Prefix, StringComparison.Ordinal)) body = body.Substring(Prefix.Length);
        return FromBase32(body);
    }

    static string Group(string s, int size)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < s.Length; i += size)
        {
            if (i > 0) sb.Append('-');
            // For example, ABCDEFG with size 5 becomes ABCDE-FG.
            sb.Append(s, i, Math.Min(size, s.Length - i));
        }
        return sb.ToString();
    }

    const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    public static string Base32(byte[] data)
    {
        StringBuilder sb = new StringBuilder((data.Length * 8 + 4) / 5);
        int buffer = 0, bits = 0;
        foreach (byte b in data)
        {
            // Bits accumulate on the right and each full group of five becomes a character; high
            // bits lost to shifting are never read again, since at most 12 bits are pending.
            buffer = (buffer << 8) | b;
            bits += 8;
            while (bits >= 5)
            {
                sb.Append(Alphabet[(buffer >> (bits - 5)) & 31]);
                bits -= 5;
            }
        }
        // Leftover bits are padded with zeros on the right: the single byte 0xFF encodes as 7
        // (11111) then 4 (111 padded to 11100).
        if (bits > 0) sb.Append(Alphabet[(buffer << (5 - bits)) & 31]);
        return sb.ToString();
    }

    public static byte[] FromBase32(string s)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            int buffer = 0, bits = 0;
            foreach (char c in s)
            {
                // Any character outside the alphabet, such as 1 or 9, rejects the whole string.
                int value = Alphabet.IndexOf(c);
                if (value < 0) return null;
                buffer = (buffer << 5) | value;
                bits += 5;
                // Bits that never complete a byte are dropped at the end, which undoes Base32's
                // padding: 74 decodes back to one 0xFF byte.
                if (bits >= 8)
                {
                    stream.WriteByte((byte)((buffer >> (bits - 8)) & 0xFF));
                    bits -= 8;
                }
            }
            return stream.ToArray();
        }
    }
}
}
