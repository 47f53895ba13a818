// Stand-in for the geometry kernel: entities in native blocks, block bodies with their whole
// topology, entity lists, and the kernel's answers computed from what it was given. Booleans work
// on the set of unit cells that a body fills.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

public static unsafe partial class Kernel
{
    /// <summary>Error codes the stand-in gives; 0 is success.</summary>
    public const int SelfBoolean = 7;
    public const int ParameterOutOfRange = 9;
    public const int SingularTransform = -11;

    internal sealed class Ent
    {
        internal EntityKind Kind;
        internal IntPtr Block;
        internal readonly List<Ent> Children = new List<Ent>();
        internal Ent Edge, Next, Previous, Start, End;
        internal bool Reversed;
        internal double[] Position, Origin, U, V;
        internal double URange, VRange;
        internal HashSet<(int X, int Y, int Z)> Cells;
        internal double[] Transform;
        internal string Material;
        internal readonly List<double[][]> Facets = new List<double[][]>();
    }

    private sealed class EntList
    {
        internal readonly List<IntPtr> Items = new List<IntPtr>();
        internal int Cursor;
    }

    private static readonly Stack<IntPtr> _freeBlocks = new Stack<IntPtr>();

    /// <summary>Entity blocks freed and kept for reuse.</summary>
    public static int FreeBlockCount
    {
        get { return _freeBlocks.Count; }
    }

    internal static IntPtr NewBlock(object data)
    {
        IntPtr block = _freeBlocks.Count > 0 ? _freeBlocks.Pop() : (IntPtr)NativeMemory.Alloc((nuint)IntPtr.Size);
        *(IntPtr*)block = GCHandle.ToIntPtr(GCHandle.Alloc(data));
        return block;
    }

    internal static object Data(void* block)
    {
        return block == null ? null : GCHandle.FromIntPtr(*(IntPtr*)block).Target;
    }

    internal static void FreeBlock(IntPtr block)
    {
        GCHandle.FromIntPtr(*(IntPtr*)block).Free();
        *(IntPtr*)block = IntPtr.Zero;
        _freeBlocks.Push(block);
    }

    private static Ent New(EntityKind kind, Ent owner)
    {
        Ent e = new Ent { Kind = kind };
        e.Block = NewBlock(e);
        owner?.Children.Add(e);
        return e;
    }

    internal static Ent Get(void* entity)
    {
        return (Ent)Data(entity);
    }

    /// <summary>The entity and all below it, each once: children, a coedge's edge, an edge's vertices.</summary>
    private static List<Ent> Reach(Ent root)
    {
        List<Ent> found = new List<Ent>();
        HashSet<Ent> seen = new HashSet<Ent>();
        void Visit(Ent e)
        {
            if (e == null || !seen.Add(e))
            {
                return;
            }
            found.Add(e);
            e.Children.ForEach(Visit);
            Visit(e.Edge);
            Visit(e.Start);
            Visit(e.End);
        }
        Visit(root);
        return found;
    }

    private static void Delete(Ent root)
    {
        Reach(root).ForEach(e => FreeBlock(e.Block));
    }

    /// <summary>Releases the kept entity blocks.</summary>
    public static void ClearFreeLists()
    {
        while (_freeBlocks.Count > 0)
        {
            NativeMemory.Free((void*)_freeBlocks.Pop());
        }
    }

    public static EntityKind KindOf(ENTITY* entity)
    {
        return Get(entity).Kind;
    }

    // ---- entity lists ----

    private static ENTITY_LIST* NewList(IEnumerable<Ent> entities)
    {
        EntList list = new EntList();
        list.Items.AddRange(entities.Select(e => e.Block));
        return (ENTITY_LIST*)NewBlock(list);
    }

    /// <summary>Every entity of the kind at or below the given one, in the order the topology gives.</summary>
    public static ENTITY_LIST* List(ENTITY* owner, EntityKind kind)
    {
        return NewList(Reach(Get(owner)).Where(e => e.Kind == kind));
    }

    /// <summary>The entities directly below: a body's lumps and wires, a lump's shells, a shell's faces.</summary>
    public static ENTITY_LIST* Children(ENTITY* owner)
    {
        return NewList(Get(owner).Children);
    }

    public static void DeleteList(ENTITY_LIST* list)
    {
        FreeBlock((IntPtr)list);
    }

    public static int Count(ENTITY_LIST* list)
    {
        return ((EntList)Data(list)).Items.Count;
    }

    public static void Rewind(ENTITY_LIST* list)
    {
        ((EntList)Data(list)).Cursor = 0;
    }

    public static ENTITY* Next(ENTITY_LIST* list)
    {
        EntList l = (EntList)Data(list);
        return l.Cursor < l.Items.Count ? (ENTITY*)l.Items[l.Cursor++] : null;
    }

    // ---- bodies ----

    /// <summary>A block body: the cells from (x, y, z) spanning the given sizes.</summary>
    public static BODY* MakeBlock(int x, int y, int z, int sizeX, int sizeY, int sizeZ)
    {
        HashSet<(int, int, int)> cells = new HashSet<(int, int, int)>();
        for (int i = 0; i < sizeX; i++)
            for (int j = 0; j < sizeY; j++)
                for (int k = 0; k < sizeZ; k++)
                    cells.Add((x + i, y + j, z + k));
        return (BODY*)BodyFromCells(cells).Block;
    }

    /// <summary>The cells a body fills.</summary>
    public static HashSet<(int X, int Y, int Z)> Cells(BODY* body)
    {
        return new HashSet<(int X, int Y, int Z)>(Get(body).Cells);
    }

    public static double[] Position(VERTEX* vertex)
    {
        return (double[])Get(vertex).Position.Clone();
    }

    /// <summary>One lump per connected piece; a piece that fills its bounding box gets a block's faces.</summary>
    private static Ent BodyFromCells(HashSet<(int X, int Y, int Z)> cells)
    {
        Ent body = New(EntityKind.Body, null);
        body.Cells = new HashSet<(int X, int Y, int Z)>(cells);
        body.Transform = Identity();
        HashSet<(int X, int Y, int Z)> left = new HashSet<(int X, int Y, int Z)>(cells);
        foreach ((int X, int Y, int Z) seed in cells.OrderBy(c => c.X).ThenBy(c => c.Y).ThenBy(c => c.Z))
        {
            if (!left.Remove(seed))
            {
                continue;
            }
            HashSet<(int X, int Y, int Z)> piece = new HashSet<(int X, int Y, int Z)> { seed };
            Queue<(int X, int Y, int Z)> queue = new Queue<(int X, int Y, int Z)>(piece);
            while (queue.Count > 0)
            {
                (int x, int y, int z) = queue.Dequeue();
                foreach ((int X, int Y, int Z) n in new[] { (x + 1, y, z), (x - 1, y, z), (x, y + 1, z), (x, y - 1, z), (x, y, z + 1), (x, y, z - 1) })
                {
                    if (left.Remove(n))
                    {
                        piece.Add(n);
                        queue.Enqueue(n);
                    }
                }
            }
            Ent lump = New(EntityKind.Lump, body);
            lump.Cells = piece;
            Ent shell = New(EntityKind.Shell, lump);
            int[] lo = { piece.Min(c => c.X), piece.Min(c => c.Y), piece.Min(c => c.Z) };
            int[] hi = { piece.Max(c => c.X) + 1, piece.Max(c => c.Y) + 1, piece.Max(c => c.Z) + 1 };
            // Only a lump that fills its whole bounding box gets faces here, and any other lump
            // keeps a shell with no faces. In the real kernel, a solid lump is always bounded by
            // faces.
            if ((hi[0] - lo[0]) * (hi[1] - lo[1]) * (hi[2] - lo[2]) == piece.Count)
            {
                BuildBlockFaces(shell, lo, hi);
            }
        }
        return body;
    }

    // Each face: the fixed axis, which side, and the axes of its first (u) and second (v) side,
    // chosen so that u × v points out of the block.
    private static readonly (int Axis, bool High, int U, int V)[] _blockFaces =
    {
        (2, false, 1, 0), (2, true, 0, 1), (1, false, 0, 2), (1, true, 2, 0), (0, false, 2, 1), (0, true, 1, 2)
    };

    private static void BuildBlockFaces(Ent shell, int[] lo, int[] hi)
    {
        Dictionary<(double, double, double), Ent> vertices = new Dictionary<(double, double, double), Ent>();
        Dictionary<(Ent, Ent), Ent> edges = new Dictionary<(Ent, Ent), Ent>();
        foreach ((int axis, bool high, int u, int v) in _blockFaces)
        {
            int[] origin = (int[])lo.Clone();
            origin[axis] = high ? hi[axis] : lo[axis];
            Ent face = New(EntityKind.Face, shell);
            face.Origin = origin.Select(c => (double)c).ToArray();
            face.U = Axis(u);
            face.V = Axis(v);
            face.URange = hi[u] - lo[u];
            face.VRange = hi[v] - lo[v];
            Ent[] corners = new Ent[4];
            for (int k = 0; k < 4; k++)
            {
                int[] p = (int[])origin.Clone();
                p[u] += k == 1 || k == 2 ? hi[u] - lo[u] : 0;
                p[v] += k >= 2 ? hi[v] - lo[v] : 0;
                corners[k] = VertexAt(vertices, p[0], p[1], p[2]);
            }
            Ent loop = New(EntityKind.Loop, face);
            for (int k = 0; k < 4; k++)
            {
                Ent from = corners[k], to = corners[(k + 1) % 4];
                Ent coedge = New(EntityKind.Coedge, loop);
                if (edges.TryGetValue((to, from), out Ent edge))
                {
                    coedge.Reversed = true;
                }
                else
                {
                    edge = NewEdge(from, to);
                    edges.Add((from, to), edge);
                }
                coedge.Edge = edge;
            }
            Ring(loop.Children);
        }
    }

    /// <summary>The vertex at a point, made the first time the point is asked for.</summary>
    private static Ent VertexAt(Dictionary<(double, double, double), Ent> vertices, double x, double y, double z)
    {
        if (!vertices.TryGetValue((x, y, z), out Ent v))
        {
            v = New(EntityKind.Vertex, null);
            v.Position = new[] { x, y, z };
            vertices.Add((x, y, z), v);
        }
        return v;
    }

    private static Ent NewEdge(Ent start, Ent end)
    {
        Ent edge = New(EntityKind.Edge, null);
        edge.Start = start;
        edge.End = end;
        return edge;
    }

    private static void Ring(List<Ent> coedges)
    {
        for (int k = 0; k < coedges.Count; k++)
        {
            coedges[k].Next = coedges[(k + 1) % coedges.Count];
            coedges[(k + 1) % coedges.Count].Previous = coedges[k];
        }
    }

    private static double[] Axis(int axis)
    {
        double[] d = new double[3];
        d[axis] = 1;
        return d;
    }

    /// <summary>Lone edges, each given by its two end points; one vertex per distinct point.</summary>
    public static ENTITY_LIST* MakeEdges(params double[][] segments)
    {
        Dictionary<(double, double, double), Ent> vertices = new Dictionary<(double, double, double), Ent>();
        return NewList(segments.Select(s => NewEdge(VertexAt(vertices, s[0], s[1], s[2]), VertexAt(vertices, s[3], s[4], s[5]))).ToList());
    }

    // ---- topology questions ----

    public static EDGE* CoedgeEdge(COEDGE* coedge)
    {
        return (EDGE*)Get(coedge).Edge.Block;
    }

    public static VERTEX* CoedgeStart(COEDGE* coedge)
    {
        Ent c = Get(coedge);
        return (VERTEX*)(c.Reversed ? c.Edge.End : c.Edge.Start).Block;
    }

    public static VERTEX* CoedgeEnd(COEDGE* coedge)
    {
        Ent c = Get(coedge);
        return (VERTEX*)(c.Reversed ? c.Edge.Start : c.Edge.End).Block;
    }

    public static COEDGE* CoedgeNext(COEDGE* coedge)
    {
        Ent next = Get(coedge).Next;
        return next == null ? null : (COEDGE*)next.Block;
    }

    public static COEDGE* CoedgePrevious(COEDGE* coedge)
    {
        Ent previous = Get(coedge).Previous;
        return previous == null ? null : (COEDGE*)previous.Block;
    }

    public static VERTEX* EdgeStart(EDGE* edge)
    {
        return (VERTEX*)Get(edge).Start.Block;
    }

    public static VERTEX* EdgeEnd(EDGE* edge)
    {
        return (VERTEX*)Get(edge).End.Block;
    }

    /// <summary>1 where the edge runs against its curve, else 0.</summary>
    public static int EdgeSense(EDGE* edge)
    {
        // No code here sets Reversed on an edge, only on coedges, so every edge reports 0. The
        // real kernel reports the sense that an edge actually has against its curve.
        return Get(edge).Reversed ? 1 : 0;
    }

    /// <summary>The face's range in u (or v); 0 where the entity has no parameter range.</summary>
    public static int ParamRange(FACE* face, int u, double* start, double* end)
    {
        Ent f = Get(face);
        if (f.Kind != EntityKind.Face || f.U == null)
        {
            return 0;
        }
        *start = 0;
        *end = u != 0 ? f.URange : f.VRange;
        // The range reported here always starts at 0 and runs the length of the face's side. A
        // real surface's parameter range can start at any value.
        return 1;
    }

    private static double[] PointAt(Ent face, double u, double v)
    {
        return Enumerable.Range(0, 3).Select(i => face.Origin[i] + u * face.U[i] + v * face.V[i]).ToArray();
    }

    /// <summary>A wire body with one edge along the face's iso-parameter line.</summary>
    public static int MakeParamCurve(FACE* face, int u, double param, BODY** curve)
    {
        Ent f = Get(face);
        if (param < 0 || param > (u != 0 ? f.VRange : f.URange))
        {
            return ParameterOutOfRange;
        }
        Ent body = New(EntityKind.Body, null);
        body.Cells = new HashSet<(int X, int Y, int Z)>();
        body.Transform = Identity();
        Ent start = New(EntityKind.Vertex, null), end = New(EntityKind.Vertex, null);
        start.Position = u != 0 ? PointAt(f, 0, param) : PointAt(f, param, 0);
        end.Position = u != 0 ? PointAt(f, f.URange, param) : PointAt(f, param, f.VRange);
        Ent wire = New(EntityKind.Wire, body);
        New(EntityKind.Coedge, wire).Edge = NewEdge(start, end);
        *curve = (BODY*)body.Block;
        return 0;
    }

    /// <summary>Turns the face over: each of its coedges runs the other way.</summary>
    public static void ReverseFace(FACE* face)
    {
        foreach (Ent loop in Get(face).Children)
        {
            Reverse(loop);
        }
    }

    public static void ReverseWire(WIRE* wire)
    {
        Reverse(Get(wire));
    }

    private static void Reverse(Ent coedgeOwner)
    {
        foreach (Ent c in coedgeOwner.Children)
        {
            c.Reversed = !c.Reversed;
            (c.Next, c.Previous) = (c.Previous, c.Next);
        }
        coedgeOwner.Children.Reverse();
    }

    // ---- booleans ----

    /// <summary>Combines copies of the two bodies into a new one; the inputs stay as they are.</summary>
    public static int Boolean(BoolType type, BODY* blank, BODY* tool, BODY** result)
    {
        if (blank == tool)
        {
            return SelfBoolean;
        }
        Ent a = BodyFromCells(Get(blank).Cells), b = BodyFromCells(Get(tool).Cells);
        HashSet<(int X, int Y, int Z)> cells = new HashSet<(int X, int Y, int Z)>(a.Cells);
        switch (type)
        {
            case BoolType.Union:
                cells.UnionWith(b.Cells);
                break;
            case BoolType.Intersection:
                cells.IntersectWith(b.Cells);
                break;
            default:
                cells.ExceptWith(b.Cells);
                break;
        }
        Delete(a);
        Delete(b);
        *result = (BODY*)BodyFromCells(cells).Block;
        return 0;
    }

    /// <summary>One body per lump of the given body, which is used up.</summary>
    public static ENTITY_LIST* Separate(BODY* body)
    {
        Ent b = Get(body);
        List<Ent> pieces = b.Children.Where(l => l.Kind == EntityKind.Lump).Select(l => BodyFromCells(l.Cells)).ToList();
        Delete(b);
        return NewList(pieces);
    }

    // ---- materials ----

    public static void SetMaterial(ENTITY* entity, string material)
    {
        Get(entity).Material = material;
    }

    public static string GetMaterial(ENTITY* entity)
    {
        return Get(entity).Material;
    }

    public static void RemoveMaterial(ENTITY* entity)
    {
        Get(entity).Material = null;
    }

    // ---- transforms ----

    private static double[] Identity()
    {
        return new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
    }

    /// <summary>Applies a row-major 4×4 matrix after the body's transform.</summary>
    public static void ApplyTransform(BODY* body, double* matrix)
    {
        Ent b = Get(body);
        double[] t = new double[16];
        for (int r = 0; r < 4; r++)
            for (int c = 0; c < 4; c++)
                for (int k = 0; k < 4; k++)
                    t[r * 4 + c] += matrix[r * 4 + k] * b.Transform[k * 4 + c];
        b.Transform = t;
    }

    /// <summary>Bakes the body's transform into its geometry and resets it to identity.</summary>
    public static int FixTransform(BODY* body)
    {
        Ent b = Get(body);
        double[] t = b.Transform;
        double det = t[0] * (t[5] * t[10] - t[6] * t[9]) - t[1] * (t[4] * t[10] - t[6] * t[8]) + t[2] * (t[4] * t[9] - t[5] * t[8]);
        if (Math.Abs(det) < 1e-12)
        {
            return SingularTransform;
        }
        double[] Map(double[] p, double w)
        {
            return p == null ? null : Enumerable.Range(0, 3).Select(r => t[r * 4] * p[0] + t[r * 4 + 1] * p[1] + t[r * 4 + 2] * p[2] + t[r * 4 + 3] * w).ToArray();
        }
        foreach (Ent e in Reach(b))
        {
            e.Position = Map(e.Position, 1);
            e.Origin = Map(e.Origin, 1);
            e.U = Map(e.U, 0);
            e.V = Map(e.V, 0);
            if (e.Cells != null)
            {
                e.Cells = new HashSet<(int X, int Y, int Z)>(e.Cells.Select(c => Map(new[] { c.X + 0.5, c.Y + 0.5, c.Z + 0.5 }, 1))
                                                                     .Select(p => ((int)Math.Floor(p[0]), (int)Math.Floor(p[1]), (int)Math.Floor(p[2]))));
            }
        }
        b.Transform = Identity();
        return 0;
    }

    // ---- faceting ----

    /// <summary>Gives each face at or below the entity two triangles, kept on the face.</summary>
    public static void Facet(ENTITY* entity)
    {
        foreach (Ent f in Reach(Get(entity)).Where(e => e.Kind == EntityKind.Face && e.U != null))
        {
            // Each face gets exactly two triangles, whatever its size. The real faceter's count
            // depends on the surface and the refinement settings.
            double[] a = PointAt(f, 0, 0), b = PointAt(f, f.URange, 0), c = PointAt(f, f.URange, f.VRange), d = PointAt(f, 0, f.VRange);
            f.Facets.Clear();
            f.Facets.Add(new[] { a, b, c });
            f.Facets.Add(new[] { a, c, d });
        }
    }

    public static int FacetCount(FACE* face)
    {
        return Get(face).Facets.Count;
    }
}
