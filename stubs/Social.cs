// Stands in for Unity's Social API over the platform's sign-in and leaderboard: sign-in succeeds, scores are kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Social
    {
        public class LocalUser
        {
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                // The callback runs before Authenticate returns and always reports success here;
                // in Unity it may come later and may report false.
                authenticated = true;
                callback(true);
            }
        }

        static readonly List<long> scores = new List<long>();

        public static LocalUser localUser { get; } = new LocalUser();
        public static IReadOnlyList<long> ReportedScores { get { return scores; } }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            scores.Add(score);
            callback(true);
        }

        public static void ShowLeaderboardUI()
        {
            Debug.Log("Leaderboard: " + string.Join<long>(", ", scores));
        }
    }
}
