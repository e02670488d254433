using UnityEngine;

public class GUITextureFitScreen : MonoBehaviour
{

    private Rect initRect;


	// Use this for initialization
	void Start () {
        // Rect is a struct, so this copy stays the same when the inset later changes.
        initRect = guiTexture.pixelInset;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
