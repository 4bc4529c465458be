/*
 * Names recorded segments: Prefix starts a segment name with its number and a space when numbering
 * is on, raising numbers below 1 to 1.
 */
using System;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NorreZo
{
    public static class RecordingSegmentMath
    {
        public static string Prefix(bool on, int number) { return on ? Math.Max(1, number).ToString() + " " : ""; }
        /// <summary>
        /// Returns the first "(take n)" path, n from 1 to 9999, not on disk in a "Redo takes"
        /// folder beside the take, then falls back to a time-of-day suffix.
        /// </summary>
        public static string RedoTakePath(string takePath)
        {
            string folder = Path.Combine(Path.GetDirectoryName(takePath) ?? "", "Redo takes"), b = Path.GetFileNameWithoutExtension(takePath), e = Path.GetExtension(takePath);
            for (int n = 1; n < 10000; n++) { string p = Path.Combine(folder, b + " (take " + n + ")" + e); if (!File.Exists(p)) return p; }
            return Path.Combine(folder, b + " (take " + DateTime.Now.ToString("HHmmss") + ")" + e);
        }
    }
}
