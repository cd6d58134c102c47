using System;
using System.Drawing;
using System.Security.Principal;
using System.Windows.Forms;

namespace BraviNo.CS.CyvaTor.Display
{
    public static class UIHelper
    {
        static Random rand = new Random();

        /// <summary>The account the service hosts run under unless told otherwise: the current user.</summary>
        public static string GetServiceHostUser()
        {
            return WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>A random dark colour, for a new chart curve.</summary>
        public static Color GetDarkColor()
        {
            return Color.FromArgb(rand.Next(128), rand.Next(128), rand.Next(128));
        }

        /// <summary>The file chosen, or null when cancelled.</summary>
        public static string ShowSaveFileDialog(string filter)
        {
            using (var dlg = new SaveFileDialog { Filter = filter })
                return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : null;
        }
    }
}
