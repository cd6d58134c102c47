/*
 * Opens the host admin service from inside a hosting AppDomain and is reached by reference from
 * another domain. StartAdminHost registers an assembly resolver, creates and opens the admin host,
 * and then records the host and its URL. It then starts the heartbeat timer and returns that URL.
 */
using System;
using System.ServiceModel;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.DataAccess;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
    [Serializable]
    public class RemoteServiceHost : MarshalByRefObject
    {
        public FSharpOption<ServiceHost> _adminHost = null;
        public string _adminHostUrl = "";
        public Heartbeat _heartbeat = new Heartbeat();

        public string StartAdminHost(string adminUrlBase)
        {
            Common.Utils.addAssemblyResolver(AppDomain.CurrentDomain);

            // Start/Check the host admin service
            Tuple<string, ServiceHost> adminHostInfo = HostAdminSvcOps.createAdminSvcHost(adminUrlBase, "HostAdmin");
            string adminHostUrl = adminHostInfo.Item1;
            ServiceHost adminHost = adminHostInfo.Item2;
            adminHost.Open();

            // Start check heartbeat timer
            Logger.logInfo("Admin host started. Url : " + adminHostUrl);
            // These are set only after Open succeeds. If Open throws, the fields keep their
            // earlier values and the timer is not started.
            _adminHost = FSharpOption<ServiceHost>.Some(adminHost);
            _adminHostUrl = adminHostUrl;
            _heartbeat.timer.Start();

            return adminHostUrl;
        }
    }
}
