/*
 * Exercises the SceneMain tools through TestPlayer, each opened by a menu item number: 1 rotate, 2
 * crop, 3 resize, 17 colour. Each test opens a generated picture and works the tool's controls. It
 * then checks the preview shot, or Current, the texture a tool's Ok put into the history. The
 * quadrant picture makes every turn, mirror and crop visible from the colour of a few pixels.
 * History counts and texture identity show which actions add entries and which only move through
 * them.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Rotate, Crop, Resize, Color adjust; undo, redo, reset and compare in SceneMain.</summary>
public class ToolTests
{
    /// <summary>
    /// Four 40 by 30 quadrants: red at bottom-left, green bottom-right, blue top-left, white
    /// top-right.
    /// </summary>
    private static TestPlayer Open80x60()
    {
        return TestPlayer.Open(80, 60, (x, y) => TestPlayer.Quadrants(x, y, 80, 60));
    }

    private static Texture2D Current { get { return TestPlayer.App.mHistoryList.Current(); } }

    [Fact]
    public void RotateTurnsAndMirrorsAndOkBringsTheResult()
    {
        TestPlayer p = Open80x60().Do("send OnMenuDialogButtonItemPressed 1", "tap Window/Content/TopBar/ButtonRotateCW");
        // The preview is turned as soon as the button is tapped: taller than wide.
        Texture2D preview = p.Shot();
        Assert.True(preview.height > preview.width);
        p.Do("tap Window/Content/TopBar/ButtonOk");
        Assert.Equal("SceneMain", p.Scene);
        Assert.Equal(60, Current.width);
        Assert.Equal(80, Current.height);
        // Clockwise: red (bottom-left) goes to the top-left, green (bottom-right) to the bottom-left.
        TestPlayer.Near(Color.red, Current.GetPixel(5, 75));
        TestPlayer.Near(Color.green, Current.GetPixel(5, 5));

        p.Do("send OnMenuDialogButtonItemPressed 1", "tap Window/Content/TopBar/ButtonRotateCCW",
            "tap Window/Content/TopBar/ButtonFlipH", "tap Window/Content/TopBar/ButtonFlipV", "tap Window/Content/TopBar/ButtonOk");
        // Back to 80x60, turned half round by the two mirrors.
        Assert.Equal(80, Current.width);
        // Red moves from bottom-left to top-right, and white from top-right to bottom-left.
        TestPlayer.Near(Color.red, Current.GetPixel(75, 55));
        TestPlayer.Near(Color.white, Current.GetPixel(5, 5));
    }

    [Fact]
    public void RotateDragTurnsFreelyResetUndoesItAndCloseChangesNothing()
    {
        TestPlayer p = Open80x60().Do("send OnMenuDialogButtonItemPressed 1");
        Texture2D before = p.Shot();
        p.Do("drag Window/Content/View 400,400 400,600");
        Texture2D turned = p.Shot();
        // A corner of the picture turned out of view: transparent.
        Assert.Equal(0, turned.GetPixel(2, 2).a);
        // Reset restores the unturned preview: a point a tenth in from the bottom-left corner
        // matches the shot taken before the drag.
        p.Do("tap Window/Content/TopBar/ButtonReset");
        Texture2D reset = p.Shot();
        TestPlayer.Near(before.GetPixel(before.width / 10, before.height / 10), reset.GetPixel(reset.width / 10, reset.height / 10));
        // Closing with a turn still applied leaves only the opened photo in the history.
        p.Do("drag Window/Content/View 400,400 400,600", "tap Window/TitleBar/ButtonClose");
        Assert.Equal("SceneMain", p.Scene);
        Assert.Equal(1, TestPlayer.App.mHistoryList.Count());
    }

    [Fact]
    public void CropByACornerShowsTheCropAndOkBringsItsSize()
    {
        // The 80x60 picture fills (30, 242.5)-(450, 557.5) of the view: drag its top-right corner to the centre.
        TestPlayer p = Open80x60().Do("send OnMenuDialogButtonItemPressed 2", "drag Window/Content/View 450,557 240,400 20",
            "tap Window/Content/TopBar/ButtonCrop");
        // At 5.25 view points per pixel, the corner dragged from (450, 557) to the centre (240,
        // 400) leaves the bottom-left 40 by 30 quarter, which is red.
        Texture2D shown = p.Shot();
        Assert.Equal(40, shown.width);
        Assert.Equal(30, shown.height);
        TestPlayer.Near(Color.red, shown.GetPixel(20, 15));
        p.Do("tap Window/Content/TopBar/ButtonReset");
        Assert.Equal(80, p.Shot().width);
        // Dragging the bottom-left corner to the centre instead keeps the top-right quarter, which
        // is white.
        p.Do("drag Window/Content/View 30,242 240,400 20", "tap Window/Content/TopBar/ButtonCrop", "tap Window/Content/TopBar/ButtonOk");
        Assert.Equal(40, Current.width);
        Assert.Equal(30, Current.height);
        TestPlayer.Near(Color.white, Current.GetPixel(20, 15));
    }

    [Fact]
    public void ASecondCropCropsThePictureOnDisplay()
    {
        // The 40x30 crop fills the view as the photo did: its right edge to the middle keeps its left half.
        TestPlayer p = Open80x60().Do("send OnMenuDialogButtonItemPressed 2", "drag Window/Content/View 450,557 240,400 20",
            "tap Window/Content/TopBar/ButtonCrop", "drag Window/Content/View 450,400 240,400 20",
            "tap Window/Content/TopBar/ButtonCrop", "tap Window/Content/TopBar/ButtonOk");
        // Halving the 40 by 30 crop's width gives 20 by 30.
        Assert.Equal(20, Current.width);
        Assert.Equal(30, Current.height);
    }

    [Fact]
    public void ResizeGivesTheTypedSizeWithAndWithoutTheRatio()
    {
        TestPlayer p = Open80x60();
        // Player.Do is called directly and checked only for exceptions, so an "error:" line
        // printed by this command would not fail the test.
        Assert.DoesNotContain("Exception", p.Player.Do("send OnMenuDialogButtonItemPressed 3"));
        InputField width = p.Player.Find("Window/Content/BottomBar/WidthGroup/InputField").GetComponent<InputField>();
        InputField height = p.Player.Find("Window/Content/BottomBar/HeightGroup/InputField").GetComponent<InputField>();
        Assert.Equal("60", height.text);

        // With the toggle on, the height follows the width at 80:60: a width of 40 gives 60 × 40 /
        // 80 = 30.
        p.Do("toggle Window/Content/BottomBar/Toggle", "type Window/Content/BottomBar/WidthGroup/InputField 40");
        Assert.Equal("30", height.text);
        // The typed width stays as typed; the height follows it, rounded. An emptied field reads as 0.
        p.Do("type Window/Content/BottomBar/WidthGroup/InputField 50");
        Assert.Equal("50", width.text);
        // 50 gives 37.5, rounded to 38.
        Assert.Equal("38", height.text);
        p.Do("type Window/Content/BottomBar/WidthGroup/InputField ");
        Assert.Equal("0", height.text);
        // With the toggle off again, typing a height leaves the width at 40.
        p.Do("type Window/Content/BottomBar/WidthGroup/InputField 40", "toggle Window/Content/BottomBar/Toggle", "type Window/Content/BottomBar/HeightGroup/InputField 20");
        Assert.Equal("40", width.text);
        p.Do("tap Window/Content/TopBar/ButtonReset");
        Assert.Equal("80", width.text);
        Assert.Equal("60", height.text);

        // 16 by 4 is not 4:3, so no ratio is applied. After scaling, pixel (1, 0) falls in the red
        // bottom-left and (14, 3) in the white top-right.
        p.Do("type Window/Content/BottomBar/WidthGroup/InputField 16", "type Window/Content/BottomBar/HeightGroup/InputField 4",
            "tap Window/Content/TopBar/ButtonOk");
        Assert.Equal(16, Current.width);
        Assert.Equal(4, Current.height);
        TestPlayer.Near(Color.red, Current.GetPixel(1, 0));
        TestPlayer.Near(Color.white, Current.GetPixel(14, 3));

        // A size below 1 leaves the picture as it is.
        p.Do("send OnMenuDialogButtonItemPressed 3", "type Window/Content/BottomBar/HeightGroup/InputField ", "tap Window/Content/TopBar/ButtonOk");
        Assert.Equal("SceneMain", p.Scene);
        // The count stays at 2, the opened photo and the resize, so the empty height added
        // nothing.
        Assert.Equal(2, TestPlayer.App.mHistoryList.Count());
    }

    [Fact]
    public void ColorAdjustChangesTheWholePictureAndResetPutsItBack()
    {
        // The picture is uniform, so any pixel shows the adjustment.
        TestPlayer p = TestPlayer.Open(4, 4, (x, y) => new Color(0.4f, 0.2f, 0.6f, 1));
        // Brightness 1.5 multiplies each channel: 0.4, 0.2, 0.6 become 0.6, 0.3, 0.9.
        p.Do("send OnMenuDialogButtonItemPressed 17", "slide Window/Content/BottomBar/BrightnessBar/Slider 1.5");
        TestPlayer.Near(new Color(0.6f, 0.3f, 0.9f, 1), p.Shot().GetPixel(0, 3));
        p.Do("slide Window/Content/BottomBar/SaturationBar/Slider 0");
        Color grey = p.Shot().GetPixel(3, 0);
        Assert.Equal(grey.r, grey.g, 2);
        Assert.Equal(grey.g, grey.b, 2);
        // Contrast 0 brings every channel to 0.5.
        p.Do("slide Window/Content/BottomBar/ContrastBar/Slider 0");
        TestPlayer.Near(new Color(0.5f, 0.5f, 0.5f, 1), p.Shot().GetPixel(1, 1));

        p.Do("tap Window/Content/TopBar/ButtonReset");
        TestPlayer.Near(new Color(0.4f, 0.2f, 0.6f, 1), p.Shot().GetPixel(1, 1));
        // Brightness 0.5 halves the original to 0.2, 0.1, 0.3, committed as the second entry.
        p.Do("slide Window/Content/BottomBar/BrightnessBar/Slider 0.5", "tap Window/Content/TopBar/ButtonOk");
        Assert.Equal(2, TestPlayer.App.mHistoryList.Count());
        TestPlayer.Near(new Color(0.2f, 0.1f, 0.3f, 1), Current.GetPixel(2, 2));
    }

    [Fact]
    public void UndoRedoResetAndCompareWalkTheHistory()
    {
        TestPlayer p = Open80x60();
        Texture2D opened = Current;
        Button undo = p.Player.Find("Window/Content/TopBar/ButtonUndo").GetComponent<Button>();
        // With only the opened picture in the history, Undo starts disabled.
        Assert.False(undo.interactable);
        p.Do("send OnMenuDialogButtonItemPressed 1", "tap Window/Content/TopBar/ButtonRotateCW", "tap Window/Content/TopBar/ButtonOk");
        Texture2D rotated = Current;
        // Two committed edits leave the history as opened (80 by 60), rotated (60 by 80) and
        // darker.
        p.Do("send OnMenuDialogButtonItemPressed 17", "slide Window/Content/BottomBar/BrightnessBar/Slider 0.5", "tap Window/Content/TopBar/ButtonOk");
        Texture2D darker = Current;
        RawImage image = p.Player.Find("Window/Content/View/Image").GetComponent<RawImage>();

        // Holding compare shows the first picture of the current size, letting go the current one.
        p.Do("down Window/Content/TopBar/ButtonCompare 240,400", "frames 2");
        // Compare shows rotated, not opened, because opened is 80 by 60 while the current picture
        // is 60 by 80.
        Assert.Same(rotated, image.texture);
        p.Do("up");
        Assert.Same(darker, image.texture);

        p.Do("tap Window/Content/TopBar/ButtonUndo");
        Assert.Same(rotated, image.texture);
        p.Do("tap Window/Content/TopBar/ButtonUndo");
        Assert.Same(opened, image.texture);
        Assert.False(p.Player.Find("Window/Content/TopBar/ButtonUndo").GetComponent<Button>().interactable);
        p.Do("tap Window/Content/TopBar/ButtonRedo");
        Assert.Same(rotated, image.texture);
        // Redo stays enabled because darker is still ahead.
        Assert.True(p.Player.Find("Window/Content/TopBar/ButtonRedo").GetComponent<Button>().interactable);

        // Reset asks before acting: the picture stays rotated, and the printed tree includes
        // Reset.
        p.Do("tap Window/Content/TopBar/ButtonReset", "tree");
        Assert.Same(rotated, image.texture);
        Assert.Contains("Reset", p.Output);
        // Confirming returns to the opened picture and drops the entries after it, so Redo is
        // disabled.
        p.Do("tap Window/MessageDialog/Body/Window/Content/BottomBar/ButtonOk");
        Assert.Same(opened, image.texture);
        Assert.Same(opened, Current);
        Assert.False(p.Player.Find("Window/Content/TopBar/ButtonRedo").GetComponent<Button>().interactable);
    }
}
