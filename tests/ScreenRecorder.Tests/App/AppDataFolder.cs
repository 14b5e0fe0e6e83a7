using Xunit;

namespace ScreenRecorder.Tests.App;

/// <summary>
/// The app keeps its data under Documents\ScreenRecorder. These tests point the home folder at
/// a fresh temporary folder holding Documents (on Linux Documents is found under HOME, and only
/// when it exists), so they run apart from the other tests and never touch a real user's files.
/// </summary>
public class AppDataFolder : IDisposable
{
    private readonly string oldHome = Environment.GetEnvironmentVariable("HOME");

    public string Home { get; } = Directory.CreateTempSubdirectory("app-home").FullName;

    public AppDataFolder()
    {
        Directory.CreateDirectory(Path.Combine(Home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", Home);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", oldHome);
        Directory.Delete(Home, true);
    }
}

[CollectionDefinition(nameof(AppDataFolder), DisableParallelization = true)]
public class AppDataCollection : ICollectionFixture<AppDataFolder>
{
}
