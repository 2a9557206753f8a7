/*
 * Writes smoothed normals into this mesh's vertex colors. Vertices at exactly equal positions are
 * grouped, and each group's normals are summed and normalized. The result is stored as the RGB of
 * every vertex in that group, so duplicate vertices along seams all get one shared direction.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MeshFilterNormalsFix : MonoBehaviour
{
    MeshFilter filterTarget;

    void Start()
    {
        filterTarget = GetComponent<MeshFilter>();
        Mesh mesh = filterTarget.mesh;
        List<Group<Vector3, List<IndexedValue<Vector3, int>>>> overlapVertices = mesh.vertices
            .Select((v, i) => new IndexedValue<Vector3, int>(v, i))
            .GroupBy(x => x.Value)
            .Select(x => new Group<Vector3, List<IndexedValue<Vector3, int>>>(x.Key, x.ToList()))
            .ToList();

        Color[] cols = new Color[mesh.vertices.Length];

        for (int i = 0; i < overlapVertices.Count; i++)
        {
            Vector3 sum = Vector3.zero;

            int[] indexArray = new int[overlapVertices[i].Items.Count];
            for (int j = 0; j < indexArray.Length; j++)
            {
                indexArray[j] = overlapVertices[i].Items[j].Index;
                sum += mesh.normals[indexArray[j]];
            }

            for (int j = 0; j < indexArray.Length; j++)
            {
                // Example: coincident normals (1,0,0) and (0,1,0) sum to (1,1,0), which normalizes
                // to about (0.707,0.707,0); normals that cancel each other out give a zero vector.
                var normV = Vector3.Normalize(sum);
                cols[indexArray[j]] = new Color(normV.x, normV.y, normV.z);
            }
        }

        mesh.colors = cols;
    }
}
