/*
 * Gates startup on a verified license key and keeps the result in static state. EnsureLicensed
 * calls LoadInstalled, which reads the key file and runs Check. Check verifies the key against the
 * embedded public key through LicenseKey.Verify, then EditionAllowed matches the key's edition to
 * the running build (AppEdition.Production). With no valid key, LicenseKeyForm is shown; its
 * ACTIVATE button runs Check and then Install, which writes the file and sets Current.
 * LoadInstalled, Install and Remove all write Current and CurrentKey, while SessionPro is copied
 * from IsPro only when EnsureLicensed succeeds.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using BrabeRixLicensing;

namespace NorreZo
{
    /// <summary>
    /// Commercial licensing for BrabeRix. The seller's public key is built into the app.
    /// On startup the customer must enter a license key; a Pro or Station key turns on the Pro features.
    /// </summary>
    internal static class LicenseGate
    {
        /// <summary>Public key of the BrabeRix seller (base64, embedded in the app).</summary>
        internal const string PublicKeyBase64 = "RUNTMSAAAADhbGpXXqsce5V/FbPObvMZubP29ENIvVOBG/P3J3o1bvsgVcBp/66OglNJ9JFqgeuxtlWOb8UcXG2wWbpj5eUO";

        /// <summary>
        /// Seller address used as the mailto target in OpenPurchaseEmail, and copied to the
        /// clipboard when no mail handler can be started.
        /// </summary>
        internal const string SellerEmail = "sales@braberix.example";

        /// <summary>
        /// The key file lives in AppEdition.DataFolder; Install creates that folder if it is
        /// missing.
        /// </summary>
        internal static readonly string LicensePath = System.IO.Path.Combine(AppEdition.DataFolder, "license.key");

        /// <summary>
        /// Null means no valid license is loaded. LoadInstalled, Install and Remove assign it, and
        /// IsPro and Describe read from it.
        /// </summary>
        internal static LicenseInfo Current;
        /// <summary>
        /// Set only in EnsureLicensed, so EditionTitle stays fixed for the session: a key installed
        /// or removed later changes IsPro at once but not SessionPro.
        /// </summary>
        internal static bool SessionPro;
        internal static string CurrentKey = "";

        /// <summary>
        /// True only for Pro and Station keys; Light and Production keys, or no key at all, give
        /// false.
        /// </summary>
        internal static bool IsPro { get { return Current != null && (Current.Edition == LicenseEdition.Pro || Current.Edition == LicenseEdition.Station); } }

        internal static string EditionTitle { get { return SessionPro ? "BrabeRix Pro" : "BrabeRix Light"; } }

        internal static readonly string[] ProFeatureList = new[]
        {
            "Unlimited stream encoders (Light has 1)",
            "Unlimited cart walls, plus the cart drawer and pop-out cart window (Light has 2 walls)",
            "Full event scheduler: unlimited events, playlist imports and automatic restarts (Light has 5 events)",
            "Library: Music Box playlist generator, Audio Inspector, File Doctor and Playlist Audit",
            "Ad reports for your sponsors",
            "Voice tracking and prelisten",
            "Watchdog, silence detection and automatic recovery",
            "Crew tools: lock encoder settings",
            "Unlimited weather locations (Light has 1)",
            "Unlimited show notes, plus the pop-out notes window (Light has 1 note)",
            "All seven themes, accent colors and tab colors (Light has Windows Classic, Studio and Light)"
        };

        /// <summary>
        /// Returns null with a reason in problem, or the verified info. When Verify accepts the key
        /// but the edition does not fit this build, EditionAllowed overwrites problem with its own
        /// message.
        /// </summary>
        internal static LicenseInfo Check(string key, out string problem)
        {
            problem = "";
            byte[] pub;
            // If the embedded key text cannot be decoded, no key can be verified, so the caller
            // gets this message instead of an exception.
            try { pub = Convert.FromBase64String(PublicKeyBase64); }
            catch { problem = "This copy of BrabeRix has no license checker built in."; return null; }
            LicenseInfo info = LicenseKey.Verify(key, pub, out problem);
            if (info != null && !EditionAllowed(info, out problem)) return null;
            return info;
        }

        /// <summary>
        /// Allowed editions per build: a Production build accepts Production, Pro and Station keys;
        /// any other build accepts Light, Pro and Station keys. For example, a Light key in a
        /// Production build returns false with the Light message.
        /// </summary>
        internal static bool EditionAllowed(LicenseInfo info, out string problem)
        {
            problem = "";
            // A null info returns false and leaves problem empty.
            if (info == null) return false;
            if (AppEdition.Production)
            {
                if (info.Edition == LicenseEdition.Production || info.Edition == LicenseEdition.Pro || info.Edition == LicenseEdition.Station) return true;
                problem = "This is a BrabeRix Light key. BrabeRix Production needs a Production key (or a BrabeRix Pro or Station key).";
                return false;
            }
            else
            {
                if (info.Edition == LicenseEdition.Light || info.Edition == LicenseEdition.Pro || info.Edition == LicenseEdition.Station) return true;
                // A Production key gets its own message; any edition value not named in these
                // checks is reported as coming from a newer version.
                problem = info.Edition == LicenseEdition.Production
                    ? "This is a BrabeRix Production key. It works only in BrabeRix Production. BrabeRix needs a Light, Pro or Station key."
                    : "This key is from a newer BrabeRix version.";
                return false;
            }
        }

        /// <summary>
        /// State is cleared before reading, so a missing, unreadable or rejected file leaves no
        /// license. Exceptions are swallowed, and the reason from Check is thrown away.
        /// </summary>
        internal static void LoadInstalled()
        {
            Current = null;
            CurrentKey = "";
            try
            {
                if (!System.IO.File.Exists(LicensePath)) return;
                // Trim strips the trailing newline that Install writes after the key.
                string k = System.IO.File.ReadAllText(LicensePath).Trim();
                string p;
                LicenseInfo info = Check(k, out p);
                if (info != null) { Current = info; CurrentKey = k; }
            }
            catch { }
        }

        /// <summary>
        /// Stores a key that the caller has already verified; it does not call Check itself.
        /// Current and CurrentKey change only after the write succeeds, so a failed write throws
        /// with the old state intact, which ActivateKey reports to the user.
        /// </summary>
        internal static void Install(string key, LicenseInfo info)
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(LicensePath));
            // The key is written trimmed, as UTF-8 without a byte order mark and followed by a
            // newline.
            System.IO.File.WriteAllText(LicensePath, key.Trim() + Environment.NewLine, new UTF8Encoding(false));
            Current = info;
            CurrentKey = key.Trim();
        }

        internal static void Remove()
        {
            // A failed delete is ignored, but the in-memory license is still cleared. The file can
            // then remain on disk and be loaded again at the next start.
            try { if (System.IO.File.Exists(LicensePath)) System.IO.File.Delete(LicensePath); } catch { }
            Current = null;
            CurrentKey = "";
        }

        /// <summary>
        /// Builds the status line from the edition label, the licensee and the serial. A Station
        /// key with 3 computers reads "… Station license (3 computers)". A Pro key, or any edition
        /// not matched earlier, falls through to the plain Pro label.
        /// </summary>
        internal static string Describe(LicenseInfo info)
        {
            if (info == null) return "No license";
            string edition = info.Edition == LicenseEdition.Production ? "BrabeRix Production" : info.Edition == LicenseEdition.Light ? "BrabeRix Light" : info.Edition == LicenseEdition.Station ? "BrabeRix Pro — Station license (" + info.Computers + " computers)" : "BrabeRix Pro";
            // In a Production build, a Pro or Station key gets a suffix saying it runs the
            // Production build.
            if (AppEdition.Production && info.Edition != LicenseEdition.Production) edition += " key (runs BrabeRix Production)";
            return edition + " · Licensed to " + info.LicensedTo + " · Serial " + info.Serial;
        }

        internal static void OpenPurchaseEmail(string subject)
        {
            try
            {
                // The bodies already carry %0D%0A escapes for line breaks, so only the subject
                // goes through Uri.EscapeDataString.
                string body = AppEdition.Production
                    ? "Hello,%0D%0A%0D%0AI would like to buy BrabeRix Production ($17.00).%0D%0A%0D%0AName or station: %0D%0A%0D%0ABrabeRix Production version 3.6.2"
                    : "Hello,%0D%0A%0D%0AI would like to buy BrabeRix. (Light $19.99 / Pro $59 / Station $149 for 3 computers)%0D%0A%0D%0AName or station: %0D%0AEdition: %0D%0A%0D%0ABrabeRix version 3.6.2";
                // Starting a mailto URI hands the message to the default mail handler; if none is
                // registered, Process.Start throws and the catch below runs.
                System.Diagnostics.Process.Start("mailto:" + SellerEmail + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + body);
            }
            catch
            {
                // A failed clipboard write is ignored; the message box still shows the address.
                try { Clipboard.SetText(SellerEmail); } catch { }
                MessageBox.Show("No email program is set up on this computer.\n\nThe address " + SellerEmail + " was copied — paste it into your email.", "BrabeRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>Show the license window until the customer has a valid key. False = they quit.</summary>
        internal static bool EnsureLicensed()
        {
            // A valid installed key skips the dialog completely.
            LoadInstalled();
            if (Current == null)
            {
                // A cancelled or closed dialog, or an OK without a license installed, returns
                // false, which means the user quit.
                using (LicenseKeyForm f = new LicenseKeyForm(true))
                    if (f.ShowDialog() != DialogResult.OK || Current == null) return false;
            }
            // Captured here, after a license is known to be present.
            SessionPro = IsPro;
            return true;
        }
    }

    /// <summary>
    /// License entry dialog. The startup flag changes the title, the QUIT or CANCEL caption, and
    /// whether the window shows in the taskbar.
    /// </summary>
    internal sealed class LicenseKeyForm : Form
    {
        private readonly TextBox keyBox = new TextBox();
        private readonly Label result = new Label();

        public LicenseKeyForm(bool startup)
        {
            Text = startup ? "Welcome to BrabeRix" : "Enter a BrabeRix license key";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = startup;
            ClientSize = new Size(620, 430);
            BackColor = Color.FromArgb(17, 20, 26);
            ForeColor = Color.FromArgb(235, 238, 243);
            Font = new Font("Segoe UI", 10F);
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            // Seven rows from top to bottom: title, intro text, key box, buttons, result line,
            // purchase text (takes the leftover height), and the buy button.
            TableLayoutPanel grid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 7, Padding = new Padding(26, 20, 26, 18) };
            grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 44)); grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));
            grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 110)); grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 46));
            grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 46)); grid.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));
            Controls.Add(grid);

            grid.Controls.Add(new Label { Text = "BrabeRix", Dock = DockStyle.Fill, Font = new Font("Segoe UI", 20F, FontStyle.Bold), ForeColor = AppEdition.Production ? Color.FromArgb(245, 158, 11) : Color.FromArgb(96, 165, 250) }, 0, 0);
            grid.Controls.Add(new Label { Text = AppEdition.Production ? "Paste your license key below and press ACTIVATE. A BrabeRix Production key works, and so does a BrabeRix Pro or Station key." : "Paste your license key below and press ACTIVATE. Your key was emailed to you when you bought BrabeRix.", Dock = DockStyle.Fill, ForeColor = Color.FromArgb(190, 197, 208) }, 0, 1);

            keyBox.Multiline = true; keyBox.Dock = DockStyle.Fill; keyBox.Font = new Font("Consolas", 10F);
            keyBox.BackColor = Color.FromArgb(31, 36, 45); keyBox.ForeColor = Color.White; keyBox.BorderStyle = BorderStyle.FixedSingle;
            keyBox.ScrollBars = ScrollBars.Vertical;
            grid.Controls.Add(keyBox, 0, 2);

            FlowLayoutPanel row = new FlowLayoutPanel { Dock = DockStyle.Fill, Margin = new Padding(0, 6, 0, 0) };
            Button activate = Make("ACTIVATE", 130, Color.FromArgb(29, 78, 216));
            Button paste = Make("PASTE", 90, Color.FromArgb(55, 65, 81));
            Button quit = Make(startup ? "QUIT" : "CANCEL", 90, Color.FromArgb(55, 65, 81));
            activate.Click += delegate { ActivateKey(); };
            // A failed clipboard read is ignored and leaves the box unchanged.
            paste.Click += delegate { try { keyBox.Text = Clipboard.GetText(); } catch { } };
            // Cancel is the result that EnsureLicensed treats as quitting at startup.
            quit.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
            row.Controls.Add(activate); row.Controls.Add(paste); row.Controls.Add(quit);
            grid.Controls.Add(row, 0, 3);

            result.Dock = DockStyle.Fill; result.TextAlign = System.Drawing.ContentAlignment.MiddleLeft; result.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            grid.Controls.Add(result, 0, 4);

            grid.Controls.Add(new Label { Text = AppEdition.Production ? "Don't have a key yet?\nBrabeRix Production $17.00  ·  Already own BrabeRix Pro or Station? Use that key.\nEmail sales@braberix.example to buy one." : "Don't have a key yet?\nBrabeRix Light $19.99  ·  BrabeRix Pro $59  ·  Station license $149 (Pro on 3 computers)\nEmail sales@braberix.example to buy one.", Dock = DockStyle.Fill, ForeColor = Color.FromArgb(190, 197, 208) }, 0, 5);
            Button buy = Make("EMAIL TO BUY", 140, Color.FromArgb(21, 128, 61));
            buy.Click += delegate { LicenseGate.OpenPurchaseEmail("BrabeRix license"); };
            grid.Controls.Add(buy, 0, 6);

            // Enter runs ACTIVATE and Escape runs quit or cancel. The multiline key box does not
            // accept Return itself, so Enter reaches the AcceptButton.
            AcceptButton = activate; CancelButton = quit;
        }

        /// <summary>
        /// Shared style for the flat, borderless dialog buttons; only the caption, width and colour
        /// vary.
        /// </summary>
        private static Button Make(string text, int width, Color color)
        {
            return new Button { Text = text, Width = width, Height = 36, FlatStyle = FlatStyle.Flat, BackColor = color, ForeColor = Color.White, Font = new Font("Segoe UI", 9.5F, FontStyle.Bold), Margin = new Padding(0, 0, 8, 0), FlatAppearance = { BorderSize = 0 } };
        }

        /// <summary>
        /// Check gets the raw box text, and Install trims it before storing. On either failure the
        /// reason appears in red and the dialog stays open for another try.
        /// </summary>
        private void ActivateKey()
        {
            string problem;
            LicenseInfo info = LicenseGate.Check(keyBox.Text, out problem);
            if (info == null) { result.Text = "✗ " + problem; result.ForeColor = Color.FromArgb(248, 113, 113); return; }
            try { LicenseGate.Install(keyBox.Text, info); }
            catch (Exception ex) { result.Text = "✗ The key is genuine but could not be saved: " + ex.Message; result.ForeColor = Color.FromArgb(248, 113, 113); return; }
            MessageBox.Show(this, "Thank you!\n\n" + LicenseGate.Describe(info), "BrabeRix activated", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // OK closes the dialog with Current already set by Install, so EnsureLicensed's check
            // after ShowDialog passes.
            DialogResult = DialogResult.OK; Close();
        }
    }
}
