/*
 * Bridges managed callers to a native geometry kernel. Module1 keeps a depth-counted init scope
 * tied to an object returned by bab, and sets up encoded exit-list blocks in unmanaged memory.
 * AcisInit counts references to start and stop the kernel. GeometryService takes one reference,
 * builds one instance of each service and exposes them through properties, while ConverterService
 * takes its own reference. Most service methods follow one path: look up the kernel entity pointer
 * behind a managed geometry object through AcisObjectManager, pass it to a Module1 function, and
 * wrap the native result as a managed object in the same graphic-component instance.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one address, so native code can hold
    /// pointers to them; the begin and end pointers are stored in the form EncodePointer returns.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Cleared by ReleaseHeldObject each time a new object is handed in.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* exitListHead;

    /// <summary>
    /// Nesting depth of EnterInitScope calls. It is reset to zero whenever EnterInitScope supplies
    /// a new object, and ExitInitScope calls bac when the depth falls back to zero.
    /// </summary>
    [FixedAddressValueType]
    internal static int initDepth;

    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Windows pointer-encoding pair: a value from EncodePointer must go through DecodePointer
    /// before it is used as an address.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* EncodePointer(void* _Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* DecodePointer(void* _Ptr);

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void ReleaseHeldObject(object value)
    {
        exitListHead = null;
        baa(value);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasLockObject()
    {
        // True when bab yields a non-null object. EnterLock and ExitLock depend on this, because
        // Monitor.Enter and Monitor.Exit throw ArgumentNullException when given null.
        return bab() != null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterInitScope()
    {
        // On the first entry, or after the object is gone, a fresh object is supplied and the
        // depth restarts at zero before it is counted. Example: with no object, one call leaves
        // initDepth at 1; a second call with the object present leaves it at 2.
        if (!HasLockObject())
        {
            ReleaseHeldObject(new object());
            initDepth = 0;
        }
        initDepth = initDepth + 1;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitInitScope()
    {
        // Must pair with EnterInitScope. Example: from depth 2, the first call leaves 1 and does
        // nothing more; the second reaches 0 and calls bac.
        initDepth = initDepth - 1;
        if (initDepth == 0)
        {
            bac();
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock()
    {
        // Locks on whatever bab returns at the time of the call, so EnterLock and ExitLock must
        // both see the same object; TryEnterLock and TryExitLock check that an object exists
        // first.
        Monitor.Enter(bab());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitLock()
    {
        // Must run on the thread that holds the lock on that same object; otherwise Monitor.Exit
        // throws SynchronizationLockException.
        Monitor.Exit(bab());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool entered = false;
        // Returns false without locking when there is no object, so the caller knows whether a
        // matching TryExitLock is needed.
        if (HasLockObject())
        {
            EnterLock();
            entered = true;
        }
        return entered;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool exited = false;
        if (HasLockObject())
        {
            ExitLock();
            exited = true;
        }
        return exited;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BeginInitAndCheck()
    {
        // The init scope is entered before the test, so the depth rises even when the result is
        // false.
        EnterInitScope();
        return HasLockObject();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EndInitScope()
    {
        // Counterpart of BeginInitAndCheck; it lowers the depth even when that check returned
        // false.
        ExitInitScope();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        int result = 0;
        // The result is 1 only when the check succeeds; otherwise nothing is allocated and the
        // result stays 0.
        if (BeginInitAndCheck())
        {
            // Marshal.AllocHGlobal throws OutOfMemoryException instead of returning zero, so the
            // block is non-null past this line; it is unmanaged memory that the garbage collector
            // does not free.
            IntPtr block = Marshal.AllocHGlobal(256);
            ahz = (delegate*<void>*)EncodePointer(block.ToPointer());
            aid = ahz;
            aia = 32ul;
            result = 1;
        }
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_app_domain()
    {
        // Unlike _initatexit_m, this returns 1 whether or not the check succeeds; only the
        // allocation depends on it.
        if (BeginInitAndCheck())
        {
            IntPtr block = Marshal.AllocHGlobal(256);
            // Begin and end both receive the same encoded address of the 256-byte block, and the
            // size field is set to 32.
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(block.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32ul;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        // This is the module that defines ThisModule, and ResolveFunctionPointer resolves tokens
        // against it, so tokens must come from this same module.
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        ModuleHandle module = GetThisModuleHandle();
        // The pointer argument carries a metadata token, not an address: its value is narrowed to
        // int and resolved as a method of this module.
        RuntimeMethodHandle method = module.ResolveMethodHandle((int)(nint)methodToken);
        // GetFunctionPointer gives the native entry address of the resolved method, and that
        // address is returned as a callable function pointer.
        IntPtr pointer = method.GetFunctionPointer();
        return (delegate*<void*>)pointer.ToPointer();
    }
}

namespace NativeLayouts
{
    [NativeCppClass]
    internal struct NativeCppValue
    {
        [SpecialName]
        public static unsafe void CopyAssign(NativeCppValue* target, NativeCppValue* source)
        {
        }
    }
}

namespace RobotStudio.Services.Geometry
{
    /// <summary>
    /// Static reference count for the geometry kernel, shared by every GeometryService and
    /// ConverterService instance through their calls.
    /// </summary>
    internal class AcisInit
    {
        private static int _initCount = 0;
        /// <summary>
        /// Stays true once set, even across stop and restart, so defeaturing is started only the
        /// first time. Example: Initialize (start and defeature), Shutdown (stop), Initialize
        /// (start only).
        /// </summary>
        private static bool _defeatureInitialized = false;

        public AcisInit()
        {
        }

        /// <summary>
        /// The first caller starts the kernel, and its defeaturing part once; each caller is counted.
        /// </summary>
        public static void InitializeAcis()
        {
            if (_initCount == 0)
            {
                Kernel.Start();
                if (!_defeatureInitialized)
                {
                    Kernel.StartDefeaturing();
                    _defeatureInitialized = true;
                }
            }
            // The count rises on every call, including the first, so each call needs one
            // ShutdownAcis to balance it.
            _initCount++;
        }

        /// <summary>
        /// The last caller stops the kernel.
        /// </summary>
        public static void ShutdownAcis()
        {
            // Example: after two InitializeAcis calls the count is 2. The first shutdown leaves 1
            // and the kernel keeps running; the second reaches 0 and stops it.
            _initCount--;
            if (_initCount == 0)
            {
                Kernel.Stop();
            }
        }
    }
}

namespace RobotStudio.Services.Geometry.Fbx
{
    public partial class FbxSDKExporter : IDisposable
    {
        /// <summary>
        /// Native FBX SDK objects held by the exporter; Dispose(true) is where bvs runs.
        /// </summary>
        private unsafe fbxsdk.FbxManager* _fbxManager;
        private unsafe fbxsdk.FbxScene* _fbxScene;
        private unsafe fbxsdk.FbxNode* _fbxRootNode;

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to run a finalizer for this object, since cleanup has already
            // happened.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only explicit disposal calls bvs; Dispose(false) does nothing.
            if (disposing)
            {
                bvs();
            }
        }
    }
}

namespace RobotStudio.Services.Geometry
{
    /// <summary>
    /// Each method treats the IntPtr as a native generic_graph pointer and passes it to a Module1
    /// function; int results count as true when nonzero.
    /// </summary>
    internal class GraphService : RobotStudio.API.Internal.IApiGraphService
    {
        public virtual unsafe void Delete(IntPtr acisGraph)
        {
            // GetShortestPath releases a rejected path through this same bgq call, so a path it
            // returns can be passed here too.
            Module1.bgq((generic_graph*)acisGraph.ToPointer());
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool IsConnected(IntPtr acisGraph)
        {
            return Module1.bgp((generic_graph*)acisGraph.ToPointer()) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool IsLinear(IntPtr acisGraph)
        {
            return Module1.bgo((generic_graph*)acisGraph.ToPointer()) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool IsCyclic(IntPtr acisGraph)
        {
            return Module1.bgn((generic_graph*)acisGraph.ToPointer()) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool IsTree(IntPtr acisGraph)
        {
            return Module1.bgm((generic_graph*)acisGraph.ToPointer()) != 0;
        }

        /// <summary>
        /// Maps both vertices to nodes of the graph through their kernel entities, asks bgi for a
        /// path between them (weighted passed as 1 or 0), and returns that path as a native graph
        /// pointer.
        /// </summary>
        public virtual unsafe IntPtr GetShortestPath(IntPtr acisGraph, ABB.Robotics.RobotStudio.Stations.Vertex startVertex,
                                                     ABB.Robotics.RobotStudio.Stations.Vertex endVertex, [MarshalAs(UnmanagedType.U1)] bool weighted)
        {
            generic_graph* graph = (generic_graph*)acisGraph.ToPointer();

            IntPtr startEntity = RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectEntity((RobotStudio.API.Internal.IGeometryObject)startVertex);
            gvertex* startNode = Module1.bgj(graph, (ENTITY*)startEntity.ToPointer());

            IntPtr endEntity = RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectEntity((RobotStudio.API.Internal.IGeometryObject)endVertex);
            gvertex* endNode = Module1.bgj(graph, (ENTITY*)endEntity.ToPointer());

            // Both lookups run before either check, so a vertex that is not in the graph raises an
            // ArgumentException whose message is the parameter name; the start vertex is checked
            // before the end vertex.
            if (startNode == null)
            {
                throw new ArgumentException("startVertex");
            }
            if (endNode == null)
            {
                throw new ArgumentException("endVertex");
            }

            generic_graph* path = Module1.bgi(graph, startNode, endNode, weighted ? 1 : 0);
            Module1.bgh(path, startNode);
            // A path for which bgo returns zero is released with bgq before GeoException is
            // thrown. A path that passes is not released here and goes back to the caller.
            if (Module1.bgo(path) == 0)
            {
                uint code = Module1.bgo(path) != 0 ? 1u : 0u;
                Module1.bgq(path);
                throw new RobotStudio.API.Internal.GeoException(code);
            }
            return new IntPtr(path);
        }

        public GraphService()
        {
        }
    }

    public class BodyService : RobotStudio.API.Internal.IApiBodyService
    {
        public BodyService()
        {
        }
    }

    public partial class ModelerService : RobotStudio.API.Internal.IApiGeoModelerService
    {
        /// <summary>
        /// Intersect and Cut pass true for the separate-bodies argument, while JoinBodies lets the
        /// caller choose; all three run through BooleanOperations_Internal, selected by operation
        /// type.
        /// </summary>
        public virtual System.Collections.Generic.List<ABB.Robotics.RobotStudio.Stations.Body> IntersectBodies(RobotStudio.API.Internal.GeoPart pPart,
                                                                                                          ABB.Robotics.RobotStudio.Stations.GraphicComponent pInstance, ABB.Robotics.RobotStudio.Stations.Body pBody1,
                                                                                                          ABB.Robotics.RobotStudio.Stations.Body pBody2, [MarshalAs(UnmanagedType.U1)] bool silent)
        {
            return BooleanOperations_Internal(BooleanOperationType.Intersect, pPart, pInstance, pBody1, pBody2, true, silent);
        }

        public virtual System.Collections.Generic.List<ABB.Robotics.RobotStudio.Stations.Body> JoinBodies(RobotStudio.API.Internal.GeoPart pPart,
                                                                                                     ABB.Robotics.RobotStudio.Stations.GraphicComponent pInstance, ABB.Robotics.RobotStudio.Stations.Body pBody1,
                                                                                                     ABB.Robotics.RobotStudio.Stations.Body pBody2, [MarshalAs(UnmanagedType.U1)] bool bSeparateBodies,
                                                                                                     [MarshalAs(UnmanagedType.U1)] bool silent)
        {
            return BooleanOperations_Internal(BooleanOperationType.Join, pPart, pInstance, pBody1, pBody2, bSeparateBodies, silent);
        }

        public virtual System.Collections.Generic.List<ABB.Robotics.RobotStudio.Stations.Body> CutBodies(RobotStudio.API.Internal.GeoPart pPart,
                                                                                                    ABB.Robotics.RobotStudio.Stations.GraphicComponent pInstance, ABB.Robotics.RobotStudio.Stations.Body pBody1,
                                                                                                    ABB.Robotics.RobotStudio.Stations.Body pBody2, [MarshalAs(UnmanagedType.U1)] bool silent)
        {
            return BooleanOperations_Internal(BooleanOperationType.Cut, pPart, pInstance, pBody1, pBody2, true, silent);
        }

        public virtual unsafe void RemovePartMaterials(RobotStudio.API.Internal.GeoPart pGeoPart)
        {
            // Each body definition's kernel entity has its materials removed recursively. The part
            // is marked dirty once after the loop, even when it has no body definitions.
            foreach (RobotStudio.API.Internal.BodyDefinition bodyDefinition in pGeoPart.BodyDefinitions)
            {
                IntPtr entity = bodyDefinition.AcisEntity;
                RemoveEntityMaterialRecursive((ENTITY*)entity.ToPointer());
            }
            pGeoPart.SetDirty();
        }

        public virtual unsafe void InitializeBodyTransform(ABB.Robotics.RobotStudio.Stations.Body pBody, ABB.Robotics.Math.Matrix4 pmatOrigin)
        {
            // The body is moved first, so FixTransform works on the already-moved entity.
            MoveBody(pBody, pmatOrigin);
            IntPtr entity = RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectEntity((RobotStudio.API.Internal.IGeometryObject)pBody);
            int result = FixTransform((BODY*)entity.ToPointer());
            // A negative result becomes the GeoException code through a cast; in the default
            // unchecked context, -1 becomes 4294967295.
            if (result < 0)
            {
                throw new RobotStudio.API.Internal.GeoException((uint)result);
            }
        }

        public virtual ABB.Robotics.RobotStudio.Stations.Body CreateParamCurveU(RobotStudio.API.Internal.GeoPart pPart,
                                                                               ABB.Robotics.RobotStudio.Stations.GraphicComponent pInstance, ABB.Robotics.RobotStudio.Stations.Face pFace, double vParam)
        {
            // The U variant takes a v value and passes true; CreateParamCurveV takes a u value and
            // passes false.
            return CreateParamCurve(pPart, pInstance, pFace, true, vParam);
        }

        public virtual ABB.Robotics.RobotStudio.Stations.Body CreateParamCurveV(RobotStudio.API.Internal.GeoPart pPart,
                                                                               ABB.Robotics.RobotStudio.Stations.GraphicComponent pInstance, ABB.Robotics.RobotStudio.Stations.Face pFace, double uParam)
        {
            return CreateParamCurve(pPart, pInstance, pFace, false, uParam);
        }

        public virtual void ClearAllFreeLists()
        {
            Module1.clear_all_free_lists();
        }

        public virtual unsafe RobotStudio.API.Internal.IGeometryObject GetObjectFromEntity(IntPtr entityPtr, ABB.Robotics.RobotStudio.Stations.GraphicComponent instance)
        {
            return Module1.aws((ENTITY*)entityPtr.ToPointer(), instance);
        }

        internal static void OnProgress(double p)
        {
            // _pProgress is static, so every ModelerService shares one callback; when none is set,
            // progress reports are dropped.
            if (_pProgress != null)
            {
                _pProgress(p);
            }
        }

        private static unsafe BODY* GetBodyFromICmBody(ABB.Robotics.RobotStudio.Stations.Body pBody)
        {
            // These helpers cast the entity pointer straight to the requested kernel type without
            // checking its kind, so callers must pass a matching geometry object.
            IntPtr entity = RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectEntity((RobotStudio.API.Internal.IGeometryObject)pBody);
            return (BODY*)entity.ToPointer();
        }

        private static unsafe FACE* GetFaceFromICmFace(ABB.Robotics.RobotStudio.Stations.Face pFace)
        {
            IntPtr entity = RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectEntity((RobotStudio.API.Internal.IGeometryObject)pFace);
            return (FACE*)entity.ToPointer();
        }

        private static unsafe WIRE* GetWireFromICmWire(ABB.Robotics.RobotStudio.Stations.Wire pWire)
        {
            IntPtr entity = RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectEntity((RobotStudio.API.Internal.IGeometryObject)pWire);
            return (WIRE*)entity.ToPointer();
        }

        private static ABB.Robotics.RobotStudio.ProgressNotification _pProgress = null;

        public ModelerService()
        {
        }
    }

    /// <summary>
    /// Every method takes the coedge's kernel entity, steps to a related entity through a Module1
    /// function, and wraps the result in the coedge's own instance, so it belongs to the same
    /// graphic component.
    /// </summary>
    internal class CoedgeService : RobotStudio.API.Internal.IApiCoedgeService
    {
        public virtual unsafe ABB.Robotics.RobotStudio.Stations.Edge GetEdge(ABB.Robotics.RobotStudio.Stations.Coedge coedge)
        {
            IntPtr entity = RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectEntity((RobotStudio.API.Internal.IGeometryObject)coedge);
            return Module1.CreateEdge((ENTITY*)Module1.bhe((COEDGE*)entity.ToPointer()),
                               RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectInstance((RobotStudio.API.Internal.IGeometryObject)coedge));
        }

        public virtual unsafe ABB.Robotics.RobotStudio.Stations.Vertex GetEndVertex(ABB.Robotics.RobotStudio.Stations.Coedge coedge)
        {
            IntPtr entity = RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectEntity((RobotStudio.API.Internal.IGeometryObject)coedge);
            return Module1.CreateVertex((ENTITY*)Module1.bhd((COEDGE*)entity.ToPointer()),
                               RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectInstance((RobotStudio.API.Internal.IGeometryObject)coedge));
        }

        public virtual unsafe ABB.Robotics.RobotStudio.Stations.Vertex GetStartVertex(ABB.Robotics.RobotStudio.Stations.Coedge coedge)
        {
            IntPtr entity = RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectEntity((RobotStudio.API.Internal.IGeometryObject)coedge);
            return Module1.CreateVertex((ENTITY*)Module1.bhc((COEDGE*)entity.ToPointer()),
                               RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectInstance((RobotStudio.API.Internal.IGeometryObject)coedge));
        }

        public virtual unsafe ABB.Robotics.RobotStudio.Stations.Coedge Next(ABB.Robotics.RobotStudio.Stations.Coedge coedge)
        {
            IntPtr entity = RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectEntity((RobotStudio.API.Internal.IGeometryObject)coedge);
            return Module1.CreateCoedge((ENTITY*)Module1.bha((COEDGE*)entity.ToPointer()),
                               RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectInstance((RobotStudio.API.Internal.IGeometryObject)coedge));
        }

        public virtual unsafe ABB.Robotics.RobotStudio.Stations.Coedge Previous(ABB.Robotics.RobotStudio.Stations.Coedge coedge)
        {
            IntPtr entity = RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectEntity((RobotStudio.API.Internal.IGeometryObject)coedge);
            return Module1.CreateCoedge((ENTITY*)Module1.bgz((COEDGE*)entity.ToPointer()),
                               RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectInstance((RobotStudio.API.Internal.IGeometryObject)coedge));
        }

        public CoedgeService()
        {
        }
    }

    /// <summary>
    /// _progress is static, so all converter instances share it. Each instance keeps its own
    /// _spaiopInitialized flag.
    /// </summary>
    public class ConverterService : RobotStudio.API.Internal.IApiGeoConverter, IDisposable
    {
        /// <summary>
        /// SupportsCancel is set before the value is reported, so the callback already knows
        /// whether cancelling is allowed when it sees the new progress. With no callback, nothing
        /// happens.
        /// </summary>
        internal static void SetProgress(double progress, [MarshalAs(UnmanagedType.U1)] bool supportCancel)
        {
            if (_progress != null)
            {
                _progress.SupportsCancel = supportCancel;
                _progress.SetProgress(progress);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool CancelRequested()
        {
            if (_progress != null)
            {
                // With no callback registered nothing can ask to cancel, so the result is false.
                return _progress.CancelRequested;
            }
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private static bool IsDummyName(string str)
        {
            // Examples: null, empty or all-space strings, "Body_DummyInstance", "NAUO12" and
            // "FreeParts2" count as dummy names; "SPAXFreeParts" matches only as the exact string,
            // so "SPAXFreeParts_1" does not.
            return string.IsNullOrWhiteSpace(str)
                || str.EndsWith("DummyInstance")
                || str.EndsWith("DummyReference")
                || str == "SPAXFreeParts"
                || str.StartsWith("NAUO")
                || str.StartsWith("FreeParts");
        }

        private static string GetUniqueName(ABB.Robotics.RobotStudio.ProjectObject obj, string refDir)
        {
            string name = obj.Name;
            string extension;
            // Parts get .catpart and anything else gets .catproduct, with Part or Group used when
            // the name is null or empty.
            if (obj is ABB.Robotics.RobotStudio.Stations.Part)
            {
                extension = ".catpart";
                if (string.IsNullOrEmpty(name))
                {
                    name = "Part";
                }
            }
            else
            {
                extension = ".catproduct";
                if (string.IsNullOrEmpty(name))
                {
                    name = "Group";
                }
            }
            // The cleaned name is the base for the search below. The extension is added only when
            // testing for existing files and is not part of the returned name.
            name = RobotStudio.API.Internal.FileServices.FixFileName(name, "");

            int index = 0;
            string uniqueName = name;
            // Example: if Part.catpart and Part_1.catpart already exist in refDir, the loop tries
            // Part_1, then Part_2, and returns Part_2.
            while (File.Exists(Path.Combine(refDir, uniqueName + extension)))
            {
                index++;
                uniqueName = name + "_" + index;
            }
            return uniqueName;
        }

        /// <summary>
        /// Dispose_Internal calls blh only while this is true, then clears it so that blh is not
        /// called a second time.
        /// </summary>
        private bool _spaiopInitialized;
        private static ABB.Robotics.RobotStudio.IProgressCallback _progress = null;

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Dispose_Internal();
            }
        }

        public ConverterService()
        {
            _spaiopInitialized = false;
            // Each converter takes one kernel reference, which Dispose_Internal gives back.
            AcisInit.InitializeAcis();
        }

        private void Dispose_Internal()
        {
            if (_spaiopInitialized)
            {
                Module1.blh();
                _spaiopInitialized = false;
            }
            // ShutdownAcis runs whether or not blh was called, which balances the InitializeAcis
            // call in the constructor.
            AcisInit.ShutdownAcis();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal class EdgeService : RobotStudio.API.Internal.IApiEdgeService
    {
        public virtual unsafe ABB.Robotics.RobotStudio.Stations.Vertex GetStartVertex(ABB.Robotics.RobotStudio.Stations.Edge edge)
        {
            IntPtr entity = RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectEntity((RobotStudio.API.Internal.IGeometryObject)edge);
            // The start vertex comes from bcr and the end vertex from bcq; each result is wrapped
            // in the edge's own instance.
            return Module1.CreateVertex((ENTITY*)Module1.bcr((EDGE*)entity.ToPointer()),
                               RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectInstance((RobotStudio.API.Internal.IGeometryObject)edge));
        }

        public virtual unsafe ABB.Robotics.RobotStudio.Stations.Vertex GetEndVertex(ABB.Robotics.RobotStudio.Stations.Edge edge)
        {
            IntPtr entity = RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectEntity((RobotStudio.API.Internal.IGeometryObject)edge);
            return Module1.CreateVertex((ENTITY*)Module1.bcq((EDGE*)entity.ToPointer()),
                               RobotStudio.API.Internal.AcisObjectManager.GetGeoObjectInstance((RobotStudio.API.Internal.IGeometryObject)edge));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool IsReversedSense(EDGE* pEDGE)
        {
            // True only for a result of exactly 1; any other value, including other nonzero
            // values, means not reversed.
            return Module1.blu(pEDGE) == 1;
        }

        public EdgeService()
        {
        }
    }

    internal partial class FaceService : RobotStudio.API.Internal.IApiFaceService
    {
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool GetParamRangeU(ABB.Robotics.RobotStudio.Stations.Face face, out double start, out double end)
        {
            // Both the U and V methods use GetParamRange, chosen by the last flag: true for U,
            // false for V.
            return GetParamRange(face, out start, out end, true);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool GetParamRangeV(ABB.Robotics.RobotStudio.Stations.Face face, out double start, out double end)
        {
            return GetParamRange(face, out start, out end, false);
        }

        public FaceService()
        {
        }
    }

    internal class FaceterService : RobotStudio.API.Internal.IApiFaceterService
    {
        public FaceterService()
        {
        }
    }

    /// <summary>
    /// Holds one instance of each geometry service, created in the constructor, and hands them out
    /// through read-only properties.
    /// </summary>
    public class GeometryService : RobotStudio.API.Internal.IApiGeometryService, IDisposable
    {
        public virtual RobotStudio.API.Internal.IApiGeoModelerService Modeler
        {
            get { return _modelerService; }
        }

        public virtual RobotStudio.API.Internal.IApiBodyService Body
        {
            get { return _bodyService; }
        }

        public virtual RobotStudio.API.Internal.IApiShellService Shell
        {
            get { return _shellService; }
        }

        public virtual RobotStudio.API.Internal.IApiFaceService Face
        {
            get { return _faceService; }
        }

        public virtual RobotStudio.API.Internal.IApiEdgeService Edge
        {
            get { return _edgeService; }
        }

        public virtual RobotStudio.API.Internal.IApiCoedgeService Coedge
        {
            get { return _coedgeService; }
        }

        public virtual RobotStudio.API.Internal.IApiWireService Wire
        {
            get { return _wireService; }
        }

        public virtual RobotStudio.API.Internal.IApiLoopService Loop
        {
            get { return _loopService; }
        }

        public virtual RobotStudio.API.Internal.IApiVertexService Vertex
        {
            get { return _vertexService; }
        }

        public virtual RobotStudio.API.Internal.IApiGeoPersistenceService Persistence
        {
            get { return _persistenceService; }
        }

        public virtual RobotStudio.API.Internal.IApiFaceterService Faceter
        {
            get { return _faceterService; }
        }

        public virtual RobotStudio.API.Internal.IApiGeoConverter Converter
        {
            get { return _converterService; }
        }

        public virtual RobotStudio.API.Internal.IApiGraphService Graph
        {
            get { return _graphService; }
        }

        public virtual RobotStudio.API.Internal.IApiGeoThreadingService Threading
        {
            get { return _threadingService; }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Disposal drops both kernel references in reverse order. From a count of 2, the
            // converter's disposal leaves 1, and ShutdownAcis below reaches 0 and stops the
            // kernel. The other services are not disposed here.
            if (disposing)
            {
                ((IDisposable)_converterService).Dispose();
                AcisInit.ShutdownAcis();
            }
        }

        public GeometryService()
        {
            // A kernel reference is taken before any service is built, and ConverterService then
            // takes a second one. Example from a count of 0: this line starts the kernel at 1, and
            // the converter raises the count to 2.
            AcisInit.InitializeAcis();
            _modelerService = new ModelerService();
            _bodyService = new BodyService();
            _shellService = new ShellService();
            _coedgeService = new CoedgeService();
            _edgeService = new EdgeService();
            _faceService = new FaceService();
            _loopService = new LoopService();
            _vertexService = new VertexService();
            _wireService = new WireService();
            _persistenceService = new PersistenceService();
            _faceterService = new FaceterService();
            _converterService = new ConverterService();
            _graphService = new GraphService();
            _threadingService = new ThreadingService();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private RobotStudio.API.Internal.IApiGeoModelerService _modelerService;
        private RobotStudio.API.Internal.IApiBodyService _bodyService;
        private RobotStudio.API.Internal.IApiShellService _shellService;
        private RobotStudio.API.Internal.IApiFaceService _faceService;
        private RobotStudio.API.Internal.IApiEdgeService _edgeService;
        private RobotStudio.API.Internal.IApiCoedgeService _coedgeService;
        private RobotStudio.API.Internal.IApiWireService _wireService;
        private RobotStudio.API.Internal.IApiLoopService _loopService;
        private RobotStudio.API.Internal.IApiVertexService _vertexService;
        private RobotStudio.API.Internal.IApiGeoPersistenceService _persistenceService;
        private RobotStudio.API.Internal.IApiFaceterService _faceterService;
        private RobotStudio.API.Internal.IApiGeoConverter _converterService;
        private RobotStudio.API.Internal.IApiGraphService _graphService;
        private RobotStudio.API.Internal.IApiGeoThreadingService _threadingService;
    }

    internal class ShellService : RobotStudio.API.Internal.IApiShellService
    {
        public ShellService()
        {
        }
    }

    internal class LoopService : RobotStudio.API.Internal.IApiLoopService
    {
        public LoopService()
        {
        }
    }

    internal class VertexService : RobotStudio.API.Internal.IApiVertexService
    {
        public VertexService()
        {
        }
    }

    internal class WireService : RobotStudio.API.Internal.IApiWireService
    {
        public WireService()
        {
        }
    }

    public class PersistenceService : RobotStudio.API.Internal.IApiGeoPersistenceService
    {
        public PersistenceService()
        {
        }
    }

    public class ThreadingService : RobotStudio.API.Internal.IApiGeoThreadingService
    {
        public virtual unsafe void InitializeThread()
        {
            IntPtr stream = IntPtr.Zero;
            // When a stream is available it moves from the unused bag to the used bag; otherwise
            // stream stays IntPtr.Zero and a null pointer goes to StartAcisThread. ConcurrentBag
            // allows TryTake and Add from several threads at once.
            if (_unusedHistoryStreams.TryTake(out stream))
            {
                _usedHistoryStreams.Add(stream);
            }
            Module1.StartAcisThread((HISTORY_STREAM*)stream.ToPointer());
        }

        public virtual void ShutdownThread()
        {
            // Streams moved to the used bag are not put back by this method.
            Module1.StopAcisThread();
        }

        private ConcurrentBag<IntPtr> _unusedHistoryStreams;
        private ConcurrentBag<IntPtr> _usedHistoryStreams;

        public ThreadingService()
        {
            _unusedHistoryStreams = new ConcurrentBag<IntPtr>();
            _usedHistoryStreams = new ConcurrentBag<IntPtr>();
        }
    }

    /// <summary>
    /// Undo record for reversing a face or wire. Undo and Redo both run the same reversal, so each
    /// call flips the stored object again.
    /// </summary>
    internal class ReverseDirectionBackup : RobotStudio.API.Core.IUndoChange
    {
        public ReverseDirectionBackup(RobotStudio.API.Internal.IGeometryObject pGeoObj)
        {
            _pGeoObj = pGeoObj;
        }

        public virtual void Undo()
        {
            Roll();
        }

        public virtual void Redo()
        {
            Roll();
        }

        /// <summary>
        /// Nothing is done when the delta state closes or reopens.
        /// </summary>
        public virtual void OnCloseDeltaState()
        {
        }

        public virtual void OnReopenDeltaState()
        {
        }

        private void Roll()
        {
            // Face is tested before wire; any other kind of geometry object, or null, throws a
            // plain Exception.
            ABB.Robotics.RobotStudio.Stations.Face face = _pGeoObj as ABB.Robotics.RobotStudio.Stations.Face;
            ABB.Robotics.RobotStudio.Stations.Wire wire = _pGeoObj as ABB.Robotics.RobotStudio.Stations.Wire;
            if (face != null)
            {
                RobotStudio.API.Internal.ApiServices.Geometry.Modeler.ReverseFace(face, true);
            }
            else if (wire != null)
            {
                RobotStudio.API.Internal.ApiServices.Geometry.Modeler.ReverseWire(wire, true);
            }
            else
            {
                throw new Exception();
            }
        }

        private RobotStudio.API.Internal.IGeometryObject _pGeoObj;
    }
}
