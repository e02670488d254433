/*
 * Lists the server's games so one can be joined. Start subscribes to the client's DataLoaded event
 * and requests the "games" data. When that data arrives, the name and ID lists are rebuilt side by
 * side, the first game is selected and the buttons are re-enabled. OnGUI draws the names as a
 * one-column selection grid and, when the selection changes, requests that game's players. Join
 * opens the loading menu and joins the selected ID once that menu reports it has loaded.
 */
using UnityEngine;
using static _Menu;
using Pixel.Server.Clients.DogFight.Data;
using System.Collections.Generic;

public class _Menu_Multiplayer: MonoBehaviour {
	public GameObject GamesListObject;
	
	public _Menu_Button GameListRefreshButton;
	
	public _Menu_Button GameListJoinButton;
	public _Menu_Button GameListCreateButton;
	
	public Rect GameListRect = new Rect(0.5f, 0.5f, 0.7f, 0.7f);
	
	public float GameListItemHeight = 0.2f;
	private Rect gameListDrawRect = new Rect();
	internal bool gameListVisible = true;
	
	public void CreateClick()
	{
	}
	
	/// <summary>
	/// Parallel to GameNames: entry i of each list describes the same game, and selectedGameIndex
	/// indexes both, with -1 meaning none.
	/// </summary>
	List<int> GameIDs = new List<int>();
	private List<string> GameNames = new List<string>();
	private int selectedGameIndex = -1;
	
	public GUIStyle GameListStyle = new GUIStyle();
	
	
	void SelectedGameChanged()
	{
		if(selectedGameIndex >= 0 && selectedGameIndex < GameIDs.Count)
		{
			DogFight.netClient.GetGamePlayers(GameIDs[selectedGameIndex]);
		}
	}
	
	void LoadingMenuLoaded(object sender, System.EventArgs e)
	{
		DogFight.netClient.JoinGame(GameIDs[selectedGameIndex]);
	}
	
	public void JoinClick()
	{
		MenuManager.ExitCurrentMenu();
		MenuManager.LoadMenu("Menu_Loading", new System.EventHandler(LoadingMenuLoaded));
	}
	
	public void RefreshClick()
	{
		DogFight.netClient.GetData("games");
		GameNames.Clear();
		UpdateRects();
		selectedGameIndex = -1;
		// The buttons stay disabled until netClient_DataLoaded receives the "games" reply and
		// turns them back on.
		GameListRefreshButton.IsEnabled = false;
		
		GameListJoinButton.IsEnabled = false;
	}
	
	/// <summary>
	/// Converts the fraction-of-screen GameListRect (centre x and y, width and height) to pixels,
	/// with the height set by the item count. Example: on an 800x600 screen with the default rect
	/// and item height, the width is 560, the box height 420, the origin (120, 90) and each item 84
	/// px, so 3 games give a 252 px tall rect; an empty list gives zero height.
	/// </summary>
	void UpdateRects()
	{
		float dW = Screen.width * GameListRect.width;
		float dH = Screen.height * GameListRect.height;
		
		float xStart = Screen.width * GameListRect.x - dW * .5f;
		float yStart = Screen.height * GameListRect.y - dH * .5f;
		
		float itemHeight = GameListItemHeight * dH;
		
		dH = itemHeight * GameNames.Count;
		
		gameListDrawRect = new Rect(xStart, yStart, dW, dH);
		
	}

	void OnHostNotFound(object sender, System.EventArgs e)
	{
		MenuManager.GoBack();
	}
	
	void netClient_DataLoaded (string dataName)
	{
		if(dataName == "games")
		{
			
			GameNames.Clear();
			GameIDs.Clear();
			
			foreach(Game g in DogFight.netClient.servGames)
			{
				GameNames.Add(g.Name);
				GameIDs.Add(g.ID);
			}
			
			if(GameNames.Count > 0)
			{
				selectedGameIndex = 0;
				GameListJoinButton.IsEnabled = true;
			}
			else
			{
				selectedGameIndex = -1;
				GameListJoinButton.IsEnabled = false;
			}
			
			GameListRefreshButton.IsEnabled = true;
			GameListCreateButton.IsEnabled = true;
			
			UpdateRects();
		}
		
		else if(dataName == "game_players")
		{
		}
	}
	
	void OnGUI()
	{
		if(gameListVisible)
		{
			int res = GUI.SelectionGrid(gameListDrawRect, selectedGameIndex, GameNames.ToArray(), 1, GameListStyle);
			if(res != selectedGameIndex)
			{
				selectedGameIndex = res;
				GameListJoinButton.IsEnabled = selectedGameIndex >= 0;
				SelectedGameChanged();
			}
		}
		
	}
	
	// Use this for initialization
	void Start () {
		if(DogFight.netClient != null)
		{
			DogFight.netClient.DataLoaded += new NetClient.NetClientDataLoaded(netClient_DataLoaded);
			
			DogFight.netClient.GetData("games");
			
			if(DogFight.netClient.IsOffline)
			{
				GameListRefreshButton.IsEnabled = false;
			}
		}
		else
		{
			GameNames.Add("Bla");
			GameNames.Add("Bla 2");
		}
		
		UpdateRects();
	}
	
	void OnDestroy () {
		if(DogFight.netClient != null)
		{
			DogFight.netClient.DataLoaded -= new NetClient.NetClientDataLoaded(netClient_DataLoaded);
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(DogFight.IsWindows)
		{
			UpdateRects();
		}
	}
}
