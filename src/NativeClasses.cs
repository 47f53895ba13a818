// The module's own native classes: the attributes it adds to the kernel's entities, and its faceter.
using System.Runtime.InteropServices;

/// <summary>
/// The module's attribute, two levels below the kernel's ATTRIB, which it starts with.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 80)]
internal struct ATTRIB_ADESK
{
    internal ATTRIB Base;
}

[StructLayout(LayoutKind.Sequential, Size = 88)]
internal struct ATTRIB_COLOR_ADESK
{
    internal ATTRIB_ADESK Base;
}

[StructLayout(LayoutKind.Sequential, Size = 88)]
internal struct ATTRIB_TRUECOLOR_ADESK
{
    internal ATTRIB_ADESK Base;
}

/// <summary>
/// Facets bodies through the kernel; it keeps no state of its own.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CBodyFaceter
{
}

/// <summary>
/// Where the native start-up of the image stands.
/// </summary>
internal enum __scrt_native_startup_state
{
    uninitialized,
    initializing,
    initialized
}
