// Stand-in for the geometry kernel's lifetime, per-thread state, type registry, attribute base
// class, restore progress and safe storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

public static unsafe partial class Kernel
{
    private static int _lastTypeId;

    /// <summary>The kernel's own type ids, given out first by its registry.</summary>
    public static readonly int EntityTypeId = RegisterType();
    public static readonly int AttribTypeId = RegisterType();

    /// <summary>Gives out a new type id, distinct from every one before.</summary>
    public static int RegisterType()
    {
        return Interlocked.Increment(ref _lastTypeId);
    }

    // ---- lifetime ----

    public static bool IsRunning { get; private set; }

    public static bool IsDefeaturingStarted { get; private set; }

    public static void Start()
    {
        IsRunning = true;
    }

    public static void StartDefeaturing()
    {
        IsDefeaturingStarted = true;
    }

    public static void Stop()
    {
        IsRunning = false;
    }

    /// <summary>Stops the data-exchange layer. The stand-in has no such layer to start, so nothing is held.</summary>
    public static void StopDataExchange()
    {
    }

    // ---- threads ----

    private static readonly HISTORY_STREAM* _defaultStream = (HISTORY_STREAM*)NativeMemory.AllocZeroed((nuint)sizeof(HISTORY_STREAM));

    [ThreadStatic]
    private static IntPtr _threadStream;

    /// <summary>The stream the kernel works with on this thread; null where it is not started here.</summary>
    public static HISTORY_STREAM* ThreadStream
    {
        get { return (HISTORY_STREAM*)_threadStream; }
    }

    public static HISTORY_STREAM* DefaultStream
    {
        get { return _defaultStream; }
    }

    public static void StartThread(HISTORY_STREAM* stream)
    {
        _threadStream = (IntPtr)(stream != null ? stream : _defaultStream);
    }

    public static void StopThread()
    {
        _threadStream = IntPtr.Zero;
    }

    // ---- restore progress, safe storage ----

    public static long RestoreTotal(restore_progress_data* data)
    {
        return data->Total;
    }

    public static long RestoreDone(restore_progress_data* data)
    {
        return data->Done;
    }

    public static void* SafeBaseAddress(safe_base* value)
    {
        return value->Storage;
    }

    // ---- attribute base class ----

    /// <summary>ATTRIB's type at levels 0 and 1, ENTITY's through level + 1 below 0, -1 above.</summary>
    public static int AttribType(ATTRIB* attrib, int level)
    {
        if (level < 0)
        {
            return level + 1 == 0 ? EntityTypeId : -1;
        }
        return level <= 1 ? AttribTypeId : -1;
    }

    /// <summary>Puts the entities the attribute refers to, its owner and the next one, into the array.</summary>
    public static void ScanAttrib(ATTRIB* attrib, ENTITY** entities, SCAN_TYPE reason)
    {
        entities[0] = attrib->Owner;
        entities[1] = (ENTITY*)attrib->Next;
    }

    public static void ScanAttribList(ATTRIB* attrib, ENTITY_LIST* list, SCAN_TYPE reason, int skip)
    {
        List<IntPtr> items = ((EntList)Data(list)).Items;
        foreach (IntPtr p in new[] { (IntPtr)attrib->Owner, (IntPtr)attrib->Next })
        {
            if (p != IntPtr.Zero && !items.Contains(p))
            {
                items.Add(p);
            }
        }
    }

    public static void CopyAttrib(ATTRIB* attrib, ATTRIB* source)
    {
        *attrib = *source;
    }

    /// <summary>Copies the source's fields, mapping its owner and next attribute through the map.</summary>
    public static void CopyAttribWithMap(ATTRIB* attrib, ENTITY_LIST* list, ATTRIB* source, pointer_map* map, int skip, SCAN_TYPE reason)
    {
        Dictionary<IntPtr, IntPtr> pointers = map == null ? new Dictionary<IntPtr, IntPtr>() : (Dictionary<IntPtr, IntPtr>)Data(map);
        attrib->Owner = (ENTITY*)pointers.GetValueOrDefault((IntPtr)source->Owner, (IntPtr)source->Owner);
        attrib->Next = (ATTRIB*)pointers.GetValueOrDefault((IntPtr)source->Next, (IntPtr)source->Next);
        attrib->Flags = source->Flags;
    }

    /// <summary>Detaches the attribute from its owner and chain.</summary>
    public static void ReleaseAttrib(ATTRIB* attrib)
    {
        *attrib = default;
    }

    public static void InitAttrib(ATTRIB* attrib)
    {
        *attrib = default;
    }

    public static int AttribFlags(ATTRIB* attrib)
    {
        return attrib->Flags;
    }

    public static void WriteAttrib(ATTRIB* attrib, _iobuf* file)
    {
        ((TextWriter)Data(file)).WriteLine("attrib flags " + attrib->Flags);
    }
}

/// <summary>Stand-in for the C runtime's exit step.</summary>
public static class CRuntime
{
    public static void _cexit()
    {
        Console.Out.Flush();
        Console.Error.Flush();
    }
}
