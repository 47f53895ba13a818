// Stand-in for the 3D export SDK: a manager owns its scene, and the scene its root node.
using System.Runtime.InteropServices;

namespace fbxsdk
{
    public unsafe struct FbxNode
    {
    }

    public unsafe struct FbxScene
    {
        internal FbxNode* RootNode;
    }

    public unsafe struct FbxManager
    {
        internal FbxScene* Scene;

        /// <summary>Destroys the manager with its scene and the scene's nodes.</summary>
        public static void Destroy(FbxManager* manager)
        {
            if (manager->Scene != null)
            {
                NativeMemory.Free(manager->Scene->RootNode);
                NativeMemory.Free(manager->Scene);
            }
            NativeMemory.Free(manager);
        }
    }
}
