using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The warp tools and the curve editor, driven through the player on a 120x90 picture whose red
/// tells a pixel's source column and green its source row.
/// </summary>
public class WarpTests
{
    private const int W = 120, H = 90;

    private static Color Gradient(int x, int y)
    {
        return new Color(x / (W - 1f), y / (H - 1f), 0, 1);
    }

    private static float SourceX(Color c) { return c.r * (W - 1); }
    private static float SourceY(Color c) { return c.g * (H - 1); }

    /// <summary>SceneMain with the picture, then its menu item: the tool named.</summary>
    private static TestPlayer Open(int item, string scene)
    {
        TestPlayer p = TestPlayer.Open(W, H, Gradient).Do("send OnMenuDialogButtonItemPressed " + item);
        Assert.Equal(scene, p.Scene);
        return p;
    }

    private static void Tap(TestPlayer p, float x, float y) { p.Do("tap Window/Content/View " + p.At(x, y)); }

    private static void Drag(TestPlayer p, float x0, float y0, float x1, float y1)
    {
        p.Do("drag Window/Content/View " + p.At(x0, y0) + " " + p.At(x1, y1));
    }

    /// <summary>n nodes on a circle about (cx, cy), the first at its right.</summary>
    private static Vector2[] Ring(float cx, float cy, float r, int n)
    {
        Vector2[] nodes = new Vector2[n];
        for (int i = 0; i < n; i++)
        {
            nodes[i] = new Vector2(cx + r * Mathf.Cos(2 * Mathf.PI * i / n), cy + r * Mathf.Sin(2 * Mathf.PI * i / n));
        }
        return nodes;
    }

    /// <summary>In the curve editor on top: New, a tap at each node, a tap on the first node closes the curve.</summary>
    private static void DrawClosedCurve(TestPlayer p, Vector2[] nodes)
    {
        p.Do("tap Window/Content/TopBar/ButtonNew");
        foreach (Vector2 node in nodes)
        {
            Tap(p, node.x, node.y);
        }
        Tap(p, nodes[0].x, nodes[0].y);
    }

    /// <summary>From a region tool: the curve editor on top, the curves drawn, Ok back to the tool, which shows them.</summary>
    private static void EditCurves(TestPlayer p, string scene, params Vector2[][] curves)
    {
        p.Do("tap Window/Content/TopBar/ButtonRegionEdit");
        Assert.Equal("SceneCurveEdit", p.Scene);
        foreach (Vector2[] curve in curves)
        {
            DrawClosedCurve(p, curve);
        }
        p.Do("tap Window/Content/TopBar/ButtonOk", "frames 1");
        Assert.Equal(scene, p.Scene);
        Transform shown = p.Player.Find("Window/Content/View/Image/Curves").transform;
        Assert.Equal(curves.Length, shown.childCount);
        Assert.NotEmpty(shown.GetChild(0).GetComponent<UICurve>().Mesh.Positions);
    }

    /// <summary>Every pixel as the picture was.</summary>
    private static void AssertUnwarped(Texture2D shot)
    {
        for (int y = 0; y < H; y++)
            for (int x = 0; x < W; x++)
            {
                TestPlayer.Near(Gradient(x, y), shot.GetPixel(x, y), 0.003f);
            }
    }

    /// <summary>The pixels at the pairs (x, y) as the picture was.</summary>
    private static void AssertUnwarpedAt(Texture2D shot, params int[] xy)
    {
        for (int i = 0; i + 1 < xy.Length; i += 2)
        {
            TestPlayer.Near(Gradient(xy[i], xy[i + 1]), shot.GetPixel(xy[i], xy[i + 1]), 0.003f);
        }
    }

    /// <summary>Undo shows the picture before the warp, Redo the warp again, Reset the picture as it was.</summary>
    private static void AssertUndoRedoReset(TestPlayer p, Texture2D warped, int x, int y)
    {
        p.Do("tap Window/Content/TopBar/ButtonUndo");
        AssertUnwarped(p.Shot());
        p.Do("tap Window/Content/TopBar/ButtonRedo");
        TestPlayer.Near(warped.GetPixel(x, y), p.Shot().GetPixel(x, y), 0.003f);
        p.Do("tap Window/Content/TopBar/ButtonReset");
        AssertUnwarped(p.Shot());
    }

    /// <summary>Ok: SceneMain shows the tool's result, which is the second entry of the history.</summary>
    private static void AssertOk(TestPlayer p, Texture2D result, int x, int y)
    {
        p.Do("tap Window/Content/TopBar/ButtonOk", "frames 1");
        Assert.Equal("SceneMain", p.Scene);
        Assert.Equal(2, TestPlayer.App.mHistoryList.Count());
        TestPlayer.Near(result.GetPixel(x, y), p.Shot().GetPixel(x, y), 0.003f);
    }

    [Fact]
    public void CircleWarpPushesGrowsAndTurnsThePictureInTheCircleWhileTheFingerIsHeld()
    {
        TestPlayer p = Open(4, "SceneCircleWarp");
        p.Do("down Window/Content/View " + p.At(60, 45), "move " + p.At(70, 45));
        Assert.InRange(SourceX(p.Shot().GetPixel(70, 45)), 59.5f, 61.5f);
        p.Do("up");
        Texture2D moved = p.Shot();
        Assert.InRange(SourceX(moved.GetPixel(70, 45)), 59.5f, 61.5f);
        AssertUnwarpedAt(moved, 100, 45);
        AssertUndoRedoReset(p, moved, 70, 45);

        p.Do("tap Window/Content/TopBar/ButtonWarpScale", "down Window/Content/View " + p.At(60, 45), "move " + p.At(40, 45), "up");
        Assert.InRange(SourceX(p.Shot().GetPixel(66, 45)), 61, 65);
        p.Do("tap Window/Content/TopBar/ButtonReset", "tap Window/Content/TopBar/ButtonWarpRotate");
        p.Do("down Window/Content/View " + p.At(60, 45), "move " + p.At(68, 45), "up");
        Texture2D turned = p.Shot();
        Assert.True(SourceY(turned.GetPixel(64, 45)) > 47, "a turn clockwise brings the picture above down to the right");
        AssertOk(p, turned, 64, 45);
    }

    [Fact]
    public void CircleWarpStartsWithUndoRedoResetAndOkOff()
    {
        TestPlayer p = Open(4, "SceneCircleWarp");
        string[] buttons = { "ButtonUndo", "ButtonRedo", "ButtonReset", "ButtonOk" };
        Assert.All(buttons, b => Assert.False(p.Player.Find("Window/Content/TopBar/" + b).GetComponent<Selectable>().interactable));
        p.Do("tap Window/Content/TopBar/ButtonUndo", "down Window/Content/View " + p.At(60, 45), "move " + p.At(70, 45), "up");
        Assert.InRange(SourceX(p.Shot().GetPixel(70, 45)), 59.5f, 61.5f);
        Assert.True(p.Player.Find("Window/Content/TopBar/ButtonOk").GetComponent<Selectable>().interactable);
    }

    [Fact]
    public void MlsWarpMovesThePictureWithTheControlPointDragged()
    {
        TestPlayer p = Open(8, "SceneMLSWarp");
        foreach (Vector2 node in new[] { new Vector2(15, 15), new Vector2(105, 15), new Vector2(15, 75), new Vector2(105, 75), new Vector2(61, 46) })
        {
            Tap(p, node.x, node.y);
        }
        Tap(p, 61, 46);
        // The points drawn over the picture, 13 vertices each: a tap on a point took it away.
        Assert.Equal(4 * 13, p.Player.Find("Window/Content/View/Image/Graphic").GetComponent<UIGraphic>().Mesh.Positions.Count);
        Tap(p, 61, 46);
        p.Do("tap Window/Content/TopBar/ButtonWarp");
        Drag(p, 61, 46, 77, 46);
        Texture2D warped = p.Shot();
        Assert.InRange(SourceX(warped.GetPixel(77, 46)), 59.5f, 62.5f);
        TestPlayer.Near(Gradient(15, 15), warped.GetPixel(15, 15), 0.02f);
        AssertUndoRedoReset(p, warped, 77, 46);

        // Reset hands a copy of its history entry to the next drag, so a second Reset is unwarped too.
        Drag(p, 61, 46, 77, 46);
        p.Do("tap Window/Content/TopBar/ButtonReset");
        AssertUnwarped(p.Shot());
        // A point added or taken away in node edit drops the warp steps made for the points before.
        Drag(p, 61, 46, 77, 46);
        p.Do("tap Window/Content/TopBar/ButtonNodeEdit");
        Tap(p, 30, 30);
        Assert.DoesNotContain("Exception", p.Player.Do("tap Window/Content/TopBar/ButtonUndo"));
        Tap(p, 30, 30);
        p.Do("tap Window/Content/TopBar/ButtonWarp");
        Drag(p, 61, 46, 77, 46);
        AssertOk(p, warped, 77, 46);
        // A vertex on a control point goes to that point's target.
        List<Vector2> before = new List<Vector2> { new Vector2(61, 46), new Vector2(15, 15) };
        Assert.Equal(new Vector2(77, 46), MLS.Run2(before, new List<Vector2> { new Vector2(77, 46), before[1] }, before[0]));
    }

    [Fact]
    public void CurveEditorDrawsEditsAndDeletesCurvesOverSceneMain()
    {
        TestPlayer p = Open(9, "SceneCurveEdit");
        DrawClosedCurve(p, new[] { new Vector2(30, 20), new Vector2(90, 20), new Vector2(90, 70), new Vector2(30, 70) });
        CatmullRomSpline curve = SceneCurveEdit.CheakSelectCurve(new Vector2(30, 20));
        Assert.True(curve.mIsClosed);
        Assert.Equal(4, curve.mInputPoints.Count);

        Drag(p, 90, 70, 100, 80);
        Assert.Equal(100, curve.mInputPoints[2].x, 0);
        Assert.Equal(80, curve.mInputPoints[2].y, 0);
        // A tap on the line between the first two nodes inserts one there; a tap on that node removes it.
        Tap(p, 60, 14);
        Assert.Equal(5, curve.mInputPoints.Count);
        Assert.Equal(60, curve.mInputPoints[1].x, 0);
        Tap(p, 60, 14);
        Assert.Equal(4, curve.mInputPoints.Count);

        p.Do("tap Window/Content/TopBar/ButtonNew");
        Tap(p, 110, 4);
        Assert.Equal(2, p.Player.Find("Window/Content/View/Image/Curves").transform.childCount);
        p.Do("tap Window/Content/TopBar/ButtonSelect");
        Tap(p, 110, 4);
        p.Do("tap Window/Content/TopBar/ButtonDelete");
        Assert.Null(SceneCurveEdit.CheakSelectCurve(new Vector2(110, 4)));
        Assert.Same(curve, SceneCurveEdit.CheakSelectCurve(new Vector2(30, 20)));

        p.Do("tap Window/Content/TopBar/ButtonOk", "frames 1");
        Assert.Equal("SceneMain", p.Scene);
        Assert.Single(Host.Roots);
    }

    /// <summary>Region point warp with a ring about (60, 45) drawn and picked, Move on.</summary>
    private static TestPlayer MovingInRing()
    {
        TestPlayer p = Open(6, "SceneRegionPointWarp");
        EditCurves(p, "SceneRegionPointWarp", Ring(60, 45, 30, 4));
        Tap(p, 90, 45);
        p.Do("tap Window/Content/TopBar/ButtonWarpMove");
        return p;
    }

    [Fact]
    public void RegionPointWarpWarpsTheInsideOfThePickedCurve()
    {
        TestPlayer p = MovingInRing();
        Drag(p, 60, 45, 90, 45);
        Texture2D warped = p.Shot();
        Assert.True(SourceX(warped.GetPixel(60, 45)) < 57, "the inside follows the drag");
        AssertUnwarpedAt(warped, 10, 45, 110, 45, 60, 5, 100, 80);
        AssertUndoRedoReset(p, warped, 60, 45);

        // Back from the curve editor the pick is gone, so a drag warps nothing.
        p.Do("tap Window/Content/TopBar/ButtonRegionEdit");
        DrawClosedCurve(p, Ring(102, 90, 16, 4));
        p.Do("tap Window/Content/TopBar/ButtonOk", "frames 1");
        Drag(p, 60, 45, 90, 45);
        AssertUnwarped(p.Shot());
        // Inside a curve across the picture's edge, the edge row moves with the rows next to it.
        Tap(p, 118, 90);
        p.Do("tap Window/Content/TopBar/ButtonWarpMove");
        Drag(p, 100, 88, 108, 88);
        Texture2D edge = p.Shot();
        Assert.True(SourceX(edge.GetPixel(108, 88)) < 105, "the inside follows the drag");
        Assert.InRange(SourceX(edge.GetPixel(108, 89)) - SourceX(edge.GetPixel(108, 88)), -0.5f, 0.5f);

        p.Do("tap Window/Content/TopBar/ButtonRegionSelect");
        Tap(p, 90, 45);
        p.Do("tap Window/Content/TopBar/ButtonWarpMove");
        Drag(p, 60, 45, 90, 45);
        AssertOk(p, warped, 60, 45);
    }

    [Fact]
    public void RegionPointWarpCarriesThePointUnderTheFingerOnEveryDrag()
    {
        TestPlayer p = MovingInRing();
        // The drag begins 3.5 pixels (over 10 screen pixels) from the press; that point goes to the finger's end.
        p.Do("down Window/Content/View " + p.At(60, 45), "move " + p.At(63.5f, 45), "move " + p.At(75, 45), "up");
        Assert.InRange(SourceX(p.Shot().GetPixel(75, 45)), 62.5f, 64.5f);
        p.Do("tap Window/Content/TopBar/ButtonReset");
        p.Do("down Window/Content/View " + p.At(50, 40), "move " + p.At(50, 43.5f), "move " + p.At(50, 55), "up");
        Assert.InRange(SourceY(p.Shot().GetPixel(50, 55)), 42.5f, 44.5f);
    }

    [Fact]
    public void RegionWarpMovesTheInnerCurveWholeAndFadesOutTowardsTheOuter()
    {
        TestPlayer p = Open(7, "SceneRegionWarp");
        EditCurves(p, "SceneRegionWarp", Ring(60, 45, 15, 4), Ring(60, 45, 40, 8));
        Tap(p, 100, 45);
        p.Do("tap Window/Content/TopBar/ButtonRegionInnerSelect");
        Tap(p, 75, 45);
        p.Do("tap Window/Content/TopBar/ButtonWarpMove");
        Drag(p, 60, 45, 75, 45);
        Texture2D warped = p.Shot();
        float inner = 66 - SourceX(warped.GetPixel(66, 45)), band = 94 - SourceX(warped.GetPixel(94, 45));
        Assert.InRange(inner, 10, 14);
        Assert.InRange(band, 1, 0.8f * inner);
        AssertUnwarpedAt(warped, 10, 45, 110, 45, 5, 5, 115, 85);
        AssertUndoRedoReset(p, warped, 66, 45);
        // Back from the curve editor both picks are gone: a drag warps nothing, and a new outer
        // curve alone leaves the warp tools off.
        p.Do("tap Window/Content/TopBar/ButtonRegionEdit", "tap Window/Content/TopBar/ButtonOk", "frames 1");
        Drag(p, 60, 45, 75, 45);
        AssertUnwarped(p.Shot());
        p.Do("tap Window/Content/TopBar/ButtonRegionOuterSelect");
        Tap(p, 100, 45);
        Assert.False(p.Player.Find("Window/Content/TopBar/ButtonWarpMove").GetComponent<Selectable>().interactable);
        p.Do("tap Window/Content/TopBar/ButtonRegionInnerSelect");
        Tap(p, 75, 45);
        p.Do("tap Window/Content/TopBar/ButtonWarpMove");
        Drag(p, 60, 45, 75, 45);
        AssertOk(p, warped, 66, 45);
    }

    [Fact]
    public void CircleRegionWarpCutsThePictureAlongTheCurveAndWarpsEitherPart()
    {
        TestPlayer p = Open(5, "SceneCircleRegionWarp");
        EditCurves(p, "SceneCircleRegionWarp", Ring(60, 45, 30, 4));
        Tap(p, 90, 45);
        p.Do("tap Window/Content/TopBar/ButtonWarpMove");
        WaitForProgress(p);
        // The inside pulled left off the curve at x 90 leaves a hole in the outside, which stays.
        Drag(p, 84, 45, 68, 45);
        Texture2D inner = p.Shot();
        Assert.True(SourceX(inner.GetPixel(72, 45)) > 76, "the inside follows the drag");
        Assert.True(inner.GetPixel(87, 45).a < 0.1f, "the hole is transparent");
        AssertUnwarpedAt(inner, 95, 45, 40, 45);

        p.Do("tap Window/Content/TopBar/ButtonSetting", "tap Window/Content/TopBar/SettingBar/ButtonRegionOuter", "tap Window/Content/TopBar/ButtonWarpMove");
        Drag(p, 100, 45, 116, 45);
        Texture2D outer = p.Shot();
        Assert.True(SourceX(outer.GetPixel(112, 45)) < 104, "the outside follows the drag");
        TestPlayer.Near(inner.GetPixel(72, 45), outer.GetPixel(72, 45), 0.003f);

        p.Do("tap Window/Content/TopBar/ButtonSetting", "tap Window/Content/TopBar/SettingBar/ButtonRegionInner", "slide Window/Content/BottomBar/FeatherBar/Slider 6");
        Texture2D feathered = p.Shot();
        Assert.InRange(feathered.GetPixel(32, 45).a, 0.1f, 0.6f);
        Assert.Equal(1, feathered.GetPixel(45, 45).a);

        p.Do("tap Window/Content/TopBar/ButtonReset");
        AssertUnwarped(p.Shot());
        Tap(p, 90, 45);
        p.Do("tap Window/Content/TopBar/ButtonWarpMove");
        WaitForProgress(p);
        Drag(p, 84, 45, 68, 45);
        AssertOk(p, inner, 72, 45);
        Assert.True(TestPlayer.App.mHistoryList.Current().GetPixel(87, 45).a < 0.1f);
    }

    private static void WaitForProgress(TestPlayer p)
    {
        GameObject dialog = p.Player.Find("Window/DialogProgress/Object");
        for (int i = 0; i < 600 && dialog.activeSelf; i++)
        {
            p.Do("frames 1");
        }
        Assert.False(dialog.activeSelf);
    }

    [Fact]
    public void CloseLeavesEachWarpToolWithoutAChange()
    {
        TestPlayer p = TestPlayer.Open(W, H, Gradient);
        for (int item = 4; item <= 8; item++)
        {
            p.Do("send OnMenuDialogButtonItemPressed " + item);
            p.Do("down Window/Content/View " + p.At(60, 45), "move " + p.At(75, 45), "up");
            p.Do("tap Window/TitleBar/ButtonClose", "frames 1");
            Assert.Equal("SceneMain", p.Scene);
            Assert.Equal(1, TestPlayer.App.mHistoryList.Count());
            AssertUnwarped(p.Shot());
        }
    }
}
