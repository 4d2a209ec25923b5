/*
 * Shows a short string across a fixed number of child Button slots named Text01, Text02 and
 * onward, one character per slot. Initialize finds the slots and sets the first value. setValue
 * cuts the value to nbSlots and, if an alignment flag is set, pads it with spaces. updateDisplay,
 * which runs on every Update, repositions the slots for 2 or 4 slot layouts and assigns each
 * slot's _r through setChar.
 */
using System;
using UnityEngine;
public class TextDisplayer : MonoBehaviour
{
	private Button[] display;
	public bool alignRight = false;
	public bool alignLeft = false;
	public string currentValue = string.Empty;
	public int nbSlots = 4;
	public void Initialize (StartMenu menu, int initialText)
	{
		Initialize(menu, initialText + string.Empty);
	}
	public void Initialize (StartMenu menu, string initialText)
	{
		display= new Button[nbSlots];
		for(int i = 0; i < nbSlots; i++)
		{
			// Names are zero-padded to two digits, so index 0 finds "Text01" and index 9 finds
			// "Text10".
			display[i] = transform.FindChild("Text" +((i + 1 < 10)?"0":string.Empty)  + (i + 1) ).GetComponent<Button>();
		}
		setValue(initialText);
	}
	public void SetStyle(StartMenu.ButtonStyle style)
	{
		foreach(Button slot in display)
		{
			slot.SetStyle(style);
		}
	}
	/// <summary>
	/// Digits map to their value plus one, so '0' gives 1 and '7' gives 8; space, apostrophe, plus
	/// and minus get fixed values.
	/// </summary>
	public void setChar(char character, Button slot)
	{
		if(character == ' ')
			slot._r = 16;
		else if (character == '\'')
			slot._r = 15;
		else if (character == '+')
			slot._r = 12;
		else if (character == '-')
			slot._r = 11;
		else
			slot._r = character - 48 + 1;
	}
	public void setValue (string val)
	{
		currentValue = val;
		if(currentValue.Length > nbSlots)
			currentValue = currentValue.Substring(0, nbSlots);
		
		if(alignRight)
			while(currentValue.Length < nbSlots)
				currentValue = ' ' + currentValue;
		else if(alignLeft)
			while(currentValue.Length < nbSlots)
				currentValue = currentValue + ' ';
		
		updateDisplay();
	}
	public void setIntValue (int val)
	{
		// Too many digits shows plus signs, which setValue cuts to nbSlots. With 4 slots, 9999
		// displays and 10000 (above 9999.5) shows ++++.
		if(val >= (Mathf.Pow(10, nbSlots)) - 0.5)
		{
			setValue("+++++++++++++++++++++++++++++++++++");
		}
		else
			setValue(val + String.Empty);
		updateDisplay();
	}
	
	// Update is called once per frame
	public void Update ()
	{
		updateDisplay();
	}
	
	public void updateDisplay()
	{
		if(display == null)
			return;
		
		if(nbSlots == 4)
		{
			for(int i = 0; i < 4; i++)
			{
				// Moves each slot by the gap between its local x and i * .75 - .04, less .375 for
				// each character short of 4, scaled by lossyScale.x. A 2-character value subtracts
				// .75.
				display[i].transform.Translate(((i * .75f) - display[i].transform.localPosition.x - .04f - ((currentValue.Length >= 4)?0:(currentValue.Length == 3)?.375f:(currentValue.Length == 2)?.75f:1.125f)) * transform.lossyScale.x, 0, 0);
			}
		}
		else if(nbSlots == 2)
		{
			for(int i = 0; i < 2; i++)
			{
				display[i].transform.Translate(((i * .75f) - display[i].transform.localPosition.x - .04f - ((currentValue.Length == 2)? 0: .375f)) * transform.lossyScale.x, 0, 0);
			}
		}
		
		for(int i = 0; i < nbSlots - currentValue.Length; i++)
		{
			setChar(' ', display[i]);
		}
		
		for(int i = 0; i < Mathf.Min (nbSlots, currentValue.Length); i++)
		{
			// Characters fill the rightmost slots. With 4 slots and "42", '4' goes to slot 2 and
			// '2' lands in slot 3.
			setChar (currentValue.ToCharArray()[i], display[i + nbSlots - currentValue.Length]);
		}
	}
	
	public void SetColor(Color color)
	{
		foreach(Button slot in display)
		{
			slot.renderer.material.SetColor("_Color", color);
		}
	}
}
