/*
 * Implements the COM IOleMessageFilter so that automation calls into a busy Visual Studio,
 * rejected with retry-later, are retried by COM instead of raising errors. Register installs a
 * filter for the calling thread and discards the previous one. Revoke installs null, leaving the
 * thread with no custom filter.
 */
using System;
using System.Runtime.InteropServices;

namespace RapidTest.AcceptanceTests
{
    public class MessageFilter : IOleMessageFilter
    {
        [DllImport("Ole32.dll")]
        private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);
        public static void Register()
        {
            IOleMessageFilter newFilter = new MessageFilter();
            IOleMessageFilter oldFilter = null;
            CoRegisterMessageFilter(newFilter, out oldFilter);
        }


        public static void Revoke()
        {
            IOleMessageFilter oldMessageFilter = null;
            CoRegisterMessageFilter(null, out oldMessageFilter);
        }


        int IOleMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)
        {
            // Incoming calls are always reported as handled.
            return (int)SERVERCALL.SERVERCALL_ISHANDLED;

        }

        // Thread call was rejected, so try again.
        int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            // Only retry-later rejections are retried. Any other reject type returns -1, so the
            // call fails.
            if (dwRejectType == (int)SERVERCALL.SERVERCALL_RETRYLATER)
            {
                // Retry the thread call immediately if return >=0 & 
                // <100.
                return 99;
            }

            // Too busy; cancel call.
            return -1;
        }

        int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
        {
            return (int)PENDINGMSG.PENDINGMSG_WAITDEFPROCESS;
        }


        enum SERVERCALL
        {
            SERVERCALL_ISHANDLED = 0,
            SERVERCALL_REJECTED = 1,
            SERVERCALL_RETRYLATER = 2
        }

        enum PENDINGMSG
        {
            PENDINGMSG_CANCELCALL = 0,
            PENDINGMSG_WAITNOPROCESS = 1,
            PENDINGMSG_WAITDEFPROCESS = 2
        }
    }

    [ComImport, Guid("00000016-0000-0000-C000-000000000046"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IOleMessageFilter
    {
        /// <summary>
        /// PreserveSig makes each method return its int directly rather than having it mapped to an
        /// HRESULT exception.
        /// </summary>
        [PreserveSig]
        int HandleInComingCall(int dwCallType,  IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);

        [PreserveSig]
        int RetryRejectedCall(IntPtr hTaskCallee,  int dwTickCount, int dwRejectType);

        [PreserveSig]
        int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
    }
}
