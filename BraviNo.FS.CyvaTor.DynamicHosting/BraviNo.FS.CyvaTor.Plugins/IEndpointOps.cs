/*
 * Builds endpoint descriptions: the static create factory returns the IEndPoint interface while
 * the concrete class stays internal, so callers outside the assembly see only the four read-only
 * properties.
 */
using System;
using System.ServiceModel;

namespace BraviNo.FS.CyvaTor.Plugins
{
    public static class IEndpointOps
    {
        /// <summary>
        /// Passes the arguments through unchanged. No value is checked, so nulls or empty strings
        /// end up in the endpoint exactly as given.
        /// </summary>
        public static IEndPoint create(String name, String bindingName, String contract, String address)
        {
            return new EndpointDefinition(name, bindingName, contract, address);
        }

        /// <summary>
        /// The Serializable attribute lets the runtime serializers copy instances by value, and all
        /// four string fields take part in that copy.
        /// </summary>
        [Serializable()]
        internal sealed class EndpointDefinition : IEndPoint
        {
            public String name;
            public String bindingName;
            public String contract;
            public String address;

            public EndpointDefinition(String _name, String _bindingName, String _contract, String _address)
            {
                name = _name;
                bindingName = _bindingName;
                contract = _contract;
                address = _address;
            }

            public String Name
            {
                get
                {
                    return this.name;
                }
            }

            public String BindingTypeName
            {
                get
                {
                    return this.bindingName;
                }
            }

            public String Contract
            {
                get
                {
                    return this.contract;
                }
            }

            public String Address
            {
                get
                {
                    return this.address;
                }
            }
        }
    }
}
