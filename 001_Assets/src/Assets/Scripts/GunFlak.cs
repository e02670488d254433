/*
 * Turns a Gun into a flak gun. On each GunFire it aborts the gun's own shot, plays FireAnimation
 * on FireMesh and starts animTimer, whose Tick creates the projectile. While not firing, Update
 * bursts live projectiles older than FireProjectileMinTime into shrapnel through
 * ProjectileWithShrapnels. For the player this happens once that time has passed since the last
 * GunFire; when reached earlier, it happens after a randomized delay. For a network dog,
 * GunFireEnd bursts them directly.
 */
using UnityEngine;

public class GunFlak : MonoBehaviour {
	public Gun gun;
	private bool inFire = false;
	public GameObject FireMesh;
	public AnimationClip FireAnimationClip;
	private MonoFlop animTimer = new MonoFlop(0);
	private float fireTime = 0;
	public float FireProjectileMinTime = 0.2f;
	public float FireProjectileTime = 10;
	public float FireProjectileTimeRandom = 3;
	private bool fireOnTime = false;
	private float curFireTime = 0;
	public ProjectileWithShrapnels projectileWithShrapnels;

	// Use this for initialization
	void Start () {
		if (gun == null) {
			gun = (Gun)gameObject.GetComponent("Gun");
		}
		if (gun != null) {
			// The gun_GunFire handler must be subscribed for the abort to take over projectile
			// creation.
			gun.GunFire += new AbortEventHandler(gun_GunFire);
			gun.GunFireEnd += new System.EventHandler(gun_GunFireEnd);
		}
		animTimer.Tick += new System.EventHandler(animTimer_Tick);
		if (projectileWithShrapnels != null) {
			projectileWithShrapnels.gameObject.SetActiveRecursively(false);
			projectileWithShrapnels.shrapnelProjectile.gameObject.SetActiveRecursively(false);
			projectileWithShrapnels.transform.parent = null;
		}
	}

	private void animTimer_Tick(object sender, System.EventArgs e) {
			gun.CreateProjectile();
	}

	private void gun_GunFire(object sender, AbortEventHandlerArgs e) {
		// Abort stops Gun.Update from creating a projectile and playing its sound; animTimer_Tick
		// creates the shot instead. fireTime refreshes on every call, even while already firing.
		e.Abort = true;
		fireTime = Time.time;
		if (inFire) return;

		inFire = true;
		FireMesh.animation.Play("FireAnimation");
		animTimer.Begin();
		if (DogFight.Data.SoundEnabled && gun.FireAudioSource != null) {
			gun.FireAudioSource.PlayOneShot(gun.FireAudioSource.clip, DogFight.Data.SoundEffectsVolume);
		}
	}

	// Update is called once per frame
	void Update () {
		animTimer.Update();
		if (!inFire) {
			if (fireOnTime) {
				// Delayed burst: FireProjectileTime 10 with FireProjectileTimeRandom 3 fires 7 to
				// 13 s after the last GunFire.
				if (Time.time - fireTime > curFireTime) {
					fireOnTime = false;
					foreach (GameObject obj in gun.Projectiles) {
						Bullet proj = obj.GetComponent<Bullet>();
						// Only projectiles alive longer than FireProjectileMinTime burst; younger
						// ones are left alone.
						if (proj.lifetimeCurrent > FireProjectileMinTime) {
							ProjectileWithShrapnels psp = obj.GetComponent<ProjectileWithShrapnels>();
							// The _creatingShrapnels check keeps a projectile from bursting twice.
							if (!psp._creatingShrapnels) {
								psp.CreateShrapnels(psp.gameObject.transform.position);
							}
						}
					}
				}
			}
			else {
				if (Time.time - fireTime > FireProjectileMinTime) {
					Gun dgun = (Gun)GetComponent("Gun");
					// Only the player's gun bursts here; for other dogs nothing happens in this
					// branch.
					if (dgun.Jetpack.DogController.IsPlayer) {
						foreach (GameObject obj in gun.Projectiles) {
							Bullet proj = obj.GetComponent<Bullet>();
							if (proj.lifetimeCurrent > FireProjectileMinTime) {
								ProjectileWithShrapnels psp = obj.GetComponent<ProjectileWithShrapnels>();
								if (!psp._creatingShrapnels) {
									psp.CreateShrapnels(psp.gameObject.transform.position);
								}
							}
						}
						fireOnTime = false;
					}
				}
				else {
					curFireTime = FireProjectileTime + Random.Range(-FireProjectileTimeRandom, FireProjectileTimeRandom);
					fireOnTime = true;
				}
			}
		}
		else {
			// Firing cancels any pending delayed burst.
			fireOnTime = false;
		}
	}

	private void gun_GunFireEnd(object sender, System.EventArgs e) {
		// A fire end within FireProjectileMinTime of the last GunFire is ignored, and inFire stays
		// set.
		if (Time.time - fireTime > FireProjectileMinTime) {
			Gun dgun = (Gun)GetComponent("Gun");
			// Network dogs burst every live projectile, whatever its age, unless it is already
			// creating or has created shrapnel.
			if (dgun.Jetpack.DogController.isNetDog) {
				foreach (GameObject obj in gun.Projectiles) {
						ProjectileWithShrapnels psp = obj.GetComponent<ProjectileWithShrapnels>();
						if (!psp._creatingShrapnels && !psp._shrapnelsCreated) {
							psp.CreateShrapnels(psp.gameObject.transform.position);
						}
				}
			}
			inFire = false;
		}
	}
}
