// The host's part: creates the geometry service, makes two block bodies with the kernel stand-in,
// and runs each of the module's jobs through the service, printing one line per result.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Core;
using RobotStudio.API.Internal;
using RobotStudio.Services.Geometry;

internal static unsafe class Program
{
    /// <summary>
    /// One shared instance handed to every Wrap and modeler call, so every wrapped object and
    /// result body in this run belongs to the same GraphicComponent.
    /// </summary>
    private static readonly GraphicComponent Instance = new GraphicComponent();
    /// <summary>
    /// Set at the start of Main, and Wrap reads it, so a Wrap call made before that assignment
    /// fails with a NullReferenceException.
    /// </summary>
    private static GeometryService _geometry;

    private static int Main(string[] args)
    {
        // Each argument splits on commas, and each piece that is not a whole number becomes 0, so
        // "3,x,2" gives {3, 0, 2}; with no arguments the two defaults are parsed the same way.
        int[][] sizes = (args.Length == 0 ? new[] { "2,2,2", "1,1,4" } : args).Select(a => a.Split(',').Select(p => int.TryParse(p, out int n) ? n : 0).ToArray()).ToArray();
        // Accepts only two sizes of three numbers, all at least 1: "3,x,2" fails on its 0 and
        // "1,2" on its length, and either exits with code 2 before any service exists.
        if (sizes.Length != 2 || sizes.Any(s => s.Length != 3 || s.Any(n => n < 1)))
        {
            Console.Error.WriteLine("usage: Example [X,Y,Z X,Y,Z]   (two block sizes, whole numbers of at least 1)");
            return 2;
        }
        _geometry = new GeometryService();
        ApiServices.Geometry = _geometry;
        GeoPart part = new GeoPart();
        Body first = Wrap<Body>(Kernel.MakeBlock(0, 0, 0, sizes[0][0], sizes[0][1], sizes[0][2]));
        Body second = Wrap<Body>(Kernel.MakeBlock(1, 1, 0, sizes[1][0], sizes[1][1], sizes[1][2]));
        Console.WriteLine($"blocks: {Describe(first)} at (0, 0, 0) and {Describe(second)} at (1, 1, 0)");

        IApiGeoModelerService modeler = _geometry.Modeler;
        Report("join", modeler.JoinBodies(part, Instance, first, second, true, false));
        Report("cut", modeler.CutBodies(part, Instance, first, second, false));
        Report("intersect", modeler.IntersectBodies(part, Instance, first, second, false));

        // Which face and coedge come first is the kernel's list order; the later steps only need
        // some face of the first block and one of its coedges.
        Face face = Wrap<Face>(First(Entity(first), EntityKind.Face));
        Coedge start = Wrap<Coedge>(First(Entity(face), EntityKind.Coedge));
        List<string> walk = new List<string>();
        Coedge coedge = start;
        // A do-while, so the start coedge's vertex is recorded before the first comparison. The
        // test compares kernel entities, not wrapper objects, so it ends whether or not Next
        // returns the very object built for start.
        do
        {
            walk.Add(At(_geometry.Coedge.GetStartVertex(coedge)));
            coedge = _geometry.Coedge.Next(coedge);
        } while (Entity(coedge) != Entity(start));
        Console.WriteLine($"coedge walk round the first face: {string.Join(" -> ", walk)} -> back to the first coedge");
        Edge edge = _geometry.Coedge.GetEdge(start);
        Console.WriteLine($"edge: from {At(_geometry.Edge.GetStartVertex(edge))} to {At(_geometry.Edge.GetEndVertex(edge))}");

        _geometry.Face.GetParamRangeU(face, out double u0, out double u1);
        _geometry.Face.GetParamRangeV(face, out double v0, out double v1);
        Console.WriteLine($"face parameter ranges: u {u0}..{u1}, v {v0}..{v1}");
        // The curve crosses the u range at the middle of the v range: a v range of 0..2 gives v =
        // 1.
        Body curve = modeler.CreateParamCurveU(part, Instance, face, (v0 + v1) / 2);
        Edge curveEdge = Wrap<Edge>(First(Entity(curve), EntityKind.Edge));
        Console.WriteLine($"parameter curve in u at v = {(v0 + v1) / 2}: from {At(_geometry.Edge.GetStartVertex(curveEdge))} to {At(_geometry.Edge.GetEndVertex(curveEdge))}");

        string before = At(_geometry.Coedge.GetStartVertex(start));
        // Not silent, so the reversal is recorded and the Undo and Redo calls below have it to act
        // on; every reading is taken through the same start coedge.
        modeler.ReverseFace(face, false);
        string reversed = At(_geometry.Coedge.GetStartVertex(start));
        UndoRecorder.Undo();
        string undone = At(_geometry.Coedge.GetStartVertex(start));
        UndoRecorder.Redo();
        Console.WriteLine($"face reversed: first coedge starts at {before}, reversed {reversed}, undone {undone}, redone {At(_geometry.Coedge.GetStartVertex(start))}");

        IApiGraphService graphs = _geometry.Graph;
        IntPtr graph = (IntPtr)Kernel.MakeGraph(Kernel.List(Entity(face), EntityKind.Edge));
        Console.WriteLine($"graph of the face's edges: connected {graphs.IsConnected(graph)}, cyclic {graphs.IsCyclic(graph)}, tree {graphs.IsTree(graph)}, linear {graphs.IsLinear(graph)}");
        Vertex from = _geometry.Coedge.GetStartVertex(start);
        Vertex to = _geometry.Coedge.GetEndVertex(_geometry.Coedge.Next(start));
        IntPtr path = graphs.GetShortestPath(graph, from, to, true);
        ENTITY_LIST* pathVertices = Kernel.GraphVertices((generic_graph*)path);
        List<string> stops = new List<string>();
        for (ENTITY* v = Kernel.Next(pathVertices); v != null; v = Kernel.Next(pathVertices))
        {
            stops.Add(At(Wrap<Vertex>(v)));
        }
        Console.WriteLine($"shortest path: {string.Join(" -> ", stops)}, linear {graphs.IsLinear(path)}");
        graphs.Delete(path);
        graphs.Delete(graph);

        bool started = false, stopped = false;
        // The flags are captured locals written by the worker; reading them only after Join makes
        // both writes visible to the main thread.
        Thread worker = new Thread(() =>
        {
            _geometry.Threading.InitializeThread();
            started = Kernel.ThreadStream != null;
            _geometry.Threading.ShutdownThread();
            stopped = Kernel.ThreadStream == null;
        });
        worker.Start();
        worker.Join();
        Console.WriteLine($"thread: kernel started on it {started}, stopped {stopped}");

        ((IDisposable)_geometry.Converter).Dispose();
        Console.WriteLine($"converter disposed: kernel still running for the geometry service {Kernel.IsRunning}");
        return 0;
    }

    /// <summary>
    /// The cast leaves a null result as null and throws InvalidCastException when the returned
    /// object is not a T.
    /// </summary>
    private static T Wrap<T>(void* entity) where T : class
    {
        return (T)_geometry.Modeler.GetObjectFromEntity(new IntPtr(entity), Instance);
    }

    private static ENTITY* Entity(object geometryObject)
    {
        return (ENTITY*)AcisObjectManager.GetGeoObjectEntity((IGeometryObject)geometryObject);
    }

    private static ENTITY* First(ENTITY* owner, EntityKind kind)
    {
        return Kernel.Next(Kernel.List(owner, kind));
    }

    /// <summary>
    /// Joins the position's coordinates, so a vertex at 1, 0 and 2 prints as "(1, 0, 2)".
    /// </summary>
    private static string At(Vertex vertex)
    {
        return "(" + string.Join(", ", Kernel.Position((VERTEX*)Entity(vertex))) + ")";
    }

    /// <summary>
    /// Each axis's extent is its maximum minus its minimum plus one, so cells with X, Y and Z all
    /// in 0..1 give "2x2x2"; an empty cell set makes Max throw InvalidOperationException.
    /// </summary>
    private static string Describe(Body body)
    {
        HashSet<(int X, int Y, int Z)> cells = Kernel.Cells((BODY*)Entity(body));
        return $"{cells.Max(c => c.X) - cells.Min(c => c.X) + 1}x{cells.Max(c => c.Y) - cells.Min(c => c.Y) + 1}x{cells.Max(c => c.Z) - cells.Min(c => c.Z) + 1}";
    }

    /// <summary>
    /// Uses the singular only for exactly one body: two bodies of 6 and 2 cells print as "cut: 2
    /// bodies, cells 6 + 2", and none as "cut: 0 bodies, cells ".
    /// </summary>
    private static void Report(string operation, List<Body> bodies)
    {
        Console.WriteLine($"{operation}: {bodies.Count} bod{(bodies.Count == 1 ? "y" : "ies")}, cells {string.Join(" + ", bodies.Select(b => Kernel.Cells((BODY*)Entity(b)).Count))}");
    }
}
