// The start: plays the Unity player's part. It registers the build list, builds each scene in code
// (the objects, names, children, components and inspector values that the scripts look up; art is
// blank), runs frames at 60 a second and hands typed commands to the scene.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Player
{
    /// <summary>
    /// Set once by Boot before any scene is built; Build copies it into MyAd's baseUrl each time
    /// MainMenu is built.
    /// </summary>
    static string adServer;

    /// <summary>
    /// The frame loop never waits on the keyboard: a reader thread feeds the queue, and the loop
    /// takes at most one command per frame, and only once the previous command's frames have
    /// passed.
    /// </summary>
    static void Main(string[] args)
    {
        Boot(args.Length > 0 ? args[0] : null);
        BlockingCollection<string> commands = new BlockingCollection<string>();
        // A background thread, so a ReadLine still waiting does not keep the process alive after
        // the loop ends.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }
            // Marks the end of input, so the loop can end once the queue is empty.
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        // frames counts every frame run so far; due is the first frame at which the next command
        // may be taken.
        int frames = 0, due = 0;
        string command;
        // Ends when a script calls Application.Quit, or when input has ended, every queued command
        // has been taken and the last wait has run out (IsCompleted holds only when adding is
        // complete and the queue is empty).
        while (!Engine.quit && !(frames >= due && commands.IsCompleted))
        {
            // One command per frame, so a scene load that a command asks for is done at the end of
            // that frame, before the next command is read.
            if (frames >= due && commands.TryTake(out command))
            {
                due = frames + Do(command);
            }
            Engine.Frame();
            frames++;
            // Frame n is due n*1000/60 ms after start; e.g. after 3 frames at 40 ms elapsed, ahead
            // is 50 - 40 = 10 ms of sleep. When the loop is behind, it does not sleep and frames
            // run back to back until it catches up; the long keeps frames * 1000 from overflowing
            // int.
            int ahead = (int)(frames * 1000L / Engine.FramesPerSecond - clock.ElapsedMilliseconds);
            if (ahead > 0)
            {
                Thread.Sleep(ahead);
            }
        }
    }

    /// <summary>Registers the build list and the game's levels, and loads MainMenu. MyAd's baseUrl is the ad server's address, this machine's by default.</summary>
    public static void Boot(string adServerUrl)
    {
        adServer = adServerUrl ?? "http://127.0.0.1:8000/ads/";
        // Application.LoadLevel refuses any name not in this list, and a scene's index here
        // becomes Application.loadedLevel.
        Engine.scenes = new[] { "MainMenu", "LevelSelect", "CandyLevel1", "CandyLevel2" };
        // The order gives the next level: CandyLevel1 leads to CandyLevel2, and CandyLevel2 has
        // none.
        MadLevelManager.MadLevel.levels = new[] { "CandyLevel1", "CandyLevel2" };
        // Must be set before any load, since Engine.Load calls it. LoadLevel only queues MainMenu;
        // it is built at the end of the first Engine.Frame run by Main.
        Engine.build = Build;
        Application.LoadLevel("MainMenu");
    }

    /// <summary>Does one typed command; returns how many frames are to pass before the next.</summary>
    public static int Do(string line)
    {
        // Empty words are dropped, so repeated spaces are harmless; an empty line gives no words
        // and falls to the usage text.
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // A missing word, a word that is not a number or an unknown key name throws here and is
        // printed, and the command then counts as one frame.
        try
        {
            switch (words.Length > 0 ? words[0] : string.Empty)
            {
                case "click":
                    Click(int.Parse(words[1]), int.Parse(words[2]));
                    break;
                case "press":
                    Press(words[1], words.Skip(2).ToArray());
                    break;
                case "key":
                    // Engine.Frame clears keysUp after each frame, so GetKeyUp sees the key during
                    // exactly the next frame; the name is matched without regard to case, so
                    // "escape" gives Escape.
                    Input.keysUp.Add((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                    break;
                case "wait":
                    // Seconds become whole frames, at least one: "wait 0.5" gives 30 frames, and
                    // "wait 0" or a negative value gives 1. The invariant culture makes the dot
                    // the decimal mark.
                    return Math.Max(1, (int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) * Engine.FramesPerSecond));
                case "load":
                    // Goes through LoadLevel, so a name not in the build list is logged rather
                    // than thrown.
                    Application.LoadLevel(words[1]);
                    break;
                case "show":
                    Show();
                    break;
                default:
                    Console.WriteLine("commands: click R C | press METHOD [ARG...] | key escape | wait S | load SCENE | show");
                    break;
            }
        }
        catch (Exception e)
        {
            // Press calls handlers by reflection, which wraps a handler's exception in
            // TargetInvocationException; the inner one names the handler's own error.
            Exception cause = e.InnerException ?? e;
            Console.WriteLine(cause.GetType().Name + ": " + cause.Message);
        }
        // Every command but wait, failed ones included, lets one frame pass.
        return 1;
    }

    /// <summary>
    /// Any object with a BoxController counts, so the brick and the Box template count as tiles
    /// too.
    /// </summary>
    static bool IsTile(GameObject go)
    {
        return go.GetComponent<BoxController>() != null;
    }

    /// <summary>The tile at that row and column, if any.</summary>
    public static BoxController Tile(int row, int col)
    {
        // Takes the first match in scene order. Inactive tiles are never found, since Engine.All
        // skips them.
        return Engine.All().Select(go => go.GetComponent<BoxController>()).FirstOrDefault(tile => tile != null && tile.Row == row && tile.Col == col);
    }

    /// <summary>Taps the tile at that row and column.</summary>
    static void Click(int row, int col)
    {
        BoxController tile = Tile(row, col);
        if (tile == null)
        {
            Console.WriteLine("no tile at " + row + " " + col);
            return;
        }
        // The mouse position is set first, so a handler that reads Input.mousePosition sees the
        // tap on the tile. OnMouseDown then reaches BoxController, which passes Row and Col to
        // GameController.Instance.OnClickItem.
        Input.mousePosition = tile.transform.position;
        tile.gameObject.SendMessage("OnMouseDown");
    }

    /// <summary>Presses the button wired to that public method of a script in the scene.</summary>
    static void Press(string method, string[] args)
    {
        // The first script in scene order whose own type declares a public instance method of that
        // name wins. DeclaredOnly leaves out inherited ones such as StartCoroutine. An overloaded
        // name makes GetMethod throw AmbiguousMatchException, which Do prints.
        foreach (MonoBehaviour script in Engine.All().SelectMany(go => go.GetComponents<MonoBehaviour>()))
        {
            MethodInfo handler = script.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (handler != null)
            {
                // Each parameter takes the word at its position: an enum by its case-sensitive
                // name, anything else through ChangeType. E.g. "press M 3 true" on M(int, bool)
                // passes 3 and true. Too few words throws, and Do prints the error; extra words
                // are ignored.
                handler.Invoke(script, handler.GetParameters().Select((p, i) => p.ParameterType.IsEnum
                    ? Enum.Parse(p.ParameterType, args[i])
                    : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
                return;
            }
        }
        Console.WriteLine("no button in " + Application.loadedLevelName + " is wired to " + method);
    }

    /// <summary>Prints the scene's name, the tile grid (kind, # a rock, . empty, * tinted) and each active object that shows something.</summary>
    static void Show()
    {
        Console.WriteLine("scene " + Application.loadedLevelName);
        // The grid's size comes from the first GameController. A scene without one prints only its
        // name and its objects.
        GameController game = Engine.All().Select(go => go.GetComponent<GameController>()).FirstOrDefault(g => g != null);
        // Rows and columns run from 1 up to game.Row and game.Col. Each cell calls Tile, which
        // scans the whole scene.
        for (int row = 1; game != null && row <= game.Row; row++)
        {
            Console.WriteLine(string.Concat(Enumerable.Range(1, game.Col).Select(col =>
            {
                BoxController tile = Tile(row, col);
                // "." means no tile, "#" means an Id below 0 such as the brick, and otherwise the
                // cell shows the Id.
                string cell = tile == null ? "." : tile.Id < 0 ? "#" : tile.Id.ToString();
                // A blue below 1 marks the sprite as tinted. Each cell is padded to 4 characters:
                // Id 3 tinted gives "  3*", Id 12 untinted gives " 12 ".
                return (cell + (tile != null && tile.GetComponent<SpriteRenderer>().color.b < 1 ? "*" : " ")).PadLeft(4);
            })));
        }
        // Tiles and their direct children (such as Box's Icon) are left out, since the grid
        // already shows them; deeper descendants of a tile are still listed.
        foreach (GameObject go in Engine.All().Where(go => !IsTile(go) && (go.transform.parent == null || !IsTile(go.transform.parent.gameObject))))
        {
            List<string> parts = new List<string>();
            Text text = go.GetComponent<Text>();
            Image image = go.GetComponent<Image>();
            Animator animator = go.GetComponent<Animator>();
            if (text != null)
            {
                parts.Add("\"" + text.text + "\"");
            }
            if (image != null)
            {
                // E.g. a disabled image with a 64x32 sprite, alpha 0.5 and scale 0.8 prints "image
                // off 64x32 alpha 0.5 scale 0.80". Only the x scale is checked.
                parts.Add((image.enabled ? "image" : "image off")
                    + (image.sprite != null ? " " + image.sprite.texture.width + "x" + image.sprite.texture.height : string.Empty)
                    + (image.color.a < 1 ? " alpha " + image.color.a : string.Empty)
                    + (go.transform.localScale.x != 1 ? " scale " + go.transform.localScale.x.ToString("0.00", CultureInfo.InvariantCulture) : string.Empty));
            }
            if (go.GetComponent<SpriteRenderer>() != null)
            {
                parts.Add("sprite");
            }
            if (animator != null && animator.triggers.Count > 0)
            {
                parts.Add("triggers " + string.Join(",", animator.triggers));
            }
            // One entry per AudioSource; GameController carries two.
            foreach (AudioSource audio in go.GetComponents<AudioSource>())
            {
                parts.Add("audio" + (audio.mute ? " muted" : string.Empty) + (audio.isPlaying ? " playing" : string.Empty) + (audio.clip != null ? " " + audio.clip.name : string.Empty));
            }
            // Objects with nothing to show are not printed.
            if (parts.Count > 0)
            {
                Console.WriteLine(go.name + ": " + string.Join(", ", parts));
            }
        }
    }

    /// <summary>
    /// The GameObject constructor puts the object among the roots; setting the parent then moves it
    /// under that parent. Returning the object lets a call to Make serve as the parent of another.
    /// </summary>
    static GameObject Make(string name, GameObject parent, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        if (parent != null)
        {
            go.transform.parent = parent.transform;
        }
        return go;
    }

    /// <summary>
    /// Engine.Load calls this after the old scene is destroyed. Awake is held back until the whole
    /// build is done, so values set here are in place before any script wakes, as inspector values
    /// would be. Every scene gets a camera and StartAppBackPlugin; LevelSelect gets nothing else.
    /// </summary>
    static void Build(string scene)
    {
        Make("Main Camera", null, typeof(Camera));
        Make("StartAppBackPlugin", null, typeof(StartAppBackPlugin));
        if (scene == "MainMenu")
        {
            Make("MenuController", null, typeof(MenuController));
            SocialController social = Make("SocialController", null, typeof(SocialController)).GetComponent<SocialController>();
            social.bundleIdentifier = "com.example.tilematch";
            social.facebookGroup = "tilematchgroup";
            social.twitterID = "tilematch";
            GameObject ad = Make("MyAd", null, typeof(RectTransform), typeof(Image), typeof(MyAd));
            Make("AdCaption", ad, typeof(RectTransform), typeof(Text));
            ad.GetComponent<MyAd>().baseUrl = adServer;
        }
        else if (scene.StartsWith("CandyLevel"))
        {
            BuildLevel(scene);
        }
    }

    static void BuildLevel(string scene)
    {
        GameObject gui = Make("GuiRoot", null, typeof(RectTransform));
        GameObject score = Make("Score", gui, typeof(RectTransform), typeof(Animator));
        Make("ScoreText", score, typeof(RectTransform), typeof(Text));
        Make("LevelText", Make("Level", gui, typeof(RectTransform)), typeof(RectTransform), typeof(Text));
        GameObject help = Make("btHelp", gui, typeof(RectTransform), typeof(Image));
        Make("HelpIcon", help, typeof(RectTransform), typeof(Image));
        Make("HelpCount", help, typeof(RectTransform), typeof(Text));
        GameObject plus = Make("PlusScore", gui, typeof(RectTransform), typeof(PlusScore));
        Make("PlusText", plus, typeof(RectTransform), typeof(Text));
        // PlusScore is pointed at the Score object.
        plus.GetComponent<PlusScore>().Destination = score;
        Make("BarPanel", gui, typeof(RectTransform), typeof(Animator));
        Make("PausePanel", gui, typeof(RectTransform), typeof(Animator));
        Make("LosePanel", gui, typeof(RectTransform), typeof(Image));
        GameObject finish = Make("FinishPanel", gui, typeof(RectTransform), typeof(Animator));
        foreach (string label in new[] { "ScoreLabel", "BonusLabel", "TotalLabel", "BestScoreLabel" })
        {
            Make(label, finish, typeof(RectTransform), typeof(Text));
        }
        GameObject settings = Make("pnlSetting", gui, typeof(RectTransform), typeof(Image));
        foreach (string toggle in new[] { "Music", "Sound" })
        {
            Make(toggle + "Mute", Make(toggle, settings, typeof(RectTransform), typeof(Image)), typeof(RectTransform), typeof(Image));
        }
        GameObject timer = Make("Timer", gui, typeof(RectTransform), typeof(TimerController));
        Make("TimeBar", timer, typeof(RectTransform), typeof(Image));
        Make("TimeFrame", timer, typeof(RectTransform), typeof(Image));
        Make("TimeText", timer, typeof(RectTransform), typeof(Text));

        Make("vline", null, typeof(SpriteRenderer));
        Make("hline", null, typeof(SpriteRenderer));
        Make("brick", null, typeof(SpriteRenderer), typeof(BoxController));
        // Carries only its Transform; it just groups the two effects.
        GameObject effects = Make("effects", null);
        Make("effect1", effects, typeof(SpriteRenderer));
        Make("effect2", effects, typeof(SpriteRenderer));

        // The template tile, with an Icon child, is handed to GameController below as Box.
        GameObject box = Make("Box", null, typeof(SpriteRenderer), typeof(BoxController));
        Make("Icon", box, typeof(SpriteRenderer));
        GameObject sprite = Make("Sprite", null);
        // Components are added in the order the types are listed, so index 1 at the Play call
        // below is the second AudioSource.
        GameController game = Make("GameController", null, typeof(AudioSource), typeof(AudioSource), typeof(GameController)).GetComponent<GameController>();
        // NumberItem is read before anything is assigned, so the count is GameController's own
        // initial value; the loop makes Item0 up to Item(NumberItem-1).
        for (int i = 0; i < game.NumberItem; i++)
        {
            Make("Item" + i, sprite, typeof(SpriteRenderer));
        }
        game.Sprite = sprite;
        game.Box = box;
        // Only names: nothing is loaded or heard.
        game.SoundEffects = new[] { "match", "lose", "error", "pause", "plus" }.Select(clip => new AudioClip { name = clip }).ToArray();
        game.GetComponents<AudioSource>()[1].Play();
        // The level number comes from the scene name: "CandyLevel2" gives 2.
        game.Level = int.Parse(scene.Substring("CandyLevel".Length));
        // Only CandyLevel2 changes gravity and the config file; CandyLevel1 keeps GameController's
        // defaults.
        if (scene == "CandyLevel2")
        {
            game.gravity = GravityDirection.Bottom;
            game.LevelConfigFile = "CandyLevel2";
        }
    }
}
