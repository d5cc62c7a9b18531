using System;
using System.Globalization;
using System.IO;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh player on folders of its own, with helpers that make pictures and read results.</summary>
public class TestPlayer
{
    public readonly string Dir, Data, Gallery;
    public readonly Player Player;
    public string Output = "";

    public TestPlayer(string language = "English", string dir = null)
    {
        Dir = dir ?? Path.Combine(Path.GetTempPath(), "pe-" + Guid.NewGuid().ToString("N"));
        Data = Path.Combine(Dir, "data");
        Gallery = Path.Combine(Dir, "gallery");
        Player = new Player(Data, Gallery, language);
    }

    /// <summary>Runs command lines, keeps what they printed, and fails on a command error or a script exception.</summary>
    public TestPlayer Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            string output = Player.Do(line);
            Output += output;
            Assert.DoesNotContain("error:", output);
            Assert.DoesNotContain("Exception", output);
        }
        return this;
    }

    public string Scene { get { return Host.SceneOf(Host.TopRoot); } }

    /// <summary>Starts past the splash with the disclaimer accepted, at SceneHome.</summary>
    public static TestPlayer AtHome()
    {
        TestPlayer p = new TestPlayer().Do("frames 200", "tap Window/Content/ButtonOk");
        Assert.Equal("SceneHome", p.Scene);
        return p;
    }

    /// <summary>Starts at SceneHome and opens a picture of w x h from the gallery: SceneMain shows it.</summary>
    public static TestPlayer Open(int w, int h, Func<int, int, Color> colour)
    {
        TestPlayer p = AtHome();
        p.Do("pick " + p.Picture("photo.png", w, h, colour), "tap Window/ButtonOpen", "frames 2");
        Assert.Equal("SceneMain", p.Scene);
        return p;
    }

    /// <summary>Four quadrants: red bottom-left, green bottom-right, blue top-left, white top-right.</summary>
    public static Color Quadrants(int x, int y, int w, int h)
    {
        if (y < h / 2) return x < w / 2 ? Color.red : Color.green;
        return x < w / 2 ? Color.blue : Color.white;
    }

    /// <summary>What a tool's Ok does: the result goes into the history and SceneMain opens again.</summary>
    public void Edit(Texture2D result)
    {
        App.AddHistory(result);
        UnityEngine.SceneManagement.SceneManager.LoadScene("SceneMain");
        Do("frames 1");
    }

    public static global::App App { get { return global::App.Instance(); } }

    /// <summary>Writes a PNG whose pixel (x, y), row 0 at the bottom, is colour(x, y).</summary>
    public string Picture(string name, int w, int h, Func<int, int, Color> colour)
    {
        byte[] rgba = new byte[w * h * 4];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                Color c = colour(x, h - 1 - y);
                int o = (x + y * w) * 4;
                rgba[o] = (byte)Math.Round(c.r * 255); rgba[o + 1] = (byte)Math.Round(c.g * 255);
                rgba[o + 2] = (byte)Math.Round(c.b * 255); rgba[o + 3] = (byte)Math.Round(c.a * 255);
            }
        string path = Path.Combine(Dir, name);
        Directory.CreateDirectory(Dir);
        using (FileStream stream = File.Create(path))
            new ImageWriter().WritePng(rgba, w, h, ColorComponents.RedGreenBlueAlpha, stream);
        return path;
    }

    /// <summary>The screen point over image position (x, y) in the top scene's view, as laid out now.</summary>
    public Vector2 ScreenAt(Vector2 pixel)
    {
        RectTransform view = (RectTransform)Player.Find("Window/Content/View").transform;
        RectTransform image = (RectTransform)Player.Find("Window/Content/View/Image").transform;
        return view.offsetMin + image.anchoredPosition + pixel * image.localScale.x;
    }

    /// <summary>That point as a command takes it: "X,Y".</summary>
    public string At(float x, float y) { return Text(ScreenAt(new Vector2(x, y))); }

    public static string Text(Vector2 v)
    {
        return v.x.ToString(CultureInfo.InvariantCulture) + "," + v.y.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>A PNG or JPG file read back, upright.</summary>
    public static Texture2D Read(string path)
    {
        return Texture2D.Decode(File.ReadAllBytes(path));
    }

    /// <summary>What the player's shot command writes for the view's image.</summary>
    public Texture2D Shot(string path = "Window/Content/View/Image")
    {
        string file = Path.Combine(Dir, "shot.png");
        Do("shot " + file + " " + path);
        return Read(file);
    }

    public static void Near(Color expected, Color actual, float tolerance = 0.02f)
    {
        Assert.True(Math.Abs(expected.r - actual.r) <= tolerance && Math.Abs(expected.g - actual.g) <= tolerance
            && Math.Abs(expected.b - actual.b) <= tolerance && Math.Abs(expected.a - actual.a) <= tolerance,
            "expected " + expected + " but was " + actual);
    }
}
