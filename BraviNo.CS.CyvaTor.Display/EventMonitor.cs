/*
 * Watches for log-table errors, wcfhost processes and a cross-process service-host signal, and
 * turns each into a delegate call. The constructor starts a worker that blocks on the shared
 * handle and raises the refresh delegate once per signal. Start attaches the poll worker's
 * handlers once and runs it. After a 15-second delay the poll worker records the newest existing
 * error, then every 5 seconds reports newer errors as a LogDTO[] and, when scanning is on, whether
 * host processes are present as a Boolean. ProgressChanged tells the two reports apart by
 * UserState type, and Stop clears both flags, which ends the poll loop after its current pass.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.DataAccess.LogTable;
using LogTable = BraviNo.FS.CyvaTor.DataAccess.LogTable;
using BraviNo.FS.CyvaTor.Entities;

namespace BraviNo.CS.CyvaTor.Display
{
    public class EventMonitor
    {
        public delegate void ErrorDetected(Object sender, LogDTO[] errors, String summary);
        public delegate void WcfHostDetected(Object sender, Boolean found);
        public delegate void WcfHostRefresh(Object sender);

        private BackgroundWorker _eventPollWorker = new BackgroundWorker();
	    private BackgroundWorker _svcSignalEventWorker = new BackgroundWorker();	
	
	    /// <summary>
	    /// _canRun keeps the poll loop going and _canScanHosts gates the process scan; both are set
	    /// from the caller's thread and read by the poll worker.
	    /// </summary>
	    private bool _canRun = false;
        private bool _canScanHosts = false;
        private bool _initialized = false;
	    private Thread _signalThread;
	    private IServiceHostEventHandle _eventHandleCrossProcess;

        public WcfHostRefresh _WcfHostRefresh;
        public ErrorDetected _ErrorDetected;
        public WcfHostDetected _WcfHostDetected;

        private void OnWcfHostRefresh()
        {
            if (_WcfHostRefresh != null)
                _WcfHostRefresh(this);
        }

        private void OnWcfHostDetected(Boolean found)
        {
            if (_WcfHostDetected != null)
                _WcfHostDetected(this, found);
        }

        private void OnErrorDetected(LogDTO[] errors, String summary)
        {
            if (_ErrorDetected != null)                
                _ErrorDetected(this, errors, summary);
        }

        public EventMonitor()
        {
		    _eventHandleCrossProcess = ServiceHostEventHandleOps.instance;			
		    _svcSignalEventWorker = new BackgroundWorker();
		    _svcSignalEventWorker.WorkerReportsProgress = true;
		    _svcSignalEventWorker.DoWork += (work,arg_)=> {
			    while(true)
			    {
				    // Blocks until the shared handle is signaled; each wake-up reports progress
				    // once, so the refresh delegate runs through ProgressChanged rather than on
				    // this worker thread.
				    _eventHandleCrossProcess.Handle.WaitOne();
				    var w = work as BackgroundWorker;
				    w.ReportProgress(1);
			    }
		    };
		    _svcSignalEventWorker.ProgressChanged += (s2,args2)=> {
			    Logger.logInfo("ServiceHostEvetnSignal: A change in the service host was detected!");
			    OnWcfHostRefresh();
		    };
		    _svcSignalEventWorker.RunWorkerAsync();
	    }

        public void Initialize()
        {
            // Create a background worker thread that polls the log table for errors and scans for host processes
            _eventPollWorker.WorkerReportsProgress = true;
            _eventPollWorker.DoWork += (s, args) =>
            {
                Thread.Sleep(15000);

                var w = s as BackgroundWorker;
                // Stays 0 when the table had no errors at startup; later errors are read after it.
                int lastErrorId = 0;
                var logTable = LogTableOps.getInstanceForCS(DBHelper.dbProviderName, DBHelper.tsqlConString);

                // Baseline read: lastErrorId moves to the newest ID already in the table, so
                // errors that existed at startup are never reported and only later ones are.
                var errors = logTable.GetErrorsAfter(lastErrorId);
                if (errors.Length > 0)
                    lastErrorId = errors.Last().ID;

                while (_canRun) 
                {
                    Thread.Sleep(5000);
                    lastErrorId = MonitorLogTable(lastErrorId, logTable, w);
                    MonitorWcfHostProcesses();
                }
            };

            _eventPollWorker.ProgressChanged += (s, args) =>
            {
                if (args.UserState is LogDTO[])
                {
                    var errors = ((LogDTO[])args.UserState);
                    // For 1 error the summary reads "1 error was detected"; for 3 it reads "3
                    // errors were detected".
                    var qty = new { Count = errors.Length, Text = errors.Length > 1 ? "errors" : "error", Text2 = errors.Length > 1 ? "were" : "was" };
                    OnErrorDetected(errors, string.Format("{0} {1} {2} detected", qty.Count, qty.Text, qty.Text2));
                }
                if (args.UserState is Boolean)
                {
                    var found = Convert.ToBoolean(args.UserState);
                    OnWcfHostDetected(found);
                }
            };
        }

        public void ToggleHostScanning(bool start)
        {
            _canScanHosts = start;
        }

        private void MonitorWcfHostProcesses()
        {
            if (_canScanHosts)
            {
                var hostProcesses = Process.GetProcessesByName("wcfhost").Concat(
                                           Process.GetProcessesByName("wcfhost4")
                                       ).Concat(Stubs.StandIns.ProcessesRunning("wcfhost.exe", "wcfhost4.exe"));
                // The count goes in the percentage slot, which the handler ignores; the Boolean
                // UserState is what routes this report to OnWcfHostDetected.
                _eventPollWorker.ReportProgress(hostProcesses.Count(), hostProcesses.Count() > 0);
            }
        }

        private static int MonitorLogTable(int lastErrorId, LogTable.Table logTable, BackgroundWorker w)
        {
            if (lastErrorId >= 0)
            {
                // Reads only rows after the last seen ID; for example, with lastErrorId 40 and new
                // rows 41 and 42, both are reported and 42 is returned for the next pass.
                var errors = logTable.GetErrorsAfter(lastErrorId);
                if (errors.Length > 0)
                {
                    w.ReportProgress(lastErrorId, errors);
                    lastErrorId = errors.Last().ID;
                }
            }

            return lastErrorId;
        }

	    public void Start()
	    {
            // Handlers are attached on the first call only; a Start while the worker still runs
            // (a Stop ends its loop only after the current sleep) lets that loop go on.
            if (!_initialized)
                this.Initialize();
            _initialized = true;
		    _canRun = true;
            if (!_eventPollWorker.IsBusy)
		        _eventPollWorker.RunWorkerAsync();
	    }

	    public void Stop()
	    {
		    // Stop also turns off host scanning, so after a later Start, ToggleHostScanning(true)
		    // is needed before processes are scanned again.
		    _canRun = false;
            _canScanHosts = false;
	    }
    }
}
