using System;
using System.IO;
using System.Collections.Generic;
using System.Timers;

using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.CS.CyvaTor.Activation
{
    class Tool
    {
        bool _isValid    = true;

        public delegate void RaiseAction(ChangeSet set, string desc);
        public event RaiseAction _RaiseAction;

        public delegate void RaiseCompleted(ChangeSet set);
        public event RaiseCompleted _RaiseCompleted;

        public delegate void RaiseError(ChangeSet set, string err);
        public event RaiseError _RaiseError;

        void OnRaiseError(ChangeSet set, string err)
        {
            if (_RaiseError != null)
            {
                _RaiseError(set, err);
            }
        }
        void OnRaiseCompleted(ChangeSet set)
        {
            if (_RaiseCompleted != null)
            {
                _RaiseCompleted(set);
            }
        }

        void OnRaiseAction(ChangeSet set, string desc)
        {
            if (_RaiseAction != null)
            {
                _RaiseAction(set, desc);
            }
        }

        /// <summary>
        /// Order matters: Verify sets _isValid, and CreateBackup and Install do nothing once it is
        /// false. _isValid never returns to true, so a failed Run leaves this instance unable to
        /// back up or install again.
        /// </summary>
        public void Run(List<ChangeSet> set)
        {
            Verify(set);

            CreateBackup(set);   

            Install(set);
        }

        void CreateBackup(List<ChangeSet> set)
        {
            if (_isValid)
            {
                ChangeSet currSet = null;

                try
                {
                    string backupDir = Path.Combine(Utils.appDataPath, "Backup");
                    // The timestamp has hours, minutes and fractions of a second but no seconds,
                    // e.g. 14:05:37.1234 gives "2024-03-01-14051234".
                    backupDir = Path.Combine(backupDir, DateTime.Now.ToString("yyyy-MM-dd-HHmmffff"));

                    if (!Directory.Exists(backupDir))
                    {
                        Utils.createDir(backupDir);
                    }

                    foreach (ChangeSet c in set)
                    {
                        currSet = c;

                        OnRaiseAction(c, "Backup: " + c.ToString());

                        string bkFile = Path.Combine(backupDir, set.IndexOf(c) + "_" + Path.GetFileName(c.Target));

                        if (File.Exists(c.Target))
                        {
                            File.Copy(c.Target, bkFile);

                            // BackupFile stays null when the target did not exist, so a failed
                            // install then has nothing to restore.
                            c.BackupFile = bkFile;
                        }
                    }

                }
                catch (Exception e)
                {
                    // Any backup failure cancels Install for every file. Backups already written
                    // remain on disk.
                    _isValid = false;

                    OnRaiseError(currSet, e.Message);
                }
            }
        }

        void Install(List<ChangeSet> set)
        {
            if (_isValid)
            {
                foreach (ChangeSet c in set)
                {
                    OnRaiseAction(c, "Installing: " + c.ToString());

                    try
                    {
                        if (File.Exists(c.Target))
                        {
                            File.Delete(c.Target);
                        }

                        File.Copy(c.Source, c.Target);

                        OnRaiseCompleted(c);
                    }
                    catch (Exception e)
                    {
                        OnRaiseError(c, "Install failure:" + e.Message);

                        if (c.BackupFile != null)
                        {
                            OnRaiseAction(c, "Restoring backup: " + c.BackupFile);

                            // A failed Copy may leave a partial target, so it is removed before
                            // the backup is copied back. An exception here is not caught and
                            // leaves Install.
                            if (File.Exists(c.Target))
                            {
                                File.Delete(c.Target);
                            }

                            File.Copy(c.BackupFile, c.Target);

                            OnRaiseAction(c, "Backup restored");
                        }

                        // Completed is raised even on failure, so a listener always gets one
                        // completion for the set that stopped the loop.
                        OnRaiseCompleted(c);

                        // Stops at the first failed file. Files before it stay updated and are not
                        // rolled back; files after it are left untouched.
                        break;
                    }
                }
            }
        }

        void Verify(List<ChangeSet> set)
        {
            foreach (ChangeSet c in set)
            {
                OnRaiseAction(c, "Verifying: " + c.ToString());

                if (!File.Exists(c.Source))
                {
                    OnRaiseError(c, string.Format("{0} does not exist", c.Source));
                    // Verify checks every file and reports each problem rather than stopping at
                    // the first.
                    _isValid = false;
                }

                if (File.Exists(c.Target))
                {
                    if (!Utils.hasPermissionToFile(c.Target))
                    {
                        OnRaiseError(c, string.Format("Read/Write permission is required to update {0}.", c.Target));
                        _isValid = false;
                    }
                }

                if (File.Exists(c.Source))
                {
                    FileInfo fi    = new FileInfo(c.Source);

                    // A zero-length source is refused so a target is never replaced by an empty
                    // file.
                    if (fi.Length <= 0)
                    {
                        OnRaiseError(c, string.Format("{0} is empty.", c.Source));
                        _isValid = false;
                    }
                }
            }
        }
    }

    public class ChangeSet
    {
        public string Source { get; private set; }     
        public string Target { get; private set; }
        public string BackupFile { get; set; }
        public string Description { get; private set; }

        public ChangeSet(string source, string target, string description)
        {
            Source      = source;
            Target      = target;
            Description = description;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} -> {2}", Description, Source, Path.GetFileName(Target));
        }
    }

}
