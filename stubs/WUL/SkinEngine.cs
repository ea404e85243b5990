// Stand-in for WUL.Engine.SkinEngine (the UI library's skin loader): keeps the chosen skin's name and
// repaints the open windows when it changes; the WinForms controls draw in their own style.
using System.Windows.Forms;

namespace WUL.Engine
{
    public static class SkinEngine
    {
        private static string currentSkin;

        public static void ChangeSkin(string skinName)
        {
            if (skinName == currentSkin)
            {
                return;
            }
            currentSkin = skinName;
            foreach (Form form in Application.OpenForms)
            {
                form.Invalidate(true);
            }
        }
    }
}
