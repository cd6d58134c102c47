/*
 * Captures a description of one process (its machine, id, OS version, user and working set) as a
 * serializable object exposed through IProcessEnvironment. create forwards its arguments to the
 * internal constructor, and the getters return them unchanged.
 */
using System;
using System.ServiceModel;

namespace BraviNo.FS.CyvaTor.Plugins
{
    public static class IProcessEnvironmentOps
    {
        /// <summary>
        /// Arguments are stored without checks, so a zero or negative process id or working set is
        /// accepted as given.
        /// </summary>
        public static IProcessEnvironment create(String machineName, 
            int procId,
            IOSVer osVersion,
            String username,
            long workingset)
        {
            return new ProcessEnvironmentInfo(machineName, 
                procId,
                osVersion,
                username,
                workingset);
        }

        /// <summary>
        /// Serializing an instance also serializes osVersion, so the object behind IOSVer must
        /// itself be serializable or serialization fails.
        /// </summary>
        [Serializable()]
        internal sealed class ProcessEnvironmentInfo : IProcessEnvironment
        {
            public String machineName;
            public int procId;
            public IOSVer osVersion;
            public String username;
            /// <summary>
            /// Held as a long, so values above int.MaxValue (2,147,483,647) are stored without
            /// overflow. No unit conversion happens here.
            /// </summary>
            public long workingset;

            public ProcessEnvironmentInfo(String _machineName, 
                int _procId,
                IOSVer _osVersion,
                String _username,
                long _workingset)
            {
                machineName = _machineName;
                procId = _procId;
                osVersion = _osVersion;
                username = _username;
                workingset = _workingset;
            }

            public String MachineName
            {
                get
                {
                    return this.machineName;
                }
            }

            public int ProcessId
            {
                get
                {
                    return this.procId;
                }
            }

            public IOSVer OSVersion
            {
                get
                {
                    return this.osVersion;
                }
            }

            public String UserName
            {
                get
                {
                    return this.username;
                }
            }

            public long WorkingSet
            {
                get
                {
                    return this.workingset;
                }
            }
        }
    }
}
