using UnityEngine;

public class ExplosionPreload : MonoBehaviour
{

	// Use this for initialization
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// The shown class itself never reads this tiling value.
    /// </summary>
    public Vector2 textureTiling = new Vector2(1, 1);
}
