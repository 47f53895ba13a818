using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
    /// <summary>
    /// The process-wide exit list: begin and end pointers, stored encoded, and the capacity in
    /// entries. Same layout as the per-app-domain list.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* ahz;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* aid;

    [FixedAddressValueType]
    internal static ulong aia;

    /// <summary>
    /// Keeps the lock object in a new GCHandle stored at exitListHead.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void baa(object value)
    {
        exitListHead = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    [SecurityCritical]
    internal static object bab()
    {
        ValueType stored = GetStoredValue();
        return stored == null ? null : ((GCHandle)stored).Target;
    }

    [SecurityCritical]
    internal static unsafe void bac()
    {
        ValueType stored = GetStoredValue();
        if (stored != null)
        {
            ((GCHandle)stored).Free();
            exitListHead = null;
        }
    }

    [SecurityCritical]
    internal static unsafe void _app_exit_callback()
    {
        RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain);
    }

    [SecurityCritical]
    internal static unsafe void _exit_callback()
    {
        RunExitList(ref ahz, ref aid, ref aia);
    }

    /// <summary>
    /// Calls the list's functions from the last to the first, skipping empty entries, frees its
    /// block, leaves it empty, and closes the init scope that set it up.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void RunExitList(ref delegate*<void>* begin, ref delegate*<void>* end, ref ulong size)
    {
        if (begin == null)
        {
            return;
        }
        delegate*<void>* first = (delegate*<void>*)DecodePointer(begin);
        for (delegate*<void>* entry = (delegate*<void>*)DecodePointer(end) - 1; entry >= first; entry--)
        {
            delegate*<void> function = (delegate*<void>)DecodePointer(*entry);
            if (function != null)
            {
                function();
            }
        }
        Marshal.FreeHGlobal(new IntPtr(first));
        begin = null;
        end = null;
        size = 0ul;
        EndInitScope();
    }
}
