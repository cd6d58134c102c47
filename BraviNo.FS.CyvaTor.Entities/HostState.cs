using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace BraviNo.FS.CyvaTor.Entities
{
    /// <summary>
    /// DataContract that defines all the possible states of a hosted service.
    /// </summary>
    [DataContract]
    [Serializable]
    public enum HostState
    {
        /// <summary>
        /// Initial state of the ServiceHost.
        /// </summary>
        [EnumMember]
        Opening = 0x1,
        /// <summary>
        /// The hosted service is open and ready to process messages.
        /// </summary>
        [EnumMember]
        Opened = 0x2,
        /// <summary>
        /// The hosted service is in the process of closing.
        /// </summary>
        [EnumMember]
        Closing = 0x3,
        /// <summary>
        /// The hosted service is closed. No message processing should occur in this state.
        /// </summary>
        [EnumMember]
        Closed = 0x4,
        /// <summary>
        /// The hosted service is in the process of aborting.
        /// </summary>
        [EnumMember]
        Aborting = 0x5,
        /// <summary>
        /// The hosted service is closed due to an abort.
        /// </summary>
        [EnumMember]
        Aborted = 0x6,
        /// <summary>
        /// The hosted service failed leaving it in a faulted state. It cannot process messages and is no longer in existance.
        /// </summary>
        [EnumMember]
        Faulted = 0x7,
         /// <summary>
        /// The hosted service failed to host.
        /// </summary>
        [EnumMember]
        FailedToHost = 0x8,
        [EnumMember]
        Open = 0x9,
        [EnumMember]
        Invalid = 0xA,
        [EnumMember]
        Hosting = 0xB,
        [EnumMember]
        Deleted = 0xE,
        [EnumMember]
        Stopped = 0xF,
        [EnumMember]
        Running = 0x10,
    }
}
