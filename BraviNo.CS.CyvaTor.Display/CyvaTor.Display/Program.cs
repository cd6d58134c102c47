/*
 * Starts the admin UI once per Windows account. A named mutex built from the configured appId and
 * the current user decides whether this process runs the main form or only asks a copy that is
 * already running to show itself. Hosting setup runs before that check.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Threading;
using System.Configuration;

using BraviNo.CS.CyvaTor.Display;
using BraviNo.FS.CyvaTor.Common;

using BraviNo.FS.CyvaTor.Interfaces;

using BraviNo.FS.CyvaTor.Entities;
using System.ServiceModel;

namespace CyvaTor.Display
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
            BraviNo.CS.CyvaTor.Display.HostingManager.Instance.Setup("NorvaRo.exe");

            bool RunThisInstance;

            string appId = ConfigurationManager.AppSettings["appId"];
            string accountName = WindowsIdentity.GetCurrent().Name.Replace(@"\", "").Replace("/", "");
            System.Threading.Mutex mtxInstance = new System.Threading.Mutex(true, appId + accountName, out RunThisInstance);
            // Succeeds at once when this process holds the mutex. The zero timeout sends a second
            // instance to the else branch without waiting.
            if (mtxInstance.WaitOne(TimeSpan.Zero, true))
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new BraviNo.CS.CyvaTor.Display.MainAdminForm());
                mtxInstance.ReleaseMutex();
            }
            else
            {
                // HWND_BROADCAST posts WM_SHOWME to top-level windows so the running instance
                // can bring itself to the front.
                BraviNo.CS.CyvaTor.Display.NativeMethods.PostMessage((IntPtr)BraviNo.CS.CyvaTor.Display.NativeMethods.HWND_BROADCAST, BraviNo.CS.CyvaTor.Display.NativeMethods.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
            }
		}
	}
}
