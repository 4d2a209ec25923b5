/*
 * Drives the in-game scoreboard for three game modes, each with its own board object. Initialize
 * must run first: it hides every board, fills the row fields with placeholders and wires the
 * buttons. SetScoreBoard then records a State and asks the current mode's setter to redraw, from
 * game.playerList or from the local players. It also shows only the buttons that belong to that
 * state. Update opens, switches and closes the board each frame from key presses and game.phase,
 * and RefreshScoreBoard redraws it in place while it stays shown.
 */
using System;
using UnityEngine;

public class ScoreBoard : MonoBehaviour
{
	public ActualGame game;
	
	public GameObject scoreBoard_Deathmatch;
	public GameObject scoreBoard_CarrotHunt;
	public GameObject scoreBoard_Survival;
	
	public SpriteText ipText;
	
	/// <summary>
	/// Kept in step with state by SetScoreBoard: true for every state except Hidden, and Update
	/// branches on it first.
	/// </summary>
	public bool scoreBoardIsShown = false;
	/// <summary>
	/// Read by the mode setters, so it must be assigned before they run.
	/// </summary>
	public State state = State.Hidden;
	
	public PixelButton startButton;
	public PixelButton leaveGameButton;
	public PixelButton resumeButton;
	public PixelButton playAgainButton;
	public PixelButton backToPauseButton;
	
	/// <summary>
	/// Hidden shows nothing, Startup is the view shown in the Waiting phase, Pause is the mid-game
	/// view and FinalScore the end-of-match view; each selects its own buttons in SetScoreBoard.
	/// </summary>
	public enum State
	{
		Hidden, Startup, Pause, FinalScore
	}
	
	/// <summary>
	/// Prepares only the board for game.gameMode and hides the other two. If that board is
	/// unassigned the method returns at once, before the buttons below are wired. All buttons are
	/// left inactive at the end, and SetScoreBoard turns on the ones a state needs.
	/// </summary>
	public void Initialize()
	{
		switch(game.gameMode)
		{
		case ActualGame.GameMode.DeathMatch:
			if (scoreBoard_CarrotHunt) scoreBoard_CarrotHunt.SetActiveRecursively(false);
			if (scoreBoard_Survival) scoreBoard_Survival.SetActiveRecursively(false);
		
			if (scoreBoard_Deathmatch == null) return;
		
			//Fill in with placeholders, so later we can show/hide depending on the players
			for (int i=0; i<6; i++)
			{
				// Rows ScoreBoard_Player1 to ScoreBoard_Player6 each get their TextDisplayer
				// fields initialized with null and 0. A missing row or field makes the FindChild
				// chain throw a NullReferenceException.
				scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_GamesWon").GetComponent<TextDisplayer>().Initialize(null, 0);
				scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Kills").GetComponent<TextDisplayer>().Initialize(null, 0);
				scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Deaths").GetComponent<TextDisplayer>().Initialize(null, 0);
			}
			
			scoreBoard_Deathmatch.SetActiveRecursively(false);
			
			break;
			
		case ActualGame.GameMode.CarrotHunt:
			if (scoreBoard_Deathmatch) scoreBoard_Deathmatch.SetActiveRecursively(false);
			if (scoreBoard_Survival) scoreBoard_Survival.SetActiveRecursively(false);
		
			if (scoreBoard_CarrotHunt == null) return;
		
			//Fill in with placeholders, so later we can show/hide depending on the players
			for (int i=0; i<6; i++)
			{
				scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_GamesWon").GetComponent<TextDisplayer>().Initialize(null, 0);
				scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Carrots").GetComponent<TextDisplayer>().Initialize(null, 0);
				scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Kills").GetComponent<TextDisplayer>().Initialize(null, 0);
				scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Deaths").GetComponent<TextDisplayer>().Initialize(null, 0);
			}
			
			scoreBoard_CarrotHunt.SetActiveRecursively(false);
			
			break;
			
		case ActualGame.GameMode.Survival:
			if (scoreBoard_Deathmatch) scoreBoard_Deathmatch.SetActiveRecursively(false);
			if (scoreBoard_CarrotHunt) scoreBoard_CarrotHunt.SetActiveRecursively(false);
		
			if (scoreBoard_Survival == null) return;
		
			//Fill in with placeholders, so later we can show/hide depending on the players
			for (int i=0; i<2; i++)
			{
				// The survival board has only two rows, one per local player.
				scoreBoard_Survival.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Kills").GetComponent<TextDisplayer>().Initialize(null, 0);
				scoreBoard_Survival.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Deaths").GetComponent<TextDisplayer>().Initialize(null, 0);
			}
			
			scoreBoard_Survival.SetActiveRecursively(false);
			
			break;
		}
		
		// Play again and resume call back into this class, while leave and back-to-pause go to the
		// pause menu.
		playAgainButton.Initialize(new StartMenu.Action(this.PlayAgain));
		leaveGameButton.Initialize(new StartMenu.Action(game.pauseMenu.GoBackToMenu));
		resumeButton.Initialize(new StartMenu.Action(this.Resume));
		backToPauseButton.Initialize(new StartMenu.Action(game.pauseMenu.Pause));
		
		// Only the server can start the round: it gets the Start animation and a live button,
		// while clients show the Waiting animation on a disabled button.
		if (game.isServer)
		{
			startButton.Initialize(new StartMenu.Action(game.rules.StartGame));
			startButton.packedSprite.PlayAnim("Start");
			startButton.packedSprite.defaultAnim = 0;
			startButton.packedSprite.playAnimOnStart = true;
		}
		else
		{
			startButton.packedSprite.PlayAnim("Waiting");
			startButton.packedSprite.defaultAnim = 1;
			startButton.packedSprite.playAnimOnStart = true;
			startButton.Enable(false);
		}
		
		playAgainButton.gameObject.active = false;
		leaveGameButton.gameObject.active = false;
		resumeButton.gameObject.active = false;
		startButton.gameObject.active = false;
		backToPauseButton.gameObject.active = false;
	}
	
	/// <summary>
	/// Hides the board before handing control back to the pause menu to resume play.
	/// </summary>
	public void Resume()
	{
		SetScoreBoard(State.Hidden, true);
		game.pauseMenu.ResumeGame();
	}
	
	/// <summary>
	/// Central entry point for every view change. The flag and state are stored before the mode
	/// setter runs, because that setter reads this.state to decide what to draw.
	/// </summary>
	public void SetScoreBoard(State state, bool fade)
	{
		scoreBoardIsShown = (state != State.Hidden);
		
		this.state = state;
		
		switch(game.gameMode)
		{
		case ActualGame.GameMode.DeathMatch:
			SetDeathmatchScoreBoard(); break;
		case ActualGame.GameMode.CarrotHunt:
			SetCarrotHuntScoreBoard(); break;
		case ActualGame.GameMode.Survival:
			SetSurvivalScoreBoard(); break;
		}
		
		// Startup shows start and leave, FinalScore shows play again and leave, Pause shows resume
		// and back-to-pause, and Hidden shows none of them.
		startButton.gameObject.active = (state == State.Startup);
		playAgainButton.gameObject.active = (state == State.FinalScore);
		leaveGameButton.gameObject.active = (state == State.Startup || state == State.FinalScore);
		resumeButton.gameObject.active = (state == State.Pause);
		backToPauseButton.gameObject.active = (state == State.Pause);
		
		// The address line appears only for a server in an online non-Survival game on the Startup
		// view. It reads "public" when Network.HavePublicAddress is true and "local" otherwise,
		// followed by this machine's address.
		if (state == State.Startup && game.isServer && game.onlineGame && game.gameMode != ActualGame.GameMode.Survival)
		{
			ipText.gameObject.SetActiveRecursively(true);
			ipText.Text = "IP (" + (Network.HavePublicAddress() ? "public" : "local") + "): " + Network.player.ipAddress;
		}
		else
		{
			ipText.gameObject.SetActiveRecursively(false);
		}
	}
	
	/// <summary>
	/// Redraws the deathmatch board from game.playerList. Players and their won, kills and deaths
	/// counts are copied into parallel arrays, sorted, then reordered so humans stay on screen, and
	/// written into the first six rows; unused rows are hidden.
	/// </summary>
	public void SetDeathmatchScoreBoard()
	{
		if (scoreBoard_Deathmatch == null) return;
		
		//Hide entire scoreboard
		if (state == State.Hidden)
		{
			scoreBoard_Deathmatch.SetActiveRecursively(false);
			return;
		}
		
		//Sort list
		int[,] infoScores = new int[game.playerList.Count, 3];
		Player[] infoPlayers = new Player[game.playerList.Count];
		
		for (int i=0; i < infoScores.GetLength(0); i++)
		{
			infoScores[i,0] = game.playerList[i].totalGamesWon;
			infoScores[i,1] = game.playerList[i].kills;
			infoScores[i,2] = game.playerList[i].deaths;
			infoPlayers[i] = game.playerList[i];
		}
		
		// Exchange sort: for each position i, any later player who ranks higher swaps in, with the
		// score row moving alongside. The order is more games won, then more kills, then fewer
		// deaths. Example: won 2 with kills 5 outranks won 2 with kills 3, and won 1/kills
		// 4/deaths 2 outranks won 1/kills 4/deaths 6.
		for (int i=0; i < infoScores.GetLength(0); i++)
		{
			for (int j=i+1; j < infoScores.GetLength(0); j++)
			{
				if ((infoScores[i,0] < infoScores[j,0])
					|| (infoScores[i,0] == infoScores[j,0]
						&& (infoScores[i,1] < infoScores[j,1]
							|| (infoScores[i,1] == infoScores[j,1]
								&& infoScores[i,2] > infoScores[j,2]))))
				{
					Player tempPlayer = infoPlayers[i];
					infoPlayers[i] = infoPlayers[j];
					infoPlayers[j] = tempPlayer;
					
					for (int k=0; k<3; k++)
					{
						int temp = infoScores[j,k];
						infoScores[j,k] = infoScores[i,k];
						infoScores[i,k] = temp;
					}
				}
			}
		}
		
		//Keep every human player within the six visible rows
		int humanCount = 0;
		// Humans are counted first so the walk below knows how many AI players fit above them in
		// six rows.
		foreach (Player player in infoPlayers)
		{
			if (!player.isAI) humanCount++;
		}
		// The number of AI players that may appear before the last human; it starts negative when
		// humans alone overflow six rows.
		int freeAISlots = 6 - humanCount;
		
		// Walks the sorted list until every human has been passed. Once the AI quota is spent,
		// each further AI met is rotated to the end and i is stepped back, so the player that slid
		// into position i is checked next. Example: 3 humans and 5 AI ordered A A A H A H H A
		// leave 3 AI slots. The fourth AI drives the count to -1 and moves to the end, giving A A
		// A H H H A A, so every human lands in rows 1 to 6.
		for (int i=0; i < infoScores.GetLength(0); i++)
		{
			if (infoPlayers[i].isAI) freeAISlots--;
			else humanCount--;
			
			// With no humans at all, the walk stops after the first player and the sorted order is
			// kept.
			if (humanCount == 0) break;
			
			if (infoPlayers[i].isAI && freeAISlots < 0)
			{
				//Move this AI player to the end of the list
				for (int j=i+1; j < infoScores.GetLength(0); j++)
				{
					Player tempPlayer = infoPlayers[j];
					infoPlayers[j] = infoPlayers[j-1];
					infoPlayers[j-1] = tempPlayer;
					
					for (int k=0; k<3; k++)
					{
						int temp = infoScores[j,k];
						infoScores[j,k] = infoScores[j-1,k];
						infoScores[j-1,k] = temp;
					}
				}
				i--;
			}
		}
		
		// Activating recursively first brings back rows hidden on an earlier call; rows beyond the
		// player count are switched off again below.
		scoreBoard_Deathmatch.SetActiveRecursively(true);
		
		//Actualize the textfields
		
		for (int i=0; i<6; i++)
		{
			if (i < infoScores.GetLength(0))
			{
				scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_GamesWon").GetComponent<TextDisplayer>().setIntValue(infoScores[i,0]);
				scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Icon").renderer.material.SetColor("_Color", infoPlayers[i].UIColor);
				scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_IconMini").renderer.material.SetColor("_Color", infoPlayers[i].UIColor);
				// The large icon marks local human players, while AI and remote players get the
				// mini icon.
				scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Icon").gameObject.active = (!infoPlayers[i].isAI && infoPlayers[i].local);
				scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_IconMini").gameObject.active = (infoPlayers[i].isAI || !infoPlayers[i].local);
				scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Name").GetComponent<SpriteText>().Text = infoPlayers[i].GetName();
				scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Name").GetComponent<SpriteText>().SetColor(infoPlayers[i].UIColor);
				
				// In the Startup view only games won, name and icon carry data; kills and deaths
				// show a dash and the star is off.
				if (state != State.Startup)
				{
					scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Kills").GetComponent<TextDisplayer>().setIntValue(infoScores[i,1]);
					scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Deaths").GetComponent<TextDisplayer>().setIntValue(infoScores[i,2]);
					// The star goes to game.GetWinner() only once the game is in its ScoreBoard
					// phase.
					scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Star").gameObject.active = (game.GetWinner() == infoPlayers[i] && game.phase == ActualGame.GamePhase.ScoreBoard);
				}
				else 
				{
					scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Kills").GetComponent<TextDisplayer>().setValue("-");
					scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Deaths").GetComponent<TextDisplayer>().setValue("-");
					scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Star").gameObject.active = false;
				}
			}
			else
			{
				scoreBoard_Deathmatch.transform.FindChild("ScoreBoard_Player" + (i+1)).gameObject.SetActiveRecursively(false);
			}
		}
	}
	
	/// <summary>
	/// Same flow as the deathmatch board, with a carrots column between games won and kills, so
	/// each score row holds four entries.
	/// </summary>
	public void SetCarrotHuntScoreBoard()
	{
		if (scoreBoard_CarrotHunt == null) return;
		
		//Hide entire scoreboard
		if (state == State.Hidden)
		{
			scoreBoard_CarrotHunt.SetActiveRecursively(false);
			return;
		}
		
		//Sort list
		int[,] infoScores = new int[game.playerList.Count, 4];
		Player[] infoPlayers = new Player[game.playerList.Count];
		
		for (int i=0; i < infoScores.GetLength(0); i++)
		{
			infoScores[i,0] = game.playerList[i].totalGamesWon;
			infoScores[i,1] = game.playerList[i].carrotsTaken;
			infoScores[i,2] = game.playerList[i].kills;
			infoScores[i,3] = game.playerList[i].deaths;
			infoPlayers[i] = game.playerList[i];
		}
		
		// Ranks by games won, then by carrots taken, both descending, with kills and deaths
		// breaking remaining ties; each swap moves all four scores with the player.
		for (int i=0; i < infoScores.GetLength(0); i++)
		{
			for (int j=i+1; j < infoScores.GetLength(0); j++)
			{
				if ((infoScores[i,0] < infoScores[j,0])
					|| (infoScores[i,0] == infoScores[j,0]
						&& (infoScores[i,1] < infoScores[j,1]
							|| (infoScores[i,1] == infoScores[j,1]
								&& (infoScores[i,2] > infoScores[j,2]
									|| (infoScores[i,1] == infoScores[j,1]
										&& infoScores[i,2] == infoScores[j,2]
										&& infoScores[i,3] < infoScores[j,3]))))))
				{
					Player tempPlayer = infoPlayers[i];
					infoPlayers[i] = infoPlayers[j];
					infoPlayers[j] = tempPlayer;
					
					for (int k=0; k<4; k++)
					{
						int temp = infoScores[j,k];
						infoScores[j,k] = infoScores[i,k];
						infoScores[i,k] = temp;
					}
				}
			}
		}
		
		//Keep every human player within the six visible rows
		int humanCount = 0;
		foreach (Player player in infoPlayers)
		{
			if (!player.isAI) humanCount++;
		}
		int freeAISlots = 6 - humanCount;
		
		for (int i=0; i < infoScores.GetLength(0); i++)
		{
			if (infoPlayers[i].isAI) freeAISlots--;
			else humanCount--;
			
			if (humanCount == 0) break;
			
			if (infoPlayers[i].isAI && freeAISlots < 0)
			{
				//Move this AI player to the end of the list
				for (int j=i+1; j < infoScores.GetLength(0); j++)
				{
					Player tempPlayer = infoPlayers[j];
					infoPlayers[j] = infoPlayers[j-1];
					infoPlayers[j-1] = tempPlayer;
					
					for (int k=0; k<4; k++)
					{
						int temp = infoScores[j,k];
						infoScores[j,k] = infoScores[j-1,k];
						infoScores[j-1,k] = temp;
					}
				}
				i--;
			}
		}
		
		scoreBoard_CarrotHunt.SetActiveRecursively(true);
		
		//Actualize the textfields
		
		for (int i=0; i<6; i++)
		{
			if (i < infoScores.GetLength(0))
			{
				scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_GamesWon").GetComponent<TextDisplayer>().setIntValue(infoScores[i,0]);
				
				if (state != State.Startup)
				{
					scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Carrots").GetComponent<TextDisplayer>().setIntValue(infoScores[i,1]);
					scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Kills").GetComponent<TextDisplayer>().setIntValue(infoScores[i,2]);
					scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Deaths").GetComponent<TextDisplayer>().setIntValue(infoScores[i,3]);
					scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Star").gameObject.active = (game.GetWinner() == infoPlayers[i] && game.phase == ActualGame.GamePhase.ScoreBoard);
				}
				else 
				{
					scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Carrots").GetComponent<TextDisplayer>().setValue("-");
					scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Kills").GetComponent<TextDisplayer>().setValue("-");
					scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Deaths").GetComponent<TextDisplayer>().setValue("-");
					scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Star").gameObject.active = false;
				}
				scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Icon").renderer.material.SetColor("_Color", infoPlayers[i].UIColor);
				scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_IconMini").renderer.material.SetColor("_Color", infoPlayers[i].UIColor);
				scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Icon").gameObject.active = (!infoPlayers[i].isAI && infoPlayers[i].local);
				scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_IconMini").gameObject.active = (infoPlayers[i].isAI || !infoPlayers[i].local);
				
				scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Name").GetComponent<SpriteText>().Text = infoPlayers[i].GetName();
				scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).FindChild("ScoreBoard_P" + (i+1) + "_Name").GetComponent<SpriteText>().SetColor(infoPlayers[i].UIColor);
			}
			else
			{
				scoreBoard_CarrotHunt.transform.FindChild("ScoreBoard_Player" + (i+1)).gameObject.SetActiveRecursively(false);
			}
		}
	}
	
	/// <summary>
	/// Draws the survival board from the local players instead of playerList: playerMain alone in
	/// row one, or playerLeft and playerRight in rows one and two. The lower area depends on the
	/// view: hidden at Startup, current round and running time in Pause, and rounds reached with
	/// the last time otherwise.
	/// </summary>
	public void SetSurvivalScoreBoard()
	{
		if (scoreBoard_Survival == null) return;
		
		//Hide entire scoreboard
		if (state == State.Hidden)
		{
			scoreBoard_Survival.SetActiveRecursively(false);
			return;
		}
		
		// The cast throws InvalidCastException if game.rules is not a Survival instance.
		Survival survivalRules = (Survival)game.rules;
		
		// Reactivates everything, including the second row and the round and time items that an
		// earlier view hid.
		scoreBoard_Survival.SetActiveRecursively(true);
		
		// Kills here come from survivalKills, not the kills counter used by the other modes. Any
		// local player count other than 1 or 2 leaves the row values as they were.
		if (game.playerLocalCount == 1)
		{
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Player1").FindChild("ScoreBoard_P1_Kills").GetComponent<TextDisplayer>().setValue(state == State.Startup ? "-" : ("" + game.playerMain.survivalKills));
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Player1").FindChild("ScoreBoard_P1_Deaths").GetComponent<TextDisplayer>().setValue(state == State.Startup ? "-" : ""+game.playerMain.deaths);
			
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Player1").FindChild("ScoreBoard_P1_Icon").renderer.material.SetColor("_Color", game.playerMain.UIColor);

			scoreBoard_Survival.transform.FindChild("ScoreBoard_Player2").gameObject.SetActiveRecursively(false);
		}
		else if (game.playerLocalCount == 2)
		{
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Player1").FindChild("ScoreBoard_P1_Kills").GetComponent<TextDisplayer>().setValue(state == State.Startup ? "-" : ("" + game.playerLeft.survivalKills));
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Player1").FindChild("ScoreBoard_P1_Deaths").GetComponent<TextDisplayer>().setValue(state == State.Startup ? "-" : ("" + game.playerLeft.deaths));
			
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Player1").FindChild("ScoreBoard_P1_Icon").renderer.material.SetColor("_Color", game.playerLeft.UIColor);
			
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Player2").FindChild("ScoreBoard_P2_Kills").GetComponent<TextDisplayer>().setValue(state == State.Startup ? "-" : ("" + game.playerRight.survivalKills));
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Player2").FindChild("ScoreBoard_P2_Deaths").GetComponent<TextDisplayer>().setValue(state == State.Startup ? "-" : ("" + game.playerRight.deaths));
			
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Player2").FindChild("ScoreBoard_P2_Icon").renderer.material.SetColor("_Color", game.playerRight.UIColor);
		}
		
		if (state == State.Startup)
		{
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Round").gameObject.SetActiveRecursively(false);
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Rounds").gameObject.SetActiveRecursively(false);
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Round").gameObject.SetActiveRecursively(false);
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Time").gameObject.SetActiveRecursively(false);
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Time_Icon").gameObject.SetActiveRecursively(false);
		}
		else if (state == State.Pause)
		{
			float timePlayed = survivalRules.totalPlayTime;
			// Formats seconds as minutes'seconds with two-digit seconds, truncating both parts:
			// 7.4 gives 0'07, 42 gives 0'42 and 125.9 gives 2'05.
			string timeString = (timePlayed<60.0f) ? "0'"+((timePlayed<10.0f) ? "0" : "")+((int)timePlayed) : ((int)(timePlayed/60.0f)) + "'" + ((((int)timePlayed%60) < 10) ? "0" : "") + ((int)timePlayed%60);
			
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Round").gameObject.SetActiveRecursively(true);
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Rounds").gameObject.SetActiveRecursively(false);
			// Shown one-based, so a currentSurvivalRound of 0 displays as 1.
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Round").GetComponent<SpriteText>().Text = "" + (survivalRules.currentSurvivalRound+1);
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Time").GetComponent<SpriteText>().Text = timeString;	
		}
		else
		{
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Round").gameObject.SetActiveRecursively(false);
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Rounds").gameObject.SetActiveRecursively(true);
			// The final view shows currentSurvivalRound without the +1 used while paused, and
			// takes the time already formatted in lastTotalPlayTime.
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Rounds").GetComponent<SpriteText>().Text = survivalRules.currentSurvivalRound + "";
			scoreBoard_Survival.transform.FindChild("ScoreBoard_Time").GetComponent<SpriteText>().Text = survivalRules.lastTotalPlayTime;
		}
		
		// The record is stored per map, keyed by the achievement prefix joined with the MAP string
		// from PlayerPrefs.
		scoreBoard_Survival.transform.FindChild("ScoreBoard_Record").GetComponent<SpriteText>().Text = "" + Achievements.RetrieveInteger(Achievements.ACH_SURVIVAL_RECORD + PlayerPrefs.GetString("MAP"));
	}
	
	/// <summary>
	/// Redraws the board with its current state only while it is shown.
	/// </summary>
	public void RefreshScoreBoard()
	{
		if (game.phase == ActualGame.GamePhase.ScoreBoard) return; //shows its by default
		
		if (scoreBoardIsShown)
		{
			SetScoreBoard(state, true);
		}
	}
	
	/// <summary>
	/// The board switches to the Startup view before game.PlayAgain runs.
	/// </summary>
	public void PlayAgain()
	{
		SetScoreBoard(State.Startup, true);
		game.PlayAgain();
	}
	
	/// <summary>
	/// Each frame, a hidden board decides whether to open, and a shown one handles keys and follows
	/// game.phase. Tab or Menu opens the Pause view during Playing, Waiting or LastPlayerAction.
	/// The Waiting phase opens Startup and the ScoreBoard phase opens FinalScore on their own,
	/// unless the game is paused or has no rules.
	/// </summary>
	void Update()
	{
		if (!scoreBoardIsShown)
		{
			if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Menu))
			{
				if (game.phase == ActualGame.GamePhase.Playing || game.phase == ActualGame.GamePhase.Waiting || game.phase == ActualGame.GamePhase.LastPlayerAction)
				{
					// While paused, the pause menu takes over showing the scores.
					if (game.isInPause)
					{
						game.pauseMenu.showScoreOnPause();
					}
					else
					{
						SetScoreBoard(State.Pause, true);
					}
				}
			}
			
			if (game.phase == ActualGame.GamePhase.Waiting && !game.isInPause && game.rules != null)
			{
				SetScoreBoard(State.Startup, true);
			}
			
			if (game.phase == ActualGame.GamePhase.ScoreBoard && !game.isInPause && game.rules != null)
			{
				SetScoreBoard(State.FinalScore, true);
			}
		}
		else
		{
			// Return triggers the current view's main button: start the round on the server, play
			// again, or resume. A client on the Startup view gets no action.
			if (Input.GetKeyDown(KeyCode.Return))
			{
				if (state == State.Startup && game.isServer)
				{
					game.rules.StartGame();
				}
				else if (state == State.FinalScore)
				{
					PlayAgain();
				}
				else if (state == State.Pause)
				{
					Resume();
				}
			}
			
			if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Menu))
			{
				if (state == State.Pause)
				{
					Resume();
				}
			}
			
			// The board follows the phase: reaching ScoreBoard forces FinalScore, and leaving
			// Waiting hides a Startup view once the game is not paused. Pause and FinalScore views
			// stay up until closed.
			if (state != State.FinalScore && game.phase == ActualGame.GamePhase.ScoreBoard)
			{
				SetScoreBoard(State.FinalScore, true);
			}
			else if (game.phase != ActualGame.GamePhase.ScoreBoard && game.phase != ActualGame.GamePhase.Waiting && !game.isInPause && state != State.FinalScore && state != State.Pause)
			{
				SetScoreBoard(State.Hidden, true);
			}
		}
	}
	
	/// <summary>
	/// Picks the view that matches the phase: FinalScore in ScoreBoard, Startup in Waiting, Pause
	/// otherwise.
	/// </summary>
	public void ShowOnPause()
	{
		if (game.phase == ActualGame.GamePhase.ScoreBoard) SetScoreBoard(State.FinalScore, true);
		else if (game.phase == ActualGame.GamePhase.Waiting) SetScoreBoard(State.Startup, true);
		else SetScoreBoard(State.Pause, true);
	}
}
