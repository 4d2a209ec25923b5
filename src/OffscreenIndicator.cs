/*
 * Draws HUD markers at the screen border for rabbits and uncollected carrots that lie outside the
 * game camera's view. It also draws small markers for the carrots each rabbit carries and for
 * carrots flying back to their spawn. Initialize must run first: it measures the HUD and, in
 * carrot hunt mode, sizes the carrot arrays, and Update does nothing until then. Each frame Update
 * projects world positions into normalized camera space with ConvertToScreenSpace, where the
 * visible area spans -0.5 to 0.5 on each axis, then moves off-view targets onto the border along
 * the ray from the screen centre. SendBackCarrots queues animations that Update plays over 0.3
 * seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Method to show players and carrots off both the game and the camera.
/// </summary>
public class OffscreenIndicator : MonoBehaviour
{
    public ActualGame game;
    public Transform gameCamera;
    public Transform hudCamera;
    public GameObject rabbitIndicatorPrefab;
    public GameObject carrotIndicatorPrefab;
    public GameObject carriedCarrotIndicatorPrefab;
    public Color carrotCarrierColor;

    protected float distFromCamera = 10f;
    /// <summary>
    /// HUD visible height and width in world units, taken from the orthographic HUD camera;
    /// normalized positions are multiplied by these to place sprites.
    /// </summary>
    protected float screenHeight;
    protected float screenWidth;
    /// <summary>
    /// Largest normalized offset from the centre at which an indicator's centre keeps the whole
    /// sprite on screen; for a 2 unit wide sprite on a 20 unit wide HUD, 0.5 - 2 / 20 / 2 = 0.45.
    /// </summary>
    protected float displayPosXCarrot;
    protected float displayPosYCarrot;
    protected float displayPosXCarriedCarrot;
    protected float displayPosYCarriedCarrot;
    protected float displayPosXRabbit;
    protected float displayPosYRabbit;
    /// <summary>
    /// Tangent of half the vertical field of view, used to get the visible height at a given depth.
    /// </summary>
    protected float halfFovTan;

    /// <summary>
    /// Both arrays are indexed by carrot id; border indicators are created on demand, while
    /// carried-carrot indicators are all created in Initialize.
    /// </summary>
    protected GameObject[] carrotIndicators;
    protected GameObject[] carriedCarrotIndicators;

    protected bool initialized;

    /// <summary>
    /// One carrot flying back to its spawn: it moves from position to destination over 0.3 seconds
    /// starting at time, and posInRealWorld holds the current interpolated point.
    /// </summary>
    protected class SendBackData
    {
        public SendBackData(int id, Vector3 position, Vector3 destination)
        {
            this.id = id;
            time = Time.time;
            posInRealWorld = position;
            this.position = position;
            this.destination = destination;
        }

        public int id;
        public float time;
        public Vector3 position;
        public Vector3 destination;
        /// <summary>
        /// Stored as a Vector2, so the z of the interpolated point is dropped and projection
        /// measures depth from the z = 0 plane.
        /// </summary>
        public Vector2 posInRealWorld;
    }

    /// <summary>
    /// Active send-back animations, oldest first.
    /// </summary>
    protected Queue<SendBackData> sendBackCarrotList = new Queue<SendBackData>();

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    public void Initialize()
    {
        // Unity gives the field of view in degrees; it is converted to radians for Mathf.Tan.
        float fov = gameCamera.camera.fov * Mathf.PI / 180;
        screenHeight = hudCamera.camera.orthographicSize * 2;
        screenWidth = screenHeight * hudCamera.camera.aspect;
        displayPosXCarrot = 0.5f - carrotIndicatorPrefab.GetComponent<PackedSprite>().width/screenWidth/2;
        displayPosYCarrot = 0.5f - carrotIndicatorPrefab.GetComponent<PackedSprite>().height/screenHeight/2;
        displayPosXCarriedCarrot = 0.5f - carriedCarrotIndicatorPrefab.GetComponent<PackedSprite>().width/screenWidth/2;
        displayPosYCarriedCarrot = 0.5f - carriedCarrotIndicatorPrefab.GetComponent<PackedSprite>().height/screenHeight/2;
        displayPosXRabbit = 0.5f - rabbitIndicatorPrefab.GetComponent<PackedSprite>().width/screenWidth/2;
        displayPosYRabbit = 0.5f - rabbitIndicatorPrefab.GetComponent<PackedSprite>().height/screenHeight/2;

        if (game.gameMode == ActualGame.GameMode.CarrotHunt)
        {
            carrotIndicators = new GameObject[((CarrotHunt)game.rules).GetCarrotCount()];
            carriedCarrotIndicators = new GameObject[((CarrotHunt)game.rules).GetCarrotCount()];
            // Carried indicators start hidden; Update shows only those it positions in a given
            // frame.
            for (int i = 0; i < carriedCarrotIndicators.Length; ++i)
            {
                carriedCarrotIndicators[i] = (GameObject)Instantiate(carriedCarrotIndicatorPrefab);
                carriedCarrotIndicators[i].gameObject.active = false;
            }
        }
		
		halfFovTan = Mathf.Tan(fov / 2);
        initialized = true;
    }

    /// <summary>
	/// Update is called once per frame.
	/// </summary>
	void Update ()
    {
        // Skips drawing until Initialize has measured the HUD and built the arrays.
        if (!initialized)
        {
            return;
        }
        // Indicators are hidden while paused or while the score board is shown.
        bool isGUIShow = !game.isInPause && !game.scoreBoard.scoreBoardIsShown;

        int carriedCarrotCount = 0;

        // Every carried marker is hidden first, so a carrot no one carries this frame is not left
        // on screen at an old position.
        if (game.gameMode == ActualGame.GameMode.CarrotHunt)
        {
            for (int i = 0; i < carriedCarrotIndicators.Length; ++i)
            {
                carriedCarrotIndicators[i].gameObject.active = false;
            }
        }

        // In survival mode the rules keep their own player list, which is used instead of the
        // game's.
        List<Player> playerList = game.gameMode == ActualGame.GameMode.Survival ? ((Survival)game.rules).playerSurvivalList : game.playerList;

        foreach (Player player in playerList)
        {
            if (player.rabbit != null)
            {
                Vector2 normalizedPos = ConvertToScreenSpace(player.rabbit.transform.position);

                
                
                // Outside the view on either axis, so the rabbit gets a border marker.
                if (normalizedPos.x < -0.5f || normalizedPos.x > 0.5f || normalizedPos.y < -0.5f || normalizedPos.y > 0.5f)
                {
                    if (player.hudIndicator == null)
                    {
                        CreatePlayerHudIndicator(player);
                    }
                    float xPos;
                    float yPos;
                    // The two diagonals pick the border: x > y and x > -y is the right edge, x > y
                    // otherwise the bottom, x <= y with x > -y the top, else the left. The marker
                    // then slides along the ray from the centre; for a rabbit at (1.0, 0.25) with
                    // displayPosXRabbit 0.45 it lands on the right at y = 0.45 * 0.25 / 1.0 =
                    // 0.1125. The divisor is always the coordinate of larger magnitude, so it is
                    // never zero.
                    if (normalizedPos.x > normalizedPos.y)
                    {
                        if (normalizedPos.x > -normalizedPos.y)
                        {
                            xPos = displayPosXRabbit;
                            yPos = xPos * normalizedPos.y / normalizedPos.x;
                        }
                        else
                        {
                            yPos = -displayPosYRabbit;
                            xPos = yPos * normalizedPos.x / normalizedPos.y;
                        }
                    }
                    else
                    {
                        if (normalizedPos.x > -normalizedPos.y)
                        {
                            yPos = displayPosYRabbit;
                            xPos = yPos * normalizedPos.x / normalizedPos.y;
                        }
                        else
                        {
                            xPos = -displayPosXRabbit;
                            yPos = xPos * normalizedPos.y / normalizedPos.x;
                        }
                    }
                    // The marker is shown only while the HUD is visible, and its normalized
                    // position is scaled to HUD units.
                    player.hudIndicator.active = isGUIShow;
                    player.hudIndicator.transform.localPosition = new Vector3(xPos * screenWidth, yPos * screenHeight, 0);

                    if (game.gameMode == ActualGame.GameMode.CarrotHunt)
                    {
                        for (int i = 0; i < player.carrotIdList.Count; ++i)
                        {
                            // Carried carrots sit beside the border marker, each next one 0.005 of
                            // the width further right and with its own z so they do not share a
                            // depth.
                            carriedCarrotIndicators[player.carrotIdList[i]].transform.localPosition = new Vector3((xPos + 0.01f + i * 0.005f) * screenWidth, (yPos - 0.005f) * screenHeight, -0.1f - 0.01f * i);
                            carriedCarrotIndicators[player.carrotIdList[i]].gameObject.active = isGUIShow;
                            carriedCarrotCount++;
                        }
                    }
                }
                else
                {
                    if (player.hudIndicator != null)
                    {
                        player.hudIndicator.active = false;
                    }

                    if (game.gameMode == ActualGame.GameMode.CarrotHunt)
                    {
                        for (int i = 0; i < player.carrotIdList.Count; ++i)
                        {
                            carriedCarrotIndicators[player.carrotIdList[i]].transform.localPosition = new Vector3((normalizedPos.x + 0.04f + i * 0.005f) * screenWidth, (normalizedPos.y + 0.04f) * screenHeight, -0.1f - 0.01f * i);
                            // When the rabbit is on screen its carried carrots float near it, but
                            // for a local player only when two local players share the screen.
                            carriedCarrotIndicators[player.carrotIdList[i]].gameObject.active = (!player.local || game.playerLocalCount == 2) && isGUIShow;

                            carriedCarrotCount++;
                        }
                    }
                }


            }
            else if (player.hudIndicator != null)
            {
                // A player with no rabbit loses its border marker.
                player.hudIndicator.active = false;
            }
        }

        if (game.gameMode == ActualGame.GameMode.CarrotHunt)
        { 
            // Suppression des envois trop vieux.
            while (sendBackCarrotList.Count != 0 && sendBackCarrotList.Peek().time + 0.3f < Time.time)
            {
                // Entries are queued in time order, so the front is always the oldest and pruning
                // stops at the first one still in its 0.3 second flight.
                sendBackCarrotList.Dequeue();
            }

            // Affichage des carottes emportées.
            foreach (SendBackData data in sendBackCarrotList)
            {
                // The Slerp fraction runs from 0 at enqueue to 1 at 0.3 seconds; for an entry 0.15
                // seconds old it is 0.5.
                data.posInRealWorld = Vector3.Slerp(data.position, data.destination, (Time.time - data.time) / 0.3f);
                Vector2 nPos = ConvertToScreenSpace(data.posInRealWorld);
                nPos.x *= screenWidth;
                nPos.y *= screenHeight;
                // Set after the player loop, so for this id the flight position and visibility win
                // for the frame.
                carriedCarrotIndicators[data.id].transform.localPosition = nPos;
                carriedCarrotIndicators[data.id].gameObject.active = isGUIShow;
            }

            // Affichage des carottes hors-camera.
            CarrotHunt rules = (CarrotHunt)game.rules;

            for (int i = 0 ; i < carrotIndicators.Length ; ++i)
	        {
                Carrot carrot = rules.GetCarrot(i);

                // Taken carrots are drawn as carried markers instead, so their border marker is
                // hidden.
                if (carrot != null && !carrot.isTaken)
                {
                    Vector2 normalizedPos = ConvertToScreenSpace(carrot.transform.position);

                    // Same border placement as for rabbits, using the carrot sprite's margins.
                    if (normalizedPos.x < -0.5f || normalizedPos.x > 0.5f || normalizedPos.y < -0.5f || normalizedPos.y > 0.5f)
                    {
                        if (carrotIndicators[i] == null)
                        {
                            CreateCarrotHudIndicator(i);
                        }
                        float xPos;
                        float yPos;
                        if (normalizedPos.x > normalizedPos.y)
                        {
                            if (normalizedPos.x > -normalizedPos.y)
                            {
                                xPos = displayPosXCarrot;
                                yPos = xPos * normalizedPos.y / normalizedPos.x;
                            }
                            else
                            {
                                yPos = -displayPosYCarrot;
                                xPos = yPos * normalizedPos.x / normalizedPos.y;
                            }
                        }
                        else
                        {
                            if (normalizedPos.x > -normalizedPos.y)
                            {
                                yPos = displayPosYCarrot;
                                xPos = yPos * normalizedPos.x / normalizedPos.y;
                            }
                            else
                            {
                                xPos = -displayPosXCarrot;
                                yPos = xPos * normalizedPos.y / normalizedPos.x;
                            }
                        }
                        carrotIndicators[i].active = isGUIShow;
                        carrotIndicators[i].transform.localPosition = new Vector3(xPos * screenWidth, yPos * screenHeight, 0);
                    }
                    else if (carrotIndicators[i] != null)
                    {
                        carrotIndicators[i].active = false;
                    }

                }
                else if (carrotIndicators[i] != null)
                {
                    carrotIndicators[i].active = false;
                }
            }
        }
	}

    protected Vector2 ConvertToScreenSpace(Vector3 position)
    {
        // Visible height at the point's depth is 2 * tan(fov / 2) * distance along z; with a 60
        // degree view and the point 10 units in front, about 11.55. Only the camera position is
        // read, so this matches the view for a camera facing along +z.
        float verSize = halfFovTan * (position.z - gameCamera.position.z) * 2;
        float horSize = verSize * gameCamera.camera.aspect;

        // Dividing the offset by the visible size gives -0.5 to 0.5 at the view edges; in the
        // example above, a point 3 units above the camera gives y of about 0.26.
        return new Vector2((position.x - gameCamera.position.x) / horSize, (position.y - gameCamera.position.y) / verSize);
    }

    protected Vector3 ConvertToGameSpace(Vector2 position)
    {
        // Inverse of ConvertToScreenSpace, always for the z = 0 plane.
        float verSize = halfFovTan * (0 - gameCamera.position.z) * 2;
        float horSize = verSize * gameCamera.camera.aspect;

        return new Vector3(horSize * position.x + gameCamera.position.x, verSize * position.y + gameCamera.position.y, 0);
    }

    protected void CreatePlayerHudIndicator(Player player)
    {
        // The marker is stored on the player, so it is created once and reused until RemovePlayer
        // destroys it.
        player.hudIndicator = (GameObject)Instantiate(rabbitIndicatorPrefab, Vector3.zero, Quaternion.identity);
        player.hudIndicator.GetComponent<PackedSprite>().SetColor(player.UIColor);
    }

    protected void CreateCarrotHudIndicator(int id)
    {
        carrotIndicators[id] = (GameObject)Instantiate(carrotIndicatorPrefab, Vector3.zero, Quaternion.identity);
    }

    public void RemovePlayer(Player player)
    {
        Destroy(player.hudIndicator);
    }

    public void SendBackCarrots(List<int> carrotList)
    {
        foreach (int id in carrotList)
        {
            // Stays at the origin if no spawner has this id.
            Vector2 carrotInitPos = new Vector2();

            // Recherche de la position d'origine de la carotte.
            foreach (CellWorld.CarrotSpawner carrot in game.world.carrotSpawnerList)
            {
                if (carrot.id == id)
                {
                    // Spawner coordinates are cells and the carrot returns to the cell centre; for
                    // cell (3, 2) with cell size 2 that is (7, 5).
                    carrotInitPos = new Vector2((carrot.x + 0.5f) * game.world.cellSize, (carrot.y + 0.5f) * game.world.cellSize);
                    break;
                }
            }

            // The flight starts from where the carried marker sits on the HUD, turned back into a
            // world point at z = 0.
            Vector3 carrotPosInGameWorld = ConvertToGameSpace(new Vector2(carriedCarrotIndicators[id].transform.localPosition.x / screenWidth, carriedCarrotIndicators[id].transform.localPosition.y / screenHeight));

            // The constructor records Time.time, so the flight starts now.
            sendBackCarrotList.Enqueue(new SendBackData(id, carrotPosInGameWorld, carrotInitPos));
        }
    }
}
