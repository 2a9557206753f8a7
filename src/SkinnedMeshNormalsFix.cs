/*
 * Bakes smoothed normals into vertex colors for a skinned mesh. It copies the shared mesh and
 * groups vertices at exactly equal positions. It then writes the normalized sum of each group's
 * normals as the RGB of every member and hands the copy back to the renderer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SkinnedMeshNormalsFix : MonoBehaviour
{
    SkinnedMeshRenderer skinnedTarget;

    void Start()
    {
        skinnedTarget = GetComponent<SkinnedMeshRenderer>();
        // Working on a copy leaves the shared mesh asset unchanged, along with any other renderers
        // that use it.
        Mesh mesh = Object.Instantiate(skinnedTarget.sharedMesh);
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
                var normV = Vector3.Normalize(sum);
                cols[indexArray[j]] = new Color(normV.x, normV.y, normV.z);
            }
        }

        mesh.colors = cols;

        // The renderer shows the colored mesh only after this assignment; until then it draws the
        // original.
        skinnedTarget.sharedMesh = mesh;
    }
}
