namespace Esir.Tests.Core;

/// <summary>
/// The shared sample requests and answers, read from shared/ beside the repository clone.
/// </summary>
public static class Samples
{
    public static string Dir { get; } = Path.Combine(FindRepoRoot(), "..", "shared", "gaps", "samples");

    public static string PathOf(string name) => Path.Combine(Dir, name);

    private static string FindRepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Esir.sln")))
        {
            dir = dir.Parent;
        }
        return dir?.FullName ?? throw new DirectoryNotFoundException("Esir.sln not found above " + AppContext.BaseDirectory);
    }
}
