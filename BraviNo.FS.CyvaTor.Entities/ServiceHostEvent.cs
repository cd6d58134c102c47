/*
 * Shares one named, system-wide auto-reset event through the static holder SharedHandles. Its
 * static constructor creates OpenEvent and a single ServiceHostEventHandle. The instance property
 * and every Handle return those same objects, while TryOpenExisting looks the event up by its name
 * instead.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using Bootstrap;

namespace BraviNo.FS.CyvaTor.Entities
{
    public interface IServiceHostEventHandle
    {
        EventWaitHandle Handle { get; }
        bool TryOpenExisting(ref EventWaitHandle h);
    }

    public static class ServiceHostEventHandleOps
    {
        #region Public Properties

        /// <summary>
        /// The first access runs the SharedHandles static constructor, so reading this property
        /// creates or opens the named event.
        /// </summary>
        public static IServiceHostEventHandle instance { get { return SharedHandles.EventHandleProvider; } }

        #endregion

        #region Internal Properties

        internal static EventWaitHandle SharedWaitHandle { get { return SharedHandles.OpenEvent; } }

        #endregion

        #region Nested Types

        [Serializable()]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        internal sealed class ServiceHostEventHandle : IServiceHostEventHandle
        {
            #region Constructors

            public ServiceHostEventHandle()
            {
            }

            #endregion

            public EventWaitHandle Handle
            {
                get { return ServiceHostEventHandleOps.SharedWaitHandle; }
            }

            public bool TryOpenExisting(ref EventWaitHandle h)
            {
                try
                {
                    // Uses the same name as the event created in SharedHandles. Any failure, such
                    // as no event of that name existing, returns false and leaves h unchanged.
                    h = EventWaitHandle.OpenExisting("CyvaTor.ServiceHostEvent.Open.{4D11C9B3-C227-40B5-B2F2-4A6C89CC50F8}");
                    return true; 
                }
                catch (Exception)
                {
                    return false; 
                }               
            }
        }

        #endregion
    }
}

namespace Bootstrap
{
    internal static class SharedHandles
    {
        #region Read-only Fields

        internal static readonly BraviNo.FS.CyvaTor.Entities.IServiceHostEventHandle EventHandleProvider;

        internal static readonly EventWaitHandle OpenEvent;

        #endregion

        #region Static Constructors

        static SharedHandles()
        {
            // The event starts unsignaled and auto-resets, so each Set releases one waiting
            // thread. If an event with this name already exists, it is opened instead and the
            // initial state is ignored.
            OpenEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "CyvaTor.ServiceHostEvent.Open.{4D11C9B3-C227-40B5-B2F2-4A6C89CC50F8}");
            EventHandleProvider = new BraviNo.FS.CyvaTor.Entities.ServiceHostEventHandleOps.ServiceHostEventHandle();
        }

        #endregion
    }
}
