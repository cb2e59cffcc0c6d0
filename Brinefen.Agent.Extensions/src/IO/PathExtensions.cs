namespace Brinefen.Agent.Extensions.IO;

public static class PathExtensions
{
    /// <summary>Expands a leading "~" to the current user's home folder.</summary>
    public static string NormalizePath(string path)
    {
        if (path != "~" && !path.StartsWith("~/"))
            return path;
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        return Path.Join(home, path[1..].TrimStart('/'));
    }
}
