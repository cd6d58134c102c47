/*
 * Records per-call message statistics for the endpoints of a WCF service. The endpoint behavior
 * adds a dispatch inspector; for each incoming request the inspector resolves the method name and
 * action, stores a request row and returns the message id and method name as correlation state.
 * Before the reply goes out, the inspector replaces it with a wrapper that buffers the reply. When
 * WCF writes that wrapper, it measures the encoded size and stores a response row under the same
 * id, with the encoder kind, the size and the fault flag. Both rows go to a table named after the
 * matched service.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Xml;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.DataAccess.MessageStatistics;
using BraviNo.FS.CyvaTor.Plugins;

namespace BraviNo.FS.CyvaTor.WCFCustomizations
{
    public static class MessageStatisticsOps
    {
        public static IDispatchMessageInspector messageStat(IMatchedService matchedSvc, NameValueCollection cfg, Dictionary<string, string> operationsMap)
        {
            // A missing "maxRows" key yields a null string, which Convert.ToInt32 turns into 0; a
            // non-numeric value throws FormatException here, when the inspector is built.
            int maxRows = Convert.ToInt32(cfg["maxRows"]);
            return new MessageStatisticsInspector(matchedSvc, operationsMap, maxRows);
        }

        public static IEndpointBehavior messageBehavior(IMatchedService matchedSvc, NameValueCollection cfg, Dictionary<string, string> operationsMap)
        {
            return new MessageStatisticsBehavior(matchedSvc, cfg, operationsMap);
        }

        [Serializable]
        public class MessageSizeChecker : Message
        {
            internal IMatchedService matchedSvc;
            internal string id;
            internal Message innerMsg;
            internal string encoderName;
            internal long size;
            internal MessageBuffer msgBuffer;

            /// <summary>
            /// The path and methodName arguments are accepted but not stored.
            /// </summary>
            public MessageSizeChecker(string id, Message inner, string path, string methodName, IMatchedService matchedSvc)
            {
                this.id = id;
                this.matchedSvc = matchedSvc;
                innerMsg = inner;
                encoderName = "";
                size = 0L;
                // A message body can be read only once, so the reply is copied into a buffer and
                // innerMsg is replaced with a fresh copy. The buffer is kept so getEncodedSize can
                // make a second copy to measure.
                msgBuffer = innerMsg.CreateBufferedCopy(int.MaxValue);
                innerMsg = msgBuffer.CreateMessage();
            }

            public override MessageHeaders Headers
            {
                get { return innerMsg.Headers; }
            }

            public override MessageProperties Properties
            {
                get { return innerMsg.Properties; }
            }

            public override MessageVersion Version
            {
                get { return innerMsg.Version; }
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                innerMsg.WriteBodyContents(writer);
            }

            public string Encoder
            {
                get { return encoderName; }
            }

            public long Size
            {
                get { return size; }
            }

            /// <summary>
            /// The message is first written normally through the base class and flushed. Only then
            /// is the same writer re-pointed at a memory stream to measure a second copy, and the
            /// result is saved as the response row.
            /// </summary>
            protected override void OnWriteMessage(XmlDictionaryWriter writer)
            {
                base.OnWriteMessage(writer);
                writer.Flush();
                Tuple<string, long> encoded = getEncodedSize(writer);
                encoderName = encoded.Item1;
                size = encoded.Item2;
                // The data access object is obtained for the pair of provider and connection
                // string plus the service's table name, the same key that AfterReceiveRequest
                // uses, so request and response land in one table.
                var dal = MessageStatisticsTableOps.getInstance.Invoke(new Tuple<string, string, string>(ServiceHostingContext.Instance.DbProvider.Value, ServiceHostingContext.Instance.TSqlConstring.Value, Utils.getTableName(matchedSvc.ServiceName)));
                dal.SaveResponse(id, encoderName, size, innerMsg.IsFault);
            }

            /// <summary>
            /// Returns the encoder label and the byte count of a freshly created copy written with
            /// the same writer type. The text, MTOM and binary initializers are tried in that order
            /// and the first match wins. A writer of none of these types gives ("Binary", 0).
            /// </summary>
            internal Tuple<string, long> getEncodedSize(XmlDictionaryWriter writer)
            {
                Message sizeMsg = msgBuffer.CreateMessage();
                MemoryStream ms = new MemoryStream();
                // The lambda reads ms.Position when it is called, after the write and flush, so it
                // returns the number of bytes written rather than 0.
                Func<string, Tuple<string, long>> size = name => new Tuple<string, long>(name, ms.Position);

                IXmlTextWriterInitializer txt = writer as IXmlTextWriterInitializer;
                if (txt != null)
                {
                    txt.SetOutput(ms, Encoding.UTF8, true);
                    sizeMsg.WriteMessage(writer);
                    writer.Flush();
                    return size("Text");
                }
                IXmlMtomWriterInitializer mtom = writer as IXmlMtomWriterInitializer;
                if (mtom != null)
                {
                    mtom.SetOutput(ms, Encoding.UTF8, int.MaxValue, "", null, null, true, false);
                    sizeMsg.WriteMessage(writer);
                    writer.Flush();
                    return size("MTOM");
                }
                IXmlBinaryWriterInitializer bin = writer as IXmlBinaryWriterInitializer;
                if (bin != null)
                {
                    bin.SetOutput(ms, null, null, false);
                    sizeMsg.WriteMessage(writer);
                    writer.Flush();
                    return size("Binary");
                }
                return new Tuple<string, long>("Binary", 0L);
            }
        }

        [Serializable]
        internal sealed class MessageStatisticsInspector : IDispatchMessageInspector
        {
            public IMatchedService matchedSvc;
            public Dictionary<string, string> operationsMap;
            public int maxRows;

            public MessageStatisticsInspector(IMatchedService matchedSvc, Dictionary<string, string> operationsMap, int maxRows)
            {
                this.matchedSvc = matchedSvc;
                this.operationsMap = operationsMap;
                this.maxRows = maxRows;
            }

            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                // An action found in operationsMap gives (mapped method name, action). Otherwise
                // the method name and action come from the request headers and properties through
                // WCFUtils.
                Tuple<string, string> names =
                    request.Headers.Action != null && operationsMap.ContainsKey(request.Headers.Action)
                        ? new Tuple<string, string>(operationsMap[request.Headers.Action], request.Headers.Action)
                        : WCFUtils.getMethodFromMessage(request.Headers, request.Properties, "Request");
                string methodName = names.Item1;
                string action = names.Item2;
                // Without a MessageId a new GUID is used, so every request row still gets an id
                // that BeforeSendReply can reuse through the correlation state.
                string id = request.Headers.MessageId == null ? Guid.NewGuid().ToString() : request.Headers.MessageId.ToString();
                var dal = MessageStatisticsTableOps.getInstance.Invoke(new Tuple<string, string, string>(ServiceHostingContext.Instance.DbProvider.Value, ServiceHostingContext.Instance.TSqlConstring.Value, Utils.getTableName(matchedSvc.ServiceName)));
                // The request itself is not measured, so the encoder is stored as "unknown" and
                // the size as -1; the process id is also recorded.
                dal.SaveRequest(maxRows, Process.GetCurrentProcess().Id, action, id, request.Headers.To.ToString(), "unknown", -1L, methodName);
                // WCF hands this object back as correlationState to BeforeSendReply for the same
                // call.
                return new CorrelationState(id, methodName);
            }

            public void BeforeSendReply(ref Message reply, object correlationState)
            {
                // A one-way operation has no reply, so there is nothing to measure.
                if (reply == null)
                {
                    return;
                }
                CorrelationState cs = (CorrelationState)correlationState;
                string methodName = cs.methodName;
                // A RelatesTo header on the reply takes priority over the stored id when choosing
                // the id for the response row.
                string id = reply.Headers.RelatesTo == null ? cs.id : reply.Headers.RelatesTo.ToString();
                // Swapping in the wrapper delays measurement and saving until the channel actually
                // serializes the reply.
                reply = new MessageSizeChecker(id, reply, matchedSvc.Directory, methodName, matchedSvc);
            }
        }

        [Serializable]
        internal sealed class MessageStatisticsBehavior : IEndpointBehavior
        {
            public IMatchedService matchedSvc;
            public NameValueCollection cfg;
            public Dictionary<string, string> operationsMap;

            public MessageStatisticsBehavior(IMatchedService matchedSvc, NameValueCollection cfg, Dictionary<string, string> operationsMap)
            {
                this.matchedSvc = matchedSvc;
                this.cfg = cfg;
                this.operationsMap = operationsMap;
            }

            /// <summary>
            /// Only the dispatch side is customized; binding parameters, the client runtime and
            /// validation are left untouched.
            /// </summary>
            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
                // A new inspector is built for each endpoint dispatcher, and maxRows is read from
                // cfg at that point.
                IDispatchMessageInspector inspector = messageStat(matchedSvc, cfg, operationsMap);
                endpointDispatcher.DispatchRuntime.MessageInspectors.Add(inspector);
            }

            public void Validate(ServiceEndpoint endpoint)
            {
            }
        }
    }
}
