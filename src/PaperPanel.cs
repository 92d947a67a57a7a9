using System.Windows.Forms;

namespace Privovik.Pos {
    /// <summary>
    /// The page every screen is shown in; Till empties and refills it.
    /// </summary>
    internal sealed class PaperPanel : Panel {
        internal PaperPanel() {
            DoubleBuffered=true; ResizeRedraw=true; BackColor=Brand.Ice;
        }
    }
}
