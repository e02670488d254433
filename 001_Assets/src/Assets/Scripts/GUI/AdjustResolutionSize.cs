/*
 * At startup, scales each listed object to a reference pixel size expressed as a fraction of the
 * current screen, keeping that size's aspect ratio; objects that carry a GUIText instead get a
 * font size of one twentieth of the screen width.
 */
using System.Collections.Generic;
using UnityEngine;

public class AdjustResolutionSize : MonoBehaviour {
    public List<GameObject> objects = new List<GameObject>();
    public Vector2 originalSize = new Vector2(512.0f, 256.0f);
    public Vector2 screenSize;
    public bool fitWidth = true;

	void Start () {
        Vector2 origSize = originalSize;
        origSize.x /= Screen.width;
        origSize.y /= Screen.height;
        float aspectOriginal = originalSize.x / originalSize.y;
        Vector2 newSize;
        // With fitWidth the x fraction is kept and y follows the aspect: for 512x256 on a
        // 1024-wide screen the scale is (0.5, 0.25), whatever the screen height.
        if (fitWidth)
        {
            newSize = new Vector2(origSize.x, origSize.x / aspectOriginal);
        }
        else
        {
            newSize = new Vector2(origSize.y * aspectOriginal, origSize.y);
        }

        foreach (GameObject o in objects)
        {
            GUIText txt = o.GetComponent<GUIText>();
            if (txt != null)
            {
                txt.fontSize = Screen.width / 20;
            }
            else
            {
                o.transform.localScale = new Vector3(newSize.x, newSize.y, 1.0f);
            }
        }
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
