using UnityEngine;

public class AlignToCamera : MonoBehaviour {
	
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		Camera currentCamera = Camera.mainCamera;
		
		if(currentCamera != null)
		{
			// The forward axis points along the camera's back direction and up follows the camera,
			// so the object faces the camera.
			transform.LookAt(transform.position + (currentCamera.transform.rotation * Vector3.back),
				currentCamera.transform.rotation * Vector3.up);
		}
	}
}
