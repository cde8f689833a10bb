// Stand-in for the Mad Level Manager plug-in: the game's levels in order, and the level profile
// kept in PlayerPrefs.
using UnityEngine;

namespace MadLevelManager
{
    public static class MadLevel
    {
        public enum Type
        {
            Level,
        }

        /// <summary>The level configuration: the game's levels in play order, set by the start.</summary>
        public static string[] levels = new string[0];

        public static string currentLevelName { get { return Application.loadedLevelName; } }

        public static string GetNextLevelName(Type type)
        {
            int next = System.Array.IndexOf(levels, currentLevelName) + 1;
            return next > 0 && next < levels.Length ? levels[next] : null;
        }

        public static bool HasNext(Type type)
        {
            return GetNextLevelName(type) != null;
        }

        public static void LoadNext(Type type)
        {
            Application.LoadLevel(GetNextLevelName(type));
        }

        public static void LoadLevelByName(string name)
        {
            Application.LoadLevel(name);
        }
    }

    public static class MadLevelProfile
    {
        public static void SetLevelBoolean(string level, string property, bool value)
        {
            PlayerPrefs.SetInt("MAD_" + level + "_" + property, value ? 1 : 0);
        }

        public static void SetCompleted(string level, bool completed)
        {
            SetLevelBoolean(level, "completed", completed);
        }

        public static void Save()
        {
            PlayerPrefs.Save();
        }
    }
}
