using System.Drawing;
using System.Windows.Forms;

namespace NorreZo
{
    // A panel that does not scroll itself when focus lands deep inside it.
    // AutoScroll panels bring the focused control into view, which reads as
    // the whole form jumping when focus travels to a field far down it.
    public sealed class SteadyScrollPanel : Panel
    {
        protected override Point ScrollToControl(Control activeControl)
        {
            // Returning the current scroll origin means the panel stays where it is whenever focus
            // changes.
            return DisplayRectangle.Location;
        }
    }
}
