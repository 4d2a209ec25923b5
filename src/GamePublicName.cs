/*
 * Encodes a hosted game's settings into a fixed-position text name and decodes each field back
 * from it. GetGameName writes eight padded name characters followed by dot-separated digits at
 * fixed offsets. Each getter checks the length, parses the characters at its offset and validates
 * the range, wrapping parse failures in GameNameException. The network-accessibility digit comes
 * from the statics published by ConnectionTester, so the name reflects the last completed
 * connection test.
 */
using UnityEngine;

public class GamePublicName
{
	/// <summary>
	/// Raised for every malformed or out-of-range field so callers can catch a single exception
	/// type.
	/// </summary>
	public class GameNameException : UnityException{
		public GameNameException(string errorMessage):base(errorMessage){}
	}

	/*
		Creation of a game name
		<creator name(8)>.<modeId(1)>.<map(2)>.<time limit(2)>.<kill limit(2)>.<player AI count(1)>.<player local count(1)>.<player guests count(1)>.<network accessibility(1)>. <unique code>
	*/
	public static string GetGameName(ActualGame.GameMode mode, int mapId, int timeLimit, int killLimit, int playerAICount, int playerLocalCount, int uniqueCode)
	{
		// Keep at most the first eight characters of the stored profile name; shorter names are
		// padded with spaces below, so the mode digit always sits at offset 9.
		string s = PlayerPrefs.GetString("USER_PROFILE_NAME").Substring(0, Mathf.Min(8, PlayerPrefs.GetString("USER_PROFILE_NAME").Length));

		while (s.Length < 8) {
			s += ' ';
		}
		s += '.';
		s += mode == ActualGame.GameMode.CarrotHunt ? "2." : "1.";
		// Example: DeathMatch, map 3, time 5, kill 10, 2 AI, 1 local, 3 guests, a public address
		// and code 42 give "ab      .1.03.05.10.2.1.3.1. 42". The getters read at offsets 9, 11,
		// 14, 17, 20, 22, 24 and 26.
		s += "0"+mapId+".";
		s += (timeLimit < 10 ? "0" : "") + timeLimit+".";
		s += (killLimit < 10 ? "0" : "") + killLimit+".";
		s += playerAICount+".";
		s += playerLocalCount+".";
		// In custom mode the guest count comes from the stored custom setting; otherwise it is 3.
		s += (PlayerPrefs.GetString("GAME_MODE") == "GAME_MODE_CUSTOM" ? PlayerPrefs.GetInt("CUSTOM_GUEST_COUNT") : 3)+".";

		// A public address takes precedence over any NAT status; GetNetworkAccessibility decodes
		// the digit written here.
		if(ConnectionTester.publicAddress) {
			s += "1.";
		} 
		else if(ConnectionTester.natStatus == ConnectionTester.NATStatus.Full){
			s += "2.";
		}
		else if(ConnectionTester.natStatus == ConnectionTester.NATStatus.PortRestricted){
			s += "3.";
		}
		else if(ConnectionTester.natStatus == ConnectionTester.NATStatus.Symmetric){
			s += "4.";
		}
		else{
			// Digit 0 is written when the status is undetermined, and GetNetworkAccessibility
			// rejects it with GameNameException.
			UnityEngine.Debug.LogError("Network status not determined");
			s += "0.";
		}

		// The unique code follows after a space, and none of the getters here read it back.
		s += ' ' + uniqueCode.ToString();

		return s;
	}

	public static string GetCreatorName(string gameName)
	{
		if(gameName.Length < 8) {
			throw new GameNameException("Game name (" + gameName + ") is too short");
		}

		try {
			string s = gameName.Substring(0, 8);
			foreach(char c in s) {
				// Only letters, digits, space and a few punctuation marks are accepted; the space
				// padding from GetGameName passes this check, so returned names may carry trailing
				// spaces.
				if(!((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == ' ' || c == '.' || c == '(' || c == ')' || c == '!' || c == '?' || c == '@' )) {
					throw new GameNameException(s + " is not a valid creator name");
				}
			}
			return s;
		}
		catch(System.FormatException e) {
			throw new GameNameException("Format exception : " + e.Message);
		}
	}

	public static ActualGame.GameMode GetGameMode(string gameName)
	{
		if(gameName.Length < 10) {
			throw new GameNameException("Game name (" + gameName + ") is too short");
		}

		try {
			// The GameNameException for an unknown id is not caught by the FormatException handler
			// and reaches the caller unchanged.
			int id = int.Parse(gameName.Substring(9, 1));
			
			if (id == 1) {
				return ActualGame.GameMode.DeathMatch;
			}
			else if ( id == 2) {
				return ActualGame.GameMode.CarrotHunt;
			}
			else {
				throw new GameNameException("The game mode (" + id + ") is not valid");
			}
		}
		catch(System.FormatException e) {
			throw new GameNameException("Format exception : " + e.Message);
		}
	}

	public static int GetMapId(string gameName)
	{
		if(gameName.Length < 13) {
			throw new GameNameException("Game name (" + gameName + ") is too short");
		}

		try {
			// Reads the two digits written as "0" plus the map id; for example "03" parses to 3,
			// and only 1 to 4 are accepted.
			int mapId = int.Parse(gameName.Substring(11, 2));
			if(mapId < 1 || mapId > 4) {
				throw new GameNameException("The map (" + mapId + ") is not valid");
			}
			return mapId;
		}
		catch(System.FormatException e) {
			throw new GameNameException("Format exception : " + e.Message);
		}
	}

	public static int GetTimeLimit(string gameName)
	{
		if(gameName.Length < 16) {
			throw new GameNameException("Game name (" + gameName + ") is too short");
		}

		try {
			int timeLimit = int.Parse(gameName.Substring(14, 2));
			if(timeLimit < 0 || timeLimit > 60) {
				throw new GameNameException("The time limit (" + timeLimit + ") is not valid");
			}
			return timeLimit;
		}
		 catch(System.FormatException e) {
			throw new GameNameException("Format exception : " + e.Message);
		}
	}

	public static int GetKillLimit(string gameName)
	{
		if(gameName.Length < 19) {
			throw new GameNameException("Game name (" + gameName + ") is too short");
		}

		try {
			int killLimit = 0;
			// The kill field is parsed only in DeathMatch, so other modes return 0 whatever is
			// stored there; GetGameMode's own checks and exceptions apply first.
			if(GetGameMode(gameName) == ActualGame.GameMode.DeathMatch) {
				killLimit = int.Parse(gameName.Substring(17, 2));
				if(killLimit < 0 || killLimit > 80) {
					throw new GameNameException("The kill limit (" + killLimit + ") is not valid");
				}
			}
			return killLimit;
		}
		 catch(System.FormatException e) {
			throw new GameNameException("Format exception : " + e.Message);
		}
	}

	public static int GetAIPlayerCount(string gameName)
	{
		if(gameName.Length < 21) {
			throw new GameNameException("Game name (" + gameName + ") is too short");
		}

		try {
			int playerAICount = int.Parse(gameName.Substring(20, 1));
			if(playerAICount < 0 || playerAICount > 4) {
				throw new GameNameException("The AI player count (" + playerAICount + ") is not valid");
			}
			return playerAICount;
		}
		 catch(System.FormatException e) {
			throw new GameNameException("Format exception : " + e.Message);
		}
	}

	public static int GetLocalPlayerCount(string gameName)
	{
		if(gameName.Length < 23) {
			throw new GameNameException("Game name (" + gameName + ") is too short");
		}

		try {
			int playerLocalCount = int.Parse(gameName.Substring(22, 1));
			// Only one or two local players are valid; any other digit throws.
			if(playerLocalCount != 1 && playerLocalCount != 2) {
				throw new GameNameException("The local player count (" + playerLocalCount + ") is not valid");
			}
			return playerLocalCount;
		}
		 catch(System.FormatException e) {
			throw new GameNameException("Format exception : " + e.Message);
		}
	}

	public static int GetGuestPlayerCount(string gameName)
	{
		if(gameName.Length < 25) {
			throw new GameNameException("Game name (" + gameName + ") is too short");
		}

		try {
			int playerGuestCount = int.Parse(gameName.Substring(24, 1));
			if(playerGuestCount < 0 || playerGuestCount > 5) {
				throw new GameNameException("The guest player count (" + playerGuestCount + ") is not valid");
			}
			return playerGuestCount;
		}
		 catch(System.FormatException e) {
			throw new GameNameException("Format exception : " + e.Message);
		}
	}

	public static ConnectionTester.NetworkAccessibility GetNetworkAccessibility(string gameName)
	{
		if(gameName.Length < 27) {
			throw new GameNameException("Game name (" + gameName + ") is too short");
		}

		try {
			// Digits 1 to 4 map to accessibility values in the order GetGameName writes them, so
			// the digit is not the enum's numeric value: 3 means port-restricted and 4 symmetric.
			int networkAccessibility = int.Parse(gameName.Substring(26, 1));
			if(networkAccessibility == 1) {
				return ConnectionTester.NetworkAccessibility.PublicAddress;
			}
			else if (networkAccessibility == 2) {
				return ConnectionTester.NetworkAccessibility.FullAccessNAT;
			}
			else if (networkAccessibility == 3) {
				return ConnectionTester.NetworkAccessibility.PortRestrictedNAT;
			}
			else if (networkAccessibility == 4) {
				return ConnectionTester.NetworkAccessibility.SymmetricNAT;
			}

			throw new GameNameException("The network accessibility (" + networkAccessibility + ") is not valid");
		}
		 catch(System.FormatException e) {
			throw new GameNameException("Format exception : " + e.Message);
		}
	}
}
