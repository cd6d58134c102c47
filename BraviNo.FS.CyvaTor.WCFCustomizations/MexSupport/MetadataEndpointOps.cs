using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.WCFCustomizations;

namespace MexSupport
{
    internal static class MetadataEndpointOps
    {
        [Serializable]
        internal class MexEndpointAdder : FSharpFunc<Tuple<Uri, FSharpOption<ServiceMetadataBehavior>>, Unit>
        {
            public BraviNoServiceHost Host;

            internal MexEndpointAdder(BraviNoServiceHost host)
            {
                Host = host;
            }

            public override Unit Invoke(Tuple<Uri, FSharpOption<ServiceMetadataBehavior>> uriAndBhv)
            {
                // An F# None option is null, so a metadata behavior and endpoint are added only
                // when none was supplied.
                if (uriAndBhv.Item2 == null)
                {
                    Uri uri = uriAndBhv.Item1;
                    string scheme = uri.Scheme;
                    // The first base address adds the behavior; the later ones set their GET flag on it.
                    ServiceMetadataBehavior smb = Host.Description.Behaviors.Find<ServiceMetadataBehavior>();
                    if (smb == null)
                    {
                        smb = new ServiceMetadataBehavior();
                        Host.Description.Behaviors.Add(smb);
                    }
                    ServiceEndpoint mex = null;
                    // Only HTTP and HTTPS enable GET metadata. TCP and named pipe get only a mex
                    // endpoint. Any other scheme adds no endpoint.
                    if (string.Equals(scheme, Uri.UriSchemeHttp))
                    {
                        smb.HttpGetEnabled = true;
                        Host.Description.Endpoints.Add(mex = WCFUtils.mexHttpEndpoint);
                    }
                    else if (string.Equals(scheme, Uri.UriSchemeHttps))
                    {
                        smb.HttpsGetEnabled = true;
                        Host.Description.Endpoints.Add(mex = WCFUtils.mexHttpsEndpoint);
                    }
                    else if (string.Equals(scheme, Uri.UriSchemeNetTcp))
                    {
                        Host.Description.Endpoints.Add(mex = WCFUtils.mexTcpEndpoint);
                    }
                    else if (string.Equals(scheme, Uri.UriSchemeNetPipe))
                    {
                        Host.Description.Endpoints.Add(mex = WCFUtils.mexNamedPipeEndpoint);
                    }
                    // The mex endpoint comes without an address; it listens at "mex" under its base address.
                    if (mex != null)
                    {
                        mex.Address = new EndpointAddress(uri.AbsoluteUri.TrimEnd('/') + "/mex");
                    }
                }
                return null;
            }
        }

        internal sealed class BaseAddressEnumerator : IEnumerable<Tuple<Uri, FSharpOption<ServiceMetadataBehavior>>>
        {
            public BraviNoServiceHost Host;
            public FSharpOption<ServiceMetadataBehavior> MexBehavior;

            public BaseAddressEnumerator(BraviNoServiceHost host, FSharpOption<ServiceMetadataBehavior> mexBehavior)
            {
                Host = host;
                MexBehavior = mexBehavior;
            }

            /// <summary>
            /// The sequence is lazy: base addresses are read when enumeration happens, not when the
            /// enumerator is built.
            /// </summary>
            public IEnumerator<Tuple<Uri, FSharpOption<ServiceMetadataBehavior>>> GetEnumerator()
            {
                foreach (Uri uri in Host.BaseAddresses)
                {
                    yield return new Tuple<Uri, FSharpOption<ServiceMetadataBehavior>>(uri, MexBehavior);
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
