/*
 * Runs the app from scene start: the expired beta gate must stop there, and the splash scene must
 * show only the splash for this screen's ratio, then load the start menu.
 */
using Xunit;

public class StartTests
{
	[Fact]
	public void VersionGateStaysClosed()
	{
		HostHarness.FreshDevice();
		string output = HostHarness.Run(Scenes.First, "wait 2\nshow\n");
		Assert.Contains("This beta version has expired", output);
		Assert.DoesNotContain("LoadLevel SplashScreen", output);
	}

	[Fact]
	public void SplashForTheScreensRatioThenTheMenu()
	{
		HostHarness.FreshDevice();
		string output = HostHarness.Run("SplashScreen", "show\nwait 1\n");
		Assert.Contains("Splash_1.67: sprite Splash", output);
		Assert.DoesNotContain("Splash_1.5:", output);
		Assert.Contains("LoadLevel StartMenu", output);
	}
}
