using System;
using UnityEngine;

public class GyroTest : MonoBehaviour {
	private GameObject infoText;

	public GyroTest() {
	}

	// Use this for initialization
	void Start () {
		// Requires a child named "InfoText" with a GUIText.
		infoText = transform.FindChild("InfoText").gameObject;
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 dir = Vector3.zero;

		// we assume that device is held parallel to the ground
		// and Home button is in the right hand

		// remap device acceleration axis to game coordinates:
		//  1) XY plane of the device is mapped onto XZ plane
		//  2) rotated 90 degrees around Y axis
		dir.x = -Input.acceleration.y;
		dir.z = Input.acceleration.x;

		// clamp acceleration vector to unit sphere
		if (dir.sqrMagnitude > 1)
			dir.Normalize();

		// Shows the raw device acceleration and replaces the text every frame.
		infoText.guiText.text = "AC: " + Input.acceleration.ToString() + "\n";
	}
}
