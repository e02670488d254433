using UnityEngine;

public class GUITextColor : MonoBehaviour
{
    public Color foreColor = Color.white;

	// Use this for initialization
	void Start () {
        guiText.material.color = foreColor;
	}

    // Update is called once per frame
    void Update()
    {
        // Puts foreColor back on any frame where the colour has drifted from it.
        if (guiText.material.color != foreColor)
        {
            guiText.material.color = foreColor;
        }
    }
}
