/*
 * Frees the storage that the module's native blocks own, copies runs of 2D and 3D float vectors,
 * facets entities through the kernel, and wraps kernel entities as the host's geometry objects.
 * Every Release method passes its block to ReleaseOwnedStorage, which frees the address held in
 * the block's first 8 bytes and then zeroes the block. aws reads an entity's kind from the kernel
 * and hands the entity to the matching Create method. Each Create method gives the host object's
 * constructor the entity's address and the graphic component.
 */
using System;
using System.Runtime.InteropServices;
using ABB.Robotics.RobotStudio.Stations;
using NativeLayouts;
using RobotStudio.API.Internal;

/// <summary>
/// The module's native helpers: the storage its blocks own, range copies, faceting, and the
/// wrappers that give the host's object for a kernel entity.
/// </summary>
internal partial class Module1 {
    /// <summary>
    /// Frees the storage whose address is in the block's first 8 bytes, then zeroes the block.
    /// </summary>
    internal unsafe static void ReleaseOwnedStorage<T>(T* self) where T : unmanaged {
        // The address is read out of the block before the block is zeroed. Zeroing first would
        // leave only a null pointer to free and lose the storage. Zeroing afterwards keeps the
        // freed address out of the block.
        NativeMemory.Free(*(void**)(self));
        *self = default;
    }

    /// <summary>
    /// The ten Release methods differ only in the block type they take. Each one needs the block's
    /// first 8 bytes to hold an address that NativeMemory allocated.
    /// </summary>
    internal unsafe static void ReleaseStateA(NativeBlock24Bytes08* self) {
        ReleaseOwnedStorage(self);
    }

    internal unsafe static void ReleaseStateB(NativeBlock24Bytes06* self) {
        ReleaseOwnedStorage(self);
    }

    internal unsafe static void ReleaseNodeRef(NativeBlock24Bytes03* self) {
        ReleaseOwnedStorage(self);
    }

    internal unsafe static void ReleaseIterBase(NativeBlock24Bytes12* self) {
        ReleaseOwnedStorage(self);
    }

    internal unsafe static void ReleaseRange(NativeBlock24Bytes02* self) {
        ReleaseOwnedStorage(self);
    }

    internal unsafe static void ReleaseHolder(NativeBlock24Bytes09* self) {
        ReleaseOwnedStorage(self);
    }

    internal unsafe static void ReleaseRefHolder(NativeBlock24Bytes10* self) {
        ReleaseOwnedStorage(self);
    }

    internal unsafe static void ReleaseNodeState(NativeBlock24Bytes04* self) {
        ReleaseOwnedStorage(self);
    }

    internal unsafe static void ReleaseBlockState(NativeBlock24Bytes05* self) {
        ReleaseOwnedStorage(self);
    }

    internal unsafe static void ReleaseEdgeState(NativeBlock24Bytes07* self) {
        ReleaseOwnedStorage(self);
    }

    /// <summary>
    /// Frees count elements of elementSize bytes that were allocated together at address.
    /// </summary>
    internal unsafe static void DeallocateBlock(long address, ulong count, ulong elementSize) {
        // Only the address is used. The whole allocation is freed in one call, whatever count and
        // elementSize say, so address must be the start of a block from NativeMemory allocation.
        NativeMemory.Free((void*)address);
    }

    internal unsafe static Vec2f* UninitializedCopyVec2(Vec2f* first, Vec2f* last, Vec2f* dest, NativeVec2fAllocator* al, _General_ptr_iterator_tag passFn, _Any_tag ignored) {
        // Copies one element per step until first reaches last, so last must be reachable from
        // first by increments. The allocator and both tag arguments take no part in the copy.
        for (; first != last; first++, dest++) {
            *dest = *first;
        }
        // The result is one past the last element written. Copying three vectors into dest returns
        // dest + 3, where a following copy can continue.
        return dest;
    }

    internal unsafe static Vec3f* UninitializedCopyVec3(Vec3f* first, Vec3f* last, Vec3f* dest, NativeVec3fAllocator* al, _General_ptr_iterator_tag passFn, _Any_tag ignored) {
        // Walks the range the same way as the 2D copy, one Vec3f per step, and returns dest
        // advanced by the number of elements copied.
        for (; first != last; first++, dest++) {
            *dest = *first;
        }
        return dest;
    }

    internal unsafe static void FacetEntity(CBodyFaceter* self, ENTITY* entity) {
        // self is never read, so the result depends on the entity alone.
        Kernel.Facet(entity);
    }

    /// <summary>
    /// The Create methods make no kind check of their own. The caller must pick the one that
    /// matches the entity, as aws does by the entity's kind.
    /// </summary>
    internal unsafe static Vertex CreateVertex(ENTITY* e, GraphicComponent gc) {
        return new Vertex(new IntPtr(e), gc);
    }

    internal unsafe static Edge CreateEdge(ENTITY* e, GraphicComponent gc) {
        return new Edge(new IntPtr(e), gc);
    }

    internal unsafe static Coedge CreateCoedge(ENTITY* e, GraphicComponent gc) {
        return new Coedge(new IntPtr(e), gc);
    }

    internal unsafe static Face CreateFace(ENTITY* e, GraphicComponent gc) {
        return new Face(new IntPtr(e), gc);
    }

    internal unsafe static Loop CreateLoop(ENTITY* e, GraphicComponent gc) {
        return new Loop(new IntPtr(e), gc);
    }

    internal unsafe static Shell CreateShell(ENTITY* e, GraphicComponent gc) {
        return new Shell(new IntPtr(e), gc);
    }

    internal unsafe static Wire CreateWire(ENTITY* e, GraphicComponent gc) {
        return new Wire(new IntPtr(e), gc);
    }

    internal unsafe static Body CreateBody(ENTITY* e, GraphicComponent gc) {
        return new Body(new IntPtr(e), gc);
    }

    /// <summary>
    /// Wraps any entity as the host's object of its kind. A null entity, or one of a kind the host
    /// has no object for (a lump), gives null.
    /// </summary>
    internal unsafe static IGeometryObject aws(ENTITY* e, GraphicComponent gc) {
        IGeometryObject result;
        if (e == null) {
            result = null;
        } else {
            // The kind is asked for only after the null check, so a null entity never reaches the
            // kernel. For example, an entity whose kind is Edge goes to CreateEdge and comes back
            // as the host's Edge, bound to gc.
            switch (Kernel.KindOf(e)) {
                case EntityKind.Body: result = CreateBody(e, gc); break;
                case EntityKind.Shell: result = CreateShell(e, gc); break;
                case EntityKind.Face: result = CreateFace(e, gc); break;
                case EntityKind.Loop: result = CreateLoop(e, gc); break;
                case EntityKind.Coedge: result = CreateCoedge(e, gc); break;
                case EntityKind.Edge: result = CreateEdge(e, gc); break;
                case EntityKind.Vertex: result = CreateVertex(e, gc); break;
                case EntityKind.Wire: result = CreateWire(e, gc); break;
                default: result = null; break;
            }
        }
        return result;
    }
}
