// Drives the game from the start as a player does: the scenes that it builds, the commands it takes.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Play
{
    readonly StringWriter output = new StringWriter();

    /// <summary>A first run (nothing saved, signed out): the start opens that scene, which has not started yet.</summary>
    public Play(string scene = "MainMenu", string adServer = null)
    {
        PlayerPrefs.DeleteAll();
        Engine.quit = false;
        Social.localUser.authenticated = false;
        Console.SetOut(output);
        Player.Boot(adServer);
        Do("load " + scene);
    }

    /// <summary>Starts a level on a saved game of that board (rows of kinds, . empty, # a rock) with that time left.</summary>
    public static Play Level(string scene, float timeLeft, params string[] board)
    {
        Play play = new Play(scene);
        PlayerPrefs.SetString("SAVE_L" + scene + "_DATA", string.Join("$",
            from r in Enumerable.Range(0, board.Length)
            from c in Enumerable.Range(0, board[r].Length)
            where char.IsDigit(board[r][c])
            select (r + 1) + "," + (c + 1) + "," + board[r][c]));
        PlayerPrefs.SetString("SAVE_L" + scene + "_SCORE", "0$500$" + timeLeft);
        play.Do("wait 0");
        return play;
    }

    public void Do(string command)
    {
        for (int frames = Player.Do(command); frames > 0; frames--)
        {
            Engine.Frame();
        }
    }

    public void Match(int r1, int c1, int r2, int c2)
    {
        Do("click " + r1 + " " + c1);
        Do("click " + r2 + " " + c2);
        Do("wait 0.3");
    }

    public string Output { get { return output.ToString(); } }

    public static T Find<T>(string name)
    {
        GameObject go = GameObject.Find(name);
        return go == null ? default(T) : go.GetComponent<T>();
    }

    public static string Text(string name)
    {
        return Find<Text>(name).text;
    }

    public static GameController Game { get { return GameController.Instance; } }

    public static AudioSource Music { get { return Game.GetComponents<AudioSource>()[1]; } }

    /// <summary>The tiles tinted, as a selection or a hint tints them.</summary>
    public static BoxController[] Tinted()
    {
        return Engine.All().Select(go => go.GetComponent<BoxController>()).Where(tile => tile != null && tile.GetComponent<SpriteRenderer>().color.b < 1).ToArray();
    }

    /// <summary>The board as rows of kinds, # a rock, . empty.</summary>
    public static string[] Board()
    {
        return Enumerable.Range(1, Game.Row).Select(r => string.Concat(Enumerable.Range(1, Game.Col).Select(c =>
        {
            BoxController tile = Player.Tile(r, c);
            return tile == null ? '.' : tile.Id < 0 ? '#' : (char)('0' + tile.Id);
        }))).ToArray();
    }
}
