/*
 * Turns a marker to point from one dog toward another. Once hasDog is set, each frame it faces
 * from DogController toward ParentDogController, and it destroys itself when either controller is
 * gone. The enemy and friendly materials are loaded once into static fields shared by every
 * instance.
 */
using UnityEngine;

public class EnemyTarget : MonoBehaviour {
	internal DogController ParentDogController;
	internal DogController DogController;
	internal bool hasDog = false;
	public static Material enemyMat;
	public static Material friendMat;

	public EnemyTarget() {
		
	}

	public void Init() {
		if (enemyMat == null)
			enemyMat = Resources.Load("Materials/EnemyTarget", typeof(Material)) as Material;
		if (friendMat == null)
			friendMat = Resources.Load("Materials/FriendlyTarget", typeof(Material)) as Material;
	}

	// Use this for initialization
	void Start () {
		Init();
	}
	
	// Update is called once per frame
	void Update () {
		if (hasDog) {
			if (ParentDogController == null || DogController == null) {
				hasDog = false;
				GameObject.Destroy(gameObject);
			}
			else {
				Vector3 vecToEnemy = ParentDogController.rigidbody.transform.position - DogController.rigidbody.position;
				vecToEnemy.Normalize();
				// After Normalize the magnitude is zero only when both positions coincide, which
				// keeps LookRotation from getting a zero vector.
				if (vecToEnemy.magnitude > 0)
					transform.rotation = Quaternion.LookRotation(vecToEnemy);
			}
		}
	}
}
