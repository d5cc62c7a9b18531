/*
 * Checks the start flow and two small UI components. Each test runs a TestPlayer for a number of
 * frames or taps buttons by path. It then reads the top scene's name, object visibility, the quit
 * flag, printed output or the shared string table.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Start, disclaimer, home, about, exit, the language, and the components that scenes attach.</summary>
public class StartTests
{
    [Fact]
    public void SplashLastsAboutThreeSecondsThenShowsTheDisclaimerOnAFirstRun()
    {
        // 120 frames still show the splash and 200 reach the disclaimer, which on a first run
        // offers no Back button.
        TestPlayer p = new TestPlayer().Do("frames 120");
        Assert.Equal("SceneSplash", p.Scene);
        p.Do("frames 80");
        Assert.Equal("SceneDisclaimer", p.Scene);
        Assert.False(p.Player.Find("Window/Content/ButtonBack").activeSelf);
    }

    [Fact]
    public void AcceptingIsStoredSoTheNextStartGoesHome()
    {
        TestPlayer first = TestPlayer.AtHome();
        // Passing the first player's Dir gives the second the same data folder, where acceptance
        // was stored, so it skips the disclaimer.
        TestPlayer next = new TestPlayer(dir: first.Dir).Do("frames 200");
        Assert.Equal("SceneHome", next.Scene);
    }

    [Fact]
    public void DecliningQuits()
    {
        // Cancel on the disclaimer quits: the player records the quit and prints the
        // Application.Quit call.
        TestPlayer p = new TestPlayer().Do("frames 200", "tap Window/Content/ButtonCancel");
        Assert.True(p.Player.Quit);
        Assert.Contains("Application.Quit", p.Output);
    }

    [Fact]
    public void HomeOpensAboutAndTheAcceptedDisclaimerAndExits()
    {
        TestPlayer p = TestPlayer.AtHome().Do("tap Window/ButtonAbout");
        Assert.Equal("SceneAbout", p.Scene);
        p.Do("tap Window/Content/ButtonCancel");
        Assert.Equal("SceneHome", p.Scene);

        // Opened from home after acceptance, the disclaimer hides Ok and Cancel, shows its
        // accepted state and offers Back instead.
        p.Do("tap Window/ButtonDisclaimer");
        Assert.Equal("SceneDisclaimer", p.Scene);
        Assert.False(p.Player.Find("Window/Content/ButtonOk").activeSelf);
        Assert.False(p.Player.Find("Window/Content/ButtonCancel").activeSelf);
        Assert.True(p.Player.Find("Window/Content/ImageState").activeSelf);
        p.Do("tap Window/Content/ButtonBack");
        Assert.Equal("SceneHome", p.Scene);

        p.Do("tap Window/ButtonExit");
        Assert.True(p.Player.Quit);
    }

    [Fact]
    public void TheSystemLanguagePicksTheStringTable()
    {
        // The string table is static, so each new player's language replaces the one before;
        // French gets the same text as English here.
        new TestPlayer("Chinese").Do("frames 2");
        Assert.Equal("颜色选择", LanguageServer.GetString("ColorPickerDialogS1"));
        new TestPlayer("French").Do("frames 2");
        Assert.Equal("Color Picker", LanguageServer.GetString("ColorPickerDialogS1"));
    }

    [Fact]
    public void AnAttachedTweenMoveMovesThenCallsBackAndRemovesItself()
    {
        TestPlayer p = TestPlayer.AtHome();
        GameObject button = p.Player.Find("Window/ButtonAbout");
        bool done = false;
        // Two frames into the 0.2-second tween the button sits between the ends. After 30 more,
        // the callback has run, the button is exactly on the end, and no TweenMove is left.
        button.GetComponent<TweenMove>().StartTween(TweenFunction.Type.EaseInOut, new Vector2(0, 0), new Vector2(100, 50), 0.2f, true, () => done = true);
        p.Do("frames 2");
        Assert.InRange(button.GetComponent<RectTransform>().anchoredPosition.x, 0.01f, 99.9f);
        p.Do("frames 30");
        Assert.True(done);
        Assert.Equal(new Vector2(100, 50), button.GetComponent<RectTransform>().anchoredPosition);
        Assert.Empty(button.GetComponents<TweenMove>());
    }

    [Fact]
    public void AnAttachedButtonStateDimsADisabledButton()
    {
        TestPlayer p = TestPlayer.AtHome();
        GameObject button = p.Player.Find("Window/ButtonAbout");
        // With ButtonState on the button, disabling it shows icon and text at alpha 0.4 within two
        // frames, and enabling it brings the text back to 1 after one.
        button.GetComponent<ButtonState>();
        button.GetComponent<Button>().interactable = false;
        p.Do("frames 2");
        Assert.Equal(0.4f, button.transform.Find("ImageIcon").GetComponent<Image>().color.a);
        Assert.Equal(0.4f, button.transform.Find("Text").GetComponent<Text>().color.a);
        button.GetComponent<Button>().interactable = true;
        p.Do("frames 1");
        Assert.Equal(1.0f, button.transform.Find("Text").GetComponent<Text>().color.a);
    }
}
