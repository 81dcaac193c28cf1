// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK): there is no analytics server here, so
// each event is written as one line on standard output.
using System;

namespace GameAnalyticsSDK;

public enum GAProgressionStatus
{
    Complete
}

public static class GameAnalytics
{
    public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, int score) =>
        Console.WriteLine($"analytics: progression {status} {progression01} {progression02} {score}");
}
