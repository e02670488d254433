/*
 * Marks an object as destructible. Health starts from DestroyDamage when the object starts, next
 * to blast radius and damage settings and a stored explosion flag.
 */
using UnityEngine;

public class Destructible : MonoBehaviour, IHaveExplosion {

    public int ID;

    internal float Health = 100f;

    public float DestroyDamage = 100f;
    
    public float DestroyBlastRadius = 2f;
    
    public float DestroyBlastDamage = 10f;

    private bool hasExplosion;

	// Use this for initialization
	void Start () {
        Health = DestroyDamage;
	}

	public bool HasExplosion {

        get {
            return this.hasExplosion;
        }
        set {
            this.hasExplosion = value;
        }
    
    }
}
