/*
 * Main menu: Start subscribes to the client's connection-state event and, when offline, connects
 * to the local target. The multiplayer button is enabled only while the client is online. Quick
 * play swaps to the loading menu, whose loaded callback adds Level_01 additively.
 */
using UnityEngine;
using static _Menu;

public class _Menu_Main: MonoBehaviour {
	
	public _Menu_Button multiplayerButton;
	private float reconnectTime = 0f;
	
	
	public GUIText debugVersionText;
	
	void OnQuickPlayLoadingDone(object sender, System.EventArgs e)
	{
		Application.LoadLevelAdditive("Level_01");
	}
	
	public void OnQuickPlay()
	{
		MenuManager.ExitCurrentMenu();
		MenuManager.LoadMenu("Menu_Loading", new System.EventHandler(OnQuickPlayLoadingDone));
	}
	
	void OnNetClientConnectionStateChanged(object sender, System.EventArgs e)
	{
		multiplayerButton.IsEnabled = !DogFight.netClient.IsOffline;
	}
	
	// Use this for initialization
	void Start () {
		DogFight.netClient.ConnectedStateChanged += new System.EventHandler(OnNetClientConnectionStateChanged);
		
		if(DogFight.netClient.IsOffline)
		{
			DogFight.netClient.Connect(NetClient.ConnectionTarget.local);
		}
		multiplayerButton.Enabled = multiplayerButton.IsEnabled = !DogFight.netClient.IsOffline;
		reconnectTime = Time.time;
	}
	
	void OnDestroy () {
		// A new delegate for the same method and target compares equal, so this removes the
		// subscription made in Start.
		DogFight.netClient.ConnectedStateChanged -= new System.EventHandler(OnNetClientConnectionStateChanged);
	}
}
