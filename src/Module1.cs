/*
 * Bridges a native geometry kernel and the managed RobotStudio object model, holding many small
 * unsafe static helpers that treat native structs as raw memory. The attribute helpers answer type
 * queries by walking up a fixed derivation chain, and forward scanning, copying, writing and
 * release to the base attribute routines. Entity-list helpers walk a native ENTITY_LIST once and
 * wrap each entity in a managed Edge, Vertex, Face, Shell, Wire, Loop or Coedge. Several families
 * store a GCHandle in the first 8 bytes of a native block so native code can carry a managed
 * object; Alloc must run before Get or Set, and Free must run last. The remaining methods drive
 * module load and unload through shared static flags and a reference count, recording an error
 * message at each step so a failure can report the step that was running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using CrtImplementationDetails;
using NativeLayouts;
using RobotStudio.API.Internal;
using RobotStudio.Services.Geometry;

internal partial class Module1 {
    /// <summary>
    /// Answers a type query at a given depth in the attribute chain. Level 0 and level 2 give
    /// ATTRIB_ADESK_TYPE, level 1 defers to the base, levels above 2 give -1, and negative levels
    /// climb one step toward the base per call.
    /// </summary>
    internal unsafe static int GetAttribType(ATTRIB_ADESK* self, int level) {
        int result;

        if (level == 0) {
            result = ATTRIB_ADESK_TYPE;
            return result;
        } else {
            if (level < 0) {
                // Negative levels count upward from this attribute, so -1 becomes base level 0:
                // the base's own type.
                result = GetBaseAttribType(((ATTRIB*)(self)), level + 1);
                return result;
            } else {
                // Positive levels index from the root of the chain, and this attribute sits at
                // depth 2, so deeper levels cannot exist here.
                if (level > 2) {
                    result = -1;
                    return result;
                } else {
                    // Level 1 is a base level and goes to GetBaseAttribType unchanged, while level
                    // 2 names this attribute itself.
                    if (level == 2) {
                        result = ATTRIB_ADESK_TYPE;
                    } else {
                        result = GetBaseAttribType(((ATTRIB*)(self)), level);
                    }
                    return result;
                }
            }
        }
    }

    /// <summary>
    /// Returns a fixed constant rather than measuring any layout shown here.
    /// </summary>
    internal unsafe static uint GetAttribSize(ATTRIB_ADESK* self) {
        uint result;
        result = 80u;
        return result;
    }

    /// <summary>
    /// ScanEntities and ScanEntityArray make the same base call, so a change to one should be
    /// mirrored in the other.
    /// </summary>
    internal unsafe static void ScanEntities(ATTRIB_ADESK* self, ENTITY* *entities, SCAN_TYPE reason) {
        ScanBaseEntities(((ATTRIB*)(self)), entities, reason);
    }

    internal unsafe static void CopyAttrib(ATTRIB_ADESK* self, ATTRIB_ADESK* source) {
        CopyBaseAttrib(((ATTRIB*)(self)), ((ATTRIB*)(source)));
    }

    internal unsafe static void ReleaseAttrib(ATTRIB_ADESK* self) {
        ReleaseBaseAttrib(((ATTRIB*)(self)));
    }

    internal unsafe static void WriteAttrib(ATTRIB_ADESK* self, _iobuf* file) {
        WriteBaseAttrib(((ATTRIB*)(self)), file);
    }

    internal unsafe static void InitAttrib(ATTRIB_ADESK* self) {
        InitBaseAttrib(((ATTRIB*)(self)));
    }

    internal unsafe static int GetAttribFlags(ATTRIB_ADESK* self) {
        int result;
        result = GetBaseAttribFlags(((ATTRIB*)(self)));
        return result;
    }

    internal unsafe static void CopyAttribWithMap(ATTRIB_ADESK* self, ENTITY_LIST* list, ATTRIB_ADESK* copy, pointer_map* pm, int dpcpy_skip, SCAN_TYPE reason) {
        CopyBaseAttribWithMap(((ATTRIB*)(self)), list, ((ATTRIB*)(copy)), pm, dpcpy_skip, reason);
    }

    internal unsafe static void ScanEntityList(ATTRIB_ADESK* self, ENTITY_LIST* list, SCAN_TYPE reason, int dpcpy_skip) {
        ScanBaseEntityList(((ATTRIB*)(self)), list, reason, dpcpy_skip);
    }

    internal unsafe static void ScanEntityArray(ATTRIB_ADESK* self, ENTITY* *entities, SCAN_TYPE reason) {
        ScanBaseEntities(((ATTRIB*)(self)), entities, reason);
    }

    /// <summary>
    /// Adds one more step to the chain in GetAttribType. Level 3 is this color attribute, and
    /// levels 1 and 2 go through GetAttribType. For example, level 2 returns ATTRIB_ADESK_TYPE and
    /// level 1 reaches GetBaseAttribType. Level -1 calls GetAttribType(0), which returns
    /// ATTRIB_ADESK_TYPE, and level -2 calls GetAttribType(-1), which ends at GetBaseAttribType(0).
    /// </summary>
    internal unsafe static int GetColorAttribType(ATTRIB_COLOR_ADESK* self, int level) {
        int result;
        if (level == 0) {
            result = ATTRIB_COLOR_ADESK_TYPE;
            return result;
        } else {
            if (level < 0) {
                // Levels are adjusted by one before delegating, so -1 here means the direct
                // parent's own type.
                result = GetAttribType(((ATTRIB_ADESK*)(self)), level + 1);
                return result;
            } else {
                // Depth 3 is the deepest level this type knows about, so any higher level gives
                // -1.
                if (level > 3) {
                    result = -1;
                    return result;
                } else {
                    if (level == 3) {
                        result = ATTRIB_COLOR_ADESK_TYPE;
                    } else {
                        result = GetAttribType(((ATTRIB_ADESK*)(self)), level);
                    }
                    return result;
                }
            }
        }
    }

    /// <summary>
    /// Fixed value, larger than the 80 that GetAttribSize reports for the parent.
    /// </summary>
    internal unsafe static uint GetColorAttribSize(ATTRIB_COLOR_ADESK* self) {
        uint result;
        result = 88u;
        return result;
    }

    /// <summary>
    /// Goes through the parent helpers instead of calling the base directly, so any behaviour added
    /// at the parent level also applies here.
    /// </summary>
    internal unsafe static void ScanColorEntities(ATTRIB_COLOR_ADESK* self, ENTITY* *entities, SCAN_TYPE reason) {
        ScanEntityArray(((ATTRIB_ADESK*)(self)), entities, reason);
    }

    internal unsafe static void ReleaseColorAttrib(ATTRIB_COLOR_ADESK* self) {
        ReleaseAttrib(((ATTRIB_ADESK*)(self)));
    }

    internal unsafe static void WriteColorAttrib(ATTRIB_COLOR_ADESK* self, _iobuf* file) {
        WriteAttrib(((ATTRIB_ADESK*)(self)), file);
    }

    /// <summary>
    /// Returns 0 directly instead of asking the parent or base for flags.
    /// </summary>
    internal unsafe static int GetColorAttribFlags(ATTRIB_COLOR_ADESK* self) {
        int result;
        result = 0;
        return result;
    }

    internal unsafe static void ScanColorEntityList(ATTRIB_COLOR_ADESK* self, ENTITY_LIST* list, SCAN_TYPE reason, int dpcpy_skip) {
        ScanEntityList(((ATTRIB_ADESK*)(self)), list, reason, dpcpy_skip);
    }

    /// <summary>
    /// Mirrors GetColorAttribType with ATTRIB_TRUECOLOR_ADESK_TYPE at level 3. Levels 1 and 2 and
    /// all negative levels follow the same delegation to GetAttribType.
    /// </summary>
    internal unsafe static int GetTrueColorAttribType(ATTRIB_TRUECOLOR_ADESK* self, int level) {
        int result;
        if (level == 0) {
            result = ATTRIB_TRUECOLOR_ADESK_TYPE;
            return result;
        } else {
            if (level < 0) {
                result = GetAttribType(((ATTRIB_ADESK*)(self)), level + 1);
                return result;
            } else {
                if (level > 3) {
                    result = -1;
                    return result;
                } else {
                    if (level == 3) {
                        result = ATTRIB_TRUECOLOR_ADESK_TYPE;
                    } else {
                        result = GetAttribType(((ATTRIB_ADESK*)(self)), level);
                    }
                    return result;
                }
            }
        }
    }

    internal unsafe static uint GetTrueColorAttribSize(ATTRIB_TRUECOLOR_ADESK* self) {
        uint result;
        result = 88u;
        return result;
    }

    internal unsafe static void ScanTrueColorEntities(ATTRIB_TRUECOLOR_ADESK* self, ENTITY* *entities, SCAN_TYPE reason) {
        ScanEntityArray(((ATTRIB_ADESK*)(self)), entities, reason);
    }

    internal unsafe static void ReleaseTrueColorAttrib(ATTRIB_TRUECOLOR_ADESK* self) {
        ReleaseAttrib(((ATTRIB_ADESK*)(self)));
    }

    internal unsafe static void WriteTrueColorAttrib(ATTRIB_TRUECOLOR_ADESK* self, _iobuf* file) {
        WriteAttrib(((ATTRIB_ADESK*)(self)), file);
    }

    /// <summary>
    /// Like the color variant, gives 0 without consulting GetAttribFlags.
    /// </summary>
    internal unsafe static int GetTrueColorAttribFlags(ATTRIB_TRUECOLOR_ADESK* self) {
        int result;
        result = 0;
        return result;
    }

    internal unsafe static void ScanTrueColorEntityList(ATTRIB_TRUECOLOR_ADESK* self, ENTITY_LIST* list, SCAN_TYPE reason, int dpcpy_skip) {
        ScanEntityList(((ATTRIB_ADESK*)(self)), list, reason, dpcpy_skip);
    }

    /// <summary>
    /// Copies only the first 8 bytes of self into target and returns target so calls can be
    /// chained. The other CopyXTo helpers below follow the same pattern with different block types.
    /// </summary>
    internal unsafe static NativeBlock8Bytes15* CopyStateTo(NativeBlock24Bytes08* self, NativeBlock8Bytes15* target) {
        NativeBlock8Bytes15* result;
        (*(long*)(target)) = (*(long*)(self));
        result = target;
        return result;
    }

    /// <summary>
    /// Each DestroyX method hands the block to its matching ReleaseX routine without touching it
    /// first.
    /// </summary>
    internal unsafe static void DestroyStateA(NativeBlock24Bytes08* self) {
        ReleaseStateA(self);
    }

    internal unsafe static void DestroyStateB(NativeBlock24Bytes06* self) {
        ReleaseStateB(self);
    }

    internal unsafe static NativeIndexBlock* CopyIndexTo(NativeBlock16Bytes07* self, NativeIndexBlock* target) {
        NativeIndexBlock* result;
        (*(long*)(target)) = (*(long*)(self));
        result = target;
        return result;
    }

    internal unsafe static NativeRefBlock* CopyRefTo(NativeBlock16Bytes09* self, NativeRefBlock* target) {
        NativeRefBlock* result;
        (*(long*)(target)) = (*(long*)(self));
        result = target;
        return result;
    }

    internal unsafe static void DestroyNodeRef(NativeBlock24Bytes03* self) {
        ReleaseNodeRef(self);
    }

    internal unsafe static void DestroyIterBase(NativeBlock24Bytes12* self) {
        ReleaseIterBase(self);
    }

    internal unsafe static void DestroyRange(NativeBlock24Bytes02* self) {
        ReleaseRange(self);
    }

    /// <summary>
    /// Passes the pointer stored in the first 8 bytes to DeallocateBlock with a count of 1 and a
    /// fixed element size. The other ResetX helpers differ only in the size passed.
    /// </summary>
    internal unsafe static void ResetRangeBuffer(NativeRangeBufferBlock* self) {
        DeallocateBlock((*(long*)(self)), 1ul, 24ul);
    }

    internal unsafe static void ResetBuffer(NativeBufferBlock* self) {
        DeallocateBlock((*(long*)(self)), 1ul, 24ul);
    }

    internal unsafe static void @delete(void* pointer, void* placement) {
    }

    /// <summary>
    /// Reads a double from the address that GetSafeBaseAddress returns for the safe_base view of
    /// this option, so that address must point at a valid double.
    /// </summary>
    internal unsafe static double GetDoubleValue(SafeDoubleOption* self) {
        double result;
        result = *((double*)(GetSafeBaseAddress(((safe_base*)(self)))));
        return result;
    }

    internal unsafe static void FacetBody(CBodyFaceter* self, ENTITY* faceted_entity, ENTITY* refinement_control_entity, ENTITY* output_format_entity) {
        FacetEntity(self, faceted_entity);
    }

    internal unsafe static void SetFacetParams(CBodyFaceter* self, int ipoly, int npolynode, int ishare) {
    }

    /// <summary>
    /// CanFacetPoly, CanFacetEdges and CanFacetFaces each return 1 whatever the faceter's state.
    /// </summary>
    internal unsafe static int CanFacetPoly(CBodyFaceter* self) {
        int result;
        result = 1;
        return result;
    }

    internal unsafe static int CanFacetEdges(CBodyFaceter* self) {
        int result;
        result = 1;
        return result;
    }

    internal unsafe static int CanFacetFaces(CBodyFaceter* self) {
        int result;
        result = 1;
        return result;
    }

    internal unsafe static NativeBlock8Bytes06* CopyHandleTo(NativeHandleBlock* self, NativeBlock8Bytes06* target) {
        NativeBlock8Bytes06* result;
        (*(long*)(target)) = (*(long*)(self));
        result = target;
        return result;
    }

    [SecuritySafeCritical]
    internal unsafe static IProgressCallback GetProgressCallback(ProgressHandle* self) {
        IProgressCallback result;
        IntPtr v = new IntPtr((*(long*)(self)));
        GCHandle gcHandle = GCHandle.FromIntPtr(v);
        result = (IProgressCallback)gcHandle.Target;
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static ProgressHandle* SetProgressCallback(ProgressHandle* self, IProgressCallback value) {
        IntPtr v = new IntPtr((*(long*)(self)));
        GCHandle gcHandle = GCHandle.FromIntPtr(v);
        gcHandle.Target = value;
        ProgressHandle* result = self;
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeProgressCallback(ProgressHandle* self) {
        IntPtr v = new IntPtr((*(long*)(self)));
        GCHandle gcHandle = GCHandle.FromIntPtr(v);
        gcHandle.Free();
        (*(long*)(self)) = 0L;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static ProgressHandle* AllocProgressCallback(ProgressHandle* self) {
        IntPtr v = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        ProgressHandle* result = self;
        (*(long*)(self)) = (long)v.ToPointer();
        return result;
    }

    internal unsafe static void DestroyHolder(NativeBlock24Bytes09* self) {
        ReleaseHolder(self);
    }

    internal unsafe static NativeBlock8Bytes17* CopyHolderTo(NativeBlock24Bytes10* self, NativeBlock8Bytes17* target) {
        NativeBlock8Bytes17* result;
        (*(long*)(target)) = (*(long*)(self));
        result = target;
        return result;
    }

    internal unsafe static void DestroyRefHolder(NativeBlock24Bytes10* self) {
        ReleaseRefHolder(self);
    }

    /// <summary>
    /// Same as the other reset helpers, but passes a larger element size.
    /// </summary>
    internal unsafe static void ResetHolderBuffer(NativeBlock16Bytes02* self) {
        DeallocateBlock((*(long*)(self)), 1ul, 48ul);
    }

    internal unsafe static NativeBlock8Bytes18* CopyStrideTo(NativeBlock24Bytes12* self, NativeBlock8Bytes18* target) {
        NativeBlock8Bytes18* result;
        (*(long*)(target)) = (*(long*)(self));
        result = target;
        return result;
    }

    internal unsafe static NativeBlock8Bytes16* CopyOffsetTo(NativeBlock24Bytes09* self, NativeBlock8Bytes16* target) {
        NativeBlock8Bytes16* result;
        (*(long*)(target)) = (*(long*)(self));
        result = target;
        return result;
    }

    /// <summary>
    /// The default tag values only pick the overload of UninitializedCopyVec2. The result is
    /// whatever that call returns for the destination range.
    /// </summary>
    internal unsafe static Vec2f* CopyRangeVec2(Vec2f* _First, Vec2f* _Last, Vec2f* _Dest, NativeVec2fAllocator* _Al) {
        Vec2f* result;
        _Any_tag _Ignored = default;
        _General_ptr_iterator_tag _Pass_fn = default;
        result = UninitializedCopyVec2(_First, _Last, _Dest, _Al, _Pass_fn, _Ignored);
        return result;
    }

    internal unsafe static Vec3f* CopyRangeVec3(Vec3f* _First, Vec3f* _Last, Vec3f* _Dest, NativeVec3fAllocator* _Al) {
        Vec3f* result;
        _Any_tag _Ignored = default;
        _General_ptr_iterator_tag _Pass_fn = default;
        result = UninitializedCopyVec3(_First, _Last, _Dest, _Al, _Pass_fn, _Ignored);
        return result;
    }

    /// <summary>
    /// Casts the native entity pointer that AcisObjectManager holds for obj straight to EDGE*, with
    /// no check that the entity really is an edge.
    /// </summary>
    internal unsafe static EDGE* GetEdgeEntity(IGeometryObject obj) {
        EDGE* result;
        IntPtr geoObjectEntity = AcisObjectManager.GetGeoObjectEntity(obj);
        result = (EDGE*)(geoObjectEntity.ToPointer());
        return result;
    }

    /// <summary>
    /// Sizes the array from GetEntityCount and then fills it in iteration order. The iteration must
    /// be reset before NextEntity is used, and an empty list gives an empty array.
    /// </summary>
    internal unsafe static Edge[] GetEdges(ENTITY_LIST* el, GraphicComponent gc) {
        Edge[] result;
        Edge[] array = new Edge[GetEntityCount(el)];
        InitEntityIteration(el);
        int index = 0;
        ENTITY* entity = NextEntity(el);
        if (entity != null) {
            do {
                // The same GraphicComponent is passed for every edge, unlike the list-based
                // helpers, which look up an instance from a geometry object.
                array[index] = CreateEdge(entity, gc);
                index++;
                entity = NextEntity(el);
            } while (entity != null);
        }
        result = array;
        return result;
    }

    /// <summary>
    /// Same walk as GetEdges, producing Vertex wrappers in list order.
    /// </summary>
    internal unsafe static Vertex[] GetVertices(ENTITY_LIST* el, GraphicComponent gc) {
        Vertex[] result;
        Vertex[] array = new Vertex[GetEntityCount(el)];
        InitEntityIteration(el);
        int index = 0;
        ENTITY* entity = NextEntity(el);
        if (entity != null) {
            do {
                array[index] = CreateVertex(entity, gc);
                index++;
                entity = NextEntity(el);
            } while (entity != null);
        }
        result = array;
        return result;
    }

    /// <summary>
    /// Grows a List instead of presizing, so it does not depend on GetEntityCount. GetWires,
    /// GetFaces, GetEdgeList, GetCoedges, GetLoops and GetVertexList use the same loop.
    /// </summary>
    internal unsafe static List<Shell> GetShells(ENTITY_LIST* el, IGeometryObject pGeoObj) {
        List<Shell> result;
        List<Shell> list = new List<Shell>();
        InitEntityIteration(el);
        ENTITY* entity = NextEntity(el);
        if (entity != null) {
            do {
                // GetGeoObjectInstance is called once per entity rather than once before the loop.
                list.Add(CreateShell(entity, AcisObjectManager.GetGeoObjectInstance(pGeoObj)));
                entity = NextEntity(el);
            } while (entity != null);
        }
        result = list;
        return result;
    }

    internal unsafe static List<Wire> GetWires(ENTITY_LIST* el, IGeometryObject pGeoObj) {
        List<Wire> result;
        List<Wire> list = new List<Wire>();
        InitEntityIteration(el);
        ENTITY* entity = NextEntity(el);
        if (entity != null) {
            do {
                list.Add(CreateWire(entity, AcisObjectManager.GetGeoObjectInstance(pGeoObj)));
                entity = NextEntity(el);
            } while (entity != null);
        }
        result = list;
        return result;
    }

    internal unsafe static List<Face> GetFaces(ENTITY_LIST* el, IGeometryObject pGeoObj) {
        List<Face> result;
        List<Face> list = new List<Face>();
        InitEntityIteration(el);
        ENTITY* entity = NextEntity(el);
        if (entity != null) {
            do {
                list.Add(CreateFace(entity, AcisObjectManager.GetGeoObjectInstance(pGeoObj)));
                entity = NextEntity(el);
            } while (entity != null);
        }
        result = list;
        return result;
    }

    internal unsafe static List<Edge> GetEdgeList(ENTITY_LIST* el, IGeometryObject pGeoObj) {
        List<Edge> result;
        List<Edge> list = new List<Edge>();
        InitEntityIteration(el);
        ENTITY* entity = NextEntity(el);
        if (entity != null) {
            do {
                list.Add(CreateEdge(entity, AcisObjectManager.GetGeoObjectInstance(pGeoObj)));
                entity = NextEntity(el);
            } while (entity != null);
        }
        result = list;
        return result;
    }

    /// <summary>
    /// Sends iProgress to the converter service. When a cancel was requested it sets the abort flag
    /// through a byte write.
    /// </summary>
    internal unsafe static void ReportProgress(double iProgress, bool* oAbort) {
        ConverterService.SetProgress(iProgress, true);
        // The flag is only ever set, never cleared, so the caller must start it at false.
        if (ConverterService.CancelRequested()) {
            *(sbyte*)(oAbort) = 1;
        }
    }

    /// <summary>
    /// Turns the restore counters into a fraction for the converter service and always returns 0.
    /// </summary>
    internal unsafe static int ReportRestoreProgress(restore_progress_data* rpd) {
        double progress;
        // Guards the division: a total of 0 or less reports 0.0, while done 25 of total 100
        // reports 0.25.
        if (GetRestoreTotal(rpd) > 0L) {
            double done = GetRestoreDone(rpd);
            progress = done / GetRestoreTotal(rpd);
        } else {
            progress = 0.0;
        }
        ConverterService.SetProgress(progress, false);
        return 0;
    }

    internal unsafe static NativeBlock8Bytes02* CopyFrameTo(NativeFrameBlock* self, NativeBlock8Bytes02* target) {
        NativeBlock8Bytes02* result;
        (*(long*)(target)) = (*(long*)(self));
        result = target;
        return result;
    }

    internal unsafe static NativeBlock8Bytes03* CopyIndexStateTo(NativeBlock16Bytes01* self, NativeBlock8Bytes03* target) {
        NativeBlock8Bytes03* result;
        (*(long*)(target)) = (*(long*)(self));
        result = target;
        return result;
    }

    internal unsafe static NativeBlock8Bytes07* CopyRefStateTo(NativeRefStateBlock* self, NativeBlock8Bytes07* target) {
        NativeBlock8Bytes07* result;
        (*(long*)(target)) = (*(long*)(self));
        result = target;
        return result;
    }

    internal unsafe static void ResetStateA(NativeBlock16Bytes05* self) {
        DeallocateBlock((*(long*)(self)), 1ul, 40ul);
    }

    internal unsafe static void ResetStateB(NativeBlock16Bytes06* self) {
        DeallocateBlock((*(long*)(self)), 1ul, 40ul);
    }

    internal unsafe static void ResetStateC(NativeBlock16Bytes03* self) {
        DeallocateBlock((*(long*)(self)), 1ul, 48ul);
    }

    /// <summary>
    /// Stores the address of target in the first 8 bytes of self, so target must outlive any use of
    /// the block.
    /// </summary>
    internal unsafe static NativeBlock8Bytes19* SetCountPointer(NativeBlock8Bytes19* self, uint* target) {
        NativeBlock8Bytes19* result;
        (*(long*)(self)) = (long)target;
        result = self;
        return result;
    }

    internal unsafe static List<Coedge> GetCoedges(ENTITY_LIST* el, IGeometryObject pGeoObj) {
        List<Coedge> result;
        List<Coedge> list = new List<Coedge>();
        InitEntityIteration(el);
        ENTITY* entity = NextEntity(el);
        if (entity != null) {
            do {
                list.Add(CreateCoedge(entity, AcisObjectManager.GetGeoObjectInstance(pGeoObj)));
                entity = NextEntity(el);
            } while (entity != null);
        }
        result = list;
        return result;
    }

    /// <summary>
    /// Like GetEdgeEntity, this casts without checking that the entity is a face.
    /// </summary>
    internal unsafe static FACE* GetFaceEntity(IGeometryObject obj) {
        FACE* result;
        IntPtr geoObjectEntity = AcisObjectManager.GetGeoObjectEntity(obj);
        result = (FACE*)(geoObjectEntity.ToPointer());
        return result;
    }

    internal unsafe static List<Loop> GetLoops(ENTITY_LIST* el, IGeometryObject pGeoObj) {
        List<Loop> result;
        List<Loop> list = new List<Loop>();
        InitEntityIteration(el);
        ENTITY* entity = NextEntity(el);
        if (entity != null) {
            do {
                list.Add(CreateLoop(entity, AcisObjectManager.GetGeoObjectInstance(pGeoObj)));
                entity = NextEntity(el);
            } while (entity != null);
        }
        result = list;
        return result;
    }

    internal unsafe static List<Vertex> GetVertexList(ENTITY_LIST* el, IGeometryObject pGeoObj) {
        List<Vertex> result;
        List<Vertex> list = new List<Vertex>();
        InitEntityIteration(el);
        ENTITY* entity = NextEntity(el);
        if (entity != null) {
            do {
                list.Add(CreateVertex(entity, AcisObjectManager.GetGeoObjectInstance(pGeoObj)));
                entity = NextEntity(el);
            } while (entity != null);
        }
        result = list;
        return result;
    }

    /// <summary>
    /// Registers the native body's definition with partDef first, then returns a managed Body built
    /// from the same pointer under pInstance.
    /// </summary>
    internal unsafe static Body GetNewBody(BODY* pAcisBody, GeoPart partDef, GraphicComponent pInstance) {
        partDef.AddBody(AcisObjectManager.GetBodyDefinition(new IntPtr(pAcisBody)));
        return CreateBody((ENTITY*)pAcisBody, pInstance);
    }

    internal unsafe static NativeLinkBlock* CopyLinkTo(NativeBlock16Bytes08* self, NativeLinkBlock* target) {
        NativeLinkBlock* result;
        (*(long*)(target)) = (*(long*)(self));
        result = target;
        return result;
    }

    internal unsafe static NativeBlock8Bytes01* CopyNodeTo(NativeNodeBlock* self, NativeBlock8Bytes01* target) {
        NativeBlock8Bytes01* result;
        (*(long*)(target)) = (*(long*)(self));
        result = target;
        return result;
    }

    internal unsafe static void DestroyNodeState(NativeBlock24Bytes04* self) {
        ReleaseNodeState(self);
    }

    internal unsafe static void DestroyBlockState(NativeBlock24Bytes05* self) {
        ReleaseBlockState(self);
    }

    internal unsafe static void DestroyEdgeState(NativeBlock24Bytes07* self) {
        ReleaseEdgeState(self);
    }

    internal unsafe static void ResetNodeBuffer(NativeNodeBufferBlock* self) {
        DeallocateBlock((*(long*)(self)), 1ul, 32ul);
    }

    internal unsafe static void ResetNodeStorage(NativeBlock16Bytes04* self) {
        DeallocateBlock((*(long*)(self)), 1ul, 40ul);
    }

    /// <summary>
    /// Casts to WIRE* without checking the entity kind.
    /// </summary>
    internal unsafe static WIRE* GetWireEntity(IGeometryObject obj) {
        WIRE* result;
        IntPtr geoObjectEntity = AcisObjectManager.GetGeoObjectEntity(obj);
        result = (WIRE*)(geoObjectEntity.ToPointer());
        return result;
    }

    [SecuritySafeCritical]
    internal unsafe static Action<long> GetActionCallback(ActionHandle* self) {
        Action<long> result;
        IntPtr v = new IntPtr((*(long*)(self)));
        GCHandle gcHandle = GCHandle.FromIntPtr(v);
        result = (Action<long>)gcHandle.Target;
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static ActionHandle* SetActionCallback(ActionHandle* self, Action<long> value) {
        IntPtr v = new IntPtr((*(long*)(self)));
        GCHandle gcHandle = GCHandle.FromIntPtr(v);
        gcHandle.Target = value;
        ActionHandle* result = self;
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeActionCallback(ActionHandle* self) {
        IntPtr v = new IntPtr((*(long*)(self)));
        GCHandle gcHandle = GCHandle.FromIntPtr(v);
        gcHandle.Free();
        (*(long*)(self)) = 0L;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static ActionHandle* AllocActionCallback(ActionHandle* self) {
        IntPtr v = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        ActionHandle* result = self;
        (*(long*)(self)) = (long)v.ToPointer();
        return result;
    }

    [SecuritySafeCritical]
    internal unsafe static Stream GetStream(StreamHandle* self) {
        Stream result;
        IntPtr v = new IntPtr((*(long*)(self)));
        GCHandle gcHandle = GCHandle.FromIntPtr(v);
        result = (Stream)gcHandle.Target;
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static StreamHandle* SetStream(StreamHandle* self, Stream value) {
        IntPtr v = new IntPtr((*(long*)(self)));
        GCHandle gcHandle = GCHandle.FromIntPtr(v);
        gcHandle.Target = value;
        StreamHandle* result = self;
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeStream(StreamHandle* self) {
        IntPtr v = new IntPtr((*(long*)(self)));
        GCHandle gcHandle = GCHandle.FromIntPtr(v);
        gcHandle.Free();
        (*(long*)(self)) = 0L;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static StreamHandle* AllocStream(StreamHandle* self) {
        IntPtr v = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        StreamHandle* result = self;
        (*(long*)(self)) = (long)v.ToPointer();
        return result;
    }

    [SecuritySafeCritical]
    internal unsafe static byte[] GetByteArray(ByteArrayHandle* self) {
        byte[] result;
        IntPtr v = new IntPtr((*(long*)(self)));
        GCHandle gcHandle = GCHandle.FromIntPtr(v);
        result = (byte[])gcHandle.Target;
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static ByteArrayHandle* SetByteArray(ByteArrayHandle* self, byte[] value) {
        IntPtr v = new IntPtr((*(long*)(self)));
        GCHandle gcHandle = GCHandle.FromIntPtr(v);
        gcHandle.Target = value;
        ByteArrayHandle* result = self;
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeByteArray(ByteArrayHandle* self) {
        IntPtr v = new IntPtr((*(long*)(self)));
        GCHandle gcHandle = GCHandle.FromIntPtr(v);
        gcHandle.Free();
        (*(long*)(self)) = 0L;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static ByteArrayHandle* AllocByteArray(ByteArrayHandle* self) {
        IntPtr v = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        ByteArrayHandle* result = self;
        (*(long*)(self)) = (long)v.ToPointer();
        return result;
    }

    /// <summary>
    /// Keeps both the original load failure and the failure raised during cleanup in one exception.
    /// </summary>
    internal static void ThrowNestedException(Exception innerException, Exception nestedException) {
        throw new ModuleLoadExceptionHandlerException(ModuleLoadException.Nested, innerException, nestedException);
    }

    /// <summary>
    /// Wraps a plain message in a ModuleLoadException without an inner exception.
    /// </summary>
    internal static void ThrowModuleLoadException(string errorMessage) {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadExceptionWithInner(string errorMessage, Exception innerException) {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Handlers added here are run by ModuleUninitializer. RegisterUnloadEvents uses this to hook
    /// OnModuleUnload.
    /// </summary>
    internal static void RegisterUninitializer(EventHandler handler) {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code() {
        int result;
        if (Module1.__scrt_native_dllmain_reason > 1U) {
            result = 1;
        } else {
            result = 0;
        }
        return result != 0;
    }

    [SecuritySafeCritical]
    internal unsafe static int KeepAliveSentinel(void* cookie) {
        GC.KeepAlive(int.MaxValue);
        int result = 0;
        return result;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CanRunNativeExit() {
        // Allows the native exit path either for managed startup with primaryExitFlag clear, or
        // for native startup with nativeExitFlag clear and the startup state still uninitialized.
        int result;
        if ((Module1.IsManagedStartup() && !Module1.primaryExitFlag) || (Module1.IsNativeStartup() && !Module1.nativeExitFlag && Module1.__scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized)) {
            result = 1;
        } else {
            result = 0;
        }
        return result != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsModuleReady() {
        return Module1.moduleReady;
    }

    internal static void ResetRefCount() {
        // OnModuleUnload does nothing while domainInitialized is 0, so clearing it here turns that
        // handler off.
        Module1.domainInitialized = 0;
    }

    internal static void ResetExitFlag() {
        Module1.exitStarted = 0;
    }

    internal static void ClearLoadedFlag() {
        Module1.moduleLoaded = false;
    }

    /// <summary>
    /// The ResetX progress helpers each set one static progress field back to NotStarted.
    /// </summary>
    internal static void ResetPrimaryProgress() {
        Module1.primaryProgress = Progress.NotStarted;
    }

    internal static void ResetProgressC() {
        Module1.progressC = Progress.NotStarted;
    }

    internal static void ResetProgressO() {
        Module1.progressO = Progress.NotStarted;
    }

    internal static void ResetProgressE() {
        Module1.progressE = Progress.NotStarted;
    }

    [SecuritySafeCritical]
    internal unsafe static void InitDefaultAppDomain(LanguageSupport* self) {
        Module1.SetErrorMessage(((ErrorHandle*)(self)), "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultDomain();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void RegisterUnloadEvents(LanguageSupport* self) {
        Module1.SetErrorMessage(((ErrorHandle*)(self)), "The C++ module failed to load during registration for the unload events.\n");
        Module1.RegisterUninitializer(new EventHandler(Module1.OnModuleUnload));
    }

    [SecurityCritical]
    internal static void RunAppExitCallback() {
        _app_exit_callback();
    }

    [SecurityCritical]
    internal unsafe static int RunExitCallbacks(void* cookie) {
        _exit_callback();
        Module1.primaryExitFlag = false;
        if (Module1.crtInitialized) {
            // After _cexit, the startup state and crtInitialized are reset so this block will not
            // run again.
            _cexit();
            Module1.__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            Module1.crtInitialized = false;
        }
        Module1.nativeExitFlag = false;
        int result = 0;
        return result;
    }

    [SecurityCritical]
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void OnModuleUnload(object sender, EventArgs e) {
        // Interlocked.Exchange lets only the first caller through even if unload is raised more
        // than once or on several threads.
        if (Module1.domainInitialized != 0 && Interlocked.Exchange(ref Module1.exitStarted, 1) == 0) {
            // Decrements first, so only the caller that brings the count to 0 runs the
            // process-wide callbacks. With a count of 2, the first unload runs only the app
            // callback.
            bool lastReference = Interlocked.Decrement(ref Module1.moduleRefCount) == 0;
            Module1.RunAppExitCallback();
            // Process-level cleanup waits for the last reference, so other users of the module
            // keep their state.
            if (lastReference) {
                Module1.RunProcessExitCallbacks();
            }
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal unsafe static void ReleaseAfterFailure(LanguageSupport* self, Exception innerException) {
        try {
            // Gives back the reference from LoadModule. If it was the last one, process callbacks
            // also run.
            bool lastReference = Interlocked.Decrement(ref Module1.moduleRefCount) == 0;
            Module1.RunAppExitCallback();
            if (lastReference) {
                Module1.RunProcessExitCallbacks();
            }
        } catch (Exception nestedException) {
            Module1.ThrowNestedException(innerException, nestedException);
        } catch {
            Module1.ThrowNestedException(innerException, null);
        }
    }

    [SecurityCritical]
    internal unsafe static LanguageSupport* CreateErrorHandle(LanguageSupport* self) {
        Module1.AllocErrorHandle(((ErrorHandle*)(self)));
        return self;
    }

    [SecurityCritical]
    internal unsafe static void DestroyErrorHandle(LanguageSupport* self) {
        Module1.FreeErrorHandle(((ErrorHandle*)(self)));
    }

    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal unsafe static void LoadModule(LanguageSupport* self) {
        bool referenceTaken = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try {
            // A general message is set first so a failure before any more specific step still
            // reports something meaningful.
            Module1.SetErrorMessage(((ErrorHandle*)(self)), "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The increment sits in the finally of an empty try inside a constrained region. This
            // way a thread abort cannot land between raising the count and setting referenceTaken.
            try {
            } finally {
                Interlocked.Increment(ref Module1.moduleRefCount);
                referenceTaken = true;
            }
            // Steps inside initialization may overwrite the error message, so the message thrown
            // below names the last step that started.
            Module1.InitializeModule(self);
        } catch (Exception innerException) {
            // referenceTaken is true only if the increment happened. This keeps a failure before
            // that point from giving back a reference that was never taken.
            if (referenceTaken) {
                Module1.ReleaseAfterFailure(self, innerException);
            }
            // The message read here is the one most recently stored by SetErrorMessage during
            // initialization.
            Module1.ThrowModuleLoadExceptionWithInner(Module1.GetErrorMessage(((ErrorHandle*)(self))), innerException);
        } catch {
            if (referenceTaken) {
                Module1.ReleaseAfterFailure(self, null);
            }
            Module1.ThrowModuleLoadExceptionWithInner(Module1.GetErrorMessage(((ErrorHandle*)(self))), null);
        }
    }

    [SecuritySafeCritical]
    internal unsafe static string GetErrorMessage(ErrorHandle* self) {
        string result;
        IntPtr v = new IntPtr((*(long*)(self)));
        GCHandle gcHandle = GCHandle.FromIntPtr(v);
        result = (string)gcHandle.Target;
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static ErrorHandle* SetErrorMessage(ErrorHandle* self, string value) {
        IntPtr v = new IntPtr((*(long*)(self)));
        GCHandle gcHandle = GCHandle.FromIntPtr(v);
        gcHandle.Target = value;
        ErrorHandle* result = self;
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeErrorHandle(ErrorHandle* self) {
        IntPtr v = new IntPtr((*(long*)(self)));
        GCHandle gcHandle = GCHandle.FromIntPtr(v);
        gcHandle.Free();
        (*(long*)(self)) = 0L;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static ErrorHandle* AllocErrorHandle(ErrorHandle* self) {
        IntPtr v = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        ErrorHandle* result = self;
        (*(long*)(self)) = (long)v.ToPointer();
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static ValueType GetStoredValue() {
        ValueType result;
        if (Module1.exitListHead != null) {
            IntPtr v = new IntPtr(Module1.exitListHead);
            // The handle itself is returned boxed, not its target, so callers must unbox it to a
            // GCHandle to reach the object.
            result = (ValueType)GCHandle.FromIntPtr(v);
        } else {
            result = null;
        }
        return result;
    }
}
