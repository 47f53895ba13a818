// The module's own native layouts: blocks sized by their names, handles whose first 8 bytes
// hold a GCHandle or an address, and the element and tag types of the range copies.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NativeLayouts
{
    /// <summary>
    /// Has no fields, so managed code sees only 8 opaque bytes; they are reached through pointers,
    /// and a by-value copy moves all 8 bytes.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock8Bytes01
    {
    }

    /// <summary>
    /// Same 8-byte opaque shape as the block above, but a distinct type, so a pointer to one does
    /// not convert to a pointer to the other without a cast.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock8Bytes02
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock8Bytes03
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock8Bytes06
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock8Bytes07
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock8Bytes15
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock8Bytes16
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock8Bytes17
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock8Bytes18
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock8Bytes19
    {
    }

    /// <summary>
    /// Twice the size of the 8-byte blocks: sizeof gives 16, and an array of them steps 16 bytes
    /// per element, so element 3 starts at byte 48.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock16Bytes01
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock16Bytes02
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock16Bytes03
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock16Bytes04
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock16Bytes05
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock16Bytes06
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock16Bytes07
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock16Bytes08
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock16Bytes09
    {
    }

    /// <summary>
    /// The 24-byte blocks follow the same pattern; with Size set and no fields, both sizeof and
    /// Marshal.SizeOf give 24.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct NativeBlock24Bytes02
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct NativeBlock24Bytes03
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct NativeBlock24Bytes04
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct NativeBlock24Bytes05
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct NativeBlock24Bytes06
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct NativeBlock24Bytes07
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct NativeBlock24Bytes08
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct NativeBlock24Bytes09
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct NativeBlock24Bytes10
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct NativeBlock24Bytes12
    {
    }

    /// <summary>
    /// Same 8-byte opaque shape as the numbered blocks; only its type, not its layout, sets it
    /// apart from the reference, link and other blocks that follow.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeIndexBlock
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeRefBlock
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeLinkBlock
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeHandleBlock
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeFrameBlock
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeRefStateBlock
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeNodeBlock
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeRangeBufferBlock
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBufferBlock
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeNodeBufferBlock
    {
    }

    /// <summary>
    /// Like the other handles below, exactly 8 bytes, the size of one pointer or one
    /// GCHandle.ToIntPtr value in a 64-bit process.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct ProgressHandle
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct ActionHandle
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct StreamHandle
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct ByteArrayHandle
    {
    }

    /// <summary>
    /// LanguageSupport is also 8 bytes, so this handle at its start fills it entirely; StartModule
    /// creates it before LoadModule and destroys it in a finally block, so it is released even when
    /// the load throws.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct ErrorHandle
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct Vec2f
    {
    }

    /// <summary>
    /// 12 bytes, not a multiple of 8, so an array of Vec3f steps 12 bytes per element and element 3
    /// starts at byte 36; it cannot be swapped for an 8- or 16-byte block.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct Vec3f
    {
    }

    /// <summary>
    /// Without a Size, an empty C# struct still takes one byte, so sizeof gives 1; it carries no
    /// data of its own.
    /// </summary>
    [NativeCppClass]
    internal struct NativeVec2fAllocator
    {
    }

    [NativeCppClass]
    internal struct NativeVec3fAllocator
    {
    }

    /// <summary>
    /// One byte with no data; its type alone tells it apart from _General_ptr_iterator_tag.
    /// </summary>
    [NativeCppClass]
    internal struct _Any_tag
    {
    }

    [NativeCppClass]
    internal struct _General_ptr_iterator_tag
    {
    }

    /// <summary>
    /// An optional double kept in storage that the kernel's safe_base wraps.
    /// </summary>
    [NativeCppClass]
    internal struct SafeDoubleOption
    {
        /// <summary>
        /// Base sits at offset 0, so a SafeDoubleOption pointer cast to safe_base* addresses the
        /// same bytes, which is what Module1.GetSafeBaseAddress takes; with no Size set, the struct
        /// is exactly as large as safe_base.
        /// </summary>
        internal safe_base Base;
    }
}
