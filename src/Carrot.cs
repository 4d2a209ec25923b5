/*
 * A carrot pickup in the cell world that a rabbit can collect. On the server, a collision during
 * the Playing phase captures it. Capturing marks it taken, hands it to the player, plays a sound,
 * tells online clients and removes it from the rules' list and the scene. Clients reach the same
 * capture path through ReceiveCarrotTakenFromServer. During Warmup the model and halo blink
 * instead.
 */
using UnityEngine;

public class Carrot : PhysicCellEntity {
	public int carrotId;
	public AudioSource audioCarrotSpawn;
	public GameObject carrotModel;
	public GameObject carrotHalo;
	public bool isTaken;
	bool blinkOn;
	float blinkTimeRemaining;
	float blinkDuration = 0.4f;
	
	
	public CarrotHunt rules;
	/// <summary>
	/// rules must be set here, because Start, Update and the collision handlers all read
	/// rules.game.
	/// </summary>
	public void Initalize(CarrotHunt rules, CellWorld _world, Vector2 _pos) {
		this.rules = rules;
		base.Initalize(_world, _pos);
		}
	public void Start()
	{
		if(rules.game.phase == ActualGame.GamePhase.Playing && audioCarrotSpawn && rules.game.FXSoundOn)
			audioCarrotSpawn.Play();
		
		
		if(carrotModel && carrotModel.animation)
		{
			carrotModel.animation["CARROT_SPAWN"].wrapMode = WrapMode.Once;
			carrotModel.animation["CARROT_IDLE"].wrapMode = WrapMode.Loop;
			
			carrotModel.animation.CrossFade("CARROT_SPAWN");
			carrotModel.animation.CrossFadeQueued("CARROT_IDLE");
		}
		
		
	}
	
	public void CaptureCarrot(Player taker)
	{
		
		if(Achievements.CaptureAchievements(rules.game, taker)){
				Achievements.DisplayAchievements();
			}
		
		// isTaken is set before the player is credited, so later overlaps in OnCollision are
		// ignored.
		isTaken = true;
		taker.CaptureCarrot(this);
		
		if(taker.rabbit && taker.rabbit.audioCarrotCapture && rules.game.FXSoundOn)
			taker.rabbit.audioCarrotCapture.Play();
		
		// Only the server of an online game broadcasts the capture, so clients replaying it do not
		// echo it back.
		if(rules.game.isServer && rules.game.onlineGame)
		{
			Messenger.GetMessenger().SendCaptureCarrot(taker.playerID, carrotId);
		}
		
		RemoveFromScene();
	}

	public override void OnCollision (CellEntity collider)
	{

		if(collider is Rabbit && rules.game.isServer)
		{
			// Only the server captures on collision; clients wait for the server message.
			if(rules.game.phase == ActualGame.GamePhase.Playing && !isTaken)		
				CaptureCarrot(((Rabbit)collider).player);		
			else
				return;
		}
	}


	public override void RemoveFromScene ()
	{
		// The carrot leaves rules.carrotList before the base class destroys its GameObject.
		rules.carrotList.Remove(this);
		base.RemoveFromScene ();
	}
	
	// Update is called once per frame
	public new void  Update ()
	{
		base.Update();
		
		if(rules.game.phase == ActualGame.GamePhase.Warmup)
		{
			blinkTimeRemaining -= Time.deltaTime;
			if (blinkTimeRemaining < 0) {
				blinkOn = !blinkOn;
				// Adding the duration instead of resetting keeps the pace steady: a remainder of
				// -0.05 becomes 0.35.
				blinkTimeRemaining += blinkDuration;

				if (carrotModel) {
					carrotModel.active = blinkOn;
				}
				if (carrotHalo) {
					carrotHalo.active = blinkOn;
				}

				// blinking reactivates the renderer, so we then switch it into an idle loop to deactivate it
				if (carrotModel && blinkOn && carrotModel.animation) {
					carrotModel.animation.CrossFade("CARROT_IDLE");
				}
			}
		}
		else 
		{
			// make sure the carrot is active
			if (carrotModel && !carrotModel.active) {
				carrotModel.active = true;
				carrotModel.animation.CrossFade("CARROT_IDLE");
			}
			if (carrotHalo) {
				carrotHalo.active = true;
			}
		}
	}

	public void ReceiveDataFromServer(Vector3 position, Vector3 speed, float timestamp)
	{
	}
	
	public void ReceiveCarrotTakenFromServer(int playerId)
	{
		Player player = rules.game.GetPlayer(playerId);
		
		if(player)
		{
			CaptureCarrot(player);
		}
		else{
			// An unknown id only logs, and the carrot stays in the scene.
			Debug.LogError("Player " + playerId + " does not exist");
		}
	}
	
}
