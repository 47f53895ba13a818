// Stand-in for the host program that loads the module: only the types and members that the
// module calls or implements, with the plainest behaviour that lets its code run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;

namespace ABB.Robotics.Math
{
    /// <summary>A 4×4 transform, row-major, acting on column vectors (translation in column 3).</summary>
    public class Matrix4
    {
        private readonly double[] _values;

        public Matrix4(params double[] rowMajor)
        {
            if (rowMajor.Length != 16)
            {
                throw new ArgumentException("A 4×4 matrix takes 16 values.", nameof(rowMajor));
            }
            _values = (double[])rowMajor.Clone();
        }

        public double this[int row, int column]
        {
            get { return _values[row * 4 + column]; }
        }
    }
}

namespace ABB.Robotics.RobotStudio
{
    public delegate void ProgressNotification(double progress);

    public interface IProgressCallback
    {
        bool SupportsCancel { set; }
        bool CancelRequested { get; }
        void SetProgress(double progress);
    }

    public class ProjectObject
    {
        public string Name { get; set; }
    }
}

namespace ABB.Robotics.RobotStudio.Stations
{
    public class GraphicComponent
    {
    }

    public class Part : ProjectObject
    {
    }

    public class Body : global::RobotStudio.API.Internal.GeometryObject
    {
        public Body(IntPtr entity, GraphicComponent instance) : base(entity, instance) { }
    }

    public class Face : global::RobotStudio.API.Internal.GeometryObject
    {
        public Face(IntPtr entity, GraphicComponent instance) : base(entity, instance) { }
    }

    public class Edge : global::RobotStudio.API.Internal.GeometryObject
    {
        public Edge(IntPtr entity, GraphicComponent instance) : base(entity, instance) { }
    }

    public class Coedge : global::RobotStudio.API.Internal.GeometryObject
    {
        public Coedge(IntPtr entity, GraphicComponent instance) : base(entity, instance) { }
    }

    public class Vertex : global::RobotStudio.API.Internal.GeometryObject
    {
        public Vertex(IntPtr entity, GraphicComponent instance) : base(entity, instance) { }
    }

    public class Wire : global::RobotStudio.API.Internal.GeometryObject
    {
        public Wire(IntPtr entity, GraphicComponent instance) : base(entity, instance) { }
    }

    public class Loop : global::RobotStudio.API.Internal.GeometryObject
    {
        public Loop(IntPtr entity, GraphicComponent instance) : base(entity, instance) { }
    }

    public class Shell : global::RobotStudio.API.Internal.GeometryObject
    {
        public Shell(IntPtr entity, GraphicComponent instance) : base(entity, instance) { }
    }
}

namespace RobotStudio.API.Core
{
    public interface IUndoChange
    {
        void Undo();
        void Redo();
        void OnCloseDeltaState();
        void OnReopenDeltaState();
    }

    /// <summary>The host's undo history: recorded changes, undone and redone from the last.</summary>
    public static class UndoRecorder
    {
        private static readonly List<IUndoChange> _done = new List<IUndoChange>();
        private static readonly Stack<IUndoChange> _undone = new Stack<IUndoChange>();

        public static int Count
        {
            get { return _done.Count; }
        }

        public static void Record(IUndoChange change)
        {
            _done.Add(change);
            _undone.Clear();
        }

        public static void Undo()
        {
            IUndoChange change = _done[_done.Count - 1];
            _done.RemoveAt(_done.Count - 1);
            change.Undo();
            _undone.Push(change);
        }

        public static void Redo()
        {
            IUndoChange change = _undone.Pop();
            change.Redo();
            _done.Add(change);
        }
    }
}

namespace RobotStudio.API.Internal
{
    public interface IGeometryObject
    {
    }

    /// <summary>What every geometry object of the host keeps: its kernel entity and its instance.</summary>
    public abstract class GeometryObject : IGeometryObject
    {
        internal readonly IntPtr Entity;
        internal readonly GraphicComponent Instance;

        protected GeometryObject(IntPtr entity, GraphicComponent instance)
        {
            Entity = entity;
            Instance = instance;
        }
    }

    public static class AcisObjectManager
    {
        public static IntPtr GetGeoObjectEntity(IGeometryObject obj)
        {
            return ((GeometryObject)obj).Entity;
        }

        public static GraphicComponent GetGeoObjectInstance(IGeometryObject obj)
        {
            return ((GeometryObject)obj).Instance;
        }

        public static BodyDefinition GetBodyDefinition(IntPtr body)
        {
            return new BodyDefinition(body);
        }
    }

    public class BodyDefinition
    {
        internal BodyDefinition(IntPtr acisEntity)
        {
            AcisEntity = acisEntity;
        }

        public IntPtr AcisEntity { get; }
    }

    public class GeoPart
    {
        private readonly List<BodyDefinition> _bodyDefinitions = new List<BodyDefinition>();

        public IEnumerable<BodyDefinition> BodyDefinitions
        {
            get { return _bodyDefinitions; }
        }

        public bool IsDirty { get; private set; }

        public void AddBody(BodyDefinition body)
        {
            _bodyDefinitions.Add(body);
        }

        public void SetDirty()
        {
            IsDirty = true;
        }
    }

    /// <summary>A kernel failure; the kernel's code is the exception's HResult.</summary>
    public class GeoException : Exception
    {
        public GeoException(uint code) : base("The geometry kernel failed with code " + code + ".")
        {
            HResult = (int)code;
        }
    }

    public static class FileServices
    {
        // The characters that a file name on the host cannot hold.
        private static readonly char[] _invalid = "\"<>|:*?\\/".Concat(Enumerable.Range(0, 32).Select(i => (char)i))
                                                                 .Concat(Path.GetInvalidFileNameChars()).ToArray();

        public static string FixFileName(string name, string replacement)
        {
            return string.Join(replacement, name.Split(_invalid));
        }
    }

    public static class ApiServices
    {
        public static IApiGeometryService Geometry { get; set; }
    }

    public interface IApiGeometryService
    {
        IApiGeoModelerService Modeler { get; }
        IApiBodyService Body { get; }
        IApiShellService Shell { get; }
        IApiFaceService Face { get; }
        IApiEdgeService Edge { get; }
        IApiCoedgeService Coedge { get; }
        IApiWireService Wire { get; }
        IApiLoopService Loop { get; }
        IApiVertexService Vertex { get; }
        IApiGeoPersistenceService Persistence { get; }
        IApiFaceterService Faceter { get; }
        IApiGeoConverter Converter { get; }
        IApiGraphService Graph { get; }
        IApiGeoThreadingService Threading { get; }
    }

    public interface IApiGeoModelerService
    {
        List<Body> IntersectBodies(GeoPart pPart, GraphicComponent pInstance, Body pBody1, Body pBody2, bool silent);
        List<Body> JoinBodies(GeoPart pPart, GraphicComponent pInstance, Body pBody1, Body pBody2, bool bSeparateBodies, bool silent);
        List<Body> CutBodies(GeoPart pPart, GraphicComponent pInstance, Body pBody1, Body pBody2, bool silent);
        void RemovePartMaterials(GeoPart pGeoPart);
        void InitializeBodyTransform(Body pBody, Matrix4 pmatOrigin);
        Body CreateParamCurveU(GeoPart pPart, GraphicComponent pInstance, Face pFace, double vParam);
        Body CreateParamCurveV(GeoPart pPart, GraphicComponent pInstance, Face pFace, double uParam);
        void ClearAllFreeLists();
        IGeometryObject GetObjectFromEntity(IntPtr entityPtr, GraphicComponent instance);
        void ReverseFace(Face face, bool silent);
        void ReverseWire(Wire wire, bool silent);
    }

    public interface IApiGraphService
    {
        void Delete(IntPtr acisGraph);
        bool IsConnected(IntPtr acisGraph);
        bool IsLinear(IntPtr acisGraph);
        bool IsCyclic(IntPtr acisGraph);
        bool IsTree(IntPtr acisGraph);
        IntPtr GetShortestPath(IntPtr acisGraph, Vertex startVertex, Vertex endVertex, bool weighted);
    }

    public interface IApiCoedgeService
    {
        Edge GetEdge(Coedge coedge);
        Vertex GetEndVertex(Coedge coedge);
        Vertex GetStartVertex(Coedge coedge);
        Coedge Next(Coedge coedge);
        Coedge Previous(Coedge coedge);
    }

    public interface IApiEdgeService
    {
        Vertex GetStartVertex(Edge edge);
        Vertex GetEndVertex(Edge edge);
    }

    public interface IApiFaceService
    {
        bool GetParamRangeU(Face face, out double start, out double end);
        bool GetParamRangeV(Face face, out double start, out double end);
    }

    public interface IApiGeoThreadingService
    {
        void InitializeThread();
        void ShutdownThread();
    }

    public interface IApiBodyService
    {
    }

    public interface IApiShellService
    {
    }

    public interface IApiWireService
    {
    }

    public interface IApiLoopService
    {
    }

    public interface IApiVertexService
    {
    }

    public interface IApiGeoPersistenceService
    {
    }

    public interface IApiFaceterService
    {
    }

    public interface IApiGeoConverter
    {
    }
}
