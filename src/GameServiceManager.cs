/*
 * Sends save data, scores and store visits to the platform's services. Cloud save sends GD.ToBytes
 * through Platform.SavedGames. The score post and leaderboard UI go through SignIn, which runs
 * them at once if the user is signed in, or after a successful sign-in otherwise.
 */
using System;
using UnityEngine;

/// <summary>
/// Cloud save, leaderboard and store page of the platform. Leaderboard calls sign in first.
/// </summary>
public static class GameServiceManager
{
    /// <summary>
    /// The id of the leaderboard that every score post uses.
    /// </summary>
    private const string LeaderboardId = "leaderboard_best_score";

    public static void SaveToCloud(string description)
    {
        Platform.SavedGames.Save(description, GD.ToBytes());
    }

    public static void PostToLeaderboard(long score)
    {
        // A failed report is only logged, with the score.
        SignIn(() => Social.ReportScore(score, LeaderboardId, success =>
        {
            if (!success) Debug.LogWarning("ReportScore failed: " + score);
        }));
    }

    public static void ShowLeaderboardUI()
    {
        SignIn(Social.ShowLeaderboardUI);
    }

    public static void OpenAppMarket()
    {
        // Opens the store URL held in Constants.
        Application.OpenURL((string)Constants.Instance.googlePlayStoreMarketURL);
    }

    private static void SignIn(Action onSignedIn)
    {
        if (Social.localUser.authenticated)
            onSignedIn();
        else
            Social.localUser.Authenticate(success =>
            {
                // A failed sign-in drops the call without any message.
                if (success) onSignedIn();
            });
    }
}
