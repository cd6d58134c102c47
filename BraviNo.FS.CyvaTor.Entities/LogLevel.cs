/*
 * Serializable log severity levels, ranked by value from Debug at 1 through Info and Warning to
 * Error at 4.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace BraviNo.FS.CyvaTor.Entities
{
    [DataContract]
    [Serializable]
    public enum LogLevel
    {
        [EnumMember]
        Info = 2,
        [EnumMember]
        Debug = 1,
        [EnumMember]
        Warning = 3,
        [EnumMember]
        Error = 4,
    }
}
