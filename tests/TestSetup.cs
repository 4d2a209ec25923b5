using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
	/// <summary>Every test run keeps its preferences in a fresh folder of its own.</summary>
	[ModuleInitializer]
	internal static void Init()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_PREFS_DIR", dir);
	}
}
