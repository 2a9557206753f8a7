using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>The level's props (Rotator, MouseControlledRotation, the normals fixes) and the food's UIFollower prompt.</summary>
public class PropTests
{
    private static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"expected {expected}, got {actual}");

    private static void Turned(Quaternion expected, Quaternion actual) =>
        Assert.True(Quaternion.Angle(expected, actual) < 0.5f, $"expected {expected.eulerAngles}, got {actual.eulerAngles}");

    [Fact]
    public void RotatorSpinsAboutItsStartPoint()
    {
        StartLevel();
        var spinner = Find("Spinner").transform;
        var start = spinner.rotation;
        Host.Run(1f);
        Assert.Equal(20f, Quaternion.Angle(start, spinner.rotation), 1);
        Near(new Vector3(6f, 4f, 2f), spinner.position);

        // Moved one unit off its start point, it circles that point: a quarter turn about world up takes +x to -z.
        spinner.position = new Vector3(7f, 4f, 2f);
        Host.Run(4.5f);
        Near(new Vector3(6f, 4f, 1f), spinner.position);
    }

    [Fact]
    public void MouseControlledRotationTurnsWithThePointerWithinTheEdgeBuffer()
    {
        StartLevel();
        var head = Find("MouseHead").transform;
        Host.MouseMove(Screen.width * 0.75f, Screen.height * 0.75f);
        Host.Frame();
        Assert.True(Quaternion.Angle(Quaternion.Euler(15f, 30f, 0f), head.rotation) > 5f);   // eases in
        Host.Run(2f);
        Turned(Quaternion.Euler(15f, 30f, 0f), head.rotation);

        // At the corner the 5% edge buffer stops it short of the -30 / -60 limits.
        Host.MouseMove(0f, 0f);
        Host.Run(2f);
        Turned(Quaternion.Euler(-27f, -54f, 0f), head.rotation);
    }

    [Fact]
    public void NormalsFixesWriteAveragedCornerNormalsIntoVertexColours()
    {
        StartLevel();
        // Each cube corner has three copies (one per face); their averaged normal points out of the corner.
        foreach (var mesh in new[] { Find<MeshFilter>("OutlinedRock").sharedMesh, Find<SkinnedMeshRenderer>("SkinnedWorm").sharedMesh })
        {
            var vertices = mesh.vertices;
            var colours = mesh.colors;
            Assert.Equal(24, colours.Length);
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 corner = (vertices[i] * 2f).normalized;
                Near(corner, new Vector3(colours[i].r, colours[i].g, colours[i].b));
            }
        }
        Assert.Empty(Find<MeshFilter>("Spinner").sharedMesh.colors);
    }

    [Fact]
    public void UIFollowerKeepsTheShownPromptOverTheFoodFacingTheCamera()
    {
        StartLevel();
        Hold(KeyCode.D, 0.4f);
        Host.Run(0.3f);
        var prompt = Find("FoodPrompt(Clone)").transform;
        var food = Find("Food").transform;

        food.position = new Vector3(2f, 0.5f, 0f);
        Host.Frame();
        Assert.InRange(prompt.position.x, 2.01f, 2.99f);   // eases toward it
        Host.Run(1f);
        Near(new Vector3(2f, 2.5f, 0f), prompt.position);
        Turned(Camera.main.transform.rotation, prompt.rotation);

        // Walked back out of range the prompt is hidden and stays where it was.
        Hold(KeyCode.A, 0.4f);
        Host.Run(0.3f);
        food.position = new Vector3(4f, 0.5f, 0f);
        Host.Run(1f);
        Near(new Vector3(2f, 2.5f, 0f), prompt.position);

        // Shown by its caller in the frame it is made, before its Start ran, it shows.
        var sign = new GameObject("Sign").AddComponent<Pseudo3DTerrain.UIFollower>();
        sign.SetTarget(food, Vector3.up);
        sign.SetVisibility(true);
        Host.Frame();
        Assert.Equal(1f, sign.GetComponent<CanvasGroup>().alpha);
    }
}
