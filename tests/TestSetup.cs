using System;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
	/// <summary>Every test run keeps its preferences in a fresh folder of its own.</summary>
	[ModuleInitializer]
	internal static void Init()
	{
		Environment.SetEnvironmentVariable("GAME_PREFS_DIR", HostHarness.TempFolder("game-tests-"));
	}
}
