/*
 * A left/right selector over the values 1 to nbSteps: the arrow buttons step currentIndex, the
 * display shows it offset by shiftInValues, and the callback runs after each change.
 */
using System;
using UnityEngine;

public class RotateButton : MonoBehaviour
{
    private int nbSteps = 0;
    private int currentIndex = 0;
    public Button leftButton;
    public Button rightButton;
    public Button display;
    public bool loopAround = false;
    protected StartMenu.Action myAction = null;
    public int shiftInValues;


    public void Initialize(StartMenu menu, int nbSteps, int defaultPosition, StartMenu.Action action)
    {
        this.nbSteps = nbSteps;
        currentIndex = defaultPosition;
        leftButton.Initialize(menu, new StartMenu.Action(Left));
        rightButton.Initialize(menu, new StartMenu.Action(Right));
        // The display shows the index plus shiftInValues; for example, a default of 1 with a shift
        // of 4 shows 5.
        display._r = defaultPosition + shiftInValues;
        myAction = action;
    }

    public void Initialize(Transform cam, int nbSteps, int defaultPosition, StartMenu.Action action)
    {
        this.nbSteps = nbSteps;
        currentIndex = defaultPosition;
        leftButton.Initialize(cam, new StartMenu.Action(Left));
        rightButton.Initialize(cam, new StartMenu.Action(Right));
        display._r = defaultPosition + shiftInValues;
        myAction = action;
    }

    public void Left()
    {
        // The index is 1-based, so stepping left from 1 only happens with loopAround, which wraps
        // it to nbSteps.
        if ((currentIndex > 1) || loopAround)
        {
            currentIndex--;
            if (currentIndex < 1)
                currentIndex = nbSteps;
            display._r = currentIndex + shiftInValues;
            if (myAction != null)
                myAction();
        }
    }

    public void Right()
    {
        // With loopAround, stepping right from nbSteps wraps to 1; without it nothing changes and
        // the callback does not run.
        if ((currentIndex < nbSteps) || loopAround)
        {
            currentIndex++;
            if (currentIndex > nbSteps)
                currentIndex = 1;
            display._r = currentIndex + shiftInValues;
            if (myAction != null)
                myAction();
        }
    }
    
    public void Enable(bool enable)
    {
        leftButton.Enable(enable);
        rightButton.Enable(enable);
    }

    /// <summary>
    /// Returns the 1-based index without the display shift.
    /// </summary>
    public int getChoice()
    {
        return currentIndex;
    }
}
