/*
 * Plays one explosion at a position and applies blast damage. Explode moves the object, starts the
 * animated plane, sound, light flash and shock wave, then damages and pushes the dogs and
 * destructible objects returned by Level.GetNearObjects, with damage falling off linearly by
 * distance. In Update the light eases toward its start intensity, then after lightFlashDuration
 * toward zero, through Misc.TensionValue. The object destroys itself after the plane raises Done
 * and the shock wave, plus the sound when audio is on, has stopped.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using GT.Unity;

public class Explosion : MonoBehaviour {
	public AnimatedMaterial ExplosionPlane;
	private bool doDestroy = false;
	private bool animEnded = false;
	public ExplosionShockWave explosionShockWave;
	public List<ParticleSystem> ParticleSystems = new List<ParticleSystem>();

	public Light explosionLight;
	private float lightStartIntensity;
	private float currentLightIntensity;
	private float wantedLightIntensity;
	public float lightFlashDuration = 1;
	public float lightFlashInSens = 1;
	public float lightFlashOutSens = 2;
	private float lightFlashSens = 1;
	private bool hasExplosionLight;
	private float lightStartTime;

	internal int Index = -1;

	internal bool audioEnabled = true;

	public void Explode(Vector3 pos) {
		// Effects-only form: passes zero blast radius and zero damage.
		Explode(pos, 0, 0);
	}

	public void Explode(Vector3 pos, float blastRadius, float blastDamage) {
		transform.position = pos;
		ExplosionPlane.Play();
		if (audioEnabled) {
			audio.Play();
		}
		if (hasExplosionLight) {
			explosionLight.intensity = 0;
			currentLightIntensity = 0;
			wantedLightIntensity = lightStartIntensity;
			explosionLight.enabled = true;
			lightStartTime = Time.time;
			lightFlashSens = lightFlashInSens;
		}
		explosionShockWave.Go();
		List<Level.NearObjectStruct> nearObjs = Level.CurrentLevel.GetNearObjects(pos, blastRadius);
		foreach (Level.NearObjectStruct nobj in nearObjs) {
			// Damage falls linearly and is rounded. With damage 50 and radius 10, a dog at
			// distance 4 gets round(50 * 0.6) = 30; at the edge it reaches 0.
			float newDamage = (int)Mathf.Round(blastDamage * (1 - nobj.dist / blastRadius));
			if (nobj.isDogCont) {
				DogController dog = nobj.obj.GetComponent<DogController>();
				float oldHealth = dog.Health;
				float newHealth = oldHealth;
				// Hit is called only for positive damage; otherwise health stays unchanged, so the
				// push below still applies.
				if (newDamage > 0) {
					newHealth = dog.Hit(null, newDamage);
				}
				// Apply force only if dog is not dead
				if (newHealth > 0) {
					Vector3 force = dog.rigidbody.position - pos;
					force.Normalize();
					if (newDamage > 0) { 
						// A hit for 30 gives an impulse of 60 away from the blast centre.
						force *= newDamage * 2;
					}
					else {
						// Undamaged dogs still get a small push: at distance 2 of radius 10,
						// round(2 * 0.8) = 2 becomes the impulse along the unit direction.
						newDamage = (int)Mathf.Round(2 * (1 - nobj.dist / blastRadius));
						force *= newDamage;
					}
					dog.rigidbody.AddForce(force, ForceMode.Impulse);
				}
			}
			else {
				Destructible dobj = nobj.obj.GetComponent<Destructible>();
				dobj.Health -= newDamage;
				// Only health below zero destroys the object; exactly zero keeps it.
				if (dobj.Health < 0) {
					if (DogFight.Current != null && DogFight.Current.IsNetworkGame) {
						DogFight.netClient.SendAddDestroyedObject(dobj.ID);
						Level.CurrentLevel.destructibleObjects.Remove(dobj);
					}
					Level.CurrentLevel.destructibleObjects.Remove(dobj);
					GameObject.Destroy(dobj.gameObject);
					// Destructibles without their own explosion get a chained one built from their
					// blast radius and damage, so blasts can cascade.
					if (!dobj.HasExplosion) {
						// no boom from destroy component
						DogFight.Current.CreateExplosion(0, dobj.transform.position, dobj.transform.localScale, dobj.DestroyBlastRadius, (int)dobj.DestroyBlastDamage);
					}
				}
			}
		}
	}

	/// <summary>
	/// Hooked to the plane's Done event in Start; it lets Update start checking whether the object
	/// can be destroyed.
	/// </summary>
	private void ExplosionPlane_Done(object sender, System.EventArgs e) {
		doDestroy = true;
		animEnded = true;
	}

	// Use this for initialization
	void Start () {
		if (DogFight.Data != null) {
			audioEnabled = DogFight.Data.SoundEnabled;
		}
		
		// The light's scene intensity is kept as the flash peak; Explode resets the light to 0 and
		// ramps toward this value.
		hasExplosionLight = explosionLight != null;
		if (hasExplosionLight) {
			lightStartIntensity = explosionLight.intensity;
		}
		ExplosionPlane.Done += new System.EventHandler(ExplosionPlane_Done);
	}

	// Update is called once per frame
	void Update () {
		if (hasExplosionLight) {
			currentLightIntensity = Misc.TensionValue(currentLightIntensity, 
				                                          wantedLightIntensity, 
				                                          0,
				                                          lightStartIntensity,
				                                          lightFlashSens,
				                                          Time.deltaTime);
			// Intensities within 0.01 of zero count as off, so the light is disabled instead of
			// left faintly on.
			if (currentLightIntensity > -0.01f & currentLightIntensity < 0.01f) {
				currentLightIntensity = 0;
				explosionLight.enabled = false;
			}
			else {
				explosionLight.intensity = currentLightIntensity;
				if (!explosionLight.enabled) {
					explosionLight.enabled = true;
				}
			}
			// After lightFlashDuration the target drops to zero, and the fade-out uses
			// lightFlashOutSens instead of the fade-in rate.
			if (Time.time - lightStartTime > lightFlashDuration) {
				wantedLightIntensity = 0;
				lightFlashSens = lightFlashOutSens;
			}
		}

		if (doDestroy) {
			// Both branches wait for the plane's Done event. With audio on, the sound must also
			// have finished playing.
			if (!audioEnabled) {
				if (animEnded && !explosionShockWave.particleSystem.isPlaying) {
					GameObject.DestroyObject(gameObject);
				}
			}
			else {
				if (doDestroy && !audio.isPlaying && !explosionShockWave.particleSystem.isPlaying) {
					GameObject.DestroyObject(gameObject);
				}
			}
		}
	}
}
