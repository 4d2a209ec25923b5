/*
 * Draws a short string on a row of sprite slots, one character per child, each slot playing the
 * animation named for its glyph. setValue cuts or pads the string to the slot count and redraws.
 * updateDisplay, which Update also calls every frame, first shifts the slots to centre shorter
 * strings in 2- and 4-slot layouts. It then writes the characters into the rightmost slots and
 * blanks the rest. Only space, apostrophe, + - / : and the digits have glyphs; any other character
 * shows blank.
 */
using System.Linq;
using UnityEngine;

public class PixelTextDisplayer : MonoBehaviour
{
    PackedSprite[] display;
    public int nbSlots = 4;
    public bool alignRight;
    public bool alignLeft;

    public string currentValue = string.Empty;

    public void Initialize(StartMenu menu, int initialText)
    {
        this.Initialize(menu, initialText + string.Empty);
    }
    public void Initialize(StartMenu menu, string initialText)
    {
        display = new PackedSprite[nbSlots];
        for (int i = 0; i < nbSlots; i++)
        {
            // Child names use two digits: index 0 looks for "Text01" and index 9 for "Text10".
            display[i] = transform.FindChild("Text" + ((i + 1 < 10) ? "0" : string.Empty) + (i + 1)).GetComponent<PackedSprite>();
        }


        this.setValue(initialText);
    }

    public void setChar(char character, PackedSprite slot)
    {
        if (character == ' ')
        {
            slot.PlayAnim("space");
        }
        else if (character == '\'')
        {
            slot.PlayAnim("apostrophe");
        }
        else if (character == '+')
        {
            slot.PlayAnim("plus");
        }
        else if (character == '-')
        {
            slot.PlayAnim("minus");
        }
        else if (character == '/')
        {
            slot.PlayAnim("slash");
        }
        else if (character == ':')
        {
            slot.PlayAnim("colon");
        }
        else if (character == '0')
        {
            slot.PlayAnim("zero");
        }
        else if (character == '1')
        {
            slot.PlayAnim("one");
        }
        else if (character == '2')
        {
            slot.PlayAnim("two");
        }
        else if (character == '3')
        {
            slot.PlayAnim("three");
        }
        else if (character == '4')
        {
            slot.PlayAnim("four");
        }
        else if (character == '5')
        {
            slot.PlayAnim("five");
        }
        else if (character == '6')
        {
            slot.PlayAnim("six");
        }
        else if (character == '7')
        {
            slot.PlayAnim("seven");
        }
        else if (character == '8')
        {
            slot.PlayAnim("eight");
        }
        else if (character == '9')
        {
            slot.PlayAnim("nine");
        }
        else
        {
            slot.PlayAnim("space");
        }
    }

    public void setValue(string val)
    {
        
        currentValue = val;
        // Longer strings keep their first nbSlots characters, e.g. "12345" on 4 slots becomes
        // "1234".
        if (currentValue.Length > nbSlots)
        {
            currentValue = currentValue.Substring(0, nbSlots);
        }

        // alignRight pads on the left and wins if both flags are set. With neither flag the string
        // keeps its length, and updateDisplay's centring offset applies.
        if (alignRight)
        {
            while (currentValue.Length < nbSlots)
            {
                currentValue = " " + currentValue;
            }
        }
        else if (alignLeft)
        {
            while (currentValue.Length < nbSlots)
            {
                currentValue = currentValue + " ";
            }
        }

        updateDisplay();
    }

    public void setIntValue(int val)
    {
        // A number that does not fit in nbSlots digits shows as a row of '+'. With 4 slots, 10000
        // is at least 9999.5, so the display reads "++++".
        if (val >= Mathf.Pow(10, nbSlots) - .5f)
        {
            this.setValue("+++++++++++++++++++++++++++++++++++");
        }
        else
        {
            setValue(val + string.Empty);
        }
        updateDisplay();
    }

    public void Update()
    {
        updateDisplay();
    }


    public void updateDisplay()
    {
        if (display == null)
        {
            return;
        }
        if (nbSlots == 4)
        {
            for (int i = 0; i < 4; ++i)
            {
                // Each slot aims for x = i·2 − 0.04 minus 0.375 for every missing character: 0 for
                // a length of 4, 0.375 for 3, 0.75 for 2, and 1.125 otherwise. The step is taken
                // from the slot's current x, so each call moves it toward that target rather than
                // adding to earlier moves.
                display[i].transform.Translate((i * 2 - display[i].transform.localPosition.x - 0.04f - (currentValue.Length >= 4 ? 0 : (currentValue.Length == 3 ? .375f : (currentValue.Length == 2 ? .75f : 1.125f)))) * transform.lossyScale.x, 0, 0);
            }
        }
        else if (nbSlots == 2)
        {
            for (int i = 0; i < 2; ++i)
            {
                display[i].transform.Translate((i * 2 - display[i].transform.localPosition.x - 0.04f - (currentValue.Length == 2 ? 0 : .375f)) * transform.lossyScale.x, 0, 0);
            }
        }
        

        // A shorter string fills the rightmost slots. "42" on 4 slots leaves slots 0 and 1 blank
        // and puts '4' in slot 2 and '2' in slot 3.
        for (int i = 0; i < nbSlots - currentValue.Length; ++i)
        {
            setChar(' ', display[i]);
        }

        for (int i = 0; i < Mathf.Min(nbSlots, currentValue.Length); ++i)
        {
            setChar(currentValue.ToCharArray()[i], display[i + nbSlots - currentValue.Length]);
        }
    }

    /// <summary>
    /// display is filled by Initialize, so colours can only be set after it.
    /// </summary>
    public void SetColor(Color color)
    {
        foreach(PackedSprite ps in display)
        {
            ps.SetColor(color);
        }
    }
} 
