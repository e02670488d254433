/*
 * On start, writes the stored X, Y and Z acceleration centre values to the InfoText GUI text. On
 * the Menu or M key it removes itself and additively loads the MainMenu scene.
 */
using UnityEngine;
using Pixel.Server.Clients;
using Pixel.Server.Clients.DogFight.Data.Requests;

public class SaveTest : MonoBehaviour
{
	void Start()
	{
		GUIText infoText = GameObject.Find("InfoText").guiText;
		infoText.text = string.Empty;

		infoText.text += "AccCX: " + DogFight.Data.AccelerationXCenter.ToString("n3") + "\n";
		infoText.text += "AccCY: " + DogFight.Data.AccelerationYCenter.ToString("n3") + "\n";
		infoText.text += "AccCZ: " + DogFight.Data.AccelerationZCenter.ToString("n3") + "\n";

	}
	
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Menu) || Input.GetKeyDown(KeyCode.M))
		{
			// Removes only this component, not its GameObject, so the scene load on the next line
			// still runs.
			Destroy(this);
			Application.LoadLevelAdditive("MainMenu");
		}
	}
}
