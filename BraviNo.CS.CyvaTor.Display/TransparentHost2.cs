/*
 * Base for hosts that check configuration and database when constructed, log unhandled UI-thread
 * exceptions, and leave starting the admin and service hosts, setup and closing to subclasses.
 */
using System;
using System.ServiceModel;
using BraviNo.FS.CyvaTor.Common;
using System.Windows.Forms;
using System.Threading;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.DynamicHosting;

namespace BraviNo.CS.CyvaTor.Display
{
	public abstract class TransparentHost2
	{
		protected string _adminHostUrlBase;

		public TransparentHost2(string adminHostUrlBase)
		{
			_adminHostUrlBase = adminHostUrlBase;
			InitializationCheckOps.checker.CheckConfiguration();
			InitializationCheckOps.checker.CheckDatabase("CyvaTor.exe");

			// WinForms raises ThreadException for unhandled UI-thread exceptions; this handler
			// only logs them.
			Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
		}

		private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			Logger.logError(String.Format("AppException. Fatal Error. {0}", e.Exception.ToString()));
		}

		public abstract void StartAdminHost();

		public abstract void StartSvcHost();

		public abstract void Setup();

		public abstract void Close();
	}
}
