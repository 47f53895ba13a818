/*
 * Tests check topology walking on a block body with corner at the origin and sides 2, 3 and 4,
 * built fresh for each test instance. Entity lists from Kernel.List are passed to the Module1
 * getters, and the results are compared by the native entity pointer behind each wrapper, obtained
 * through Id. Several tests also check that wrapped objects carry Host.Instance as their instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using Xunit;

public unsafe class TopologyTests
{
    private readonly Body _block = Host.Block(0, 0, 0, 2, 3, 4);

    /// <summary>
    /// Reduces a wrapper to its native entity pointer so that two wrappers of one entity compare
    /// equal; the cast throws if the argument is not an IGeometryObject.
    /// </summary>
    private static IntPtr Id(object geometryObject)
    {
        return AcisObjectManager.GetGeoObjectEntity((IGeometryObject)geometryObject);
    }

    [Fact]
    public void CoedgesWalkRoundTheirLoopBothWays()
    {
        Face face = Host.BottomFace(_block);
        List<Coedge> coedges = Module1.GetCoedges(Kernel.List(Host.Entity(face), EntityKind.Coedge), (IGeometryObject)face);
        HashSet<IntPtr> blockEdges = Module1.GetEdges(Kernel.List(Host.Entity(_block), EntityKind.Edge), Host.Instance).Select(Id).ToHashSet();
        IApiCoedgeService service = Host.Geometry.Coedge;

        Coedge coedge = coedges[0];
        // The bottom face of a box has a four-sided loop, so four Next steps must come back to the
        // first coedge. At each step, one coedge's end vertex must be the next one's start, and
        // Previous must undo Next.
        for (int i = 0; i < 4; i++)
        {
            Coedge next = service.Next(coedge);
            Assert.Equal(Id(service.GetEndVertex(coedge)), Id(service.GetStartVertex(next)));
            Assert.Contains(Id(service.GetEdge(coedge)), blockEdges);
            Assert.Equal(Id(coedge), Id(service.Previous(next)));
            Assert.Same(Host.Instance, AcisObjectManager.GetGeoObjectInstance(next));
            coedge = next;
        }
        Assert.Equal(Id(coedges[0]), Id(coedge));
        // A box has 12 edges, so the set holds 12 distinct pointers.
        Assert.Equal(12, blockEdges.Count);
    }

    [Fact]
    public void EdgeServiceGivesTheEdgesTwoVertices()
    {
        Edge edge = Module1.GetEdges(Kernel.List(Host.Entity(_block), EntityKind.Edge), Host.Instance)[0];

        Assert.Equal(new double[] { 0, 0, 0 }, Host.Position(Host.Geometry.Edge.GetStartVertex(edge)));
        // The first edge runs from the origin along y by 3, the block's y extent.
        Assert.Equal(new double[] { 0, 3, 0 }, Host.Position(Host.Geometry.Edge.GetEndVertex(edge)));
    }

    [Fact]
    public void ParamRangesAreTheFacesSides()
    {
        Face face = Host.BottomFace(_block);

        Assert.True(Host.Geometry.Face.GetParamRangeU(face, out double uStart, out double uEnd));
        Assert.True(Host.Geometry.Face.GetParamRangeV(face, out double vStart, out double vEnd));
        // u spans 0 to 3 and v spans 0 to 2, the 3 by 2 sides of the bottom face.
        Assert.Equal((0.0, 3.0, 0.0, 2.0), (uStart, uEnd, vStart, vEnd));
    }

    [Fact]
    public void GetObjectFromEntityWrapsByKind()
    {
        Face face = Host.BottomFace(_block);

        Assert.IsType<Face>(Host.Geometry.Modeler.GetObjectFromEntity(Id(face), Host.Instance));
        Assert.IsType<Body>(Host.Geometry.Modeler.GetObjectFromEntity(Id(_block), Host.Instance));
        // A zero pointer gives null rather than a wrapper.
        Assert.Null(Host.Geometry.Modeler.GetObjectFromEntity(IntPtr.Zero, Host.Instance));
    }

    [Fact]
    public void WalksGiveEveryEntityInListOrder()
    {
        ENTITY* block = Host.Entity(_block);
        ENTITY_LIST* edges = Kernel.List(block, EntityKind.Edge);
        ENTITY_LIST* vertices = Kernel.List(block, EntityKind.Vertex);
        List<IntPtr> edgeOrder = new List<IntPtr>();
        for (ENTITY* e = Kernel.Next(edges); e != null; e = Kernel.Next(edges))
        {
            edgeOrder.Add((IntPtr)e);
        }

        // A box has 6 faces, 8 vertices, one shell and one loop per face; it has no wires, so the
        // empty wire list gives no edges.
        Assert.Equal(6, Module1.GetFaces(Kernel.List(block, EntityKind.Face), (IGeometryObject)_block).Count);
        Assert.Equal(edgeOrder, Module1.GetEdges(edges, Host.Instance).Select(Id));
        Assert.Equal(8, Module1.GetVertices(vertices, Host.Instance).Length);
        Assert.Equal(8, Module1.GetVertexList(vertices, (IGeometryObject)_block).Count);
        Assert.Single(Module1.GetShells(Kernel.List(block, EntityKind.Shell), (IGeometryObject)_block));
        Assert.Equal(6, Module1.GetLoops(Kernel.List(block, EntityKind.Loop), (IGeometryObject)_block).Count);
        Assert.Empty(Module1.GetEdges(Kernel.List(block, EntityKind.Wire), Host.Instance));
    }

    [Fact]
    public void GetNewBodyAddsTheDefinitionToThePart()
    {
        GeoPart part = new GeoPart();
        BODY* body = (BODY*)Host.Entity(_block);

        Body result = Module1.GetNewBody(body, part, Host.Instance);

        // The new part starts with no body definitions, and exactly one is added, holding the same
        // BODY pointer.
        Assert.Equal((IntPtr)body, Assert.Single(part.BodyDefinitions).AcisEntity);
        Assert.Equal((IntPtr)body, Id(result));
        Assert.Same(Host.Instance, AcisObjectManager.GetGeoObjectInstance(result));
    }
}
