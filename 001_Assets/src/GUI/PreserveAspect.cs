using UnityEngine;

public class PreserveAspect : MonoBehaviour {
	void Start()
	{
		// Widens or narrows the x scale by texture aspect divided by screen aspect, so the texture
		// keeps its proportions.
		float texProp = (float) guiTexture.texture.width/ (float) guiTexture.texture.height;
		float scrProp = (float) Screen.width / (float) Screen.height;
		
		Vector3 localScale = transform.localScale;
		localScale.x = localScale.x * (texProp / scrProp);
		transform.localScale = localScale;
	}
}
