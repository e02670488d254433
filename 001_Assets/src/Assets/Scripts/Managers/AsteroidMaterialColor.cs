using UnityEngine;

public class AsteroidMaterialColor : MonoBehaviour {

    public Color materialColor = Color.white;

	// Use this for initialization
	void Start () {
        this.renderer.material.SetColor("_DrawColor", materialColor);
	}
	
	// Update is called once per frame
	void Update () {

        // Set again every frame so changes to materialColor while running reach the shader.
        this.renderer.material.SetColor("_DrawColor", materialColor);
	}
}
