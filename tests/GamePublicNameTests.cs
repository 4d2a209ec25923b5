/*
 * Checks that GamePublicName round-trips a game's settings. GetGameName packs the creator, mode,
 * map, limits, player counts and network accessibility into one dotted string, taken from
 * PlayerPrefs and ConnectionTester's static state. Each getter reads one field back. Build writes
 * the prefs the name is made from before calling GetGameName. The theories cut or corrupt one
 * fixed valid name to show that a getter throws GameNameException as soon as its own field is
 * missing or out of range. Dispose restores the static connection state, since xUnit disposes each
 * test's instance after that test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Access = ConnectionTester.NetworkAccessibility;
using Mode = ActualGame.GameMode;
using NAT = ConnectionTester.NATStatus;

public class GamePublicNameTests : IDisposable
{
	/// <summary>
	/// Read when xUnit constructs the class for a test, before the test changes the statics.
	/// </summary>
	readonly bool savedPublic = ConnectionTester.publicAddress;
	readonly NAT savedNat = ConnectionTester.natStatus;

	public void Dispose()
	{
		ConnectionTester.publicAddress = savedPublic;
		ConnectionTester.natStatus = savedNat;
	}

	static string Build(string user, string gameMode, Mode mode, int map, int time, int kills, int ai, int local)
	{
		PlayerPrefs.SetString("USER_PROFILE_NAME", user);
		PlayerPrefs.SetString("GAME_MODE", gameMode);
		// Always 5: a custom game reads back 5 guests, while a preset game reads back its own
		// count, 3 in the carrot hunt case.
		PlayerPrefs.SetInt("CUSTOM_GUEST_COUNT", 5);
		return GamePublicName.GetGameName(mode, map, time, kills, ai, local, 42);
	}

	// A valid deathmatch name: map 1, 5 min, 20 kills, 0 AI, 1 local, 3 guests, public address.
	const string Valid = "Alice   .1.01.05.20.0.1.3.1. 42";

	/// <summary>
	/// Lets a theory pick a getter by name; results are boxed so getters with different return
	/// types compare through Assert.Equal.
	/// </summary>
	static readonly Dictionary<string, Func<string, object>> Getters = new Dictionary<string, Func<string, object>> {
		{ "creator", n => GamePublicName.GetCreatorName(n) },
		{ "mode", n => GamePublicName.GetGameMode(n) },
		{ "map", n => GamePublicName.GetMapId(n) },
		{ "time", n => GamePublicName.GetTimeLimit(n) },
		{ "kills", n => GamePublicName.GetKillLimit(n) },
		{ "ai", n => GamePublicName.GetAIPlayerCount(n) },
		{ "local", n => GamePublicName.GetLocalPlayerCount(n) },
		{ "guests", n => GamePublicName.GetGuestPlayerCount(n) },
		{ "access", n => GamePublicName.GetNetworkAccessibility(n) },
	};

	[Fact]
	public void GameNameReadsBackItsFields()
	{
		ConnectionTester.publicAddress = true;
		string name = Build("Bartholomew", "GAME_MODE_CUSTOM", Mode.DeathMatch, 4, 60, 80, 4, 2);

		// The creator field is eight characters wide, so "Bartholomew" reads back as "Bartholo".
		Assert.Equal("Bartholo", GamePublicName.GetCreatorName(name));
		Assert.Equal(Mode.DeathMatch, GamePublicName.GetGameMode(name));
		Assert.Equal(4, GamePublicName.GetMapId(name));
		Assert.Equal(60, GamePublicName.GetTimeLimit(name));
		Assert.Equal(80, GamePublicName.GetKillLimit(name));
		Assert.Equal(4, GamePublicName.GetAIPlayerCount(name));
		Assert.Equal(2, GamePublicName.GetLocalPlayerCount(name));
		Assert.Equal(5, GamePublicName.GetGuestPlayerCount(name));
		Assert.Equal(Access.PublicAddress, GamePublicName.GetNetworkAccessibility(name));

		// A preset carrot hunt: the short name is padded, no kill limit reads back, and the guests are the preset's 3.
		name = Build("Bo", "GAME_MODE_CARROTHUNT", Mode.CarrotHunt, 1, 3, 20, 0, 1);
		Assert.Equal("Bo      ", GamePublicName.GetCreatorName(name));
		Assert.Equal(Mode.CarrotHunt, GamePublicName.GetGameMode(name));
		Assert.Equal(0, GamePublicName.GetKillLimit(name));
		Assert.Equal(3, GamePublicName.GetGuestPlayerCount(name));
	}

	[Theory]
	[InlineData(NAT.Full, Access.FullAccessNAT)]
	[InlineData(NAT.PortRestricted, Access.PortRestrictedNAT)]
	[InlineData(NAT.Symmetric, Access.SymmetricNAT)]
	[InlineData(NAT.Undetermined, null)]
	public void NatStatusReadsBackAsAccessibility(NAT nat, Access? expected)
	{
		ConnectionTester.publicAddress = false;
		ConnectionTester.natStatus = nat;
		string name = Build("Bo", "GAME_MODE_CARROTHUNT", Mode.CarrotHunt, 1, 3, 0, 0, 1);

		// An undetermined NAT status gives a name whose access field the getter rejects.
		if (expected == null)
			Assert.Throws<GamePublicName.GameNameException>(() => GamePublicName.GetNetworkAccessibility(name));
		else
			Assert.Equal(expected, GamePublicName.GetNetworkAccessibility(name));
	}

	/// <summary>A name cut right after a getter's field still reads; one character less is a GameNameException.</summary>
	[Theory]
	[InlineData("creator", 8)]
	[InlineData("mode", 10)]
	[InlineData("map", 13)]
	[InlineData("time", 16)]
	[InlineData("kills", 19)]
	[InlineData("ai", 21)]
	[InlineData("local", 23)]
	[InlineData("guests", 25)]
	[InlineData("access", 27)]
	public void EachGetterNeedsTheNameUpToItsField(string getter, int fieldEnd)
	{
		// In Valid, fields sit at fixed places, each followed by a dot: creator 0-7, mode 9, map
		// 11-12, time 14-15, kills 17-18, AI 20, local 22, guests 24, access 26. fieldEnd is the
		// index of that dot. For map, Substring(0, 13) ends at "01", while Substring(0, 12) loses
		// the last digit.
		Assert.Equal(Getters[getter](Valid), Getters[getter](Valid.Substring(0, fieldEnd)));
		Assert.Throws<GamePublicName.GameNameException>(() => Getters[getter](Valid.Substring(0, fieldEnd - 1)));
	}

	[Theory]
	[InlineData("creator", 0, "#")]
	[InlineData("mode", 9, "3")]
	[InlineData("mode", 9, "x")]
	[InlineData("map", 11, "05")]
	[InlineData("time", 14, "61")]
	[InlineData("kills", 17, "81")]
	[InlineData("ai", 20, "5")]
	[InlineData("local", 22, "3")]
	[InlineData("guests", 24, "6")]
	[InlineData("access", 26, "0")]
	public void MalformedFieldIsAGameNameException(string getter, int at, string field)
	{
		// Replaces field.Length characters from index at and keeps the length. For example, "61"
		// at 14 turns the 05-minute time into 61, one above the 60 that the first test reads back.
		string name = Valid.Substring(0, at) + field + Valid.Substring(at + field.Length);
		Assert.Throws<GamePublicName.GameNameException>(() => Getters[getter](name));
	}
}
