/*
 * Turns a bullet hit into a staggered burst of shrapnel. When the attached Bullet raises
 * ObjectHit, CreateShrapnels disables collision and stops the bullet, starts fading its trail,
 * fires an explosion if no fragments exist yet, and emits the first fragment. Update then emits
 * one fragment each time a randomized interval passes until ShrapnelCount exist, and shrinks the
 * trail to nothing before destroying it.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProjectileWithShrapnels : MonoBehaviour
{
	internal Bullet bullet;
	
	public GameObject shrapnelProjectile;
	public float ShrapnelVelocity = 10.0f;
	public float ShrapnelVelocityRandom = 5.0f;
	public float ShrapnelLifetime = 1.0f;
	public float ShrapnelLifetimeRandom = 0.5f;
	public float ShrapnelEmissionInterval = 0.30f;
	public float ShrapnelEmissionIntervalRandom = 0.15f;
	public float ShrapnelEmissionAngle = 360;
	public float ShrapnelRandomTorque = 10;
	public int ShrapnelCount = 10;
	public float ShrapnelInitialDistance = 0.5f;
	public List<string> ShrapnelAnimationAlphaKeys = new List<string>();
	public List<string> ShrapnelAnimationScaleKeys = new List<string>();

	/// <summary>
	/// Count of this list both ends emission in Update and supplies the _Shrapnel_NN naming index.
	/// </summary>
	internal List<ProjectileShrapnel> _shrapnels = new List<ProjectileShrapnel>();
	internal bool _creatingShrapnels;
	internal bool _shrapnelsCreated;
	
	private float crShrsStartTime;
	private float crShrsCurrInterval = 0.30f;
	private Vector3 crShrsPos = new Vector3();
	
	private bool trailOutScale;
	private Vector3 trailOutScaleStart = new Vector3();
	private float trailOutStartTime;
	private float trailOutDuration = 1.0f;
	
	internal void CreateShrapnels(Vector3 pos)
	{
		// Ignores repeated hits while emitting, so the timer and position are not restarted.
		if (_creatingShrapnels)
		{
			return;
		}
		
		if (bullet == null)
		{
			bullet = gameObject.GetComponent<Bullet>();
		}
		
		if (bullet != null)
		{
			bullet.collider.enabled = false;
			bullet.StopMotion();
			
			// Clearing hasTrail makes the trail fade and mesh hiding happen only once.
			if (bullet.hasTrail)
			{
				bullet.hasTrail = false;
				
				trailOutScale = true;
				trailOutScaleStart = bullet.TrailObject.transform.localScale;
				trailOutStartTime = Time.time;
				
				bullet.MeshObject.SetActiveRecursively(false);
			}
		}
		
		if (_shrapnels.Count == 0)
		{
			// Only the first call explodes; a later call after emission finished finds fragments
			// already listed.
			DogFight.Current.CreateExplosion(0, pos, new Vector3(2, 2, 2), bullet.BlastRadius, bullet.Damage);
		}
		
		collider.enabled = false;
		
		_creatingShrapnels = true;
		crShrsStartTime = Time.time;
		crShrsPos = pos;
		
		CreateShrapnel(pos);
	}
	
	private void CreateShrapnel(Vector3 pos)
	{
		// Each random extra is added to its base; the defaults give speed 10 to 15, lifetime 1 to
		// 1.5 s and a next interval of 0.30 to 0.45 s.
		float velocity = ShrapnelVelocity + Random.Range(0, ShrapnelVelocityRandom);
		float lifetime = ShrapnelLifetime + Random.Range(0, ShrapnelLifetimeRandom);
		
		crShrsCurrInterval = ShrapnelEmissionInterval + Random.Range(0, ShrapnelEmissionIntervalRandom);
		crShrsStartTime = Time.time;

		Vector3 posMod = new Vector3(0, 0, 1);
		// Random Euler angles up to ShrapnelEmissionAngle per axis; with 360, forward (0,0,1) can
		// be turned to any direction, and the fragment spawns ShrapnelInitialDistance away, facing
		// that way.
		Quaternion addRot = Quaternion.Euler(Random.Range(0, ShrapnelEmissionAngle), Random.Range(0, ShrapnelEmissionAngle), Random.Range(0, ShrapnelEmissionAngle));
		posMod = addRot * posMod;
		Vector3 shrapPos = crShrsPos + posMod * ShrapnelInitialDistance;

		if (shrapnelProjectile == null)
		{
			return;
		}
		
		GameObject shrapnel = (GameObject)Instantiate(shrapnelProjectile, shrapPos, addRot);
		if (bullet != null)
		{
			// Two-digit index taken before Add, so the fourth fragment gets the suffix
			// _Shrapnel_03.
			shrapnel.name = bullet.Gun.name + "_Shrapnel_" + _shrapnels.Count.ToString("00");
		}
		else
		{
			shrapnel.name = name + "_Shrapnel_" + _shrapnels.Count.ToString("00");
		}
		shrapnel.transform.parent = null;
		
		ProjectileShrapnel shrap = shrapnel.GetComponent<ProjectileShrapnel>();
		
		shrap.projectile = this;
		shrap.Lifetime = lifetime;
		shrap.ownerDogCont = bullet.ownerDogController;

		shrap.randomTorque = ShrapnelRandomTorque;
		shrap.hasRandTorque = (ShrapnelRandomTorque != 0);
		
		shrap._velocity = velocity;
		
		_shrapnels.Add(shrap);

		shrap.Initialize();

		_creatingShrapnels = true;
	}
	
	void Start()
	{
		bullet = gameObject.GetComponent<Bullet>();
		bullet.ObjectHit += new Bullet.BulletObjHit(bullet_ObjectHit);
		
		// The prefab is only a template; clones are configured and started through Initialize.
		shrapnelProjectile.SetActiveRecursively(false);
	}

	void bullet_ObjectHit(Bullet bullet, GameObject hitObj)
	{
		CreateShrapnels(bullet.transform.position);
	}

	void Update ()
	{
		if (!_shrapnelsCreated && _creatingShrapnels)
		{
			if (_shrapnels.Count < ShrapnelCount)
			{
				// Measured from the last emission, since CreateShrapnel resets crShrsStartTime
				// each time.
				float delta = Time.time - crShrsStartTime;
				if (delta > crShrsCurrInterval)
				{
					CreateShrapnel(crShrsPos);
				}
			}
			else
			{
				// _shrapnelsCreated keeps emission from restarting once the count is reached.
				_creatingShrapnels = false;
				_shrapnelsCreated = true;
			}
		}
		else if (_shrapnelsCreated && _shrapnels.Count == 0)
		{	
		}
		
		if (trailOutScale)
		{
			float delta = Time.time - trailOutStartTime;
			float t;
			if (delta > trailOutDuration)
			{
				// Past the duration, scale goes to zero and the trail is destroyed once.
				t = 0;
				
				trailOutScale = false;
				
				DestroyObject(bullet.TrailObject.gameObject);
			}
			else
			{
				// Linear fade: 0.25 s into the 1 s duration gives t = 0.75, i.e. 75% of the
				// starting scale.
				t = 1.0f - (delta / trailOutDuration);
			}
			
			bullet.TrailObject.transform.localScale = trailOutScaleStart * t;
		}
	}
}
