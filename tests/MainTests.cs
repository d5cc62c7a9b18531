/*
 * Each test opens a generated 80×60 picture into SceneMain, or starts at SceneHome, and drives it
 * with scripted taps, drags, pointer downs and ups, and slides. It then checks the displayed
 * image's RectTransform for fit, zoom, pan and pinch, and checks the scene name, the dialogs, the
 * saved gallery files and the history list's entry count. Pointer scripts address individual
 * fingers by index, so the pinch tests depend on the order of their down, move and up steps.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Open a photo, view it in SceneMain, save it to the gallery, close it.</summary>
public class MainTests
{
    private static TestPlayer Open80x60()
    {
        // The expected colours below are red at the bottom left, green at the bottom right, blue
        // at the top left and white at the top right.
        return TestPlayer.Open(80, 60, (x, y) => TestPlayer.Quadrants(x, y, 80, 60));
    }

    private static RectTransform Image(TestPlayer p)
    {
        // This is the displayed image's RectTransform; the fit, zoom and pan checks read its
        // localScale and anchoredPosition.
        return p.Player.Find("Window/Content/View/Image").GetComponent<RectTransform>();
    }

    [Fact]
    public void OpenShowsThePhotoUprightFittedAndAloneInTheHistory()
    {
        TestPlayer p = Open80x60();
        Texture2D shot = p.Shot();
        Assert.Equal(80, shot.width);
        Assert.Equal(60, shot.height);
        TestPlayer.Near(Color.red, shot.GetPixel(5, 5));
        TestPlayer.Near(Color.green, shot.GetPixel(75, 5));
        TestPlayer.Near(Color.blue, shot.GetPixel(5, 55));
        Assert.Equal(1, TestPlayer.App.mHistoryList.Count());
        // 480 wide less a border of 30 on each side: 420 / 80.
        Assert.Equal(5.25f, Image(p).localScale.x, 3);
        // The fitted x is (480 − 420) / 2 = 30. The image is 60 × 5.25 = 315 high and centred on y
        // = 400, so its bottom sits at 400 − 157.5 = 242.5.
        Assert.Equal(new Vector2(30, 242.5f), Image(p).anchoredPosition);
    }

    [Fact]
    public void OpenCancelledStaysHomeAndAFileThatIsNoImageShowsTheError()
    {
        // No "pick" comes before this open, and the app stays on SceneHome.
        TestPlayer p = TestPlayer.AtHome().Do("tap Window/ButtonOpen", "frames 2");
        Assert.Equal("SceneHome", p.Scene);

        string bad = Path.Combine(p.Dir, "bad.jpg");
        File.WriteAllText(bad, "not a picture");
        p.Do("pick " + bad, "tap Window/ButtonOpen", "frames 2", "tree");
        Assert.Equal("SceneHome", p.Scene);
        // The "tree" command output lists the dialog's text, which is how the error message is
        // found.
        Assert.Contains("\"Open failed!\"", p.Output);
        p.Do("tap Window/MessageDialog/Body/Window/Content/BottomBar/ButtonOk");
        Assert.False(p.Player.Find("Window/MessageDialog/Body").activeSelf);
    }

    [Fact]
    public void ZoomSliderZoomsAboutTheViewCentre()
    {
        TestPlayer p = Open80x60().Do("slide Window/Content/BottomBar/ZoomBar/Slider 10");
        Assert.Equal(10f, Image(p).localScale.x, 3);
        // (30, 242.5) moves 10 / 5.25 times as far from the centre (240, 400).
        Assert.Equal(-160, Image(p).anchoredPosition.x, 2);
        Assert.Equal(100, Image(p).anchoredPosition.y, 2);
    }

    [Fact]
    public void OneFingerPansTwoFingersPinchAndADoubleTapRefits()
    {
        TestPlayer p = Open80x60().Do("drag Window/Content/View 240,400 300,450");
        // The drag moves by (60, 50): 30 + 60 = 90 and 242.5 + 50 = 292.5.
        Assert.Equal(new Vector2(90, 292.5f), Image(p).anchoredPosition);

        p.Do("frames 20", "down Window/Content/View 200,400 0", "down Window/Content/View 280,400 1", "move 320,400 1", "up 1", "up 0");
        // The fingers start 80 apart and end 120 apart, a ratio of 1.5, so 5.25 × 1.5 = 7.875.
        Assert.Equal(7.875f, Image(p).localScale.x, 3);

        p.Do("tap Window/Content/View 240,400", "tap Window/Content/View 240,400");
        Assert.Equal(5.25f, Image(p).localScale.x, 3);
        Assert.Equal(new Vector2(30, 242.5f), Image(p).anchoredPosition);

        // The finger left down after a pinch, moved on, is pinched against by the next finger.
        p.Do("frames 20", "down Window/Content/View 200,400 0", "down Window/Content/View 280,400 1", "up 0", "move 300,400 1",
            "down Window/Content/View 200,400 2", "move 150,400 2", "up 2", "up 1");
        // Finger 1 at 300 and finger 2 moving from 200 to 150 go from 100 apart to 150 apart,
        // again 1.5 times, so the scale becomes 7.875.
        Assert.Equal(7.875f, Image(p).localScale.x, 3);
    }

    [Fact]
    public void MenuOpensAndCloses()
    {
        TestPlayer p = Open80x60().Do("tap Window/Content/TopBar/ButtonMenu");
        Assert.True(p.Player.Find("Window/MenuDialog").activeSelf);
        p.Do("tap Window/MenuDialog/Window/SystemBar/ButtonBack");
        Assert.False(p.Player.Find("Window/MenuDialog").activeSelf);
    }

    [Fact]
    public void SaveWritesThePhotoToTheGalleryAndShowsWhere()
    {
        TestPlayer p = Open80x60().Do("tap Window/Content/TopBar/ButtonMenu", "tap Window/MenuDialog/Window/SystemBar/ButtonSave", "frames 2", "tree");
        // Saving also writes Photo.jpg to the data folder.
        Assert.True(File.Exists(Path.Combine(p.Data, "Photo.jpg")));
        string saved = Path.Combine(p.Gallery, "Photo_1.jpg");
        Texture2D photo = TestPlayer.Read(saved);
        Assert.Equal(80, photo.width);
        // JPEG is lossy, so the saved pixels are compared with a looser tolerance of 0.05.
        TestPlayer.Near(Color.red, photo.GetPixel(10, 10), 0.05f);
        TestPlayer.Near(Color.white, photo.GetPixel(70, 50), 0.05f);
        Assert.Contains("Path: " + saved, p.Output);

        p.Do("tap Window/MessageDialog/Body/Window/Content/BottomBar/ButtonOk", "tap Window/MenuDialog/Window/SystemBar/ButtonSave", "frames 2");
        // The second save takes the next free number rather than overwriting Photo_1.
        Assert.True(File.Exists(Path.Combine(p.Gallery, "Photo_2.jpg")));
    }

    [Fact]
    public void CloseGoesHomeAndAsksFirstOnceThereIsAnEdit()
    {
        TestPlayer p = Open80x60().Do("tap Window/TitleBar/ButtonClose");
        Assert.Equal("SceneHome", p.Scene);

        p = Open80x60();
        // This edit adds a history entry, which is what makes Close ask first.
        p.Edit(new Texture2D(8, 8));
        p.Do("tap Window/TitleBar/ButtonClose", "tree");
        Assert.Contains("\"Close Photo?\"", p.Output);
        Assert.True(p.Player.Find("Window/MessageDialog/Body").activeSelf);
        p.Do("tap Window/MessageDialog/Body/Window/Content/BottomBar/ButtonCancel");
        Assert.Equal("SceneMain", p.Scene);
        Assert.False(p.Player.Find("Window/MessageDialog/Body").activeSelf);

        p.Do("tap Window/Content/TopBar/ButtonMenu", "tap Window/MenuDialog/Window/SystemBar/ButtonClose",
            "tap Window/MessageDialog/Body/Window/Content/BottomBar/ButtonOk");
        Assert.Equal("SceneHome", p.Scene);
        // Confirming the close empties the history list.
        Assert.Equal(0, TestPlayer.App.mHistoryList.Count());
    }

    [Fact]
    public void AnEditOfAnotherSizeAfterAnUndoIsComparedWithItsOwnSize()
    {
        TestPlayer p = Open80x60();
        p.Edit(new Texture2D(60, 80));
        p.Do("tap Window/Content/TopBar/ButtonUndo");
        Texture2D again = new Texture2D(60, 80);
        p.Edit(again);
        p.Do("down Window/Content/TopBar/ButtonCompare 240,400", "frames 1");
        // While Compare is held, one frame on, the view shows the very texture given to the last
        // edit, which is 60×80 rather than the opened 80×60.
        Assert.Same(again, p.Player.Find("Window/Content/View/Image").GetComponent<RawImage>().texture);
        p.Do("up");
    }
}
