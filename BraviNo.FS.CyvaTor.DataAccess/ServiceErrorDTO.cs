/*
 * Holds one service error record as a serializable value. The constructor sets each property once,
 * from its eight arguments, which come in the same order as the properties are declared.
 */
using System;

namespace BraviNo.FS.CyvaTor.DataAccess
{
    /// <summary>
    /// Carries one ServiceError row. Setters are private, so values are fixed after construction.
    /// </summary>
    [Serializable]
    public class ServiceErrorDTO
    {
        /// <summary>
        /// No argument is checked. Null strings, a zero or negative id and any DateTime are stored
        /// exactly as passed, so callers must supply values that are already valid.
        /// </summary>
        public ServiceErrorDTO(int id, int hostProcId, string methodName, bool isWcfMethod, string excType, string error, string fullError, DateTime createdDate)
        {
            this.id = id;
            this.hostProcId = hostProcId;
            this.methodName = methodName;
            this.isWcfMethod = isWcfMethod;
            this.excType = excType;
            this.error = error;
            this.fullError = fullError;
            this.createdDate = createdDate;
        }

        public int id { get; private set; }

        public int hostProcId { get; private set; }

        public string methodName { get; private set; }

        public bool isWcfMethod { get; private set; }

        public string excType { get; private set; }

        public string error { get; private set; }

        public string fullError { get; private set; }

        public DateTime createdDate { get; private set; }
    }
}
