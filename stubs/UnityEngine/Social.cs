// Stand-in for Unity's Social API and Game Center (a sign-in service): the local user signs in at
// once, reports are kept and called back as done, and the leaderboard and achievements UIs print them.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        public static readonly LocalUser localUser = new LocalUser();
        static readonly Dictionary<string, long> scores = new Dictionary<string, long>();
        static readonly Dictionary<string, double> progress = new Dictionary<string, double>();

        /// <summary>
        /// Keeps only the latest score per board and calls back true at once, unlike Unity, which
        /// passes the report to the active social platform and calls back with that platform's
        /// result.
        /// </summary>
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            scores[board] = score;
            callback(true);
        }

        public static void ReportProgress(string achievement, double percent, Action<bool> callback)
        {
            progress[achievement] = percent;
            callback(true);
        }

        /// <summary>
        /// Logs the kept scores instead of opening the platform's leaderboard screen as Unity does.
        /// </summary>
        public static void ShowLeaderboardUI()
        {
            foreach (KeyValuePair<string, long> score in scores)
            {
                Debug.Log("Leaderboard " + score.Key + ": " + score.Value);
            }
        }

        public static void ShowAchievementsUI()
        {
            foreach (KeyValuePair<string, double> achievement in progress)
            {
                Debug.Log("Achievement " + achievement.Key + ": " + achievement.Value + "%");
            }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public class LocalUser
    {
        public bool authenticated;

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            callback(true);
        }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform
    {
        public static bool showsCompletionBanner;

        public static void ShowDefaultAchievementCompletionBanner(bool value)
        {
            showsCompletionBanner = value;
        }
    }
}
