// Stand-in for the Unity engine: Mesh, Material, Renderer, SkinnedMeshRenderer, Graphics, ParticleSystem, Gradient.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];

        // Like Unity, get and set copy the array.
        public Vector3[] vertices
        {
            get => (Vector3[])m_vertices.Clone();
            set => m_vertices = (Vector3[])(value ?? new Vector3[0]).Clone();
        }
    }

    public class Material : Object { }

    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];

        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set => m_materials = (Material[])(value ?? new Material[0]).Clone();
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform rootBone;
        Transform[] m_bones = new Transform[0];

        public Transform[] bones
        {
            get => (Transform[])m_bones.Clone();
            set => m_bones = (Transform[])(value ?? new Transform[0]).Clone();
        }

        // Snapshot of the skinned mesh, relative to this renderer's transform. Stand-in meshes carry no
        // bone weights, so they are drawn in the renderer's own space: the snapshot is sharedMesh's vertices.
        public void BakeMesh(Mesh mesh) => mesh.vertices = sharedMesh != null ? sharedMesh.vertices : null;
    }

    public static class Graphics
    {
        // This frame's DrawMesh calls (cleared as each frame begins): the mesh's vertices in world space.
        public static readonly List<(Mesh mesh, Vector3[] worldVertices, Material material, int layer, int submeshIndex)> drawnThisFrame =
            new List<(Mesh, Vector3[], Material, int, int)>();
        static Graphics()
        {
            EngineLoop.FrameStart += drawnThisFrame.Clear;
            EngineHost.OnReset += drawnThisFrame.Clear;
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0)
        {
            var v = mesh.vertices;
            for (int i = 0; i < v.Length; i++) v[i] = matrix.MultiplyPoint3x4(v[i]);
            drawnThisFrame.Add((mesh, v, material, layer, submeshIndex));
        }
    }

    public sealed class ParticleSystem : Component
    {
        // Host-facing: how many particles Emit has emitted in all.
        public int emittedCount { get; private set; }

        public void Emit(int count) => emittedCount += count;
    }

    // Only held by the game (ActorMarker), never evaluated.
    [Serializable]
    public class Gradient { }
}

namespace UnityEngine.Rendering
{
    // The game imports this namespace (ClothSim, ActorFighter) but uses no type from it.
    internal static class NamespaceMarker { }
}
