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
}
