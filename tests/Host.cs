using System;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using RobotStudio.Services.Geometry;
using Xunit;

// The module keeps process-wide state (its load, the kernel, the undo history): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What the host hands the module: the service, an instance, bodies and faces.</summary>
internal static unsafe class Host
{
    internal static readonly GeometryService Geometry = Start();
    internal static readonly GraphicComponent Instance = new GraphicComponent();

    private static GeometryService Start()
    {
        GeometryService geometry = new GeometryService();
        ApiServices.Geometry = geometry;
        return geometry;
    }

    internal static T Wrap<T>(void* entity) where T : class
    {
        return (T)Geometry.Modeler.GetObjectFromEntity(new IntPtr(entity), Instance);
    }

    internal static Body Block(int x, int y, int z, int sx, int sy, int sz)
    {
        return Wrap<Body>(Kernel.MakeBlock(x, y, z, sx, sy, sz));
    }

    internal static ENTITY* Entity(object geometryObject)
    {
        return (ENTITY*)AcisObjectManager.GetGeoObjectEntity((IGeometryObject)geometryObject);
    }

    /// <summary>The first face of a block at the origin: z = 0, u along y, v along x.</summary>
    internal static Face BottomFace(Body block)
    {
        ENTITY_LIST* faces = Kernel.List(Entity(block), EntityKind.Face);
        return Module1.GetFaces(faces, (IGeometryObject)block)[0];
    }

    internal static double[] Position(object vertex)
    {
        return Kernel.Position((VERTEX*)Entity(vertex));
    }
}
