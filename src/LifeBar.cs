using UnityEngine;
using System.Collections.Generic;

/*
 * This class represents a lifebar.
 * It contains FX and numbers, and displays the actual state of lives
 * It has a "blinking" feature : if the lives becomes 0, the lives blink to show a specific transition
 *
 */ 
public class LifeBar : MonoBehaviour {

	protected const int MAX_OFF_LIVES = 3;							// The number of lives displayed
	
	//AddIn
	public ActualGame game;											// Reference to ActualGame to get the informations
	public List<PackedSprite>						elementList = new List<PackedSprite>();	// Renderer containing each life
	
	//Blinking
	private bool blinkOn;											// Is the blink mode on ?
	private float blinkTimeRemaining;								// time before lives are on and off.
	private float blinkDuration = 0.4f;								// duration between blinks
	
	//Rules
	protected Survival rules;										// Reference to rules of current game
	

	public void Awake()
	{
		// This bar only works in Survival; any other rules make this cast throw.
		this.rules = (Survival) this.game.rules;
	}

	public void Start()
	{
		float currentOffset = 0f;
		for (int i=0 ; i<elementList.Count ; i++)
		{
			elementList[i].transform.localPosition = new Vector3(currentOffset,
			                                                     elementList[i].transform.localPosition.y,
			                                                     elementList[i].transform.localPosition.z);
			// The spacing shrinks as the screen gets taller: 320 px high gives about 4.09 per
			// life, and 1000 px gives about 0.45.
			currentOffset += (Screen.height * -0.005360f + 5.81f); // this formula gives a nice transition between 320px of resolution width and 2048, in orthsize == 256 
		}
	}
	
	/*
	 *	DisplayLives()
	 *	Lifebar.DisplayLives(display)
	 *	Displays or hides the lifeBar.
	 */
	public void DisplayLives(bool display)
	{
		foreach (PackedSprite e in elementList)
		{
			e.gameObject.active = display;
		}
	}
	
	/*
	 *	UpdateLives(lifeBar)
	 *	Update the lifebar from rules informations.
	 */
	public void UpdateLives()
	{
		for (int i=0 ; i<elementList.Count ; i++)
		{
			if (i < this.rules.currentSurvivalLives)
			{
				elementList[i].PlayAnim("On");
			}
			else
			{
				// Only the first MAX_OFF_LIVES slots ever show an empty life; extra slots are
				// hidden unless filled.
				if (i < MAX_OFF_LIVES)
				{
					if (this.rules.currentSurvivalLives > 0)
					{
						elementList[i].PlayAnim("Off");
					}
					else
					{
						// With no lives left, the empty slots play "Blink", and BlinkLives also
						// toggles them on and off.
						elementList[i].PlayAnim("Blink");
					}
				}
				else
				{
					elementList[i].PlayAnim("Hidden");
				}
			}
		}
	}
	
	/*
	 *	BlinkLives()
	 *	Makes the lives blink if the count is 0.
	 */
	public void BlinkLives()
	{
		if (this.rules.currentSurvivalLives == 0)
		{
			this.blinkTimeRemaining -= Time.deltaTime;
			if (this.blinkTimeRemaining < 0f)
			{
				this.blinkOn = !this.blinkOn;
				// Adds rather than resets the interval, so a long frame doesn't throw off the 0.4
				// s rhythm.
				this.blinkTimeRemaining += this.blinkDuration;
				
				// Assumes elementList holds at least MAX_OFF_LIVES entries.
				for (int i=0 ; i<MAX_OFF_LIVES ; i++)
				{
					elementList[i].gameObject.active = blinkOn;
				}
			}
		}
		else
		{
			for (int i=0 ; i<MAX_OFF_LIVES ; i++)
			{
				elementList[i].gameObject.active = true;
			}
		}
	}

	/*
	 *	Update()
	 *	Calls UpdateLives then BlinkLives.
	 */
	private void Update()
	{
		this.UpdateLives();
		if (this.game.phase == ActualGame.GamePhase.Initial
		        || this.game.phase == ActualGame.GamePhase.Playing
		        || (this.game.phase == ActualGame.GamePhase.LastPlayerAction && ((Survival) this.game.rules).IsSurvivalRoundWon()))
		    {
			BlinkLives();
		}
	}
}
