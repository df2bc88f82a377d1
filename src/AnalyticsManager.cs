using Kongregate;

/// <summary>
/// Joins the analytics service to the game: its resources go to GlobalSettings when they arrive,
/// and game events go to it.
/// </summary>
public static class AnalyticsManager
{
    static Analytics analytics;

    public static void Init(Analytics service)
    {
        if (analytics != null)
            analytics.ResourcesUpdated -= OnResources;
        analytics = service;
        analytics.ResourcesUpdated += OnResources;
    }

    static void OnResources()
    {
        GlobalSettings.ParseSwrve(analytics);
    }

    public static void DamselStart()
    {
        analytics.AddEvent("damsel_start");
    }
}
