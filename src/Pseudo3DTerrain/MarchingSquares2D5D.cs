/*
 * Turns a 2D density grid into a Unity mesh. GenerateSmoothMesh classifies each 2x2 block of grid
 * points against the iso level and passes it to GenerateCellTriangles. That method appends one
 * quad's vertices, indices and UVs to the lists the caller shares across all cells. Only blocks
 * whose four corners are all above the level produce geometry, and each corner's density sets its
 * depth in z.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Pseudo3DTerrain
{
    /// <summary>
    /// MarchingSquares 2D5D 算法：生成伪 3D 地形
    /// </summary>
    public class MarchingSquares2D5D
    {
        /// <summary>
        /// Indexed [x, y] and held by reference, so later writes to the caller's array show up in
        /// the next generated mesh.
        /// </summary>
        private float[,] _densityGrid;
        /// <summary>
        /// A corner counts as solid only when strictly above this, so a density of exactly 0.5 is
        /// empty.
        /// </summary>
        private float _isoLevel = 0.5f;

        public MarchingSquares2D5D(float[,] densityGrid)
        {
            _densityGrid = densityGrid;
        }

        /// <summary>
        /// Walks (width - 1) * (height - 1) cells, so a grid with fewer than two points on either
        /// axis yields an empty mesh. Centring subtracts half of width * cellSize: 11 points with
        /// cellSize 1 give halfWidth 5.5, putting vertex x between -5.5 and 4.5.
        /// </summary>
        public Mesh GenerateSmoothMesh(float cellSize, float visualDepth)
        {
            int width = _densityGrid.GetLength(0);
            int height = _densityGrid.GetLength(1);

            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            List<Vector2> uvs = new List<Vector2>();

            float halfWidth = width * cellSize / 2f;
            float halfHeight = height * cellSize / 2f;

            for (int x = 0; x < width - 1; x++)
            {
                for (int y = 0; y < height - 1; y++)
                {
                    float d00 = _densityGrid[x, y];
                    float d10 = _densityGrid[x + 1, y];
                    float d01 = _densityGrid[x, y + 1];
                    float d11 = _densityGrid[x + 1, y + 1];

                    // One bit per corner: (x, y) is 1, (x + 1, y) is 2, (x, y + 1) is 4 and (x +
                    // 1, y + 1) is 8, so 15 means all four are solid.
                    int config = 0;
                    if (d00 > _isoLevel) config |= 1;
                    if (d10 > _isoLevel) config |= 2;
                    if (d01 > _isoLevel) config |= 4;
                    if (d11 > _isoLevel) config |= 8;

                    GenerateCellTriangles(x, y, config, d00, d10, d01, d11,
                        vertices, triangles, uvs, cellSize, halfWidth, halfHeight, visualDepth);
                }
            }

            // Past 65535 vertices (a mostly solid grid of about 130 points per side) the default
            // 16-bit indices cannot reach them all, so 32-bit indices are set before the vertices.
            Mesh mesh = new Mesh
            {
                indexFormat = vertices.Count > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16,
                vertices = vertices.ToArray(),
                triangles = triangles.ToArray(),
                uv = uvs.ToArray()
            };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            return mesh;
        }

        /// <summary>
        /// Corners are laid out with [0] at (x, y), [1] one step along x, [2] one step along y and
        /// [3] one step along both.
        /// </summary>
        private void GenerateCellTriangles(int x, int y, int config,
            float v00, float v10, float v01, float v11,
            List<Vector3> vertices, List<int> triangles, List<Vector2> uvs,
            float cellSize, float halfWidth, float halfHeight, float visualDepth)
        {
            Vector3[] cellVertices = new Vector3[4];
            // Depth is -(1 - density) * visualDepth: density 1 sits at z 0, and density 0.75 with
            // visualDepth 2 sits at z -0.5.
            cellVertices[0] = new Vector3(x * cellSize - halfWidth, y * cellSize - halfHeight, -(1 - v00) * visualDepth);
            cellVertices[1] = new Vector3((x + 1) * cellSize - halfWidth, y * cellSize - halfHeight, -(1 - v10) * visualDepth);
            cellVertices[2] = new Vector3(x * cellSize - halfWidth, (y + 1) * cellSize - halfHeight, -(1 - v01) * visualDepth);
            cellVertices[3] = new Vector3((x + 1) * cellSize - halfWidth, (y + 1) * cellSize - halfHeight, -(1 - v11) * visualDepth);

            // Only config 15 gets past this, so partly filled cells add nothing.
            if (config == 0 || config != 15) return;

            // Each quad gets four vertices of its own, so neighbouring quads share none and
            // RecalculateNormals shades each quad separately. The add order is corner 0, 2, 1, 3,
            // which makes the triangles below corners (0, 2, 1) and (1, 2, 3); the UVs follow the
            // same order.
            int baseIndex = vertices.Count;
            vertices.Add(cellVertices[0]);
            vertices.Add(cellVertices[2]);
            vertices.Add(cellVertices[1]);
            vertices.Add(cellVertices[3]);

            triangles.Add(baseIndex);
            triangles.Add(baseIndex + 1);
            triangles.Add(baseIndex + 2);
            triangles.Add(baseIndex + 2);
            triangles.Add(baseIndex + 1);
            triangles.Add(baseIndex + 3);

            // UVs span 0 to 1 across the grid; each cell takes its share of one grid step, so
            // neighbouring cells meet without overlap or gaps.
            float uvX = (float)x / (_densityGrid.GetLength(0) - 1);
            float uvY = (float)y / (_densityGrid.GetLength(1) - 1);
            float uvStepX = 1f / (_densityGrid.GetLength(0) - 1);
            float uvStepY = 1f / (_densityGrid.GetLength(1) - 1);

            uvs.Add(new Vector2(uvX, uvY));
            uvs.Add(new Vector2(uvX, uvY + uvStepY));
            uvs.Add(new Vector2(uvX + uvStepX, uvY));
            uvs.Add(new Vector2(uvX + uvStepX, uvY + uvStepY));
        }
    }
}
