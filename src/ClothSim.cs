/*
 * Bakes the skinned mesh every LateUpdate, records each vertex's velocity from its previous baked
 * position, and draws a copy whose vertices lag behind the skin, with one DrawMesh call per
 * material for the main camera.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class ClothSim : MonoBehaviour
{
    public SkinnedMeshRenderer skin;
    
    /// <summary>
    /// Holds one entry per vertex of the shared mesh, created in Awake; lastPosition starts at
    /// zero.
    /// </summary>
    public List<ClothVertex> points = new List<ClothVertex>();

    Mesh currentMesh;

    Vector3[] vertices;

    private void Awake()
    {
        currentMesh = new Mesh();

        skin.BakeMesh(currentMesh);
        
        vertices = new Vector3[currentMesh.vertices.Length];

        for (int i = 0; i < currentMesh.vertices.Length; i++)
        {
            vertices[i] = currentMesh.vertices[i];
        }

        for (int i = 0; i < skin.sharedMesh.vertices.Length; i++)
        {
            points.Add(new ClothVertex() { vertId = i });
        }
    }

    void Start()
    {
        
    }

    void LateUpdate()
    {
        for (int i = 0; i < currentMesh.vertices.Length; i++)
        {
            vertices[i] = currentMesh.vertices[i];
        }

        skin.BakeMesh(currentMesh);

        for (int i = 0; i < points.Count; i++)
        {
            points[i].velocity = (currentMesh.vertices[points[i].vertId] - points[i].lastPosition) / Time.deltaTime;            
            // The blend factor is the frame time, so at 60 frames per second a vertex is drawn
            // about 1.7 percent of the way from last frame's position toward this frame's.
            vertices[i] = Vector3.Lerp(points[i].lastPosition, currentMesh.vertices[i], Time.deltaTime);

            points[i].lastPosition = currentMesh.vertices[points[i].vertId];
        }

        currentMesh.vertices = vertices;

        for (int i = 0; i < skin.sharedMaterials.Length; i++)
        {
            Graphics.DrawMesh(currentMesh, transform.localToWorldMatrix, skin.sharedMaterials[i], 0, Camera.main, i);
        }
    }
}

public class ClothVertex
{
    public int vertId;
    public Vector3 velocity;
    public Vector3 lastPosition;
}
