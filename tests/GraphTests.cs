/*
 * Builds graphs over kernel edge lists and checks what the graph service answers: shortest paths
 * with their vertex order and length, the shape questions, and the errors for vertices that lie
 * outside the graph or out of reach. Each test gets edges from a block's topology or from
 * Kernel.MakeEdges and turns them into a graph with MakeGraph. Find picks the Vertex wrappers out
 * by position. PathVertices reads a path back as the kernel's raw vertex pointers, so they can be
 * compared with AcisObjectManager.GetGeoObjectEntity of those wrappers.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using Xunit;

public unsafe class GraphTests
{
    private static readonly IApiGraphService Graph = Host.Geometry.Graph;

    private static IntPtr MakeGraph(ENTITY_LIST* edges)
    {
        return (IntPtr)Kernel.MakeGraph(edges);
    }


    private static IntPtr[] PathVertices(IntPtr path)
    {
        ENTITY_LIST* list = Kernel.GraphVertices((generic_graph*)path);
        // Kernel.Next moves the list's cursor on, so each Select step yields the next vertex in
        // path order, and Count fixes how many steps run.
        return Enumerable.Range(0, Kernel.Count(list)).Select(_ => (IntPtr)Kernel.Next(list)).ToArray();
    }

    private static Vertex Find(ENTITY_LIST* edges, params double[] position)
    {
        // The loop below runs Next until it returns null, which leaves the cursor at the end, so
        // without this rewind a second Find on the same list would see no edges.
        Kernel.Rewind(edges);
        for (ENTITY* edge = Kernel.Next(edges); edge != null; edge = Kernel.Next(edges))
        {
            // Positions are compared exactly with SequenceEqual, so test coordinates must match
            // vertex positions bit for bit. The first edge that has such a vertex wins, and null
            // comes back when no edge does.
            Vertex match = Module1.GetVertices(Kernel.List(edge, EntityKind.Vertex), Host.Instance).FirstOrDefault(v => Host.Position(v).SequenceEqual(position));
            if (match != null)
            {
                return match;
            }
        }
        return null;
    }

    [Fact]
    public void ShortestPathOnABlocksEdgesIsLinearAndRunsFromTheStart()
    {
        ENTITY_LIST* edges = Kernel.List(Host.Entity(Host.Block(0, 0, 0, 2, 3, 4)), EntityKind.Edge);
        IntPtr graph = MakeGraph(edges);
        // These are opposite corners of the 2 by 3 by 4 block, three edges apart, so the path
        // holds four vertices with start first and end last.
        Vertex start = Find(edges, 2, 3, 4), end = Find(edges, 0, 0, 0);

        IntPtr path = Graph.GetShortestPath(graph, start, end, true);

        Assert.True(Graph.IsLinear(path));
        IntPtr[] order = PathVertices(path);
        Assert.Equal(4, order.Length);
        Assert.Equal(AcisObjectManager.GetGeoObjectEntity(start), order[0]);
        Assert.Equal(AcisObjectManager.GetGeoObjectEntity(end), order[3]);
        Graph.Delete(path);
        Graph.Delete(graph);
    }

    [Fact]
    public void GraphQuestionsFollowTheGraphsShape()
    {
        ENTITY_LIST* faceEdges = Kernel.List(Host.Entity(Host.BottomFace(Host.Block(0, 0, 0, 1, 1, 1))), EntityKind.Edge);
        IntPtr square = MakeGraph(faceEdges);
        IntPtr chain = MakeGraph(Kernel.MakeEdges(new double[] { 0, 0, 0, 1, 0, 0 }, new double[] { 1, 0, 0, 2, 0, 0 }));
        IntPtr apart = MakeGraph(Kernel.MakeEdges(new double[] { 0, 0, 0, 1, 0, 0 }, new double[] { 5, 0, 0, 6, 0, 0 }));

        // The square's four edges close a loop, so it is connected and cyclic but neither a tree
        // nor linear. The two joined segments form a simple chain, which counts as a tree and as
        // linear.
        Assert.Equal((true, true, false, false), (Graph.IsConnected(square), Graph.IsCyclic(square), Graph.IsTree(square), Graph.IsLinear(square)));
        Assert.Equal((true, false, true, true), (Graph.IsConnected(chain), Graph.IsCyclic(chain), Graph.IsTree(chain), Graph.IsLinear(chain)));
        // The second pair ends at x = 1 and starts at x = 5, so the two segments share no vertex
        // and the graph has two pieces.
        Assert.False(Graph.IsConnected(apart));
    }

    [Fact]
    public void WeightedPathsTakeTheShorterWayUnweightedTheFewerEdges()
    {
        // From A to D: two long edges over X, or three short ones over B and C.
        ENTITY_LIST* edges = Kernel.MakeEdges(new double[] { 0, 0, 0, 1, 10, 0 }, new double[] { 1, 10, 0, 2, 0, 0 },
                                              new double[] { 0, 0, 0, 0.5, 0.1, 0 }, new double[] { 0.5, 0.1, 0, 1.5, 0.1, 0 }, new double[] { 1.5, 0.1, 0, 2, 0, 0 });
        IntPtr graph = MakeGraph(edges);
        Vertex a = Find(edges, 0, 0, 0), d = Find(edges, 2, 0, 0);

        // Unweighted, the route over X wins with two edges (three vertices). Weighted, the two
        // edges over X measure about 10.05 each, about 20.1 in all, while the three over B and C
        // add up to about 0.51 + 1 + 0.51 = 2.02, so that route wins with four vertices.
        Assert.Equal(3, PathVertices(Graph.GetShortestPath(graph, a, d, false)).Length);
        Assert.Equal(4, PathVertices(Graph.GetShortestPath(graph, a, d, true)).Length);
    }

    [Fact]
    public void MissingOrUnreachableVerticesThrow()
    {
        ENTITY_LIST* edges = Kernel.MakeEdges(new double[] { 0, 0, 0, 1, 0, 0 }, new double[] { 5, 0, 0, 6, 0, 0 });
        IntPtr graph = MakeGraph(edges);
        ENTITY_LIST* elsewhere = Kernel.MakeEdges(new double[] { 9, 9, 9, 8, 8, 8 });
        Vertex inGraph = Find(edges, 0, 0, 0), unreachable = Find(edges, 6, 0, 0);
        Vertex missing = Find(elsewhere, 9, 9, 9), alsoMissing = Find(elsewhere, 8, 8, 8);

        // Both vertices come from a separate edge list, so the start check fails first, and the
        // exception's message is the parameter name alone.
        Assert.Equal("startVertex", Assert.Throws<ArgumentException>(() => Graph.GetShortestPath(graph, missing, alsoMissing, false)).Message);
        Assert.Equal("endVertex", Assert.Throws<ArgumentException>(() => Graph.GetShortestPath(graph, inGraph, missing, false)).Message);
        Graph.Delete(MakeGraph(elsewhere));
        // The count is taken after the stray graph was made and deleted, so only the failing
        // search below can change it.
        int freeBlocks = Kernel.FreeBlockCount;
        // The vertex at x = 6 is in the other component, so no path exists. The unchanged count
        // shows the failed search leaves the kernel's free list as it found it.
        Assert.Throws<GeoException>(() => Graph.GetShortestPath(graph, inGraph, unreachable, true));
        Assert.Equal(freeBlocks, Kernel.FreeBlockCount);
    }
}
