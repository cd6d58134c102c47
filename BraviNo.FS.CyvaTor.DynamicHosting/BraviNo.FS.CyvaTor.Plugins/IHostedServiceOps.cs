/*
 * Wraps the state of one hosted service behind IHostedService and routes control commands to an
 * admin client. create forwards its sixteen arguments to the internal HostedServiceInstance
 * constructor, which stores them in fields that the properties return as they are. Stop, Start and
 * Terminate do no work of their own. Each one forwards to the stored admin client along with the
 * stored admin URI, so snapshot properties such as HostState do not change when these methods are
 * called.
 */
using System;
using BraviNo.FS.CyvaTor.Entities;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;


namespace BraviNo.FS.CyvaTor.Plugins
{
    public static class IHostedServiceOps
    {
        /// <summary>
        /// The argument order must match the constructor's parameter order exactly. Several
        /// neighbouring parameters are strings, so swapping two of them still compiles and silently
        /// puts values into the wrong fields.
        /// </summary>
        public static IHostedService create(BraviNo.FS.CyvaTor.Interfaces.IHostAdminAll adminClient, 
            Uri svcAdminUri, 
            IEnumerable<IEndPoint> endpoints,
            HostState hoststate,
            String path,
            String contract,
            String svcType,
            String svcAssemblyQualified,
            String svcVersion,
            String configFile,
            DateTime? dateHosted,
            int hostProcId,
            IProcessCredentials procCredentials,
            String repoName,
            String id,
            String runtimeVer)
        {
            return new HostedServiceInstance(adminClient, 
                svcAdminUri, 
                endpoints,
                hoststate,
                path,
                contract,
                svcType,
                svcAssemblyQualified,
                svcVersion,
                configFile,
                dateHosted,
                hostProcId,
                procCredentials,
                repoName,
                id,
                runtimeVer);
        }

        /// <summary>
        /// Unlike the endpoint, credential and environment classes, this class carries no
        /// Serializable attribute, and it holds a live admin client reference.
        /// </summary>
        internal sealed class HostedServiceInstance : IHostedService
        {
            /// <summary>
            /// Shared target of every control call below. If it is null, Stop, Start and Terminate
            /// throw NullReferenceException.
            /// </summary>
            public BraviNo.FS.CyvaTor.Interfaces.IHostAdminAll adminClient;
            /// <summary>
            /// Identifies the hosting process to the admin client and is passed on every control
            /// call.
            /// </summary>
            public Uri svcAdminUri;
            /// <summary>
            /// The caller's sequence is kept by reference rather than copied, so later changes to
            /// that collection show through Endpoints.
            /// </summary>
            public IEnumerable<IEndPoint> endpoints;
            /// <summary>
            /// Snapshot taken at construction. Nothing in this class updates it after Stop, Start
            /// or Terminate.
            /// </summary>
            public HostState hoststate;
            public String path;
            public String contract;
            public String svcType;
            public String svcAssemblyQualified;
            public String svcVersion;
            public String configFile;
            /// <summary>
            /// Nullable, so callers may pass null, and the getter returns it unchanged.
            /// </summary>
            public DateTime? dateHosted;
            public int hostProcId;
            public IProcessCredentials procCredentials;
            public String repoName;
            public String id;
            public String runtimeVer;

            public HostedServiceInstance(BraviNo.FS.CyvaTor.Interfaces.IHostAdminAll _adminClient, 
                Uri _svcAdminUri, 
                IEnumerable<IEndPoint> _endpoints,
                HostState _hoststate,
                String _path,
                String _contract,
                String _svcType,
                String _svcAssemblyQualified,
                String _svcVersion,
                String _configFile,
                DateTime? _dateHosted,
                int _hostProcId,
                IProcessCredentials _procCredentials,
                String _repoName,
                String _id,
                String _runtimeVer)
            {
                adminClient = _adminClient;
                svcAdminUri = _svcAdminUri;
                endpoints = _endpoints;
                hoststate = _hoststate;
                path = _path;
                contract = _contract;
                svcType = _svcType;
                svcAssemblyQualified = _svcAssemblyQualified;
                svcVersion = _svcVersion;
                configFile = _configFile;
                dateHosted = _dateHosted;
                hostProcId = _hostProcId;
                procCredentials = _procCredentials;
                repoName = _repoName;
                id = _id;
                runtimeVer = _runtimeVer;
            }

            public IEnumerable<IEndPoint> Endpoints
            {
                get
                {
                    return this.endpoints;
                }
            }

            public HostState HostState
            {
                get
                {
                    return this.hoststate;
                }
            }
            
            public String Path
            {
                get
                {
                    return this.path;
                }
            }

            public String ServiceType
            {
                get
                {
                    return this.svcType;
                }
            }

            public String ServiceAssemblyQualifiedName
            {
                get
                {
                    return this.svcAssemblyQualified;
                }
            }

            public String ServiceVersion
            {
                get
                {
                    return this.svcVersion;
                }
            }

            public String ConfigFile
            {
                get
                {
                    return this.configFile;
                }
            }

            public String RepositoryName
            {
                get
                {
                    return this.repoName;
                }
            }

            public String ID
            {
                get
                {
                    return this.id;
                }
            }

            public DateTime? DateHosted 
            {
                get
                {
                    return this.dateHosted;
                }
            }

            public int HostProcessId 
            {
                get
                {
                    return this.hostProcId;
                }
            }

            public IProcessCredentials ProcessCredentials 
            {
                get
                {
                    return this.procCredentials;
                }
            }

            public String RuntimeVersion 
            {
                get
                {
                    return this.runtimeVer;
                }
            }

            public String Contract 
            {
                get
                {
                    return this.contract;
                }
            }

            /// <summary>
            /// Stop and Start pass the service type name alongside the admin URI, so the admin
            /// client is told which service to act on.
            /// </summary>
            public void Stop()
            {
                this.adminClient.Stop(this.svcAdminUri, this.svcType);
            }

            public void Start()
            {
                this.adminClient.Start(this.svcAdminUri, this.svcType);
            }

            /// <summary>
            /// Kill receives only the admin URI, without the service type that Stop and Start send.
            /// </summary>
            public void Terminate()
            {
                this.adminClient.Kill(this.svcAdminUri);
            }

            /// <summary>
            /// Directory.GetFiles lists only the files directly inside path, not those in
            /// subdirectories, and returns each name prefixed with path. It throws if path is null,
            /// empty or names a missing directory.
            /// </summary>
            public String[] GetFiles()
            {
                return System.IO.Directory.GetFiles(this.path);
            }
        }
    }
}
