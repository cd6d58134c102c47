/*
 * Serializable data holders for message statistics. MessageStatisticsCountsDTO carries request,
 * response and fault totals for one method name, and MessageStatisticsDTO describes one
 * request/response exchange with its sizes, timestamps, target address, encoder and fault flag.
 * Values enter only through the constructors and sit in internal fields with no public accessors,
 * so only code in the same assembly can read them.
 */
using System;

namespace BraviNo.FS.CyvaTor.DataAccess
{
    [Serializable()]
    public class MessageStatisticsCountsDTO
    {
        internal int responseCount;
        internal int requestCount;
        internal string methodName;
        internal int faultsCount;

        /// <summary>
        /// The parameter order (methodName, requestCount, responseCount, faultsCount) differs from
        /// the field declaration order, so callers passing three ints by position must follow the
        /// parameters, not the fields.
        /// </summary>
        public MessageStatisticsCountsDTO(string methodName, int requestCount, int responseCount, int faultsCount)
        {
            this.methodName = methodName;
            this.requestCount = requestCount;
            this.responseCount = responseCount;
            this.faultsCount = faultsCount;
        }
    }

    [Serializable()]
    public class MessageStatisticsDTO
    {
        internal string toUrl;
        internal long respSize;
        internal DateTime respDate;
        internal long reqSize;
        internal DateTime reqDate;
        internal string msgId;
        internal string methodName;
        internal bool isFault;
        internal int id;
        internal int hostProcId;
        internal string encoder;
        internal string action;

        /// <summary>
        /// Each argument is stored unchanged, with no check that respDate follows reqDate or that
        /// the sizes are non-negative.
        /// </summary>
        public MessageStatisticsDTO(int id
            , int hostProcId
           , string action
           , string msgId
           , string toUrl
           , string encoder
           , long reqSize
           , DateTime reqDate
           , long respSize
           , DateTime respDate
           , string methodName
           , bool isFault)
        {
            this.id = id;
            this.hostProcId = hostProcId;
            this.action = action;
            this.msgId = msgId;
            this.toUrl = toUrl;
            this.encoder = encoder;
            this.reqSize = reqSize;
            this.reqDate = reqDate;
            this.respSize = respSize;
            this.respDate = respDate;
            this.methodName = methodName;
            this.isFault = isFault;
        }
    }
}
