using UnityEngine;
using Xunit;

public class GamePublicNameTests
{
	[Fact]
	public void NameReadsBack()
	{
		PlayerPrefs.SetString("USER_PROFILE_NAME", "Alice");
		string name = GamePublicName.GetGameName(ActualGame.GameMode.DeathMatch, 2, 3, 10, 2, 1, 42);
		Assert.Equal(ActualGame.GameMode.DeathMatch, GamePublicName.GetGameMode(name));
	}
}
