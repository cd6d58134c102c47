using System;
using System.Windows.Forms;
using BraviNo.CS.CyvaTor.Display.Forms;

namespace BraviNo.CS.CyvaTor.PerfCounterViewer
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new CustomCountersViewForm());
        }
    }
}
