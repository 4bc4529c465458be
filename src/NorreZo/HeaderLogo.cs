using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Linq;

namespace NorreZo
{
    /// <summary>Pure fit math for the optional header logo.</summary>
    public static class HeaderLogoMath
    {
        /// <summary>Logo box height ceiling in the header.</summary>
        public const int MaxHeight = 50;
        /// <summary>Logo box width ceiling.</summary>
        public const int MaxWidth = 150;

        /// <summary>
        /// Fit within maxW×maxH preserving aspect, never upscaling past 3× native (keeps it crisp, never blurry).
        /// </summary>
        public static Size FitSize(int w, int h, int maxW, int maxH)
        {
            // A degenerate image yields 0×0. Resize then builds a Bitmap from that size, which
            // throws.
            if (w <= 0 || h <= 0) return new Size(0, 0);
            double scale = Math.Min((double)maxW / w, (double)maxH / h);
            scale = Math.Min(scale, 3.0); // never blow up a small logo into a blurry mess
            // Each side is at least 1 pixel, so a very thin image never collapses to zero. For
            // example, 600×100 into 150×50 gives a scale of 0.25, which is 150×25.
            return new Size(Math.Max(1, (int)Math.Round(w * scale)), Math.Max(1, (int)Math.Round(h * scale)));
        }

        /// <summary>
        /// Flood-fill from the image border marking near-white pixels transparent, with a
        /// soft edge band so edges stay clean. Interior whites are NOT flagged because the
        /// fill only spreads from outside.
        /// </summary>
        public static void RemoveEdgeWhite(Bitmap b, int threshold = 235, int soft = 170)
        {
            int w = b.Width, h = b.Height;
            if (w <= 0 || h <= 0) return;
            BitmapData bd = b.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                int stride = bd.Stride;
                byte[] px = new byte[stride * h];
                Marshal.Copy(bd.Scan0, px, 0, px.Length);
                bool[] bg = new bool[w * h];
                Func<int, bool> whiteOrClear = i =>
                {
                    // Maps a flat pixel index to a byte offset. Stride can be larger than w*4, so
                    // rows are stepped by stride.
                    int o = (i / w) * stride + (i % w) * 4;   // ARGB stored B,G,R,A
                    byte B = px[o], G = px[o + 1], R = px[o + 2], A = px[o + 3];
                    return A < 16 || (R >= threshold && G >= threshold && B >= threshold);
                };
                Queue<int> q = new Queue<int>();
                Action<int> seed = i => { if (!bg[i] && whiteOrClear(i)) { bg[i] = true; q.Enqueue(i); } };
                // Seeds from all four borders, so only white regions reachable from outside are
                // cleared.
                for (int x = 0; x < w; x++) { seed(x); seed((h - 1) * w + x); }
                for (int y = 0; y < h; y++) { seed(y * w); seed(y * w + w - 1); }
                while (q.Count > 0)
                {
                    int i = q.Dequeue();
                    int x = i % w, y = i / w;
                    if (x > 0) seed(i - 1);
                    if (x < w - 1) seed(i + 1);
                    if (y > 0) seed(i - w);
                    if (y < h - 1) seed(i + w);
                }
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int i = y * w + x;
                        int o = y * stride + x * 4;
                        if (bg[i]) { px[o + 3] = 0; continue; }
                        // Edge band: pixels touching the background that are whitish get
                        // faded and un-white-blended so they can't show as a white fray.
                        bool touches = false;
                        for (int dy = -1; dy <= 1 && !touches; dy++)
                            for (int dx = -1; dx <= 1 && !touches; dx++)
                            {
                                int nx = x + dx, ny = y + dy;
                                if (nx >= 0 && ny >= 0 && nx < w && ny < h && bg[ny * w + nx]) touches = true;
                            }
                        if (touches)
                        {
                            int lo = Math.Min(px[o + 2], Math.Min(px[o + 1], px[o]));
                            if (lo >= soft)
                            {
                                // Example with soft=170 and lo=212: edge is about 0.49. The
                                // channels are un-blended from white and alpha falls by that
                                // share. The 0.95 cap keeps the division above zero.
                                double edge = Math.Min(0.95, (double)(lo - soft) / (255 - soft));
                                for (int k = 0; k < 3; k++)
                                    px[o + k] = (byte)Math.Max(0, Math.Min(255, (px[o + k] - 255 * edge) / (1 - edge)));
                                px[o + 3] = (byte)Math.Round(px[o + 3] * (1 - edge));
                            }
                        }
                    }
                Marshal.Copy(px, 0, bd.Scan0, px.Length);
            }
            finally { b.UnlockBits(bd); }
        }

        /// <summary>Fit + optional white removal: downscale at 3× for a smoother edge, then final size.</summary>
        public static Bitmap Process(Image source, int maxW, int maxH, bool removeWhite)
        {
            // Working at three times the final box gives the flood fill finer edges before the
            // last downscale. FitSize's 3× upscale limit still applies.
            using (Bitmap big = Resize(source, maxW * 3, maxH * 3))
            {
                if (removeWhite) RemoveEdgeWhite(big, 235, 170);
                return Resize(big, maxW, maxH);
            }
        }

        /// <summary>Transparent high-quality resize of an arbitrary image into an exact fit box.</summary>
        public static Bitmap Resize(Image source, int maxW, int maxH)
        {
            Size s = FitSize(source.Width, source.Height, maxW, maxH);
            Bitmap bmp = new Bitmap(s.Width, s.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);        // background stays clear, never grey
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.SmoothingMode = SmoothingMode.HighQuality;
                using (ImageAttributes wrap = new ImageAttributes())
                {
                    // Mirrored edge sampling stops bicubic filtering from pulling transparent
                    // pixels in along the border.
                    wrap.SetWrapMode(WrapMode.TileFlipXY); // no transparent ring at the edges
                    g.DrawImage(source, new Rectangle(0, 0, s.Width, s.Height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, wrap);
                }
                return bmp;
            }
        }
    }

    /// <summary>
    /// Customizable order of the header panels (logo/branding, nav buttons, weather, status
    /// indicators, clock, GO LIVE button). Pure string helpers.
    /// </summary>
    public static class HeaderPanelOrder
    {
        /// <summary>The built-in order (also the fallback for missing entries).</summary>
        public static readonly string[] Default = new[] { "brand", "nav", "weather", "status", "clock", "live" };

        /// <summary>
        /// Parse a saved list ("brand,nav,…", commas/semicolons/spaces) into a clean ordered list:
        /// known keys only, no duplicates, missing known keys appended in default order.
        /// </summary>
        public static List<string> Parse(string saved)
        {
            var list = new List<string>();
            // Null or blank input produces the default order.
            string[] parts = (saved ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string p in parts)
            {
                string k = p.Trim().ToLowerInvariant();
                if (!Default.Contains(k)) continue;    // ignore unknown keys
                if (!list.Contains(k)) list.Add(k);    // ignore duplicates
            }
            // The result always holds all six keys exactly once.
            foreach (string d in Default) if (!list.Contains(d)) list.Add(d); // missing keys follow in default order
            return list;
        }

        /// <summary>Move key to index (clamped) and return a new list.</summary>
        public static List<string> Move(IList<string> order, string key, int index)
        {
            // Removing the key first means the index counts positions among the other keys. The
            // key is added even if it was not in the list.
            var list = order.Where(x => x != key).ToList();
            index = Math.Max(0, Math.Min(list.Count, index));
            list.Insert(index, key);
            return list;
        }

        /// <summary>Friendly name for the Settings list / status line.</summary>
        public static string Name(string key)
        {
            switch (key)
            {
                case "brand": return "Logo and branding";
                case "nav": return "Menu buttons";
                case "weather": return "Weather";
                case "status": return "ON AIR / REC indicators";
                case "clock": return "Clock";
                case "live": return "GO LIVE button";
                default: return key;
            }
        }
    }
}
