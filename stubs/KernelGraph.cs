// Stand-in for the geometry kernel's graphs: vertices are VERTEX entities, links are edges
// weighted by their length. Every answer is found by walking the graph.
using System;
using System.Collections.Generic;
using System.Linq;

public static unsafe partial class Kernel
{
    private sealed class Graph
    {
        internal readonly List<Node> Nodes = new List<Node>();
        internal readonly List<(Node A, Node B, double Length)> Links = new List<(Node A, Node B, double Length)>();

        internal Node NodeOf(Ent vertex)
        {
            Node node = Nodes.FirstOrDefault(n => n.Vertex == vertex);
            if (node == null)
            {
                node = new Node { Vertex = vertex };
                node.Block = NewBlock(node);
                Nodes.Add(node);
            }
            return node;
        }

        internal IEnumerable<(Node Other, double Length)> Neighbours(Node node)
        {
            foreach ((Node a, Node b, double length) in Links)
            {
                if (a == node)
                {
                    yield return (b, length);
                }
                else if (b == node)
                {
                    yield return (a, length);
                }
            }
        }

        internal int Components()
        {
            HashSet<Node> seen = new HashSet<Node>();
            int count = 0;
            foreach (Node start in Nodes.Where(n => !seen.Contains(n)))
            {
                count++;
                Stack<Node> stack = new Stack<Node>(new[] { start });
                while (stack.Count > 0)
                {
                    Node n = stack.Pop();
                    if (seen.Add(n))
                    {
                        Neighbours(n).ToList().ForEach(x => stack.Push(x.Other));
                    }
                }
            }
            return count;
        }

        // A forest has exactly one link fewer per component than it has vertices.
        internal bool Cyclic()
        {
            return Links.Count > Nodes.Count - Components();
        }
    }

    private sealed class Node
    {
        internal Ent Vertex;
        internal IntPtr Block;
    }

    private static Graph GraphOf(generic_graph* graph)
    {
        return (Graph)Data(graph);
    }

    private static Graph NewGraph(out generic_graph* block)
    {
        Graph g = new Graph();
        block = (generic_graph*)NewBlock(g);
        return g;
    }

    /// <summary>A graph of the listed edges and their vertices.</summary>
    public static generic_graph* MakeGraph(ENTITY_LIST* edges)
    {
        Graph g = NewGraph(out generic_graph* block);
        foreach (IntPtr item in ((EntList)Data(edges)).Items)
        {
            Ent e = Get((void*)item);
            double length = Math.Sqrt(Enumerable.Range(0, 3).Sum(i => Math.Pow(e.End.Position[i] - e.Start.Position[i], 2)));
            g.Links.Add((g.NodeOf(e.Start), g.NodeOf(e.End), length));
        }
        return block;
    }

    /// <summary>The graph's VERTEX entities in its order.</summary>
    public static ENTITY_LIST* GraphVertices(generic_graph* graph)
    {
        return NewList(GraphOf(graph).Nodes.Select(n => n.Vertex));
    }

    public static void DeleteGraph(generic_graph* graph)
    {
        GraphOf(graph).Nodes.ForEach(n => FreeBlock(n.Block));
        FreeBlock((IntPtr)graph);
    }

    public static int IsConnected(generic_graph* graph)
    {
        return GraphOf(graph).Components() == 1 ? 1 : 0;
    }

    public static int IsCyclic(generic_graph* graph)
    {
        return GraphOf(graph).Cyclic() ? 1 : 0;
    }

    public static int IsTree(generic_graph* graph)
    {
        Graph g = GraphOf(graph);
        return g.Components() == 1 && !g.Cyclic() ? 1 : 0;
    }

    /// <summary>One chain: a tree in which no vertex has more than two links.</summary>
    public static int IsLinear(generic_graph* graph)
    {
        Graph g = GraphOf(graph);
        return IsTree(graph) == 1 && g.Nodes.All(n => g.Neighbours(n).Count() <= 2) ? 1 : 0;
    }

    public static gvertex* FindVertex(generic_graph* graph, ENTITY* vertex)
    {
        Node node = GraphOf(graph).Nodes.FirstOrDefault(n => n.Vertex.Block == (IntPtr)vertex);
        return node == null ? null : (gvertex*)node.Block;
    }

    /// <summary>
    /// A new graph holding the shortest path from start to end: fewest links, or least length when
    /// weighted. Empty when end cannot be reached.
    /// </summary>
    public static generic_graph* ShortestPath(generic_graph* graph, gvertex* start, gvertex* end, int weighted)
    {
        Graph g = GraphOf(graph);
        Node from = (Node)Data(start), to = (Node)Data(end);
        Dictionary<Node, double> distance = new Dictionary<Node, double> { [from] = 0 };
        Dictionary<Node, (Node Node, double Length)> previous = new Dictionary<Node, (Node Node, double Length)>();
        HashSet<Node> done = new HashSet<Node>();
        while (true)
        {
            Node n = distance.Keys.Where(k => !done.Contains(k)).OrderBy(k => distance[k]).FirstOrDefault();
            if (n == null || n == to)
            {
                break;
            }
            done.Add(n);
            foreach ((Node other, double length) in g.Neighbours(n))
            {
                double d = distance[n] + (weighted != 0 ? length : 1);
                if (!distance.ContainsKey(other) || d < distance[other])
                {
                    distance[other] = d;
                    previous[other] = (n, length);
                }
            }
        }
        Graph path = NewGraph(out generic_graph* block);
        if (distance.ContainsKey(to))
        {
            Node last = path.NodeOf(to.Vertex);
            for (Node n = to; n != from; n = previous[n].Node)
            {
                Node next = path.NodeOf(previous[n].Node.Vertex);
                path.Links.Add((next, last, previous[n].Length));
                last = next;
            }
        }
        return block;
    }

    /// <summary>Orders a path so that it runs from the given vertex.</summary>
    public static void OrderFrom(generic_graph* path, gvertex* start)
    {
        Graph g = GraphOf(path);
        Node first = g.Nodes.FirstOrDefault(n => n.Vertex == ((Node)Data(start)).Vertex);
        List<Node> ordered = new List<Node>();
        for (Node n = first; n != null; n = g.Neighbours(n).Select(x => x.Other).FirstOrDefault(x => !ordered.Contains(x)))
        {
            ordered.Add(n);
        }
        g.Nodes.RemoveAll(ordered.Contains);
        g.Nodes.InsertRange(0, ordered);
    }
}
