using UnityEngine;

/*
 * This script is the head UI element for deathmatches. It takes care of creating/initializing PixelTextDisplayer for every players in-game, and position them in the correct order.
 */
public class DeathmatchScore : MonoBehaviour {
	
	//AddIns
	public ActualGame game;							//References to the current instance of ActualGame
	public PixelTextDisplayer textDisplayerPrefab;  //References to the prefab of PixelTextDisplayer , to be instantied whenever a player joins

	public SpriteText totalKills;
	
	protected class ScoreDisplayer
	{
		public PixelTextDisplayer	displayer;						// reference to a PixelTextDisplayer instantiated by DeathmathScore
		public float	speed;								// speed of the PixelText (when entering list, moving for re-ordering
		/// <summary>
		/// Target x; the 1000 default is replaced by UpdateDisplayerPositions before the first
		/// move.
		/// </summary>
		public float	position = 1000.0f;						// x position the displayer moves towards
		public bool		firstFrame = true;					// there will be a 1-frame delay until the ScoreDisplayer is displayed. This is to prevent a bug with position.
		
		public ScoreDisplayer()
		{
		}
	}
	
	//Local variables
	protected ScoreDisplayer[]	scoreDisplayers = new ScoreDisplayer[10];	//Index0 : p0

	private Player[] currentOrder = new Player[0];


	private void Start()
	{
		// Shows the kill limit in brackets next to the scores; rules must be Deathmatch here, or
		// the cast throws.
		totalKills.Text = "(" + ((Deathmatch)this.game.rules).killLimit + ")";
	}
	
	/*
	 * Add new places in the scoreDisplayers array.
	 * Args : last index needed.
	 */
	private void GrowDisplayerList(int lastIndex)
	{
		if (lastIndex < scoreDisplayers.Length) return;
		
		ScoreDisplayer[] growList = new ScoreDisplayer[lastIndex+1];
		for (int i=0 ; i<scoreDisplayers.Length ; i++)
		{
			growList[i] = scoreDisplayers[i];
		}
		scoreDisplayers = growList;
	}
	
	
	public void SetOrder(Player[] newOrder)
	{
		foreach (Player p in newOrder)
		{
			// An order holding any null player is dropped whole and the previous order is kept.
			if (p == null) return;
		}
		
		currentOrder = newOrder;
	}
	
	

	/*
	 * Update, for all the scoreDisplayers
	 */
	void Update()
	{
		if (this.game.isServer) //If it is the server, it sorts the array, else it wait for messages
		{
			Player[] deathmatchOrder = this.game.playerList.ToArray();
			
			foreach (Player p in deathmatchOrder)
			{
				// The displayer array is indexed by playerID, so it is grown to hold the highest
				// ID seen before any lookup by that ID.
				GrowDisplayerList(p.playerID);
				if (scoreDisplayers[p.playerID] == null)
				{
					CreateNewScoreDisplayer(p);
				}
			}
			
			for (int i=0 ; i<deathmatchOrder.Length ; i++)
			{
				for (int j=deathmatchOrder.Length-1 ; j>i ; j--)
				{
					// Bubble sort, highest points first. On a tie a human ranks above an AI, and
					// on a further tie the one already further left stays first, so tied players
					// keep their current screen order and don't swap back and forth.
					if (deathmatchOrder[j-1].deathmatchPoints < deathmatchOrder[j].deathmatchPoints
					    || (deathmatchOrder[j-1].deathmatchPoints == deathmatchOrder[j].deathmatchPoints
					    	&& deathmatchOrder[j-1].isAI == true
					    	&& deathmatchOrder[j].isAI == false)
					    || (deathmatchOrder[j-1].deathmatchPoints == deathmatchOrder[j].deathmatchPoints
					    	&& deathmatchOrder[j-1].isAI == deathmatchOrder[j].isAI
					    	&& scoreDisplayers[deathmatchOrder[j-1].playerID].position > scoreDisplayers[deathmatchOrder[j].playerID].position))
					{
						Player tempP = deathmatchOrder[j-1];
						deathmatchOrder[j-1] = deathmatchOrder[j];
						deathmatchOrder[j] = tempP;
					}
				}
			}
			
			if(this.game.onlineGame == true)
			{
				bool orderHasChanged = false;
				
				// A change in player count counts as a new order even when the shared prefix
				// matches, since the loop below only compares up to currentOrder.Length.
				if(currentOrder.Length != deathmatchOrder.Length)
				{
					orderHasChanged = true;
				}
				for(int i = 0; i < currentOrder.Length && !orderHasChanged; i++)
				{
					if(currentOrder[i] != deathmatchOrder[i])
					{
						orderHasChanged = true;
					}
				}
				
				if(orderHasChanged == true)
				{
					// Only the server sorts; the new order is sent to clients only when it
					// differs, and they apply it through SetOrder.
					Messenger.GetMessenger().SendDMScoreOrder(deathmatchOrder);
				}
			}
			
			currentOrder = deathmatchOrder;
		}
		else
		{
			// Clients never sort; they only create displayers for the players in the last order
			// received.
			foreach (Player p in currentOrder)
			{
				GrowDisplayerList(p.playerID);
				if (scoreDisplayers[p.playerID] == null)
				{
					CreateNewScoreDisplayer(p);
				}
			}
		}

		UpdateDisplayerPositions();
		
		for (int i=0 ; i<currentOrder.Length ; i++)
		{
			int playerID = currentOrder[i].playerID;
			
			ScoreDisplayer sd = scoreDisplayers[playerID];

			MoveTowardPosition(sd);
		}
	}
	
	/*
	 *	Instantiate and initialize a new ScoreDisplayer.
	 *	Args : the player for which the ScoreDisplayer is instantied.
	 */
	protected void CreateNewScoreDisplayer(Player p)
	{
		this.scoreDisplayers[p.playerID] = new ScoreDisplayer();
		this.scoreDisplayers[p.playerID].displayer = (PixelTextDisplayer) GameObject.Instantiate(textDisplayerPrefab, transform.position, Quaternion.identity);
		this.scoreDisplayers[p.playerID].displayer.Initialize(null, 0);
		this.scoreDisplayers[p.playerID].displayer.transform.parent = this.transform;
		this.scoreDisplayers[p.playerID].displayer.SetColor(p.UIColor);
		this.scoreDisplayers[p.playerID].displayer.alignLeft = true;
		this.scoreDisplayers[p.playerID].displayer.transform.localPosition = new Vector3(1f, 0f, 0f);
		// The new displayer and its children take this object's layer so they are drawn by the
		// same camera as the HUD.
		this.scoreDisplayers[p.playerID].displayer.gameObject.layer = this.gameObject.layer;
		
		for (int i=0 ; i<this.scoreDisplayers[p.playerID].displayer.transform.childCount ; i++)
		{
			this.scoreDisplayers[p.playerID].displayer.transform.GetChild(i).gameObject.layer = this.gameObject.layer;
		}
		
		// Boards of non-local players end at 0.75 * 0.75 = 0.5625 of prefab scale, and local
		// boards at 0.75.
		if (!p.local)
		{
			this.scoreDisplayers[p.playerID].displayer.transform.localScale *= 0.75f;
		}

		this.scoreDisplayers[p.playerID].displayer.transform.localScale *= 0.75f;
	}
	
	/*
	 * Moves gradually the PixelText towards its destination.
	 */
	protected void MoveTowardPosition(ScoreDisplayer sd)
	{
		Vector3 currentPos = sd.displayer.transform.localPosition;
		
		// On its first frame a displayer jumps straight to its target instead of sliding in from
		// where it was created.
		if (sd.firstFrame) 
		{
			sd.displayer.transform.localPosition = new Vector3(sd.position, currentPos.y, currentPos.z);
			
			sd.firstFrame = false;
		} 
		else if (currentPos.x < sd.position) 
		{
			// Speed grows by 2 units/s² toward the target and is reset to zero on arrival, so each
			// move eases in from rest and never overshoots.
			sd.speed +=  2f*Time.deltaTime;
			float newX = currentPos.x + sd.speed*Time.deltaTime;
			if (newX > sd.position) 
			{
				newX = sd.position;
				sd.speed = 0f;
			}
			sd.displayer.transform.localPosition = new Vector3(newX, currentPos.y, currentPos.z);
			
		} 
		else if (currentPos.x > sd.position) 
		{
			// Moving left uses negative speed; speed left over from moving right is used up first
			// before the board heads left.
			sd.speed -=  2f*Time.deltaTime;
			float newX = currentPos.x + sd.speed*Time.deltaTime;
			if (newX < sd.position) 
			{
				newX = sd.position;
				sd.speed = 0f;
			}
			sd.displayer.transform.localPosition = new Vector3(newX, currentPos.y, currentPos.z);
		}
	}
	
	/*
	 * Update the position variable of every displayer, according to the number of players and their respective size.
	 */
	private void UpdateDisplayerPositions()
	{
		// Start x of the first board; a kill limit of two digits or more makes the "(limit)" label
		// wider, so the list starts further right.
		float tmpPos =  (((Deathmatch) this.game.rules).killLimit > 9 ? 0.40f : 0.32f);
		
		for (int i=0 ; i<currentOrder.Length ; i++)
		{
			int playerID = currentOrder[i].playerID;
			scoreDisplayers[playerID].position = tmpPos ;
			scoreDisplayers[playerID].displayer.setIntValue(currentOrder[i].deathmatchPoints); 
			// Each board's width depends on its score's digit count and whether it is local (local
			// boards are scaled less). For example, a local player at 5 adds 0.17 * 1.5 = 0.255.
			if (currentOrder[i].deathmatchPoints < 10)
			{
				tmpPos += (currentOrder[i].local ? 0.17f : 0.16f) * 1.5f;
			}
			else
			{
				tmpPos += (currentOrder[i].local ? 0.27f : 0.25f) * 1.5f;
			}
		}
	}
	
	public void RemoveDisplayer(int playerId)
	{
		if (scoreDisplayers[playerId] != null)
		{
			Destroy(scoreDisplayers[playerId].displayer.gameObject);
			scoreDisplayers[playerId] = null;
		}
		
		if (currentOrder != null && currentOrder.Length > 0)
		{
			// Builds the order minus one entry. Once the removed ID is met, every later index is
			// shifted by one.
			Player[] newOrder = new Player[currentOrder.Length - 1];		// with a player less, ofc
			int gap = 0;
			for (int i = 0; i < newOrder.Length; i++)
			{
				if (currentOrder[i+gap].playerID == playerId) 
				{
					gap = 1;
				}
				newOrder[i] = currentOrder[i+gap];
			}
			
			currentOrder = newOrder;
		}
	}
}
