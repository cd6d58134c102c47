/*
 * Holds one captured message record. The constructor fills every field, and read-only properties
 * expose seven of them, while rowId, hostProcId and action are reachable only as internal fields
 * inside the assembly.
 */
using System;

namespace BraviNo.FS.CyvaTor.DataAccess
{
    /// <summary>
    /// Serializable makes all ten fields serializable, including the three without a property.
    /// </summary>
    [Serializable]
    public class MessageInspectorDTO
    {
        internal int rowId;
        internal string msgId;
        internal int hostProcId;
        internal string msgAsXml;
        internal string action;
        internal string toUrl;
        internal bool isRequest;
        internal DateTime createdDate;
        internal string methodName;
        internal bool _isFault;

        public MessageInspectorDTO(int rowId, string msgId, int hostProcId, string msgAsXml, string action, string toUrl, bool isRequest, DateTime createdDate, string methodName, bool isFault)
        {
            this.rowId = rowId;
            this.msgId = msgId;
            this.hostProcId = hostProcId;
            this.msgAsXml = msgAsXml;
            this.action = action;
            this.toUrl = toUrl;
            this.isRequest = isRequest;
            this.createdDate = createdDate;
            this.methodName = methodName;
            _isFault = isFault;
        }

        /// <summary>
        /// Property names differ from the field names: To reads toUrl, CreateDate reads createdDate
        /// and Message reads msgAsXml.
        /// </summary>
        public string To { get { return toUrl; } }
        public string MethodName { get { return methodName; } }
        public DateTime CreateDate { get { return createdDate; } }
        public bool IsFault { get { return _isFault; } }
        public string MessageID { get { return msgId; } }
        public string Message { get { return msgAsXml; } }
        public bool IsRequest { get { return isRequest; } }
    }
}
