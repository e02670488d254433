/*
 * Fires projectiles from the _Emitter child at a timed rate. The Fire property or DoFire turns
 * firing on. Update spaces shots by FireInterval plus FireDelay, with optional jitter, and lets
 * GunFire handlers abort each one. CreateProjectile then spawns the shot and spends inventory
 * ammo. Shots are either instantiated from a template and destroyed at the end of their lifetime,
 * or, with PreCreateProjectiles, taken from and returned to a pool built in Start. In network
 * games the local player's shots and fire-end are sent through DogFight.netClient, and
 * CreateNetworkProjectile recreates shots received from others.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Gun : MonoBehaviour {
	public event System.EventHandler GunFireEnd;
	public event AbortEventHandler GunFire;
	public GameObject projectileObject;
	public string GunName = String.Empty;
	// Time between two shots
	public float FireInterval = 0.01f;
	public float FireVelocity = 1000;
	/// <summary>
	/// Time of the last shot; -1 means no interval is pending, so the next shot can fire at once.
	/// </summary>
	private float fireStartTime = -1;

	private float curFireInterval = 0.01f;
	public float FireIntervalRandom;
	public float FireDelay;
	internal List<GameObject> Projectiles = new List<GameObject>();
	public float BulletLifetime = 3;
	public int ProjectilesCount = 100;
	public float FireAngleRandom;
	/// <summary>
	/// True when DoFire was given no positive count, so firing continues until stopped.
	/// </summary>
	private bool unlimitedCount = true;
	public bool FireOneByOne;
	public int CurrentAmmo = 0;
	public bool UnlimitedAmmo = false;
	public AudioSource FireAudioSource;

	internal GameObject emitterObject;
	/// <summary>
	/// pFire is the requested state, prevPFire the last value Update saw, and fire the state Update
	/// actually shoots on; DoFire sets fire directly.
	/// </summary>
	private bool pFire;
	private bool prevPFire;
	private bool fire;
	private bool useRandomFireInterval;
	private bool useRandomFireAngle;
	/// <summary>
	/// Shots left for a counted DoFire.
	/// </summary>
	private int fireCount;
	protected internal Jetpack Jetpack;

	public bool PreCreateProjectiles;
	/// <summary>
	/// Pooled bullets ready for reuse; filled in Start and refilled by ProjectileLifetime.
	/// </summary>
	private List<Bullet> inactiveProjectiles = new List<Bullet>();
	private GameObject projectilesObj;

	internal void RaiseGunFireEnded() {
		RaiseGunFireEnded(false);
	}

	/// <summary>
	/// When fromNet is true, the network checks are skipped and GunFireEnd is simply raised.
	/// </summary>
	internal void RaiseGunFireEnded(bool fromNet) {
		Vector3 startPos = emitterObject.transform.position;
		if (!fromNet) {
			// For a non-player dog in a network game, a local call returns here without raising
			// GunFireEnd.
			if (!Jetpack.DogController.IsPlayer && DogFight.Current != null && DogFight.Current.IsNetworkGame) {
				// this is net fire ignore own called fire
				return;
			}
			if (DogFight.Current != null && DogFight.Current.IsNetworkGame && !Jetpack.DogController.isNetDog && Jetpack.DogController.IsPlayer) {
				// somehow self called fire, just if dog = net player notify net
				DogFight.netClient.SendGunFireOff(startPos, new Vector3(), FireVelocity, Jetpack.Guns.IndexOf(this));
			}
		}
		if (GunFireEnd != null) {
			GunFireEnd(this, System.EventArgs.Empty);
		}
	}

	/// <summary>
	/// Returns false when a handler leaves Abort set on the shared args; with no handlers the shot
	/// goes ahead.
	/// </summary>
	private bool RaiseGunFire() {
		if (GunFire != null) {
			AbortEventHandlerArgs args = new AbortEventHandlerArgs(false);
			GunFire(this, args);
			if (args.Abort)
				return false;
		}
		return true;
	}

	public bool IsFireing {
		get { return fire; }
	}

	/// <summary>
	/// A count of zero or less fires until stopped; a positive count stops after that many
	/// CreateProjectile calls.
	/// </summary>
	public void DoFire(int count) {
		fireCount = count;
		unlimitedCount = (count <= 0);
		fire = true;
	}

	public bool Fire {
		get { return pFire; }
		set {
			// Only a change counts. Switching off raises GunFireEnded once, and Update picks up
			// the new value on its next frame.
			if (pFire != value) {
				pFire = value;
				if (!pFire) {
					RaiseGunFireEnded();
				}
			}
		}
	}

	/// <summary>
	/// Destroys the laser component and its object, the pooled bullets and their holder, every live
	/// projectile and the template.
	/// </summary>
	public void Release() {
		if (projectileObject != null) {
			Laser lcom = projectileObject.GetComponent<Laser>();
			if (lcom != null) {
				GameObject obj = lcom.gameObject;
				GameObject.DestroyObject(lcom);
				GameObject.DestroyObject(obj);
				lcom = null;
			}
		}
		if (PreCreateProjectiles) {
			while (inactiveProjectiles.Count > 0) {
				Bullet proj = inactiveProjectiles[0];
				inactiveProjectiles.RemoveAt(0);
				GameObject.Destroy(proj.gameObject);
			}
			GameObject.Destroy(projectilesObj);
		}
		GameObject.Destroy(projectileObject);
		while (Projectiles.Count > 0) {
			GameObject proj = Projectiles[0];
			Projectiles.RemoveAt(0);
			GameObject.Destroy(proj);
		}
		GameObject.Destroy(projectileObject);
	}

	/// <summary>
	/// Called when a bullet's life ends. Pooled guns deactivate it, put it back under the holder,
	/// zero its motion and return it to inactiveProjectiles; otherwise it is removed from the list
	/// and destroyed.
	/// </summary>
	public void ProjectileLifetime(Bullet bull) {
		if (PreCreateProjectiles) {
			bull.gameObject.SetActive(false);
			bull.transform.parent = projectilesObj.transform;
			bull.rigidbody.velocity = default(Vector3);
			bull.rigidbody.angularVelocity = default(Vector3);

			Projectiles.Remove(bull.gameObject);
			inactiveProjectiles.Add(bull);
		}
		else {
			Projectiles.Remove(bull.gameObject);
			GameObject.Destroy(bull.gameObject);
			bull = null;
		}
	}

	/// <summary>
	/// Recreates a remote shot at the received position and direction. It skips the ammo, pool and
	/// fire-count bookkeeping and sends nothing back.
	/// </summary>
	public void CreateNetworkProjectile(Vector3 pos, Vector3 dir, float vel) {
		GameObject go = (GameObject)Instantiate(projectileObject);
		Bullet bull = (Bullet)go.GetComponent("Bullet");
		bull.inLevel = true;
		bull.Gun = this;
		bull.lifetime = BulletLifetime;
		bull.ownerDogController = Jetpack.DogController;
		Projectiles.Add(go);
		go.name = this.name + "_Pr_" + Projectiles.Count.ToString("00000");
		bull.Visible = true;
		if (go.collider != null) {
			go.collider.enabled = true;
		}

		go.rigidbody.transform.position = pos;
		go.rigidbody.transform.rotation = emitterObject.transform.rotation;
		go.rigidbody.transform.LookAt(pos + dir);
		go.SetActive(true);
		go.rigidbody.AddRelativeForce(Vector3.forward*FireVelocity, ForceMode.Acceleration);
			
		bull.Initialize();
	}

	public void CreateProjectile() {
		// An ammo value of -1 means unlimited; otherwise an empty item fires nothing.
		if (inventoryItem.ammo != -1 && inventoryItem.ammo <= 0) {
			return;
		}
		if (inventoryItem.ammo != -1) {
			inventoryItem.ammo--;
		}
		Vector3 startPos = emitterObject.transform.position;
		if (PreCreateProjectiles) {
			// With the pool empty, the oldest live projectile, Projectiles[0], is released first,
			// and then the pool's last entry is taken.
			if (inactiveProjectiles.Count == 0) {
				Projectiles[0].GetComponent<Bullet>().Release();
			}
			int lastIndex = inactiveProjectiles.Count - 1;
			Bullet bull = inactiveProjectiles[lastIndex];
			bull.inLevel = true;
			bull.Gun = this;
			bull.lifetime = BulletLifetime;
			inactiveProjectiles.RemoveAt(lastIndex);
			Projectiles.Add(bull.gameObject);
			bull.gameObject.SetActive(true);
			bull.renderer.enabled = true;
			bull.collider.enabled = true;
			bull.rigidbody.transform.position = startPos;
			bull.rigidbody.transform.LookAt(Jetpack.DogController.FireTarget);
			if (useRandomFireAngle) {
				bull.transform.Rotate(UnityEngine.Random.Range(-FireAngleRandom, FireAngleRandom),
									   UnityEngine.Random.Range(-FireAngleRandom, FireAngleRandom),
									   UnityEngine.Random.Range(-FireAngleRandom, FireAngleRandom));
			}
			bull.rigidbody.AddRelativeForce(Vector3.forward*FireVelocity, ForceMode.Acceleration);
			
			bull.Initialize();
		}
		else {
			// Non-pooled guns cap live projectiles at ProjectilesCount and drop the shot beyond
			// that.
			if (Projectiles.Count >= ProjectilesCount)
				return;
			GameObject go = (GameObject)Instantiate(projectileObject);
			Bullet bull = (Bullet)go.GetComponent("Bullet");
			bull.inLevel = true;
			bull.Gun = this;
			bull.lifetime = BulletLifetime;
			bull.ownerDogController = Jetpack.DogController;
			Projectiles.Add(go);
			// Names use the list count after adding, so the third live shot of a gun named Gun1
			// becomes Gun1_Pr_00003.
			go.name = this.name + "_Pr_" + Projectiles.Count.ToString("00000");
			bull.Visible = true;
			if (go.collider != null) {
				go.collider.enabled = true;
			}
			
			Laser lb = go.GetComponent<Laser>();
			if (lb != null) {
				lb.laserBeamObject.SetActiveRecursively(true);
			}
			go.rigidbody.transform.position = startPos;
			// The player's shots aim at FireTarget; other dogs fire along the emitter's facing.
			if (Jetpack.DogController.IsPlayer) {
				bull.rigidbody.transform.LookAt(Jetpack.DogController.FireTarget);
			}
			else {
				go.rigidbody.transform.rotation = emitterObject.transform.rotation;
			}

			if (useRandomFireAngle) {
				go.transform.Rotate(UnityEngine.Random.Range(-FireAngleRandom, FireAngleRandom),
									   UnityEngine.Random.Range(-FireAngleRandom, FireAngleRandom),
									   UnityEngine.Random.Range(-FireAngleRandom, FireAngleRandom));
			}
			go.SetActive(true);
			go.rigidbody.AddRelativeForce(Vector3.forward*FireVelocity, ForceMode.Acceleration);
			
			bull.Initialize();


			if (DogFight.Current != null && DogFight.Current.IsNetworkGame && !Jetpack.DogController.isNetDog && Jetpack.DogController.IsPlayer) {
				// just if dog = net player notify net
				DogFight.netClient.SendGunFire(startPos, bull.transform.forward, FireVelocity, Jetpack.Guns.IndexOf(this));
				DogNetworkSend dns = Jetpack.DogController.GetComponent<DogNetworkSend>();
				dns.SendState();
			}
		}
		// For a counted DoFire, each projectile lowers fireCount, and firing stops when it reaches
		// zero.
		if (!unlimitedCount) {
			fireCount--;
			if (fireCount <= 0) {
				fire = false;
			}
		}
		// Exactly 0 means the last round was just used; an unlimited value of -1 never triggers
		// this.
		if (inventoryItem.ammo == 0) {
			// request update inventory list
			inventoryItem.dogController.UpdateInventoryItem(inventoryItem);
		}
	}

	internal DogController.InventoryItem inventoryItem;

	// Use this for initialization
	public void Start () {
		// Needs a child named _Emitter and, when projectileObject is unassigned, one named
		// _Projectile. The template is detached, hidden and made non-colliding so it serves only
		// as the source for Instantiate.
		emitterObject = transform.FindChild("_Emitter").gameObject;
		useRandomFireInterval = FireIntervalRandom > 0;
		useRandomFireAngle = FireAngleRandom > 0;
		curFireInterval = FireInterval;
		
		if (projectileObject == null) {
			projectileObject = transform.FindChild("_Projectile").gameObject;
		}
		projectileObject.transform.parent = null;
		projectileObject.GetComponent<Bullet>().Visible = false;
		if (projectileObject.collider != null) {
			projectileObject.collider.enabled = false;
		}
		Laser lb = projectileObject.GetComponent<Laser>();
		if (lb != null) {
			lb.laserBeamObject.SetActiveRecursively(false);
		}
		emitterObject.renderer.enabled = false;
		projectileObject.SetActiveRecursively(false);

		if (PreCreateProjectiles) {
			projectilesObj = new GameObject("Gun_" + gameObject.GetInstanceID() + "_InactiveProjectiles");
			projectilesObj.transform.parent = null;
			projectilesObj.transform.position = default(Vector3);
			projectilesObj.transform.eulerAngles = default(Vector3);
			// The pool holds ProjectilesCount bullets. Afterwards the template is destroyed, so
			// pooled guns draw only from inactiveProjectiles.
			for (int i = 0; i < ProjectilesCount; i++) {
				GameObject go = (GameObject)Instantiate(projectileObject);
				go.name = this.name +"_Pr" + i.ToString("000");
				go.active = false;
				go.transform.parent = projectilesObj.transform;
				inactiveProjectiles.Add((Bullet)go.GetComponent("Bullet"));
			}
			GameObject.Destroy(projectileObject);
		}
		if (FireAudioSource != null && DogFight.Data != null) {
			FireAudioSource.enabled = DogFight.Data.SoundEnabled;
		}
	}
	
	// Update is called once per frame
	public void Update () {
		// fire follows pFire only when pFire changes, so a DoFire setting lasts until the Fire
		// property changes.
		if (pFire != prevPFire) {
			prevPFire = pFire;
			fire = pFire;
			if (useRandomFireInterval) {
				// Jitter example: FireInterval 0.1 with FireIntervalRandom 0.02 gives 0.08 to 0.12
				// s between shots.
				curFireInterval = FireInterval + UnityEngine.Random.Range(-FireIntervalRandom, FireIntervalRandom);
			}
		}

		if (fire) {		
			// be sure user can not fire if out of ammo				
			if (CurrentAmmo <= 0 && !UnlimitedAmmo) {
				fire = false;
			}
			else if (Time.time - fireStartTime > curFireInterval + FireDelay) {
				fireStartTime = Time.time;
				if (useRandomFireInterval) {
					curFireInterval = FireInterval + UnityEngine.Random.Range(-FireIntervalRandom, FireIntervalRandom);
				}
				CurrentAmmo--;
				if (RaiseGunFire()) {
					CreateProjectile();
					if (DogFight.Data.SoundEnabled && FireAudioSource != null) {
						FireAudioSource.PlayOneShot(FireAudioSource.clip, DogFight.Data.SoundEffectsVolume);
					}
				}
			}
		}
		else {
			// After firing stops, the timer resets once a full interval has passed. A quick
			// re-press still waits out the interval, while a later one fires immediately.
			if (fireStartTime != -1 && Time.time - fireStartTime > curFireInterval) {
				fireStartTime = -1;
			}
		}
	}
}
