/*
 * Shows an enemy dog's health as a floating bar and a color tint. Each frame while the linked
 * DogController is enabled, Update copies its Health into HealthProp, which recolors
 * colorControlObj through the _HealthColor shader property. It also rescales the bar and keeps it
 * above the enemy.
 */
using UnityEngine;

public class EnemyHealth : MonoBehaviour {
	public GameObject healthObj;
	public DogController dogController;
	public GameObject colorControlObj;

	public float HealthMax = 100;
	private float pHealth = 100;
	public float Health = 100;

	public EnemyHealth() {
		
	}

	public float HealthProp {
		get { return pHealth; }
		set {
			pHealth = value;
			colorControlObj.renderer.material.SetColor("_HealthColor", CalculateColor(pHealth));

		}
	}

	private Color CalculateColor(float health) {
		Color col = new Color();
		// The color fades from green to red as health falls. With HealthMax 100 and health 25,
		// calc is 0.25, giving red 0.75 and green 0.25; blue stays 0.
		float calc = health / HealthMax;
		col.r = 1 - calc;
		col.g = calc;
		col.a = 1.0f;

		return col;
	}

	/// <summary>
	/// The bar is detached in Start, so destroying this object alone would leave it behind; both
	/// are destroyed here.
	/// </summary>
	public void Release() {
		GameObject.DestroyObject(healthObj);
		GameObject.DestroyObject(gameObject);
		healthObj = null;
	}

	void Start() {
		colorControlObj.renderer.material.SetColor("_HealthColor", CalculateColor(pHealth));

		// Detached so Update can place the bar in world space independently of the enemy's
		// rotation and scale.
		healthObj.transform.parent = null;
		dogController._EnemyHealth = this;
	}
			
			
	void Update () {
		if (dogController.enabled) {
			healthObj.gameObject.SetActiveRecursively(true);
			if (dogController.Health != pHealth) {
				dogController._EnemyHealth = this;
				HealthProp = dogController.Health;
				// Width runs from 0.1 at zero health to 1.0 at full: health 50 of 100 gives 0.1 +
				// 0.5 * 0.9 = 0.55.
				healthObj.transform.localScale = new Vector3(0.1f + (pHealth / HealthMax) * 0.9f, 1, 1);
			}
			healthObj.transform.position = gameObject.transform.position + Level.CurrentLevel.playerController.transform.up * 0.8f;
		}
		else {
			healthObj.gameObject.SetActiveRecursively(false);
		}
	}
}
