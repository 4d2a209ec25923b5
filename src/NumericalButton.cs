/*
 * A stepper that lets the player pick one value from a fixed array with left and right arrows, and
 * shows it through a TextDisplayer child. Initialize stores the choices, selects the default,
 * wires whichever arrow kind is assigned to reduceValue and increaseValue, and finds the
 * displayer. Every change moves an index, fires the callback and starts a short count animation.
 * Update plays that animation each frame, stepping the shown number from the old value to the new
 * one, and refreshes the arrow states. An arrow is greyed out at either end of the array, and both
 * are greyed out while the control is disabled.
 */
using UnityEngine;
using System;

public class NumericalButton : MonoBehaviour
{

    public Button leftButton;
    public Button rightButton;

    public ButtonSprite leftButtonSprite;
    public ButtonSprite rightButtonSprite;

    /// <summary>
    /// Choices in display order; stepping moves one index at a time.
    /// </summary>
    int[] values;

    float changeDuration = 0.3f;
    /// <summary>
    /// Suffix appended after the number whenever it is shown.
    /// </summary>
    string substring = string.Empty;

    /// <summary>
    /// Runs after the index changes but before the arrows refresh, so getValue already returns the
    /// new choice inside it.
    /// </summary>
    StartMenu.Action OnValueChange;

    int currentIndex;

    TextDisplayer displayer;

    float changeRemainingTime;
    /// <summary>
    /// The number currently on screen; during an animation it lags behind values[currentIndex].
    /// </summary>
    int currentValue;
    /// <summary>
    /// Starting point of the running animation.
    /// </summary>
    int previousValue;

    public int nbSlots;

    protected bool isEnabled = true;

    public void Initialize(StartMenu menu, int[] values, int defaultValue, string substring, StartMenu.Action OnValueChange)
    {
        this.OnValueChange = OnValueChange;
        this.values = values;

        // If defaultValue is not in the array, the first choice is selected.
        currentIndex = 0;

        for (int i = 0; i < values.Length; i++)
        {
            if (values[i] == defaultValue)
            {
                currentIndex = i;
                break;
            }
        }

        currentValue = values[currentIndex];
        previousValue = currentValue;

        this.substring = substring;


        if (leftButton)
        {
            leftButton.Initialize(menu, new StartMenu.Action(this.reduceValue));
        }
        if (rightButton)
        {
            rightButton.Initialize(menu, new StartMenu.Action(this.increaseValue));
        }

        if (leftButtonSprite)
        {
            leftButtonSprite.Initialize(menu, new StartMenu.Action(this.reduceValue));
        }
        if (rightButtonSprite)
        {
            rightButtonSprite.Initialize(menu, new StartMenu.Action(this.increaseValue));
        }

        // The child name comes from nbSlots, e.g. 4 gives "TextDisplayer4", so nbSlots must be set
        // before Initialize.
        this.displayer = transform.FindChild("TextDisplayer" + nbSlots).GetComponent<TextDisplayer>();
        this.displayer.Initialize(menu, currentValue + substring);

        updateDisplay();
        UpdateButtonsState();

    }

    public void updateDisplay()
    {
        this.displayer.updateDisplay();
    }

    public void Enable(bool enable)
    {
        this.isEnabled = enable;
        UpdateButtonsState();
    }

    public void SetStyle(StartMenu.ButtonStyle style)
    {
        if (leftButton)
        {
            leftButton.SetStyle(style);
        }
        if (rightButton)
        {
            rightButton.SetStyle(style);
        }

        if (leftButtonSprite)
        {
            leftButtonSprite.SetStyle(style);
        }
        if (rightButtonSprite)
        {
            rightButtonSprite.SetStyle(style);
        }

        displayer.SetStyle(style);
    }

    public void EnableAndSetStyle(bool enable)
    {
        Enable(enable);
        // Enabling uses the normal Inactive look. Update calls UpdateButtonsState every frame,
        // which sets the arrow styles again, so only the displayer keeps the style set here.
        SetStyle(enable ? StartMenu.ButtonStyle.Inactive : StartMenu.ButtonStyle.Disabled);
    }

    public void reduceValue()
    {
        // At the lowest choice nothing happens and the callback is not fired.
        if (currentIndex > 0)
        {
            currentIndex--;
            changeRemainingTime = changeDuration;
            // The animation restarts from the number on screen, so a press in the middle of a
            // count carries on from the part-way value.
            previousValue = currentValue;
            OnValueChange();
            UpdateButtonsState();
        }
    }

    public void increaseValue()
    {
        if (currentIndex < values.Length - 1)
        {
            currentIndex++;

            changeRemainingTime = changeDuration;
            previousValue = currentValue;
            OnValueChange();
            UpdateButtonsState();
        }
    }

    /// <summary>
    /// A value missing from the array changes nothing. A value equal to the current one still fires
    /// the callback and restarts the animation.
    /// </summary>
    public void SetValue(int val)
    {
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i] == val)
            {
                currentIndex = i;
                changeRemainingTime = changeDuration;
                previousValue = currentValue;
                OnValueChange();
                UpdateButtonsState();
                break;
            }
        }
    }

    public void UpdateButtonsState()
    {

        // The Button pair wins; the sprite pair is used only when one of the Buttons is missing,
        // and only if both sprites are assigned.
        if (rightButton && leftButton)
        {
            if (currentIndex == values.Length - 1 || !isEnabled)
            {
                rightButton.SetStyle(StartMenu.ButtonStyle.Disabled);
                rightButton.Enable(false);

            }
            else
            {
                rightButton.SetStyle(StartMenu.ButtonStyle.Inactive);
                rightButton.Enable(true);
            }

            if (currentIndex == 0 || !isEnabled)
            {
                leftButton.SetStyle(StartMenu.ButtonStyle.Disabled);
                leftButton.Enable(false);
            }
            else
            {
                leftButton.SetStyle(StartMenu.ButtonStyle.Inactive);
                leftButton.Enable(true);
            }
        }
        else if (rightButtonSprite && leftButtonSprite)
        {
            if (currentIndex == values.Length - 1 || !isEnabled)
            {
                rightButtonSprite.SetStyle(StartMenu.ButtonStyle.Disabled);
                rightButtonSprite.Enable(false);
            }
            else
            {
                rightButtonSprite.SetStyle(StartMenu.ButtonStyle.Inactive);
                rightButtonSprite.Enable(true);
            }

            if (currentIndex == 0 || !isEnabled)
            {
                leftButtonSprite.SetStyle(StartMenu.ButtonStyle.Disabled);
                leftButtonSprite.Enable(false);
            }
            else
            {
                leftButtonSprite.SetStyle(StartMenu.ButtonStyle.Inactive);
                leftButtonSprite.Enable(true);
            }
        }

    }

    /// <summary>
    /// Returns the target choice at once, not the animated number.
    /// </summary>
    public int getValue()
    {
        return this.values[currentIndex];
    }



    void Update()
    {
        updateDisplay();
        UpdateButtonsState();

        if (changeRemainingTime > 0)
        {
            float deltaTime = Mathf.Min(Time.deltaTime, changeRemainingTime);
            changeRemainingTime -= deltaTime;
            // Linear step by the fraction of time elapsed. From 10 to 20, after 0.15 s of 0.3 s:
            // 10 + 10 × 0.5 = 15.
            float value = previousValue + (values[currentIndex] - previousValue) * (changeDuration - changeRemainingTime) / changeDuration;
            // Rising counts round up and falling counts truncate, so both move toward the target:
            // 10→20 at 0.1 s shows 14, and 20→10 shows 16. On the last frame the remaining time is
            // clamped to zero, so the fraction is exactly 1.
            currentValue = (int)((previousValue <= values[currentIndex]) ? Mathf.Ceil(value) : value);
            this.displayer.setValue(currentValue + substring);
            updateDisplay();
        }
    }

}
