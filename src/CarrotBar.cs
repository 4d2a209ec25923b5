/*
 * Shows a score as a row of PackedSprite elements. The first score elements play "On" and the rest
 * play "Off". Start spaces the elements along x, and DisplayCarrotBars shows or hides all of them.
 */
using UnityEngine;
using System.Collections.Generic;
public class CarrotBar : MonoBehaviour {

    public List<PackedSprite> elementList = new List<PackedSprite>();
    public ActualGame game;
    protected Player player;
    protected int lastScore;

	// Use this for initialization
	public void Start () 
    {
        float barx = 0;
        for (int i = 0; i < elementList.Count; i++)
        {
            elementList[i].transform.localPosition = new Vector3(barx, elementList[i].transform.localPosition.y, elementList[i].transform.localPosition.z);
            // The step shrinks as the screen gets taller. At a height of 720 it is 3.1257 - 1.993
            // ≈ 1.133 units.
            barx += Screen.height * -0.002768f + 3.1257f;
        }
	}

    public void DisplayCarrotBars(bool active)
    {
        foreach (PackedSprite ps in elementList)
        {
            ps.gameObject.active = active;
        }
    }

    public void SetScoreCarrotBar(int score)
    {
        // lastScore starts at 0, so a first call with 0 changes nothing and the elements keep
        // their first animation.
        if(lastScore == score)
            return;
        for (int i = 0; i < elementList.Count; i++)
        {
            // Each element is made active just for the PlayAnim call and then gets its earlier
            // flag back, so hidden bars stay hidden.
            bool wasActive = elementList[i].gameObject.active;
            elementList[i].gameObject.active = true;
            if (i + 1 <= score)
                elementList[i].PlayAnim("On");
            else
                elementList[i].PlayAnim("Off");
            elementList[i].gameObject.active = wasActive;
        }
        lastScore = score;
    }
}
