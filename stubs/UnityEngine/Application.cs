// Stand-in for Unity's Application, PlayerPrefs, Time, Input, Random and Debug.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Application
    {
        public static string loadedLevelName { get; internal set; }
        public static int loadedLevel { get; internal set; }

        /// <summary>Replaces the scene with that scene of the build list once this frame ends.</summary>
        public static void LoadLevel(string name)
        {
            if (Engine.scenes.Contains(name))
            {
                Engine.nextScene = name;
            }
            else
            {
                Debug.Log("Scene '" + name + "' couldn't be loaded: it is not in the build list");
            }
        }

        public static void Quit()
        {
            Engine.quit = true;
        }

        /// <summary>There is no browser here: the address is printed.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL " + url);
        }
    }

    /// <summary>Int and string values, written to a file on Save and read back at the next run.</summary>
    public static class PlayerPrefs
    {
        static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        static readonly Dictionary<string, object> values = Read();

        static Dictionary<string, object> Read()
        {
            Dictionary<string, object> read = new Dictionary<string, object>();
            if (File.Exists(file))
            {
                foreach (string[] line in File.ReadAllLines(file).Select(l => l.Split('\t')))
                {
                    read[line[1]] = line[0] == "i" ? (object)int.Parse(line[2]) : line[2];
                }
            }
            return read;
        }

        public static void Save()
        {
            File.WriteAllLines(file, values.Select(v => (v.Value is int ? "i" : "s") + "\t" + v.Key + "\t" + v.Value));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object value;
            return values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public static void SetInt(string key, int value) { values[key] = value; }

        public static string GetString(string key, string defaultValue = "")
        {
            object value;
            return values.TryGetValue(key, out value) && !(value is int) ? (string)value : defaultValue;
        }

        public static void SetString(string key, string value) { values[key] = value; }

        public static void DeleteKey(string key) { values.Remove(key); }

        public static void DeleteAll() { values.Clear(); }
    }

    public static class Time
    {
        /// <summary>Game time since the scene loaded, advanced by the frame loop in fixed steps.</summary>
        public static float timeSinceLevelLoad { get { return (float)Engine.frame / Engine.FramesPerSecond; } }
    }

    public enum KeyCode
    {
        Escape,
    }

    public static class Input
    {
        /// <summary>Set by the start from typed input.</summary>
        public static Vector3 mousePosition;
        public static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

        public static bool GetKeyUp(KeyCode key)
        {
            return keysUp.Contains(key);
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>An int from min up to max, max left out.</summary>
        public static int Range(int min, int max)
        {
            return max > min ? random.Next(min, max) : min;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }
}
