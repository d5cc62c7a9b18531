/*
 * Drives the photo editor's retouch tools through TestPlayer command lines as a user would. Each
 * test opens a generated picture, picks a tool by sending a menu item number, sets sliders, and
 * taps or drags in the view. For background jobs it waits for the progress dialog, then compares
 * pixels of a shot with colours worked out from how the picture was built. The App singleton's
 * history count shows whether Ok committed one entry or Close and Reset left it alone. Picture
 * rows count from the bottom, and ScreenAt maps image positions to view points as laid out at that
 * moment.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Skin smoothing and whitening, blemish removal and region clone, run as a user would.</summary>
public class RetouchTests
{
    /// <summary>
    /// Light and Dark differ by 0.08 in every channel, so neighbours that end within 0.03 of each
    /// other show a real change while untreated ones stay clearly apart.
    /// </summary>
    private static readonly Color Light = new Color(0.72f, 0.52f, 0.42f), Dark = new Color(0.64f, 0.44f, 0.34f);
    /// <summary>
    /// Skin is what blemish fills should return to; Spot is far enough from it that an unfilled
    /// blemish fails any Near check against Skin.
    /// </summary>
    private static readonly Color Skin = new Color(0.8f, 0.6f, 0.5f), Spot = new Color(0.2f, 0.1f, 0.1f);

    /// <summary>Columns alternating between two close skin tones, for smoothing to even out.</summary>
    private static TestPlayer OpenStripes()
    {
        // Even columns are Light and odd ones Dark, so a pixel's untreated colour follows from x
        // alone: x = 31 gives Dark.
        return TestPlayer.Open(40, 40, (x, y) => x % 2 == 0 ? Light : Dark);
    }

    /// <summary>Skin with two dark blemishes of radius 3, at (12, 12) and (28, 28).</summary>
    private static TestPlayer OpenBlemishes()
    {
        // A pixel is in a blemish when its squared distance from a centre is at most 9: (15, 12)
        // gives 9 and is Spot, while (15, 13) gives 10 and is Skin.
        return TestPlayer.Open(40, 40, (x, y) => (x - 12) * (x - 12) + (y - 12) * (y - 12) <= 9
            || (x - 28) * (x - 28) + (y - 28) * (y - 28) <= 9 ? Spot : Skin);
    }

    /// <summary>
    /// Red, with a square from 25 to 45 (green below 35, blue above), picked by a closed curve through
    /// the corners (20, 20), (50, 20), (50, 50), (20, 50) drawn in the curve editor; then cut out.
    /// </summary>
    private static TestPlayer OpenCutSquare()
    {
        // Rows count from the bottom, so the square's rows 25 to 34 are green and 35 to 44 blue.
        // Menu item 11 opens the region tool, the frame after ButtonRegionEdit lets the next scene
        // load, and ButtonNew starts the curve editor.
        TestPlayer p = TestPlayer.Open(80, 80, (x, y) => x >= 25 && x < 45 && y >= 25 && y < 45 ? (y < 35 ? Color.green : Color.blue) : Color.red)
            .Do("send OnMenuDialogButtonItemPressed 11", "tap Window/Content/TopBar/ButtonRegionEdit", "frames 1", "tap Window/Content/TopBar/ButtonNew");
        Assert.Equal("SceneCurveEdit", p.Scene);
        // The fifth node repeats the first, closing the curve around the square with a margin of 5
        // on every side.
        foreach (Vector2 node in new[] { new Vector2(20, 20), new Vector2(50, 20), new Vector2(50, 50), new Vector2(20, 50), new Vector2(20, 20) })
            p.Do("tap Window/Content/View " + TestPlayer.Text(p.ScreenAt(node)));
        p.Do("tap Window/Content/TopBar/ButtonOk", "frames 1");
        Assert.Equal("SceneRegionClone", p.Scene);
        // The tap lands at (20, 20), a corner of the curve, before Clone; the cut then runs as a
        // job with a progress bar.
        p.Do("tap Window/Content/View " + TestPlayer.Text(p.ScreenAt(new Vector2(20, 20))), "tap Window/Content/TopBar/ButtonClone");
        WaitForTheWorker(p, "Precessing, waiting...", true);
        return p;
    }

    /// <summary>The screen point a little up and right of a clone handle's corner, inside the handle.</summary>
    private static Vector2 Handle(TestPlayer p, string name)
    {
        // The handle's anchored position is read as an image position, so ScreenAt maps it with
        // the current layout, and the 4-point offset moves off the corner into the handle. Because
        // it is read anew on each call, it follows a handle that an earlier gesture has moved.
        RectTransform handle = (RectTransform)p.Player.Find("Window/Content/View/Image/" + name).transform;
        return p.ScreenAt(handle.anchoredPosition) + new Vector2(4, 4);
    }

    /// <summary>A finger pressed at press, dragging from begin (past the drag threshold) to end.</summary>
    private static void Gesture(TestPlayer p, Vector2 press, Vector2 begin, Vector2 end)
    {
        // Tests work out the expected result from begin to end, not from press, because the first
        // move only carries the finger past the drag threshold.
        p.Do("down Window/Content/View " + TestPlayer.Text(press), "move " + TestPlayer.Text(begin), "move " + TestPlayer.Text(end), "up");
    }

    /// <summary>Frames until the progress dialog, opened with this title and kind, has closed again.</summary>
    private static void WaitForTheWorker(TestPlayer p, string title, bool bar)
    {
        GameObject dialog = p.Player.Find("Window/DialogProgress/Object");
        // After 300 frames the loop stops, and the assertion below fails instead of the test
        // hanging.
        for (int i = 0; i < 300 && dialog.activeSelf; i++) p.Do("frames 1");
        Assert.False(dialog.activeSelf);
        // The title and the bar or animation are read after the dialog has closed, so they tell
        // which kind of job ran: a bar for skin treatment and cloning, an animation for blemish
        // removal.
        Assert.Equal(title, p.Player.Find("Window/DialogProgress/Object/Window/Text").GetComponent<Text>().text);
        Assert.Equal(bar, p.Player.Find("Window/DialogProgress/Object/Window/ProgressBar").activeSelf);
        Assert.Equal(!bar, p.Player.Find("Window/DialogProgress/Object/Window/Animation").activeSelf);
    }

    /// <summary>
    /// The expected whitening curve f(v) = log(v(beta - 1) + 1) / log(beta) keeps 0 at 0 and 1 at 1
    /// and lifts the values between; with beta 2, Light's red 0.72 becomes log2(1.72) ≈ 0.78.
    /// </summary>
    private static Color Whitened(Color c, float beta)
    {
        Func<float, float> f = v => (float)(Math.Log(v * (beta - 1) + 1) / Math.Log(beta));
        return new Color(f(c.r), f(c.g), f(c.b));
    }

    [Fact]
    public void SkinSmoothingTreatsThePaintedAreaOnlyAndOkKeepsIt()
    {
        // Menu item 12 opens the skin tool; radius 8 with feather 1 gives a brush with a nearly
        // hard edge.
        TestPlayer p = OpenStripes().Do("send OnMenuDialogButtonItemPressed 12",
            "slide Window/Content/BottomBar/RadiusBar/Slider 8", "slide Window/Content/BottomBar/FeatherBar/Slider 1");
        // The drag paints a stroke down column 10 from row 8 to row 32. ButtonRemoveArea makes the
        // next tap erase, taking the disc at (10, 32) back out before dermabrasion runs.
        p.Do("drag Window/Content/View " + p.At(10, 8) + " " + p.At(10, 32),
            "tap Window/Content/TopBar/ButtonRemoveArea", "tap Window/Content/View " + p.At(10, 32),
            "tap Window/Content/TopBar/ButtonDermabrasion", "tap Window/Content/TopBar/ButtonRun");
        WaitForTheWorker(p, "Processing, waiting...", true);

        Texture2D shot = p.Shot();
        // Columns 10 and 11 started 0.08 apart in red, so a gap under 0.03 at row 16, inside the
        // stroke, shows the smoothing.
        Assert.True(Math.Abs(shot.GetPixel(10, 16).r - shot.GetPixel(11, 16).r) < 0.03f, "smoothed " + shot.GetPixel(10, 16));
        // Row 31 lies in the erased disc, so column 10 keeps its untreated Light.
        TestPlayer.Near(Light, shot.GetPixel(10, 31));
        // Column 31 is 21 away from the stroke, beyond the radius, and keeps its Dark.
        TestPlayer.Near(Dark, shot.GetPixel(31, 16));
        // Running the tool adds no history entry; only the opened photo is there until Ok.
        Assert.Equal(1, TestPlayer.App.mHistoryList.Count());

        p.Do("tap Window/Content/TopBar/ButtonOk", "frames 1");
        Assert.Equal("SceneMain", p.Scene);
        Assert.Equal(2, TestPlayer.App.mHistoryList.Count());
        // The committed picture in SceneMain shows the same smoothed pixel as the tool's preview.
        TestPlayer.Near(shot.GetPixel(10, 16), p.Shot().GetPixel(10, 16));
    }

    [Fact]
    public void SkinWhiteningFollowsTheStrengthStepsBackAndForthAndCloseKeepsThePhoto()
    {
        // Radius 40 around a tap at the centre covers the whole 40 by 40 picture, so pixel (4, 4),
        // in an even column and so Light, gets full strength.
        TestPlayer p = OpenStripes().Do("send OnMenuDialogButtonItemPressed 12", "slide Window/Content/BottomBar/RadiusBar/Slider 40",
            "slide Window/Content/BottomBar/FeatherBar/Slider 1");
        p.Do("tap Window/Content/View " + p.At(20, 20), "tap Window/Content/TopBar/ButtonWhitening",
            "slide Window/Content/BottomBar/WhiteningBar/Slider 2", "tap Window/Content/TopBar/ButtonRun");
        WaitForTheWorker(p, "Processing, waiting...", true);
        // The whitening slider value is the beta of the expected curve, here 2.
        TestPlayer.Near(Whitened(Light, 2), p.Shot().GetPixel(4, 4), 0.01f);

        // Undo and Redo inside the tool switch between the untreated and the whitened picture.
        p.Do("tap Window/Content/TopBar/ButtonUndo");
        TestPlayer.Near(Light, p.Shot().GetPixel(4, 4));
        p.Do("tap Window/Content/TopBar/ButtonRedo");
        TestPlayer.Near(Whitened(Light, 2), p.Shot().GetPixel(4, 4), 0.01f);
        // After Reset, the run at strength 10 starts from the untreated photo, so the result is
        // Whitened(Light, 10), not a second whitening laid over the first.
        p.Do("tap Window/Content/TopBar/ButtonReset", "slide Window/Content/BottomBar/WhiteningBar/Slider 10", "tap Window/Content/TopBar/ButtonRun");
        WaitForTheWorker(p, "Processing, waiting...", true);
        TestPlayer.Near(Whitened(Light, 10), p.Shot().GetPixel(4, 4), 0.01f);

        // Close drops the tool's work: the history keeps its single entry and the photo is Light
        // again.
        p.Do("tap Window/TitleBar/ButtonClose", "frames 1");
        Assert.Equal("SceneMain", p.Scene);
        Assert.Equal(1, TestPlayer.App.mHistoryList.Count());
        TestPlayer.Near(Light, p.Shot().GetPixel(4, 4));
    }

    [Fact]
    public void SkinTreatmentFadesOverTheFeatherInsideTheBrushRadius()
    {
        // On a uniform picture, radius 20 with feather 10 gives full strength up to 10 from the
        // tap, fading to none at 20.
        TestPlayer p = TestPlayer.Open(40, 40, (x, y) => Light).Do("send OnMenuDialogButtonItemPressed 12",
            "slide Window/Content/BottomBar/RadiusBar/Slider 20", "slide Window/Content/BottomBar/FeatherBar/Slider 10");
        p.Do("tap Window/Content/View " + p.At(20, 20), "tap Window/Content/TopBar/ButtonWhitening",
            "slide Window/Content/BottomBar/WhiteningBar/Slider 10", "tap Window/Content/TopBar/ButtonRun");
        WaitForTheWorker(p, "Processing, waiting...", true);
        Texture2D shot = p.Shot();
        Color full = Whitened(Light, 10);
        TestPlayer.Near(full, shot.GetPixel(20, 20), 0.01f);
        // Pixel (35, 20) is 15.5 from the tap: (20 - 15.5) / 10 of the way.
        TestPlayer.Near(Color.Lerp(Light, full, 0.45f), shot.GetPixel(35, 20), 0.01f);
        // The centre of pixel (0, 0) is about 27.6 from the tap, beyond the radius, so it stays
        // Light.
        TestPlayer.Near(Light, shot.GetPixel(0, 0));
    }

    [Fact]
    public void RemoveAcneFillsEachTappedBlemishFromTheSkinAroundItOneUndoStepEach()
    {
        // Menu item 13 opens blemish removal; radius 5 covers a whole blemish of radius 3 plus a
        // ring of skin to fill from.
        TestPlayer p = OpenBlemishes().Do("send OnMenuDialogButtonItemPressed 13", "slide Window/Content/BottomBar/RadiusBar/Slider 5");
        // Tapping at 12.5 hits the centre of pixel (12, 12). Each tap starts its own job, shown
        // with an animation instead of a bar, which must finish before the next tap.
        p.Do("tap Window/Content/View " + p.At(12.5f, 12.5f));
        WaitForTheWorker(p, "Processing...", false);
        p.Do("tap Window/Content/View " + p.At(28.5f, 28.5f));
        WaitForTheWorker(p, "Processing...", false);
        TestPlayer.Near(Skin, p.Shot().GetPixel(12, 12), 0.03f);
        TestPlayer.Near(Skin, p.Shot().GetPixel(28, 28), 0.03f);

        // One Undo brings back only the second blemish, so each tap is its own step.
        p.Do("tap Window/Content/TopBar/ButtonUndo");
        TestPlayer.Near(Skin, p.Shot().GetPixel(12, 12), 0.03f);
        TestPlayer.Near(Spot, p.Shot().GetPixel(28, 28));
        p.Do("tap Window/Content/TopBar/ButtonRedo", "tap Window/Content/TopBar/ButtonOk", "frames 1");
        Assert.Equal("SceneMain", p.Scene);
        // Both taps, committed by Ok, make a single history entry after the opened photo.
        Assert.Equal(2, TestPlayer.App.mHistoryList.Count());
        TestPlayer.Near(Skin, p.Shot().GetPixel(28, 28), 0.03f);
        TestPlayer.Near(Skin, p.Shot().GetPixel(5, 30));
    }

    [Fact]
    public void RemoveAcneFollowsTheShadingAndFillsNextToTheEdgeToo()
    {
        // Red rises one step of 39 a row; a dark blemish of radius 3 at (20, 20).
        TestPlayer p = TestPlayer.Open(40, 40, (x, y) => (x - 20) * (x - 20) + (y - 20) * (y - 20) <= 9 ? Spot : new Color(y / 39f, 0.5f, 0.5f))
            .Do("send OnMenuDialogButtonItemPressed 13", "slide Window/Content/BottomBar/RadiusBar/Slider 5");
        p.Do("tap Window/Content/View " + p.At(20.5f, 20.5f));
        WaitForTheWorker(p, "Processing...", false);
        // The brush of this second tap hangs over the bottom-left corner with nothing dark under
        // it. Pixel (5, 5), about 4.2 from the tap, lies inside the brush.
        p.Do("tap Window/Content/View " + p.At(2.5f, 2.5f));
        WaitForTheWorker(p, "Processing...", false);
        Texture2D shot = p.Shot();
        // Down the middle the fill is off the shading by under 2 steps on average; by the edge it is not left dark.
        float error = 0;
        // Red times 39 gives the row a colour belongs to, so each term is how many rows off the
        // fill is; rows 17 to 23 of column 20 were Spot.
        for (int y = 16; y <= 25; y++) error += Math.Abs(shot.GetPixel(20, y).r * 39 - y);
        Assert.InRange(error / 10, 0, 1.8f);
        // A tolerance of 0.05 is just under two shading steps of 1/39.
        TestPlayer.Near(new Color(5 / 39f, 0.5f, 0.5f), shot.GetPixel(5, 5), 0.05f);
    }

    [Fact]
    public void RemoveAcneResetAndCloseLeaveThePhotoAsItWas()
    {
        TestPlayer p = OpenBlemishes().Do("send OnMenuDialogButtonItemPressed 13");
        p.Do("tap Window/Content/View " + p.At(12.5f, 12.5f));
        WaitForTheWorker(p, "Processing...", false);
        // Reset inside the tool brings the blemish back, before Close is even tapped.
        p.Do("tap Window/Content/TopBar/ButtonReset");
        TestPlayer.Near(Spot, p.Shot().GetPixel(12, 12));
        p.Do("tap Window/TitleBar/ButtonClose", "frames 1");
        Assert.Equal("SceneMain", p.Scene);
        Assert.Equal(1, TestPlayer.App.mHistoryList.Count());
        TestPlayer.Near(Spot, p.Shot().GetPixel(12, 12));
    }

    [Fact]
    public void RegionCloneLaysTheDraggedCopyOnThePictureSoftensItsEdgeAndOkKeepsIt()
    {
        // Right after the cut the copy lies exactly over its source, so the picture looks
        // unchanged.
        TestPlayer p = OpenCutSquare();
        TestPlayer.Near(Color.green, p.Shot().GetPixel(30, 30));
        Vector2 begin = p.ScreenAt(new Vector2(35, 35));
        // Pressing 12 points left of begin, then dragging from the square's centre 30 pixels
        // right, moves the copy to columns 55 to 74.
        Gesture(p, begin - new Vector2(12, 0), begin, p.ScreenAt(new Vector2(65, 35)));
        Texture2D shot = p.Shot();
        TestPlayer.Near(Color.green, shot.GetPixel(65, 30));
        TestPlayer.Near(Color.blue, shot.GetPixel(65, 40));
        // The source square is still green where the copy left it, so cloning copies rather than
        // moves.
        TestPlayer.Near(Color.green, shot.GetPixel(35, 30));
        TestPlayer.Near(Color.red, shot.GetPixel(65, 10));

        // Pixel (56, 30) is one in from the copy's left edge: with feather 1 it stays green, and
        // with feather 100 the red beneath mixes in.
        p.Do("slide Window/Content/BottomBar/FeatherBar/Slider 1");
        TestPlayer.Near(Color.green, p.Shot().GetPixel(56, 30));
        p.Do("slide Window/Content/BottomBar/FeatherBar/Slider 100");
        shot = p.Shot();
        Color soft = shot.GetPixel(56, 30);
        Assert.True(soft.r > 0.3f && soft.g < 0.7f, "feathered " + soft);

        p.Do("tap Window/Content/TopBar/ButtonOk", "frames 1");
        Assert.Equal("SceneMain", p.Scene);
        Assert.Equal(2, TestPlayer.App.mHistoryList.Count());
        TestPlayer.Near(soft, p.Shot().GetPixel(56, 30));
    }

    [Fact]
    public void RegionCloneHandlesScaleTheCopyEvenlyAndAlongOneAxis()
    {
        // Feather 1 keeps the copy's edges hard, so pixels just inside and outside read cleanly.
        TestPlayer p = OpenCutSquare().Do("slide Window/Content/BottomBar/FeatherBar/Slider 1");
        Vector2 centre = p.ScreenAt(new Vector2(35, 35)), begin = Handle(p, "HandleScaleAll") + new Vector2(8, 8);
        // The end point is twice as far from the centre as begin, so the copy doubles about its
        // centre, from 25–45 to 15–55 on both axes.
        Gesture(p, Handle(p, "HandleScaleAll"), begin, centre + (begin - centre) * 2);
        Texture2D shot = p.Shot();
        TestPlayer.Near(Color.green, shot.GetPixel(18, 18));
        TestPlayer.Near(Color.blue, shot.GetPixel(52, 52));

        // The handle is read again because scaling moved it. The drag halves the x distance from
        // the centre with y fixed, so the copy narrows to columns 25–45 and keeps rows 15–55.
        begin = Handle(p, "HandleScale") + new Vector2(12, 0);
        Gesture(p, Handle(p, "HandleScale"), begin, new Vector2(centre.x + (begin.x - centre.x) * 0.5f, begin.y));
        shot = p.Shot();
        // (22, 22) now lies left of the copy and shows the picture's red.
        TestPlayer.Near(Color.red, shot.GetPixel(22, 22));
        TestPlayer.Near(Color.green, shot.GetPixel(30, 18));
        TestPlayer.Near(Color.blue, shot.GetPixel(30, 52));
    }

    [Fact]
    public void RegionCloneHandlesFlipAndRotateTheCopyResetAndCloseUndoIt()
    {
        TestPlayer p = OpenCutSquare().Do("slide Window/Content/BottomBar/FeatherBar/Slider 1");
        // Tapping the flip handle mirrors the copy top to bottom, swapping green and blue; a
        // second tap turns it back.
        p.Do("tap Window/Content/View " + TestPlayer.Text(Handle(p, "HandleFlip")));
        TestPlayer.Near(Color.blue, p.Shot().GetPixel(30, 28));
        TestPlayer.Near(Color.green, p.Shot().GetPixel(30, 42));
        p.Do("tap Window/Content/View " + TestPlayer.Text(Handle(p, "HandleFlip")));
        TestPlayer.Near(Color.green, p.Shot().GetPixel(30, 28));

        Vector2 centre = p.ScreenAt(new Vector2(35, 35)), begin = Handle(p, "HandleRotate") + new Vector2(0, 12), arm = begin - centre;
        // The end is the arm from the centre turned a quarter turn counter-clockwise, with y up,
        // which carries the blue upper half to the left and the green lower half to the right.
        Gesture(p, Handle(p, "HandleRotate"), begin, centre + new Vector2(-arm.y, arm.x));
        Texture2D shot = p.Shot();
        TestPlayer.Near(Color.blue, shot.GetPixel(28, 30));
        TestPlayer.Near(Color.green, shot.GetPixel(42, 40));

        // Reset puts the copy back unturned, green again at (28, 30); Close then leaves the
        // history at its single entry.
        p.Do("tap Window/Content/TopBar/ButtonReset");
        TestPlayer.Near(Color.green, p.Shot().GetPixel(28, 30));
        p.Do("tap Window/TitleBar/ButtonClose", "frames 1");
        Assert.Equal("SceneMain", p.Scene);
        Assert.Equal(1, TestPlayer.App.mHistoryList.Count());
    }
}
