using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace TestSupport
{
    // Drives modal windows from a timer, whose ticks run inside the modal loop: each message box shown is closed
    // and its text kept (Mono's MessageBoxForm); between boxes the next step is posted to the dialog, outside the
    // tick, since Mono's timer does not tick again while its handler runs. Compiled into both test projects.
    static class ModalDialog
    {
        // The texts of the message boxes that raise shows, each closed.
        public static List<string> Messages(Action raise) => Run(null, raise, new Action[0]);

        // Shows dialog with ShowDialog and runs the steps in it; after the last one a dialog still open is closed.
        public static List<string> Show(Form dialog, params Action[] steps) =>
            Run(dialog, () => dialog.ShowDialog(), steps.Concat(new Action[] { () => { if (dialog.Visible) dialog.Close(); } }).ToArray());

        static List<string> Run(Form dialog, Action start, Action[] steps)
        {
            var messages = new List<string>();
            int next = 0;
            bool busy = false;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    if (box != null) { messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box)); box.Close(); }
                    else if (!busy && next < steps.Length) { busy = true; Action step = steps[next++]; dialog.BeginInvoke((Action)(() => { step(); busy = false; })); }
                };
                timer.Start();
                start();
            }
            return messages;
        }
    }
}
