// Stand-in for WUL.Forms (the UI library's skinned form base): a WinForms Form with the library-wide defaults
// for the window transition and text rendering, applied to the form's painting.
using System.Drawing.Text;
using System.Windows.Forms;

namespace WUL.Forms
{
    public enum WindowAnimateType
    {
        None = 0,
        WA_ACTIVE_ALPHAHOR = 1,
    }

    public class WindowTransition
    {
        public WindowAnimateType AnimateType { get; set; }
    }

    public class SkinForm : Form
    {
        public static WindowTransition DefaultTransition = new WindowTransition();
        public static TextRenderingHint DefaultTextRenderingHint = TextRenderingHint.SystemDefault;

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.TextRenderingHint = DefaultTextRenderingHint;
            base.OnPaint(e);
        }
    }
}
