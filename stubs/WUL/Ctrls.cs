// Stand-in for WUL.Ctrls (the UI library's skinned controls): the WinForms controls they wrap, with the skin
// names kept; GControls is the control's own Controls, CloseBox the form's control box.
using System.Windows.Forms;
using WUL.Forms;

namespace WUL.Ctrls
{
    public class GHostForm : SkinForm
    {
        public Control.ControlCollection GControls
        {
            get { return Controls; }
        }

        public bool CloseBox
        {
            get { return ControlBox; }
            set { ControlBox = value; }
        }

        /// <summary>The skin draws the whole window, title bar included.</summary>
        public bool FullSkin { get; set; }
    }

    public class GUserControl : UserControl
    {
        public Control.ControlCollection GControls
        {
            get { return Controls; }
        }
    }

    public class GCheckBox : CheckBox
    {
        public string SkinName { get; set; }
    }

    public class GLabel : Label
    {
    }

    public class GButton : Button
    {
        public string BackgroundSkin { get; set; }
    }
}
