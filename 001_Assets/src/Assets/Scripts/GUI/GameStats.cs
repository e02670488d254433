/*
 * An end-of-round statistics panel. Init parses a game-stats XML string into a flat list of cells:
 * two header cells, two blank cells, then a name and kill count for each player. OnGUI draws that
 * list as a two-column grid while Visible, and Visible also shows or hides the list object and
 * both buttons. OK re-enables and resumes the current level with a reset ship and hides the panel.
 * Leave leaves the network game, releases and destroys the level, loads the main menu and destroys
 * the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class GameStats : MonoBehaviour
{
    public GUIButton OKButton;
    public GUIButton LeaveButton;
    public GameObject ListObject;

    private bool pVisible = false;

    public GameObject BackObject;
    public Rect contRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
    private Rect contDrawRect = new Rect();

    public GUIStyle statsStyle = new GUIStyle();
    private List<string> playerStats = new List<string>();

    private void UpdateDrawRects()
    {
        // The aspect comes from the back object's scale; the rectangle is recomputed every frame
        // on Windows.
        contDrawRect = LevelGUI.GetDrawRect(contRect, new Vector2(BackObject.transform.localScale.x, BackObject.transform.localScale.y), true, true, LevelGUI.GUIAlign.MiddleCenter);
    }

	void Start () {
        OKButton.Clicked += OKButton_Clicked;
        LeaveButton.Clicked += LeaveButton_Clicked;
        UpdateDrawRects();
	}

    public bool Visible
    {
        get
        {
            return pVisible;
        }
        set
        {
            pVisible = value;

            ListObject.gameObject.SetActiveRecursively(value);
            OKButton.gameObject.SetActiveRecursively(value);
            OKButton.Visible = value;

            LeaveButton.gameObject.SetActiveRecursively(value);
            LeaveButton.Visible = value;
        }
    }

    private void LeaveButton_Clicked(object sender, EventArgs e)
    {
        DogFight.netClient.LeaveGame();
        Level.CurrentLevel.Release();
        UnityEngine.Object.DestroyObject(Level.CurrentLevel.gameObject);
        _Menu.MenuManager.LoadMenu("Menu_Main");
        UnityEngine.Object.DestroyObject(this.gameObject);
    }

    private void OKButton_Clicked(object sender, EventArgs e)
    {
        Level.CurrentLevel.Enabled = true;
        Level.CurrentLevel.playerController.Visible = true;
        Level.CurrentLevel.ResetShip();
        Level.CurrentLevel.Resume();
        this.Visible = false;
    }

	// Update is called once per frame
    void Update()
    {
        if (DogFight.IsWindows) UpdateDrawRects();
    }

    void OnGUI()
    {
        if (!pVisible) return;
        // Selected index -1 highlights no cell, and the returned selection is discarded, so the
        // grid only displays.
        GUI.SelectionGrid(contDrawRect, -1, playerStats.ToArray(), 2, statsStyle);
    }

    public void Init(string gsXML)
    {
        playerStats.Clear();

        XmlDocument doc = new XmlDocument();
        // A null XmlResolver keeps LoadXml from resolving external resources.
        doc.XmlResolver = null;
        doc.LoadXml(gsXML);
        XmlNode xn = doc.FirstChild;
        // Each of these child elements must exist; a missing one gives a null element and an
        // exception on InnerText, and m_id must also be numeric.
        string name = xn["name"].InnerText;
        string level = xn["level"].InnerText;
        string type = xn["type"].InnerText;
        string st = xn["st"].InnerText;
        int mapID = Convert.ToInt32(xn["m_id"].InnerText);
        playerStats.Add("Name");
        playerStats.Add("Score");
        // The blank pair forms an empty second row under the Name/Score header in the two-column
        // grid.
        playerStats.Add(string.Empty);
        playerStats.Add(string.Empty);
        XmlNode nPlayers = xn["players"];
        foreach (XmlNode nplayer in nPlayers.ChildNodes)
        {
            // Every player element needs id, name and numeric kills attributes; a missing or bad
            // one throws after Clear, leaving the list partly filled.
            int pId = Convert.ToInt32(nplayer.Attributes["id"].Value);
            string pName = nplayer.Attributes["name"].Value;
            int pScore = Convert.ToInt32(nplayer.Attributes["kills"].Value);   
            playerStats.Add(pName);
            playerStats.Add(pScore.ToString());
        }
    }
}
