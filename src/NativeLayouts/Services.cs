using System;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace RobotStudio.Services.Geometry
{
    internal partial class FaceService
    {
        /// <summary>
        /// The face's parameter range in u or v from the kernel; false where it gives none.
        /// </summary>
        private unsafe bool GetParamRange(Face face, out double start, out double end, bool u)
        {
            double first = 0.0;
            double last = 0.0;
            int result = Kernel.ParamRange(Module1.GetFaceEntity((IGeometryObject)face), u ? 1 : 0, &first, &last);
            start = first;
            end = last;
            return result != 0;
        }
    }
}

namespace RobotStudio.Services.Geometry.Fbx
{
    public partial class FbxSDKExporter
    {
        /// <summary>
        /// Destroys the export SDK's manager, which takes its scene and nodes with it, and clears the
        /// three fields.
        /// </summary>
        private unsafe void bvs()
        {
            if (_fbxManager != null)
            {
                fbxsdk.FbxManager.Destroy(_fbxManager);
            }
            _fbxManager = null;
            _fbxScene = null;
            _fbxRootNode = null;
        }
    }
}
