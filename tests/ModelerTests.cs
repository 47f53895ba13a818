using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Core;
using RobotStudio.API.Internal;
using Xunit;

public unsafe class ModelerTests
{
    private static readonly IApiGeoModelerService Modeler = Host.Geometry.Modeler;
    private readonly GeoPart _part = new GeoPart();

    private static HashSet<(int X, int Y, int Z)> Cells(Body body)
    {
        // Each cell is an integer triple: a 2 by 2 by 2 block at the origin gives the 8 cells from
        // (0,0,0) to (1,1,1).
        return Kernel.Cells((BODY*)Host.Entity(body));
    }

    private static double[] Translation(double x, double y, double z)
    {
        // This is a row-major 4 by 4 matrix: the rotation part is the identity, and the offset
        // sits in the last column of the first three rows.
        return new double[] { 1, 0, 0, x, 0, 1, 0, y, 0, 0, 1, z, 0, 0, 0, 1 };
    }

    [Fact]
    public void JoinUnitesTheCellsAndCanSeparatePieces()
    {
        Body a = Host.Block(0, 0, 0, 2, 2, 2), b = Host.Block(1, 0, 0, 2, 2, 2), apart = Host.Block(5, 0, 0, 1, 1, 1);
        // Block a covers x 0 to 1 and b covers x 1 to 2, so the union has 3 × 2 × 2 = 12 cells,
        // with the x = 1 layer shared.
        HashSet<(int X, int Y, int Z)> union = Cells(a);
        union.UnionWith(Cells(b));

        Body joined = Assert.Single(Modeler.JoinBodies(_part, Host.Instance, a, b, false, false));
        // The block apart shares no cell with a, so with the first flag set the union comes back
        // as two separate bodies.
        List<Body> pieces = Modeler.JoinBodies(_part, Host.Instance, a, apart, true, false);

        Assert.True(union.SetEquals(Cells(joined)));
        Assert.Equal(2, pieces.Count);
        // One body from the first join plus the two pieces make three definitions, so each
        // returned body lands in the part.
        Assert.Equal(3, _part.BodyDefinitions.Count());
        // Block a still has its 8 cells, so joining builds new bodies and leaves the inputs as
        // they were.
        Assert.Equal(8, Cells(a).Count);
    }

    [Fact]
    public void CutAndIntersectKeepTheRightCells()
    {
        Body bar = Host.Block(0, 0, 0, 5, 1, 1), middle = Host.Block(2, 0, 0, 1, 1, 1);
        Body a = Host.Block(0, 0, 0, 2, 2, 2), b = Host.Block(1, 0, 0, 2, 2, 2);

        List<Body> cut = Modeler.CutBodies(_part, Host.Instance, bar, middle, false);
        Body common = Assert.Single(Modeler.IntersectBodies(_part, Host.Instance, a, b, false));

        // Taking out the cell at x = 2 splits the bar of length 5 into two pieces of two cells
        // each.
        Assert.Equal(new[] { 2, 2 }, cut.Select(body => Cells(body).Count));
        // The overlap of a and b is their shared x = 1 layer, which has four cells.
        Assert.True(Cells(common).SetEquals(new[] { (1, 0, 0), (1, 1, 0), (1, 0, 1), (1, 1, 1) }));
    }

    [Fact]
    public void ABooleanOfABodyWithItselfFailsLoudlyOrSilently()
    {
        Body a = Host.Block(0, 0, 0, 1, 1, 1);

        // Without the last flag, the failure surfaces as a GeoException whose HResult is the
        // kernel's self-boolean code. With the flag set, CutBodies returns an empty list instead.
        GeoException failure = Assert.Throws<GeoException>(() => Modeler.JoinBodies(_part, Host.Instance, a, a, false, false));
        Assert.Equal(Kernel.SelfBoolean, failure.HResult);
        Assert.Empty(Modeler.CutBodies(_part, Host.Instance, a, a, true));
    }

    [Fact]
    public void RemovePartMaterialsStripsBodyAndFacesAndMarksThePartDirty()
    {
        Body block = Host.Block(0, 0, 0, 1, 1, 1);
        ENTITY* body = Host.Entity(block);
        ENTITY_LIST* faces = Kernel.List(body, EntityKind.Face);
        Kernel.SetMaterial(body, "steel");
        for (ENTITY* face = Kernel.Next(faces); face != null; face = Kernel.Next(faces))
        {
            Kernel.SetMaterial(face, "paint");
        }
        // RemovePartMaterials takes only the part, so the body has to be added to the part to come
        // within its reach.
        _part.AddBody(AcisObjectManager.GetBodyDefinition((IntPtr)body));

        Modeler.RemovePartMaterials(_part);

        Assert.Null(Kernel.GetMaterial(body));
        // The earlier loop left the face list's cursor at the end, so it is rewound before the
        // list is walked again.
        Kernel.Rewind(faces);
        for (ENTITY* face = Kernel.Next(faces); face != null; face = Kernel.Next(faces))
        {
            Assert.Null(Kernel.GetMaterial(face));
        }
        Assert.True(_part.IsDirty);
    }

    [Fact]
    public void InitializeBodyTransformMovesTheVerticesAndRefusesASingularMatrix()
    {
        Body block = Host.Block(0, 0, 0, 1, 1, 1);
        Vertex[] vertices = Module1.GetVertices(Kernel.List(Host.Entity(block), EntityKind.Vertex), Host.Instance);
        double[][] before = vertices.Select(Host.Position).ToArray();

        Modeler.InitializeBodyTransform(block, new Matrix4(Translation(1, 2, 3)));

        // Each vertex shifts by exactly (1, 2, 3). Exact equality holds here because whole-number
        // offsets are added to whole-number coordinates.
        Assert.Equal(before.Select(p => new[] { p[0] + 1, p[1] + 2, p[2] + 3 }), vertices.Select(Host.Position));
        // The cell at the origin moves to (1, 2, 3), so the cell set moves together with the
        // vertices.
        Assert.Contains((1, 2, 3), Cells(block));
        // The third row is all zeros, so the matrix has no inverse, and the test expects the
        // kernel's singular-transform code as the HResult.
        Matrix4 flat = new Matrix4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1);
        Assert.Equal(Kernel.SingularTransform, Assert.Throws<GeoException>(() => Modeler.InitializeBodyTransform(block, flat)).HResult);
    }

    [Fact]
    public void ParamCurvesRunAcrossTheFaceAndStayInRange()
    {
        Face face = Host.BottomFace(Host.Block(0, 0, 0, 2, 3, 1));

        // The U curve at 1.5 is expected to be the line x = 1.5 across the face's full y range
        // from 0 to 3. The V curve at 2.5 is expected to be the line y = 2.5 across x from 0 to 2.
        Body u = Modeler.CreateParamCurveU(_part, Host.Instance, face, 1.5);
        Body v = Modeler.CreateParamCurveV(_part, Host.Instance, face, 2.5);

        Assert.Equal(new[] { new double[] { 1.5, 0, 0 }, new double[] { 1.5, 3, 0 } }, EdgeEnds(u));
        Assert.Equal(new[] { new double[] { 0, 2.5, 0 }, new double[] { 2, 2.5, 0 } }, EdgeEnds(v));
        Assert.Equal(2, _part.BodyDefinitions.Count());
        // The value 2.5 lies beyond the face's x extent of 2, so a U curve there is refused.
        Assert.Throws<GeoException>(() => Modeler.CreateParamCurveU(_part, Host.Instance, face, 2.5));
    }

    private static double[][] EdgeEnds(Body curve)
    {
        Edge edge = Assert.Single(Module1.GetEdgeList(Kernel.List(Host.Entity(curve), EntityKind.Edge), (IGeometryObject)curve));
        return new[] { Host.Position(Host.Geometry.Edge.GetStartVertex(edge)), Host.Position(Host.Geometry.Edge.GetEndVertex(edge)) };
    }

    [Fact]
    public void ReversalsAreRecordedForUndoAndRedoUnlessSilent()
    {
        Face face = Host.BottomFace(Host.Block(0, 0, 0, 1, 1, 1));
        Coedge coedge = Module1.GetCoedges(Kernel.List(Host.Entity(face), EntityKind.Coedge), (IGeometryObject)face)[0];
        // The start vertex is read afresh on each call, because a reversal changes which vertex is
        // the start.
        IntPtr StartOf() => AcisObjectManager.GetGeoObjectEntity(Host.Geometry.Coedge.GetStartVertex(coedge));
        IntPtr start = StartOf(), end = AcisObjectManager.GetGeoObjectEntity(Host.Geometry.Coedge.GetEndVertex(coedge));
        int recorded = UndoRecorder.Count;

        Modeler.ReverseFace(face, false);
        // Reversing swaps the coedge's ends and adds exactly one undo step.
        Assert.Equal((end, recorded + 1), (StartOf(), UndoRecorder.Count));
        UndoRecorder.Undo();
        Assert.Equal(start, StartOf());
        UndoRecorder.Redo();
        Assert.Equal(end, StartOf());

        Modeler.ReverseFace(face, true);
        // The silent reversal swaps the ends back but records nothing, so the count stays at
        // recorded + 1.
        Assert.Equal((start, recorded + 1), (StartOf(), UndoRecorder.Count));
    }

    [Fact]
    public void ReverseWireTurnsTheWireAround()
    {
        // A U curve at 0.5 on a unit face gives a body with one wire, and that wire has a single
        // coedge.
        Body curve = Modeler.CreateParamCurveU(_part, Host.Instance, Host.BottomFace(Host.Block(0, 0, 0, 1, 1, 1)), 0.5);
        Wire wire = Assert.Single(Module1.GetWires(Kernel.List(Host.Entity(curve), EntityKind.Wire), (IGeometryObject)curve));
        Coedge coedge = Assert.Single(Module1.GetCoedges(Kernel.List(Host.Entity(wire), EntityKind.Coedge), (IGeometryObject)wire));
        double[] end = Host.Position(Host.Geometry.Coedge.GetEndVertex(coedge));

        Modeler.ReverseWire(wire, false);
        UndoRecorder.Undo();
        UndoRecorder.Redo();

        // After undo and redo the reversal is back in place, so the coedge's old end is now its
        // start.
        Assert.Equal(end, Host.Position(Host.Geometry.Coedge.GetStartVertex(coedge)));
    }

    [Fact]
    public void ClearAllFreeListsEmptiesTheKernelsFreeList()
    {
        // Intersecting two equal blocks is expected to leave blocks on the kernel's free list,
        // which the next line checks before clearing.
        Modeler.IntersectBodies(_part, Host.Instance, Host.Block(0, 0, 0, 1, 1, 1), Host.Block(0, 0, 0, 1, 1, 1), false);
        Assert.NotEqual(0, Kernel.FreeBlockCount);

        Modeler.ClearAllFreeLists();

        Assert.Equal(0, Kernel.FreeBlockCount);
    }
}
