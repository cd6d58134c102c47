/*
 * Turns a load result into host artifacts and hosts them. ConfigureEachService picks one artifact
 * per distinct service, settles its config file and runtime version, then either lets the user
 * choose through a dialog or keeps only those whose config file exists. LoadHostedArtifact splits
 * the chosen services by config file, hosts each set on its own thread after preparing each
 * service's database file, and waits for every thread. HostService makes the admin call and
 * reports the outcome through the caller's callback whether it succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BraviNo.FS.CyvaTor.Entities;
using System.Windows;
using BraviNo.FS.CyvaTor.DataAccess;
using System.IO;
using System.Windows.Forms;
using BraviNo.FS.CyvaTor.DynamicHosting;
using BraviNo.FS.CyvaTor.Interfaces;

namespace BraviNo.CS.CyvaTor.Display
{
    public class HostHelper
    {
        public static IEnumerable<HostArtifact> ConfigureEachService(System.Windows.Forms.Form owner, bool canShowConfigChooser, LoadResult res, ServerProject proj)
        {
            // Names of the groups the hosting manager knows, offered in the chooser dialog.
            string[] groupNames = HostingManager.Instance.Groups.
                    Select(g => g.Name).ToArray();

            IEnumerable<GroupServiceItem> groupedServices = new List<GroupServiceItem>();
            if (proj != null)
            {
                // Entries from every group of the project's server; used only to look up a stored
                // runtime version.
                groupedServices = proj.Server.Groups.SelectMany(g => g.Services);
            }
            // When several artifacts share a full name, only the first one's data is used.
            var distFullNames = res.ServiceArtifacts.Select(s => s.ServiceFullName).Distinct();
            var serviceArtifacts = distFullNames.Select(serviceFullName =>
            {
                GroupServiceItem artifactItem = groupedServices.FirstOrDefault(g => g.AssemblyQualifiedName == serviceFullName);

                var a = res.ServiceArtifacts.First(f => f.ServiceFullName == serviceFullName);

                // If the result holds exactly one config file every service uses it, otherwise
                // each keeps its own; the runtime version comes from the project's entry with the
                // same assembly-qualified name when one exists. The query is deferred, so
                // artifacts are created anew each time it is enumerated.
                return HostArtifactOps.createHostArtifact(
                    a.GroupName,
                    a.ServiceID, a.ServiceName, a.ServiceFullName, a.ServiceVersion,
                    a.Contract, a.Path,
                    res.ConfigFiles.Length == 1 ? res.ConfigFiles.First() : a.ConfigFullPath,
                    a.HostProcessIdentity.Username,
                    a.HostProcessIdentity.Password,
                    a.HostProcessIdentity.Domain,
                    a.IsREST,
                    artifactItem != null ? artifactItem.RuntimeVersion : a.RuntimeVersion);
            });

            if(owner != null)
            {
                if (canShowConfigChooser)
                {
                    var configChooserForm = new BraviNo.CS.CyvaTor.Display.Forms.ConfigChooserForm(
                        serviceArtifacts, res.ConfigFiles, groupNames);
                    // Modal; OK keeps only the services picked in the dialog and any other result
                    // leaves none.
                    var dResult = configChooserForm.ShowDialog();
                    if (dResult == System.Windows.Forms.DialogResult.OK)
                    {
                        serviceArtifacts = configChooserForm.SelectedServices.ToArray();
                    }
                    else
                    {
                        serviceArtifacts = new List<HostArtifact>();
                    }
                    configChooserForm.Dispose();
                }
            }
            // Where no chooser is shown only services whose config file exists on disk are kept.
            if (!canShowConfigChooser || owner == null)
            {
                serviceArtifacts = serviceArtifacts.
                    Where(s => File.Exists(s.ConfigFullPath));
            }
            return serviceArtifacts;
        }


        /// <summary>
        /// Hosts the given services, one thread per config file, under the given group
        /// and sets up the database file of each service.
        /// </summary>
        public static bool LoadHostedArtifact(
            Action<IEnumerable<HostArtifact>, string, string> actionAfterHosting, 
            IHostAdminAll adminClient, 
            IEnumerable<HostArtifact> servicesToLoad,
            string groupName)
        {
            var threads = new List<Thread>();

            // Services sharing a config file form one set and are hosted together by a single
            // admin call.
            var groups = servicesToLoad.GroupBy(s => s.ConfigFullPath);
            foreach (var g in groups)
            {
                // Copies each artifact with groupName in place of its own group.
                var artifacts = (from q in g
                                 select BraviNo.FS.CyvaTor.DynamicHosting.HostArtifactOps.createHostArtifact(
                            groupName,
                            q.ServiceID,
                            q.ServiceName,
                            q.ServiceFullName,
                            q.ServiceVersion,
                            q.Contract,
                            q.Path,
                            q.ConfigFullPath,
                            q.HostProcessIdentity.Username,
                            q.HostProcessIdentity.Password,
                            q.HostProcessIdentity.Domain,
                            q.IsREST,
                            q.RuntimeVersion));

                // The lambda captures this iteration's artifacts, so each thread works only on its
                // own config file's services.
                var thr = new Thread(() =>
                {
                    System.Threading.Thread.Sleep(100);
                    // artifacts is a deferred query, so the database loop and the hosting call
                    // each create their own copies of the artifacts. The worker opens the
                    // service's database as it starts, so its folder is made first.
                    foreach (var artifact in artifacts)
                    {
                        DBHelper.setupDbFile(artifact.ServiceName, artifact.Path);
                    }
                    HostService(actionAfterHosting, adminClient, artifacts);
                });
                threads.Add(thr);
                thr.Start();
            }

            // Blocks the caller until every hosting thread has finished; the method then returns
            // true.
            foreach (var thr in threads)
            {
                thr.Join();
            }
            return true;
        }

        private static void HostService(Action<IEnumerable<HostArtifact>, string, string> actionAfterHosting, 
            IHostAdminAll adminClient, IEnumerable<HostArtifact> artifacts)
        {
            // All artifacts in a set share one config path, so the first supplies it, along with
            // the base path passed to the host.
            string cfgFilePath = string.Format("SvcDomain:{0}", artifacts.First().ConfigFullPath);
            string expStr = "";
            string msg = "";
            try
            {
                var svcUri = adminClient.HostService(
                    cfgFilePath,
                    artifacts.First().Path, artifacts.ToArray());
                msg = svcUri.ToString();
            }
            catch (Exception exx)
            {
                // Failures are logged and passed on as text to the callback instead of escaping
                // the worker thread.
                expStr = exx.ToString();
                Logger.logError(exx.ToString());
            }
            finally
            {
                // The callback gets either the hosted URI text or the exception text, with the
                // other left empty; a failure, for example, gives the exception string and an
                // empty message.
                if(actionAfterHosting != null)
                {
                    actionAfterHosting(artifacts, expStr, msg);
                }
            }
        }
    }
}
