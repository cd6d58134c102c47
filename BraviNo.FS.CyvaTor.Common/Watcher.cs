/*
 * Wraps FileSystemWatcher behind IDirectoryWatcher and turns its events into observables filtered
 * by file extension. watcherForFile builds a DirectoryWatcher, which creates its FileSystemWatcher
 * on the first StartWatch and raises FileChangedEvent with one FileChangedArgs per change.
 * getAssemblyChangedEvent and getConfigFileChangedEvent wrap that event in a ChangeObservable.
 * Subscribing attaches a handler to the watcher's event, and disposing the result detaches it, so
 * observers see only changes raised while the watcher is started.
 */
using System;
using System.IO;
using System.Linq;

namespace BraviNo.FS.CyvaTor.Common
{
    public class FileChangedArgs : EventArgs
    {
        public FileChangedArgs(WatcherChangeTypes changeType, FileInfo fileInfo)
        {
            ChangeType = changeType;
            FileInfo = fileInfo;
        }

        public WatcherChangeTypes ChangeType { get; private set; }
        public FileInfo FileInfo { get; private set; }
    }

    /// <summary>Raises FileChangedEvent for each file of one folder matching a filter that is created, changed, deleted or renamed.</summary>
    public interface IDirectoryWatcher
    {
        event EventHandler<FileChangedArgs> FileChangedEvent;
        void StartWatch();
        void StopWatch();
    }

    public static class Watcher
    {
        /// <summary>A watcher of the files in dir (not its sub-folders) matching filter ("*.*", or one file name).</summary>
        public static IDirectoryWatcher watcherForFile(string dir, string filter)
        {
            return new DirectoryWatcher(dir, filter);
        }

        /// <summary>Changes of assemblies (.dll, .exe) seen by w.</summary>
        public static IObservable<FileChangedArgs> getAssemblyChangedEvent(IDirectoryWatcher w)
        {
            return new ChangeObservable(w, ".dll", ".exe");
        }

        /// <summary>Changes of configuration files (.config) seen by w.</summary>
        public static IObservable<FileChangedArgs> getConfigFileChangedEvent(IDirectoryWatcher w)
        {
            return new ChangeObservable(w, ".config");
        }

        sealed class DirectoryWatcher : IDirectoryWatcher
        {
            readonly string dir;
            readonly string filter;
            /// <summary>
            /// Created by the first StartWatch and kept across StopWatch, so a restart reuses it.
            /// </summary>
            FileSystemWatcher fsw;

            internal DirectoryWatcher(string dir, string filter)
            {
                this.dir = dir;
                this.filter = filter;
            }

            public event EventHandler<FileChangedArgs> FileChangedEvent;

            public void StartWatch()
            {
                lock (this)
                {
                    if (fsw == null)
                    {
                        // The FileSystemWatcher constructor throws when dir does not exist;
                        // sub-folders are not watched by default.
                        fsw = new FileSystemWatcher(dir, filter)
                        {
                            NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size
                        };
                        fsw.Changed += Raise;
                        fsw.Created += Raise;
                        fsw.Deleted += Raise;
                        // The lambda adapts the RenamedEventHandler signature; FullPath is the new
                        // name.
                        fsw.Renamed += (s, e) => Raise(s, e);
                    }
                    // Set outside the null check, so StartWatch after StopWatch resumes events.
                    fsw.EnableRaisingEvents = true;
                }
            }

            public void StopWatch()
            {
                lock (this)
                {
                    if (fsw != null) fsw.EnableRaisingEvents = false;
                }
            }

            void Raise(object sender, FileSystemEventArgs e)
            {
                // Events arrive on FileSystemWatcher threads. Copying the delegate first keeps a
                // concurrent unsubscribe from clearing it between the check and the call.
                var h = FileChangedEvent;
                if (h != null) h(this, new FileChangedArgs(e.ChangeType, new FileInfo(e.FullPath)));
            }
        }

        /// <summary>The watcher's changes of files with the given extensions, as an observable.</summary>
        sealed class ChangeObservable : IObservable<FileChangedArgs>
        {
            readonly IDirectoryWatcher w;
            readonly string[] extensions;

            internal ChangeObservable(IDirectoryWatcher w, params string[] extensions)
            {
                this.w = w;
                this.extensions = extensions;
            }

            public IDisposable Subscribe(IObserver<FileChangedArgs> observer)
            {
                EventHandler<FileChangedArgs> h = (s, e) =>
                {
                    // The extension includes the dot and is compared ignoring case, so "App.DLL"
                    // passes ".dll". OnError and OnCompleted are never called.
                    if (extensions.Contains(e.FileInfo.Extension, StringComparer.OrdinalIgnoreCase)) observer.OnNext(e);
                };
                w.FileChangedEvent += h;
                // Each subscription owns its handler, so disposing one leaves the others attached;
                // the watcher is neither started nor stopped here.
                return new Unsubscriber(() => w.FileChangedEvent -= h);
            }
        }

        sealed class Unsubscriber : IDisposable
        {
            readonly Action dispose;
            internal Unsubscriber(Action dispose) { this.dispose = dispose; }
            public void Dispose() { dispose(); }
        }
    }
}
