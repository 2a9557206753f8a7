using System.Linq;
using Pseudo3DTerrain;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestGame;

/// <summary>
/// Digging with the held left mouse button, and the Terrain2D5D rules it rests on. The terrain's grid point
/// (20, 11) lies at world (0, -0.5), half a unit below the player's feet; its mesh vertex at local (0, 1.5).
/// </summary>
public class DiggingTests
{
    private static readonly Vector3 Spot = new Vector3(0f, -0.5f, 0f);

    private static Terrain2D5D Terrain => Find<Terrain2D5D>("Terrain");
    private static float[,] Grid => Field<float[,]>(Terrain, "_densityGrid");
    private static Vector3[] Vertices => Find<MeshFilter>("Terrain").sharedMesh.vertices;
    private static Image Ring => Find<Image>("ProgressCircle");
    private static int DigSounds => Host.SoundsPlayed.Count(s => s.clip.name == "SFX_Dig");
    private static bool Untouched => Grid.Cast<float>().All(d => d == 1f);

    /// <summary>Runs frames with the pointer kept on a world point (the camera leans toward the cursor).</summary>
    private static void Point(Vector3 world, float seconds)
    {
        for (int i = 0; i < Mathf.RoundToInt(seconds / Host.Step); i++)
        {
            Vector3 p = ScreenOf(world);
            Host.MouseMove(p.x, p.y);
            Host.Frame();
        }
    }

    private static void StartOnSpot()
    {
        StartLevel();
        Point(Spot, 1f);
    }

    [Fact]
    public void HoldingTheButtonFillsTheRingThenDigsAndDigsOn()
    {
        StartOnSpot();
        int vertices = Vertices.Length;
        Host.MouseButton(0, true);
        Point(Spot, 0.75f);
        Assert.True(Ring.gameObject.activeSelf);
        Assert.InRange(Ring.fillAmount, 0.45f, 0.55f);
        Assert.True(Untouched);

        Point(Spot, 0.8f);
        Assert.Equal(0.7f, Grid[20, 11], 3);
        Assert.Equal(1, DigSounds);
        Assert.InRange(Ring.fillAmount, 0f, 0.1f);

        // Still held: a second dig at the same spot takes the density under the iso level, so those cells go.
        Point(Spot, 1.5f);
        Assert.Equal(0.4f, Grid[20, 11], 3);
        Assert.Equal(2, DigSounds);
        Assert.True(Vertices.Length < vertices);
        Assert.DoesNotContain(Vertices, v => v.x == 0f && v.y == 1.5f);
    }

    [Fact]
    public void ReleasingRunningOrLeavingTheGroundCancelsTheDig()
    {
        StartOnSpot();
        var player = Find("Player").transform;

        Host.MouseButton(0, true);
        Point(Spot, 1f);
        Host.MouseButton(0, false);
        Point(Spot, Host.Step);
        Assert.False(Ring.gameObject.activeSelf);
        Assert.True(Cursor.visible);

        Host.MouseButton(0, true);
        Point(Spot, 1f);
        Host.KeyDown(KeyCode.LeftShift);
        Host.KeyDown(KeyCode.D);
        Point(Spot, Host.Step);
        Host.KeyUp(KeyCode.LeftShift);
        Host.KeyUp(KeyCode.D);
        Assert.False(Ring.gameObject.activeSelf);
        player.position = Vector3.zero;

        Host.MouseButton(0, false);
        Point(Spot, Host.Step);
        Host.MouseButton(0, true);
        Point(Spot, 1f);
        player.position = new Vector3(0f, 1f, 0f);
        Point(Spot, Host.Step);
        Assert.False(Ring.gameObject.activeSelf);
        player.position = Vector3.zero;

        // The button is still held, back on the ground: a cancelled dig does not start again by itself.
        Point(Spot, 2f);
        Assert.False(Ring.gameObject.activeSelf);
        Assert.True(Untouched);
        Assert.Equal(0, DigSounds);
    }

    [Fact]
    public void MovingThePointerAwayResetsTheProgress()
    {
        StartOnSpot();
        Host.MouseButton(0, true);
        Point(Spot, 1f);
        Assert.InRange(Ring.fillAmount, 0.6f, 0.7f);

        // Above the player: the target, kept within reach, moves to (0, 1), and its count starts from zero.
        Point(new Vector3(0f, 4f, 0f), Host.Step);
        Assert.True(Ring.gameObject.activeSelf);
        Assert.Equal(Host.Step / 1.5f, Ring.fillAmount, 3);

        // Back on the spot the count starts again from zero: one more second is not enough to dig.
        Point(Spot, 1f);
        Assert.True(Untouched);
        Point(Spot, 0.6f);
        Assert.Equal(1, DigSounds);
        Assert.Equal(0.7f, Grid[20, 11], 3);

        // Clicked with the pointer 4 units below, past twice the reach: the dig is at the reach limit, (0, -1).
        Host.MouseButton(0, false);
        Point(Spot, Host.Step);
        Host.MouseButton(0, true);
        Point(new Vector3(0f, -4f, 0f), 1.6f);
        Assert.Equal(2, DigSounds);
        Assert.Equal(0.4f, Grid[20, 10], 3);
    }

    [Fact]
    public void TheWheelWidensTheDigAndZUndoesIt()
    {
        StartOnSpot();
        var before = Vertices;
        // Five notches up: radius 1 + 5 * 0.2 = 2, so grid point (20, 8), 1.5 units below the spot, is dug too.
        Host.Scroll(5f);
        Host.MouseButton(0, true);
        Point(Spot, 1.6f);
        Host.MouseButton(0, false);
        Point(Spot, 0.1f);
        Assert.Equal(0.7f, Grid[20, 11], 3);
        Assert.Equal(0.7f, Grid[20, 8], 3);
        Assert.Equal(1f, Grid[20, 6]);

        Press(KeyCode.Z);
        Assert.True(Untouched);
        Assert.Equal(before, Vertices);
    }

    [Fact]
    public void TerrainDigsOnlyWithinTheRadiusAndUndoesInOrder()
    {
        StartLevel();
        var terrain = Terrain;
        var fresh = Vertices;
        // Each cell's UVs are its share of the 0..1 span, so they follow the vertices with no overlap or gap.
        var uv = Find<MeshFilter>("Terrain").sharedMesh.uv;
        float minX = fresh.Min(v => v.x), minY = fresh.Min(v => v.y), w = fresh.Max(v => v.x) - minX, h = fresh.Max(v => v.y) - minY;
        Assert.All(Enumerable.Range(0, fresh.Length), i => Assert.True(Mathf.Abs(uv[i].x - (fresh[i].x - minX) / w) < 1e-4f && Mathf.Abs(uv[i].y - (fresh[i].y - minY) / h) < 1e-4f, "uv " + i));

        // A solid grid of 131 points per side: 130 * 130 quads of four vertices, past 16-bit indices.
        var big = new float[131, 131];
        for (int i = 0; i < big.Length; i++) big[i / 131, i % 131] = 1f;
        var bigMesh = new MarchingSquares2D5D(big).GenerateSmoothMesh(0.5f, 1f);
        Assert.Equal(67600, bigMesh.vertices.Length);
        Assert.Equal(67600 * 6 / 4, bigMesh.triangles.Length);

        terrain.ExcavateAt(new Vector2(0f, -0.5f), 1f, 0.6f);
        var grid = Grid;
        Assert.Equal(0.4f, grid[20, 11], 3);
        Assert.Equal(0.4f, grid[22, 11], 3);   // exactly on the radius
        Assert.Equal(1f, grid[23, 11]);
        Assert.Equal(1f, grid[21, 13]);        // sqrt(1.25) away
        Assert.Equal(13, grid.Cast<float>().Count(d => d < 1f));
        Assert.DoesNotContain(Vertices, v => v.x == 0f && v.y == 1.5f);
        var afterFirst = Vertices;

        // A second dig overlapping the first, and one at the grid's corner (its area is clipped).
        terrain.ExcavateAt(new Vector2(0.5f, -0.5f), 1f, 0.3f);
        terrain.ExcavateAt(new Vector2(-10f, -6f), 1f, 0.3f);
        Assert.Equal(0.1f, Grid[20, 11], 3);
        Assert.Equal(0.7f, Grid[0, 0], 3);

        // A point off the grid changes nothing and is not recorded.
        terrain.ExcavateAt(new Vector2(30f, -0.5f), 1f, 0.3f);
        terrain.ExcavateAt(new Vector2(0f, 5f), 1f, 0.3f);

        terrain.UndoExcavation();
        Assert.Equal(1f, Grid[0, 0]);
        Assert.Equal(0.1f, Grid[20, 11], 3);
        terrain.UndoExcavation();
        Assert.Equal(0.4f, Grid[20, 11], 3);
        Assert.Equal(afterFirst, Vertices);
        terrain.UndoExcavation();
        Assert.True(Untouched);
        Assert.Equal(fresh, Vertices);

        terrain.UndoExcavation();
        Assert.True(Untouched);
        Assert.Equal(fresh, Vertices);
    }
}
