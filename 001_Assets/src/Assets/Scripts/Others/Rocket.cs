/*
 * When a parent bullet is set, subscribes to its hit event in Start and spawns an explosion at the
 * hit object's position using the bullet's blast radius.
 */
using UnityEngine;

public class Rocket : MonoBehaviour
{
	public Bullet ParentBullet;
	
	void Start()
	{
		if (ParentBullet != null)
		{
			ParentBullet.ObjectHit += new Bullet.BulletObjHit(BulletObjHit);
		}
	}
	
	void BulletObjHit (Bullet bullet, GameObject hitObj)
	{
		// Passes 0 in the last slot, where the shrapnel projectile passes the bullet's damage.
		DogFight.Current.CreateExplosion(0, hitObj.transform.position, new Vector3(2, 2, 2), ParentBullet.BlastRadius, 0);
	}
}
