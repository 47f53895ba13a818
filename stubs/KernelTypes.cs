// Stand-in for the geometry kernel's types. Each is an unmanaged struct in native memory; an
// entity, list or graph block holds a GCHandle to the stand-in's managed data for it.
using System;

public struct ENTITY { internal IntPtr Data; }
public struct BODY { internal IntPtr Data; }
public struct FACE { internal IntPtr Data; }
public struct EDGE { internal IntPtr Data; }
public struct COEDGE { internal IntPtr Data; }
public struct VERTEX { internal IntPtr Data; }
public struct WIRE { internal IntPtr Data; }
public struct ENTITY_LIST { internal IntPtr Data; }
public struct generic_graph { internal IntPtr Data; }
public struct gvertex { internal IntPtr Data; }
public struct pointer_map { internal IntPtr Data; }

/// <summary>A C stream; Data holds a GCHandle to the TextWriter that it writes to.</summary>
public struct _iobuf { internal IntPtr Data; }

public struct HISTORY_STREAM { internal long Id; }

public struct restore_progress_data
{
    internal long Total;
    internal long Done;
}

public unsafe struct safe_base { internal void* Storage; }

/// <summary>The base of every attribute: the entity that owns it, the next attribute, flags.</summary>
public unsafe struct ATTRIB
{
    internal ENTITY* Owner;
    internal ATTRIB* Next;
    internal int Flags;
}

public enum SCAN_TYPE
{
    SCAN_COPY,
    SCAN_DELETE
}

public enum EntityKind
{
    Body,
    Lump,
    Shell,
    Face,
    Loop,
    Coedge,
    Edge,
    Vertex,
    Wire
}

public enum BoolType
{
    Union,
    Intersection,
    Subtraction
}
