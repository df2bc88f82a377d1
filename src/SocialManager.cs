using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The game's connections to outside services, registered by the start.
/// </summary>
public static class SocialManager
{
    static List<object> connections = new List<object>();

    /// <summary>
    /// Replaces the registered connections with these.
    /// </summary>
    public static void Register(params object[] all)
    {
        connections = all.ToList();
    }

    public static T GetConnection<T>() where T : class
    {
        return connections.OfType<T>().FirstOrDefault();
    }
}
