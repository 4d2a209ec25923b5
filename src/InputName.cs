/*
 * Mirrors the profile name between a text field and PlayerPrefs: Start shows the saved name, and
 * Update, whenever the field text differs from userName, runs CheckName and saves userName.
 */
using System;
using System.Text;
using UnityEngine;

public class InputName : MonoBehaviour
{
    public UITextField textField;

    protected string userName;

    void Start()
    {
        userName = PlayerPrefs.GetString("USER_PROFILE_NAME");
        textField.Text = userName;
    }

    void Update()
    {
        if (textField.Text != userName)
        {
            userName = textField.Text;
            CheckName();
            PlayerPrefs.SetString("USER_PROFILE_NAME", userName);
        }
    }

    /// <summary>
    /// Builds a copy of userName keeping only letters, digits, space and - ( ) ! ? @ .; unlike the
    /// host-list filter it sets no length limit.
    /// </summary>
    protected void CheckName()
    {
        String newText = String.Empty;
        foreach (char c in userName)
        {
            if (   (c >= 'a' && c <= 'z')
                || (c >= 'A' && c <= 'Z')
                || (c >= '0' && c <= '9')
                || c == '-' || c == ' ' || c == '('
                || c == ')' || c == '!' || c == '?'
                || c == '@' || c == '.' )
                newText = newText + c;
        }
        if(newText != this.name)
        {
            userName = newText;
            textField.Text = newText;
        }
    }
}
