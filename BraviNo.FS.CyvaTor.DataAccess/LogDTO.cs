/*
 * Holds one log entry as a read-only record. The constructor takes all seven values in field order
 * and stores them unchanged, with no checks or defaults, and each public property returns its
 * field.
 */
namespace BraviNo.FS.CyvaTor.DataAccess {
    using System;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;

    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class LogDTO {
        /// <summary>
        /// The fields are internal, so code in this assembly can read them directly, while outside
        /// it only the getters are public.
        /// </summary>
        internal int id;
        internal string procName;
        internal int procId;
        internal global::BraviNo.FS.CyvaTor.Entities.LogLevel logLevel;
        internal string msg;
        internal global::System.DateTime createdDate;
        internal string domainName;

        /// <summary>
        /// Null strings are kept as null, and the matching getters then return null.
        /// </summary>
        public LogDTO(int id, string procName, int procId, global::BraviNo.FS.CyvaTor.Entities.LogLevel logLevel, string msg, global::System.DateTime createdDate, string domainName) {
            this.id = id;
            this.procName = procName;
            this.procId = procId;
            this.logLevel = logLevel;
            this.msg = msg;
            this.createdDate = createdDate;
            this.domainName = domainName;
        }
        public int ID { get { return this.id; } }
        public string ProcessName { get { return this.procName; } }
        public int ProcessID { get { return this.procId; } }
        public global::BraviNo.FS.CyvaTor.Entities.LogLevel LogLevel { get { return this.logLevel; } }
        public string Message { get { return this.msg; } }
        public global::System.DateTime CreatedDate { get { return this.createdDate; } }
        public string DomainName { get { return this.domainName; } }
    }
}
