using System.Threading;
using UnityEngine;

// Does Unity's part for the game's first scene and no more: creates its objects in code, calls Start once on
// each script, then Update and OnGUI each frame while advancing Time. Argument: the number of frames (default 100).
class Program
{
	static void Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 100;
		DogFight.EnableLog = true;

		GameObject init = new GameObject("DogFight_Init");
		init.AddComponent<DogFight>();
		NetClient netClient = init.AddComponent<NetClient>();
		init.AddComponent<AudioSource>();
		init.AddComponent<MusicPlayer>().Songs = new AudioClip[] { new AudioClip(), new AudioClip() };

		GameObject menuObj = new GameObject("_Menu");
		GameObject cameraObj = new GameObject("MenuCamera");
		cameraObj.transform.parent = menuObj.transform;
		menuObj.AddComponent<_Menu>().MenuCamera = cameraObj.AddComponent<Camera>();

		// Menu_Main, which _Menu.LoadMenu asks for as a scene: the main menu with its multiplayer button
		GameObject mainObj = new GameObject("Menu_Main");
		GameObject buttonObj = new GameObject("Multiplayer");
		buttonObj.transform.parent = mainObj.transform;
		GameObject buttonTexture = new GameObject("_Button_Texture");
		buttonTexture.transform.parent = buttonObj.transform;
		buttonTexture.AddComponent<GUITexture>();
		_Menu_Button multiplayerButton = buttonObj.AddComponent<_Menu_Button>();
		multiplayerButton.ButtonAction = _Menu_Button.MenuButtonAction.LoadMenu;
		multiplayerButton.MenuButtonActionParameter = "Menu_Multiplayer";
		mainObj.AddComponent<_Menu_Main>().multiplayerButton = multiplayerButton;

		GameObject[] scene = { init, menuObj, cameraObj, buttonObj, mainObj };
		foreach (GameObject go in scene)
		{
			go.SendMessage("Start");
		}

		Time.deltaTime = 0.02f;
		for (int i = 0; i < frames; i++)
		{
			Time.time += Time.deltaTime;
			foreach (GameObject go in scene)
			{
				go.SendMessage("Update");
				go.SendMessage("OnGUI");
			}
			Thread.Sleep(20);
		}

		if (netClient.IsOffline)
		{
			System.Console.WriteLine("Main menu: offline, no server on localhost:" + netClient.port + " (multiplayer button enabled: " + multiplayerButton.IsEnabled + ")");
		}
		else
		{
			System.Console.WriteLine("Main menu: connected to the server on localhost:" + netClient.port + ", player id " + DogFight.Current.CurrentPlayerID + " (multiplayer button enabled: " + multiplayerButton.IsEnabled + ")");
		}
		init.SendMessage("OnDestroy");
	}
}
