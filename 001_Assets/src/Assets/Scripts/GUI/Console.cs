/*
 * Shows an in-game text console whose visibility follows the public Visible flag, which
 * UpdateVisible polls at Start and every frame. Typed input comes from an immediate-mode text
 * area. When the text ends in a newline, that line goes to ExecuteCommand, which handles "clear"
 * itself and passes anything else to DogFight.Current.ExecuteCommand, logging any non-null result.
 * Log appends to the main text and copies the whole text into an optional shadow text.
 */
using System;
using UnityEngine;

public class Console : MonoBehaviour {
    public bool Visible;
    /// <summary>
    /// Last applied visibility; objects are only toggled when Visible differs from it, and since it
    /// starts false a console with Visible false is left as placed.
    /// </summary>
    private bool isVisible;

    public GameObject BackgroundObject;
    public GUIText ConsoleText;
    public GUIText ConsoleTextShadow;
    private string consoleInput = string.Empty;
    public GUIStyle consoleInputStyle = new GUIStyle();

    public void Log(string msg) {
        if (ConsoleText != null)
        {
            ConsoleText.text += "\n" + msg;
            if (ConsoleTextShadow != null)
            {
                ConsoleTextShadow.text = ConsoleText.text;
            }
        }
    }

    private void UpdateVisible() {
        if (this.Visible != isVisible)
        {
            isVisible = this.Visible;
            if (isVisible)
            {
                BackgroundObject.active = true;
                ConsoleText.active = true;
                if (ConsoleTextShadow != null) ConsoleTextShadow.active = true;
            }
            else
            {
                BackgroundObject.active = false;
                ConsoleText.active = false;
                if (ConsoleTextShadow != null) ConsoleTextShadow.gameObject.active = false;
            }
        }
    }

    public void ExecuteCommand(string command) {
        // The match is case-insensitive through ToLower, so "CLEAR" also empties both texts.
        if (command.ToLower() == "clear")
        {
            ConsoleText.text = string.Empty;
            if (ConsoleTextShadow != null) ConsoleTextShadow.text = string.Empty;
        }
        else
        {
            object result = DogFight.Current.ExecuteCommand(command);
            if (result != null)
            {
                Log(result.ToString());
            }
        }
    }

    void OnGUI() {
        // The input box exists only while shown, 20 pixels tall, with 2-pixel side margins,
        // sitting just above the vertical middle of the screen.
        if (isVisible)
        {
            consoleInput = GUI.TextArea(new Rect(2.0f, Screen.height * 0.5f - 22.0f, Screen.width - 4.0f, 20.0f), consoleInput, consoleInputStyle);
            if (consoleInput.Length > 0)
            {
                char lastChar = consoleInput[consoleInput.Length - 1];
                // Character 10 is a line feed; Enter in the text area ends the text with it, and
                // it is stripped before the command runs.
                if (lastChar == 10)
                {
                    ExecuteCommand(consoleInput.Substring(0, consoleInput.Length - 1));
                    consoleInput = string.Empty;                    
                }
            }
        }
    }
  	void Start () {
        UpdateVisible();
	}
	// Update is called once per frame
	void Update () {
        UpdateVisible();
	}
}
