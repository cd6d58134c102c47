/*
 * Builds process logon credentials as a serializable value object that callers see only through
 * the IProcessCredentials interface returned by create.
 */
using System;
using System.ServiceModel;

namespace BraviNo.FS.CyvaTor.Plugins
{
    public static class IProcessCredentialsOps
    {
        /// <summary>
        /// There is no validation: any of the three strings may be null or empty and is stored as
        /// given.
        /// </summary>
        public static IProcessCredentials create(String username, 
            String password,
            String domain)
        {
            return new ProcessCredentialsImpl(username, 
                password, 
                domain);
        }

        /// <summary>
        /// All three fields are public and take part in serialization, so the password is written
        /// out as a plain string wherever an instance is serialized.
        /// </summary>
        [Serializable()]
        internal sealed class ProcessCredentialsImpl : IProcessCredentials
        {
            public String username;
            public String password;
            public String domain;

            public ProcessCredentialsImpl(String _username, 
                String _password,
                String _domain)
            {
                username = _username;
                password = _password;
                domain = _domain;
            }

            public String Username
            {
                get
                {
                    return this.username;
                }
            }

            public String Password
            {
                get
                {
                    return this.password;
                }
            }

            public String Domain
            {
                get
                {
                    return this.domain;
                }
            }
        }
    }
}
