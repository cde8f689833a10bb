/*
 * Checks the main menu and the services around the game: ad and banner calls, which reach the
 * output as StartApp lines, scene changes from the menu buttons, quitting and the back key, and
 * social sign-in and reports. HouseAdTests starts a python http.server for each test, since xUnit
 * builds a new instance per test. It serves the repository folder on a free loopback port and
 * kills the server in Dispose. The menu's house ad is pointed at a folder on that server to check
 * the caption, image rotation, blinking and link. A folder without an ad, or a port with no
 * server, must make the ad disappear.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    [Fact]
    public void OpeningTheMenuShowsTheBannerAndPreloadsAnAd()
    {
        Play play = new Play();
        play.Do("wait 0");
        // Both happen on the menu's first frame, hence the wait 0.
        Assert.Contains("StartApp: ad loaded", play.Output);
        Assert.Contains("StartApp: banner shown", play.Output);
    }

    [Fact]
    public void PlayLoadsTheSavedLevelElseTheFirst()
    {
        Play play = new Play();
        // With nothing saved, Start opens CandyLevel1; once CURRENT_LEVEL names CandyLevel2, it
        // opens that.
        play.Do("press OnStartClick");
        Assert.Equal("CandyLevel1", Application.loadedLevelName);
        play.Do("load MainMenu");
        PlayerPrefs.SetString("CURRENT_LEVEL", "CandyLevel2");
        play.Do("press OnStartClick");
        Assert.Equal("CandyLevel2", Application.loadedLevelName);
    }

    [Fact]
    public void LevelsLoadsLevelSelect()
    {
        Play play = new Play();
        play.Do("press OnLevelClick");
        Assert.Equal("LevelSelect", Application.loadedLevelName);
    }

    [Fact]
    public void QuitShowsAnAdFirstAndQuitsOnTheSecondPress()
    {
        Play play = new Play();
        play.Do("wait 0");
        play.Do("press OnQuitClick");
        Assert.Contains("StartApp: ad shown", play.Output);
        // The first press only shows an ad; the second sets Engine.quit.
        Assert.False(Engine.quit);
        play.Do("press OnQuitClick");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void BackKeyShowsTheBackPressAdThenQuitsWhenNoneIsLoaded()
    {
        Play play = new Play("CandyLevel1");
        play.Do("wait 0");
        // The first escape in a level shows the back-press ad; on the second no such ad is loaded,
        // so the app quits.
        play.Do("key escape");
        Assert.Contains("StartApp: back-press ad for StartAppBackPlugin", play.Output);
        Assert.False(Engine.quit);
        play.Do("key escape");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void SocialSignsInAndReportsUnderTheBundleIdentifier()
    {
        Play play = new Play();
        bool told = false;
        // The handler is added before the first report because reporting while signed out signs in
        // first, and the result of that sign-in reaches the handler.
        Play.Find<SocialController>("SocialController").onSocialAuthentication += success => told = success;
        play.Do("press recordScore 5");
        Assert.True(told);
        foreach (string press in new[] { "recordScore 120", "missionComplete LevelCompleted", "recordAchievement HighScore 50", "showLeaderboard", "showAchievements", "openFacebook", "openTwitter" })
        {
            play.Do("press " + press);
        }
        // The stub keeps one score per board, so the leaderboard line shows the later 120. Ids are
        // the bundle identifier plus the lowercased name, as HighScore becomes highscore, and
        // missionComplete reports 100%.
        Assert.DoesNotContain("score 5 reported", play.Output);
        Assert.Contains("Leaderboard com.example.tilematch.score: 120", play.Output);
        Assert.Contains("Achievement com.example.tilematch.levelcompleted: 100%", play.Output);
        Assert.Contains("Achievement com.example.tilematch.highscore: 50%", play.Output);
        Assert.Contains("OpenURL https://facebook.com/tilematchgroup", play.Output);
        Assert.Contains("OpenURL https://twitter.com/tilematch", play.Output);
    }
}

/// <summary>The house ad against the ad server's stand-in, served from the repository by python's http.server.</summary>
public class HouseAdTests : IDisposable
{
    /// <summary>
    /// The python server process, killed in Dispose.
    /// </summary>
    readonly Process server;
    /// <summary>
    /// Base URL of the server, ending in a slash so folder paths can be appended.
    /// </summary>
    readonly string address;

    public HouseAdTests()
    {
        // Walks up from the test binaries' folder until one holds stubs, and serves that folder;
        // the trailing slash is trimmed so GetDirectoryName drops a whole folder each step.
        string root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs")))
        {
            root = Path.GetDirectoryName(root.TrimEnd('/'));
        }
        address = "http://127.0.0.1:" + FreePort() + "/";
        server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + new Uri(address).Port + " --bind 127.0.0.1 --directory " + root) { RedirectStandardError = true, RedirectStandardOutput = true });
        // Polls up to 100 times, 50 ms apart, about five seconds in all, until the server accepts
        // a connection.
        for (int tries = 0; tries < 100 && !Accepts(new Uri(address).Port); tries++)
        {
            Thread.Sleep(50);
        }
    }

    public void Dispose()
    {
        server.Kill();
    }

    static int FreePort()
    {
        // Port 0 makes the system pick a free port, which is read back and released for the server
        // to bind.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static bool Accepts(int port)
    {
        try
        {
            // Connecting succeeds only when something listens on the port.
            new TcpClient("127.0.0.1", port).Dispose();
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    /// <summary>Opens the menu with the ad at that base address and lets frames pass until the ad has answered.</summary>
    static Play Menu(string baseUrl)
    {
        Play play = new Play("MainMenu", baseUrl);
        play.Do("wait 0");
        // Runs up to 300 frames, 10 ms apart, while the ad image is not yet enabled; the loop also
        // ends once MyAd can no longer be found, as when the ad deactivates.
        for (int frames = 0; frames < 300 && Play.Find<Image>("MyAd") != null && !Play.Find<Image>("MyAd").enabled; frames++)
        {
            play.Do("wait 0");
            Thread.Sleep(10);
        }
        return play;
    }

    [Fact]
    public void HouseAdShowsCaptionAndRotatesImagesAndOpensTheLink()
    {
        Play play = Menu(address + "stubs/ads/");
        Image image = Play.Find<Image>("MyAd");
        Assert.True(image.enabled);
        Assert.Equal("Try our other puzzle game", Play.Text("AdCaption"));
        // Each wait moves one rotation step; an odd sum of widths shows that two different images
        // were shown, and the third step returns to the first sprite.
        play.Do("wait 1.66667");
        Sprite first = image.sprite;
        play.Do("wait 1.66667");
        Sprite second = image.sprite;
        Assert.Equal(3, first.texture.width + second.texture.width);
        play.Do("wait 1.66667");
        Assert.Same(first, image.sprite);
        play.Do("press OnClick");
        Assert.Contains("OpenURL https://apps.example.com/puzzle", play.Output);
    }

    [Fact]
    public void HouseAdWithOneImageBlinks()
    {
        // tests/ads holds a single image, so instead of rotating, the ad blinks its alpha: it
        // changes after one step and returns after the next.
        Play play = Menu(address + "tests/ads/");
        Image image = Play.Find<Image>("MyAd");
        Assert.Equal(2, image.sprite.texture.width);
        float alpha = image.color.a;
        play.Do("wait 0.83333");
        Assert.NotEqual(alpha, image.color.a);
        play.Do("wait 0.83333");
        Assert.Equal(alpha, image.color.a);
    }

    [Fact]
    public void HouseAdDeactivatesOnAnyOtherResponseOrNoAnswer()
    {
        // The first base answers with something other than an ad; the second is a just-freed port
        // with nothing listening. In both cases MyAd is deactivated and Find no longer returns it.
        Menu(address + "tests/");
        Assert.Null(GameObject.Find("MyAd"));
        Menu("http://127.0.0.1:" + FreePort() + "/ads/");
        Assert.Null(GameObject.Find("MyAd"));
    }
}
