using UnityEngine;

public class Shield : MonoBehaviour
{

    SkinnedMeshRenderer shieldSkinRenderer;
    Material skinMaterial;



	// Use this for initialization
	void Start ()
    {
        shieldSkinRenderer = GetComponent<SkinnedMeshRenderer>();
        // Renderer.material gives this renderer its own material instance, so the offset affects
        // only this shield.
        skinMaterial = shieldSkinRenderer.material;
        // Shifts the main texture by half its size on both axes.
        skinMaterial.SetTextureOffset("_MainTex", new Vector2(0.5f, 0.5f));
	}

    // Update is called once per frame
    void Update()
    {
		
	}
}
