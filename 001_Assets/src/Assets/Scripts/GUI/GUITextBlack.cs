using UnityEngine;

public class GUITextBlack : MonoBehaviour
{
	// Use this for initialization
	void Start () {
        // Applied only once at start; later colour changes are not undone.
        guiText.material.color = new Color(0.0f, 0.0f, 0.0f, 100.0f);
	}
}
