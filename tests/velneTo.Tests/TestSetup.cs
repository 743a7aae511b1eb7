using System.Runtime.CompilerServices;
using Xunit;

// The view models share singletons (settings, the messenger, the subscription cache).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace velneTo.Tests;

internal static class TestSetup
{
    /// <summary>
    /// Points LocalApplicationData at a fresh folder before any of the program's classes read it.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTemporaryAppData()
    {
        var folder = Path.Combine(Path.GetTempPath(), "velneTo.Tests", Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
    }
}
