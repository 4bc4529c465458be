using System;
using System.Windows.Forms;

namespace NorreZo
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Migration runs before the licence gate and before MainForm loads the profile.
            LegacyDataMigration.Run();
            if (!LicenseGate.EnsureLicensed()) return;
            Application.Run(new MainForm());
        }
    }
}
