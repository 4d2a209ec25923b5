/*
 * Defines a rectangle in screen fractions, from (posx, posy) with size (sizex, sizey), and reports
 * touches, mouse button 0 or a key inside it. Positions come back relative to the rectangle, 0 to
 * 1 across it. IsTouched reports presence, GetTouchCount counts touches, and the two position
 * methods return a single point.
 */
using UnityEngine;

public class InputRegion : MonoBehaviour
{
	public float posx = 0;
	public float posy = 0;
	public float sizex = 1;
	public float sizey = 1;
	public KeyCode key = KeyCode.Hash;
	
	/// <summary>
	/// Converts pixels to screen fractions and tests with strict bounds, so edges count as outside;
	/// with posx 0.5 and sizex 0.5 on an 800-pixel screen, x = 600 (0.75) is inside.
	/// </summary>
	bool IsIn(Vector2 p)
	{
		float x = p.x/Screen.width;
		float y = p.y/Screen.height;
		
		return (x > posx  &&  x < posx+sizex  &&  y > posy  &&  y < posy+sizey );
	}
	
	/// <summary>
	/// Mobile checks active touches only, other platforms mouse button 0; the key counts on every
	/// platform.
	/// </summary>
	public virtual bool IsTouched()
	{
		if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            foreach (Touch t in Input.touches)
            {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
                if (IsIn(t.position))
                    return true;
            }
        }
		else if(Input.GetMouseButton(0) && IsIn(Input.mousePosition))
            return true;

		if(Input.GetKey(key)) return true;
		return false;
	}

	/// <summary>
	/// _center and the result are relative to the region: 0-1 across it, with 0.5 at the middle.
	/// </summary>
	public Vector2 GetClosestTouchPosition(Vector2 _center)
	{
		// _center is converted to pixels to measure touch distances. Ended touches count here, and
		// the mouse fallback runs only when no touch is inside and does not check IsIn, so it can
		// return values outside 0 to 1.
		Vector2 center = new Vector2((_center.x*sizex+posx)*Screen.width, (_center.y*sizey+posy)*Screen.height);
		bool found = false;
        Touch closestTouch = default(Touch);
		float closestDist = 1000000;
		foreach (Touch t in Input.touches)
		{
			if (IsIn(t.position))
			{
				found = true;
				float d =  Mathf.Sqrt(Mathf.Pow(t.position.x - center.x, 2) + Mathf.Pow(t.position.y - center.y, 2));
				if(d < closestDist)
				{
					closestDist = d;
					closestTouch = t;
				}
			}
		}
		if (!found && Input.GetMouseButton(0))
		{
			found = true;
			return new Vector2((Input.mousePosition.x/Screen.width-posx)/sizex, (Input.mousePosition.y/Screen.height-posy)/sizey);
		}
		
		// With no touch inside and no mouse button, _center is returned unchanged.
		if(!found)
			return _center;
		
		float x = closestTouch.position.x/Screen.width;
		float y = closestTouch.position.y/Screen.height;
			
		return new Vector2((x-posx)/sizex, (y-posy)/sizey);
	}

	/// <summary>
	/// Returns the first touch inside the region, not the closest, or the mouse only when there are
	/// no touches; (0, 0) otherwise.
	/// </summary>
	public Vector2 GetTouchPosition()
	{
        if (Input.touches.Length != 0)
        {
            foreach (Touch t in Input.touches)
            {
                if (IsIn(t.position))
                {
                    float x = t.position.x / Screen.width;
                    float y = t.position.y / Screen.height;

                    return new Vector2((x - posx) / sizex, (y - posy) / sizey);
                }
            }
        }
        else if (Input.GetMouseButton(0) && IsIn(Input.mousePosition))
        {
            float x = Input.mousePosition.x / Screen.width;
            float y = Input.mousePosition.y / Screen.height;

            return new Vector2((x - posx) / sizex, (y - posy) / sizey);
        }
        return new Vector2(0, 0);
    }
	
	/// <summary>
	/// Counts active touches inside the region; the mouse and key are ignored.
	/// </summary>
	public int GetTouchCount()
	{
		int count = 0;
		foreach (Touch t in Input.touches)
		{
			if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
			if (IsIn(t.position))
			{
				count++;
			}
		}
		return count;
	}
}
