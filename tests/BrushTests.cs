/*
 * Each test opens a generated picture through TestPlayer and, in most tests, switches to a tool
 * scene with a "send OnMenuDialogButtonItemPressed" command. It then drives the tool with scripted
 * drag, tap and slide commands aimed at image pixels and checks the screen shot's pixels against
 * expected colours. Undo, Redo, Reset, Ok and Close are then checked through the pixels and
 * through the entry count of the app's history list. The history list sits on the static
 * TestPlayer.App, so the counts read what that app state holds after each test's own Open.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Blur, Mosaic, Erase, Hand drawn with the colour picker, Remove red eye, Circle copy.</summary>
public class BrushTests
{
    /// <summary>
    /// This is the tool scene's image view; every stroke and tap in these tests is aimed at it.
    /// </summary>
    private const string View = "Window/Content/View";

    /// <summary>Vertical stripes a pixel wide: white on even columns, black on odd ones.</summary>
    private static Color Stripes(int x, int y) { return x % 2 == 0 ? Color.white : Color.black; }

    /// <summary>
    /// This is the picture the history list treats as current, so it shows what Ok committed rather
    /// than what the screen shows.
    /// </summary>
    private static Texture2D Current { get { return TestPlayer.App.mHistoryList.Current(); } }

    /// <summary>The screen point over the centre of image pixel (x, y) in a tool scene's view.</summary>
    private static string At(TestPlayer p, float x, float y)
    {
        // Adding half a pixel aims at the pixel's centre, so the point lands inside pixel (x, y)
        // rather than on its border with a neighbour.
        return p.At(x + 0.5f, y + 0.5f);
    }

    private static string Drag(TestPlayer p, float x0, float y0, float x1, float y1)
    {
        // This builds one command string "drag <view> <from> <to>". For example, Drag(p, 20, 20,
        // 40, 20) strokes from the centre of (20, 20) to the centre of (40, 20).
        return "drag " + View + " " + At(p, x0, y0) + " " + At(p, x1, y1);
    }

    [Fact]
    public void BlurBlursTheBrushedCircleOnlyAndUndoRedoOkWork()
    {
        TestPlayer p = TestPlayer.Open(60, 40, Stripes).Do("send OnMenuDialogButtonItemPressed 16");
        // The radius is a quarter of the shorter side: 10.
        p.Do(Drag(p, 20, 20, 40, 20));
        // The stroke runs along y = 20 from x = 20 to 40 with radius 10. (30, 20) and (31, 25) lie
        // inside it and go grey. (30, 31) is 11 away and keeps its white, even column; (5, 20) is
        // 15 left of the start and (52, 20) is 12 past the end, so both keep their stripe colour.
        Texture2D shot = p.Shot();
        TestPlayer.Near(new Color(0.5f, 0.5f, 0.5f), shot.GetPixel(30, 20), 0.1f);
        TestPlayer.Near(new Color(0.5f, 0.5f, 0.5f), shot.GetPixel(31, 25), 0.1f);
        TestPlayer.Near(Color.white, shot.GetPixel(30, 31));
        TestPlayer.Near(Color.black, shot.GetPixel(5, 20));
        TestPlayer.Near(Color.white, shot.GetPixel(52, 20));

        p.Do("tap Window/Content/TopBar/ButtonUndo");
        TestPlayer.Near(Color.white, p.Shot().GetPixel(30, 20));
        p.Do("tap Window/Content/TopBar/ButtonRedo", "tap Window/Content/TopBar/ButtonOk");
        Assert.Equal("SceneMain", p.Scene);
        // There are two entries: the opened picture and the blurred one. Undo and Redo inside the
        // tool add no entries.
        Assert.Equal(2, TestPlayer.App.mHistoryList.Count());
        TestPlayer.Near(new Color(0.5f, 0.5f, 0.5f), Current.GetPixel(30, 20), 0.1f);
    }

    [Fact]
    public void BlurSlidersChangeTheNextStrokeResetAndCloseChangeNothing()
    {
        // Red left of x = 30, blue right of it.
        TestPlayer p = TestPlayer.Open(60, 40, (x, y) => x < 30 ? Color.red : Color.blue).Do("send OnMenuDialogButtonItemPressed 16",
            "slide Window/Content/BottomBar/RadiusBar/Slider 5", "slide Window/Content/BottomBar/BlurBar/Slider 0");
        // A tap blurs once. With no blur only the pixels next to the edge mix.
        p.Do("tap " + View + " " + At(p, 30, 10));
        // (27, 10) is three columns from the red and blue edge at x = 30, and it stays pure red
        // when blur is at 0.
        TestPlayer.Near(Color.red, p.Shot().GetPixel(27, 10));
        p.Do("slide Window/Content/BottomBar/BlurBar/Slider 1", "tap " + View + " " + At(p, 30, 30));
        Texture2D shot = p.Shot();
        Assert.True(shot.GetPixel(27, 30).b > 0.1f);
        // The radius is 5.
        TestPlayer.Near(Color.blue, shot.GetPixel(36, 30));
        // (36, 30) is 6 from the tap at (30, 30), and (32, 36) is about 6.3 away (the root of 4 +
        // 36), so both lie just outside radius 5.
        TestPlayer.Near(Color.blue, shot.GetPixel(32, 36));

        p.Do("tap Window/Content/TopBar/ButtonReset");
        TestPlayer.Near(Color.red, p.Shot().GetPixel(27, 30));
        p.Do("tap " + View + " " + At(p, 30, 30), "tap Window/TitleBar/ButtonClose");
        Assert.Equal("SceneMain", p.Scene);
        // Close after an unconfirmed stroke leaves only the opened picture in the history.
        Assert.Equal(1, TestPlayer.App.mHistoryList.Count());
    }

    [Fact]
    public void MosaicPixelatesTheBrushedCircleInCellsOfTheSize()
    {
        // A different colour at every pixel; the size slider runs from 2 to a tenth of 60.
        TestPlayer p = TestPlayer.Open(80, 60, (x, y) => new Color(x / 80f, y / 60f, 0.5f)).Do("send OnMenuDialogButtonItemPressed 19",
            "slide Window/Content/BottomBar/SizeBar/Slider 3");
        p.Do(Drag(p, 20, 20, 50, 20));
        Texture2D shot = p.Shot();
        // Cells of 3 from the origin, each the colour at its middle: (24..26, 18..20) is pixel (25, 19).
        Color cell = new Color(25 / 80f, 19 / 60f, 0.5f);
        // With cells of 3 counted from 0, x 24..26 and y 18..20 form one cell, whose middle pixel
        // is (25, 19). Both (24, 18) and (26, 20) take that colour.
        TestPlayer.Near(cell, shot.GetPixel(24, 18));
        TestPlayer.Near(cell, shot.GetPixel(26, 20));
        // (27, 18) starts the next cell along x, 27..29, whose middle column is 28.
        TestPlayer.Near(new Color(28 / 80f, 19 / 60f, 0.5f), shot.GetPixel(27, 18));
        // Outside the circle of radius 15, nothing changed.
        TestPlayer.Near(new Color(24 / 80f, 40 / 60f, 0.5f), shot.GetPixel(24, 40));
        // The cells stay where they are, so brushing again changes nothing.
        p.Do(Drag(p, 50, 21, 20, 19));
        // The tight 0.002 tolerance shows that pixelating a cell that is already one colour gives
        // that same colour again.
        TestPlayer.Near(cell, p.Shot().GetPixel(24, 18), 0.002f);

        // The second drag was its own step, so two undos are needed to get back to the opened
        // colours.
        p.Do("tap Window/Content/TopBar/ButtonUndo", "tap Window/Content/TopBar/ButtonUndo");
        TestPlayer.Near(new Color(24 / 80f, 18 / 60f, 0.5f), p.Shot().GetPixel(24, 18));
        p.Do("tap Window/Content/TopBar/ButtonRedo", "tap Window/Content/TopBar/ButtonOk");
        Assert.Equal("SceneMain", p.Scene);
        TestPlayer.Near(cell, Current.GetPixel(26, 20));
        // Both the committed picture and what SceneMain shows carry the mosaic.
        TestPlayer.Near(cell, p.Shot().GetPixel(26, 20));
    }

    [Fact]
    public void EraseBringsBackTheEarlierPictureInsideTheCircle()
    {
        TestPlayer p = TestPlayer.Open(60, 40, (x, y) => Color.red);
        Texture2D edit = new Texture2D(60, 40);
        edit.SetPixels(Enumerable.Repeat(Color.blue, 60 * 40).ToArray());
        // The blue picture becomes a later edit over the red one that was opened; erasing is
        // expected to bring back red from that earlier picture.
        p.Edit(edit);
        p.Do("send OnMenuDialogButtonItemPressed 18", "slide Window/Content/BottomBar/RadiusBar/Slider 8");
        p.Do(Drag(p, 20, 20, 40, 20));
        Texture2D shot = p.Shot();
        TestPlayer.Near(Color.red, shot.GetPixel(30, 20), 0.05f);
        // (30, 23) is 3 off the stroke's line with radius 8; only its red channel is checked, for
        // being mostly red.
        Assert.True(shot.GetPixel(30, 23).r > 0.8f);
        // (30, 30) is 10 below the line and (10, 20) is 10 before the start, both beyond radius 8,
        // so they stay blue.
        TestPlayer.Near(Color.blue, shot.GetPixel(30, 30));
        TestPlayer.Near(Color.blue, shot.GetPixel(10, 20));
        p.Do("tap Window/Content/TopBar/ButtonUndo");
        TestPlayer.Near(Color.blue, p.Shot().GetPixel(30, 20));
        p.Do("tap Window/Content/TopBar/ButtonRedo", "tap Window/Content/TopBar/ButtonOk");
        // There are three entries: the red picture as opened, the blue edit and the erased result.
        Assert.Equal(3, TestPlayer.App.mHistoryList.Count());
        TestPlayer.Near(Color.red, Current.GetPixel(30, 20), 0.05f);
    }

    /// <summary>
    /// This path prefix points at the colour picker dialog's window; the slider and button paths
    /// below are appended to it.
    /// </summary>
    private const string Picker = "Window/ColorPickerDialog/Body/Window/";

    [Fact]
    public void HandDrawnDrawsInTheColourThePickerSetsAndCancelKeepsIt()
    {
        TestPlayer p = TestPlayer.Open(60, 40, (x, y) => Color.white).Do("send OnMenuDialogButtonItemPressed 15");
        // Red, radius 3: a line 6 wide.
        p.Do(Drag(p, 5, 20, 55, 20));
        Texture2D shot = p.Shot();
        // With radius 3, row 22 lies 2 from the line along y = 20 and is drawn; row 24 lies 4 away
        // and stays white.
        TestPlayer.Near(Color.red, shot.GetPixel(30, 20));
        TestPlayer.Near(Color.red, shot.GetPixel(30, 22));
        TestPlayer.Near(Color.white, shot.GetPixel(30, 24));

        // Starting from red, setting red to 0 and blue to 1 gives blue, and Ok applies it.
        p.Do("tap Window/Content/TopBar/ButtonPalette", "slide " + Picker + "Content/RedBar/Slider 0",
            "slide " + Picker + "Content/BlueBar/Slider 1", "tap " + Picker + "Content/BottomBar/ButtonOk");
        Assert.False(p.Player.Find("Window/ColorPickerDialog/Body").activeSelf);
        p.Do(Drag(p, 5, 8, 55, 8), "tap Window/Content/TopBar/ButtonPalette", "slide " + Picker + "Content/GreenBar/Slider 1",
            "tap " + Picker + "Content/BottomBar/ButtonCancel", "slide Window/Content/BottomBar/HandDrawnRadiusBar/Slider 1",
            Drag(p, 5, 32, 55, 32));
        shot = p.Shot();
        TestPlayer.Near(Color.blue, shot.GetPixel(30, 8));
        TestPlayer.Near(Color.blue, shot.GetPixel(30, 10));
        // Radius 1: 2 wide.
        TestPlayer.Near(Color.blue, shot.GetPixel(30, 32));
        TestPlayer.Near(Color.white, shot.GetPixel(30, 34));
        TestPlayer.Near(Color.red, shot.GetPixel(30, 20));

        // Undo removes only the last stroke, the one along y = 32. The earlier strokes are
        // committed together as one history entry.
        p.Do("tap Window/Content/TopBar/ButtonUndo", "tap Window/Content/TopBar/ButtonOk");
        Assert.Equal(2, TestPlayer.App.mHistoryList.Count());
        TestPlayer.Near(Color.blue, Current.GetPixel(30, 8));
        TestPlayer.Near(Color.white, Current.GetPixel(30, 32));
    }

    [Fact]
    public void HandDrawnPipetteTakesTheColourAndEraseBringsBackThePictureAsOpened()
    {
        TestPlayer p = TestPlayer.Open(60, 40, (x, y) => x < 30 ? Color.red : Color.green).Do("send OnMenuDialogButtonItemPressed 15",
            "tap Window/Content/TopBar/ButtonPipette");
        // The pipette reads green at (45, 20), so the hand-drawn stroke across the red half comes
        // out green.
        p.Do("tap " + View + " " + At(p, 45, 20), "tap Window/Content/TopBar/ButtonHandDrawn", Drag(p, 2, 20, 28, 20));
        TestPlayer.Near(Color.green, p.Shot().GetPixel(15, 20));

        // The eraser's radius is a quarter of the shorter side: 10.
        p.Do("tap Window/Content/TopBar/ButtonErase", Drag(p, 17, 2, 17, 38));
        Texture2D shot = p.Shot();
        // The vertical erase along x = 17 with radius 10 brings back the opened red at (17, 20).
        // (5, 20) is 12 away and keeps the green stroke.
        TestPlayer.Near(Color.red, shot.GetPixel(17, 20));
        TestPlayer.Near(Color.green, shot.GetPixel(5, 20));
        // (40, 20) was already green in the opened picture and is far from the erase.
        TestPlayer.Near(Color.green, shot.GetPixel(40, 20));

        p.Do("tap Window/Content/TopBar/ButtonReset");
        TestPlayer.Near(Color.red, p.Shot().GetPixel(5, 20));
        p.Do("tap Window/TitleBar/ButtonClose");
        Assert.Equal("SceneMain", p.Scene);
        // Reset undid the strokes, and Close then leaves only the opened picture in the history.
        Assert.Equal(1, TestPlayer.App.mHistoryList.Count());
    }

    [Fact]
    public void RemoveRedEyeTurnsTheRedDownInsideTheCircleOnly()
    {
        Color grey = new Color(0.5f, 0.5f, 0.5f);
        // Red spots at (20, 20) and (32, 20), a blue one at (20, 26), on grey.
        TestPlayer p = TestPlayer.Open(60, 40, (x, y) => (x - 20) * (x - 20) + (y - 20) * (y - 20) < 9 || (x - 32) * (x - 32) + (y - 20) * (y - 20) < 9
            ? Color.red : (x - 20) * (x - 20) + (y - 26) * (y - 26) < 9 ? Color.blue : grey)
            .Do("send OnMenuDialogButtonItemPressed 14", "slide Window/Content/BottomBar/RadiusBar/Slider 8");
        p.Do("tap " + View + " " + At(p, 20, 20));
        Texture2D shot = p.Shot();
        TestPlayer.Near(Color.black, shot.GetPixel(20, 20));
        // The blue spot 6 below the tap and the grey at (24, 20) both lie inside radius 8, yet
        // they keep their colours, so only red is turned down.
        TestPlayer.Near(Color.blue, shot.GetPixel(20, 26));
        TestPlayer.Near(grey, shot.GetPixel(24, 20));
        // The second red spot's centre is 12 from the tap, outside radius 8, so it is not touched
        // yet.
        TestPlayer.Near(Color.red, shot.GetPixel(32, 20));

        p.Do("slide Window/Content/BottomBar/RadiusBar/Slider 14", "tap " + View + " " + At(p, 20, 20));
        // At radius 14 the spot 12 away falls inside and is darkened too.
        TestPlayer.Near(Color.black, p.Shot().GetPixel(32, 20));
        p.Do("tap Window/Content/TopBar/ButtonUndo", "tap Window/Content/TopBar/ButtonOk");
        TestPlayer.Near(Color.black, Current.GetPixel(20, 20));
        // The undo drops only the second tap, so the first spot stays dark while the second spot
        // is red again in the committed picture.
        TestPlayer.Near(Color.red, Current.GetPixel(32, 20));
    }

    [Fact]
    public void CircleCopyPastesTheFeatheredDiscFromThePressWhereTheFingerIs()
    {
        TestPlayer p = TestPlayer.Open(60, 40, (x, y) => x < 30 ? Color.red : Color.blue).Do("send OnMenuDialogButtonItemPressed 10");
        // Radius 10, feather 5: opaque to 5 from the centre, then fading to the edge.
        p.Do(Drag(p, 10, 20, 45, 20));
        Texture2D shot = p.Shot();
        // The disc is taken around the press at (10, 20), in the red half, and pasted at (45, 20).
        // (45, 24) is 4 from that centre, inside the opaque part of 5.
        TestPlayer.Near(Color.red, shot.GetPixel(45, 20));
        TestPlayer.Near(Color.red, shot.GetPixel(45, 24));
        Color edge = shot.GetPixel(45, 27);
        // (45, 27) is 7 from the centre, between 5 and 10, so it blends red with the blue beneath.
        Assert.InRange(edge.r, 0.3f, 0.7f);
        TestPlayer.Near(Color.blue, shot.GetPixel(45, 31));
        // The source point itself keeps its red.
        TestPlayer.Near(Color.red, shot.GetPixel(10, 20));

        p.Do("tap Window/Content/TopBar/ButtonUndo");
        TestPlayer.Near(Color.blue, p.Shot().GetPixel(45, 20));
        // The wider feather makes the disc fade from its centre on.
        p.Do("slide Window/Content/BottomBar/FeatherBar/Slider 10", Drag(p, 10, 20, 45, 20), "tap Window/Content/TopBar/ButtonOk");
        Assert.Equal(2, TestPlayer.App.mHistoryList.Count());
        // With feather 10, even (45, 24), only 4 from the centre, is only partly red.
        Assert.InRange(Current.GetPixel(45, 24).r, 0.4f, 0.8f);
        // Only where the finger stopped: the places it passed on the way keep nothing.
        TestPlayer.Near(Color.blue, Current.GetPixel(33, 20));
    }
}
