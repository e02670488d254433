/*
 * Drives a jetpack's guns and exhaust particles for a DogController. Init collects the Gun
 * components under the mesh's "_Guns" child and the particle systems under "_ParticleEmitters".
 * ChangeGun replaces every gun with an instance of another prefab, keeping each slot's local
 * position and rotation. The Fire property only records intent. Each frame, Update either sets
 * every gun's Fire to match it or, when the first gun is marked FireOneByOne, rotates firing
 * across the guns at that gun's FireDelay. ParticleControlValue blends the particle start speed
 * and lifetime between their configured start and end values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pixel;

public class Jetpack : MonoBehaviour {

	internal List<ParticleSystem> ParticleSystems = new List<ParticleSystem>();
	internal List<Gun> Guns = new List<Gun>();
    /// <summary>
    /// A negative value keeps the guns already placed in the hierarchy; zero or more makes Init
    /// swap them for that prefab.
    /// </summary>
    public int InitGunIndex = -1;
    public event EventHandler GunChange;
	internal DogController DogController;
	internal GameObject MeshObject;
	public bool ControlParticlesSpeed;
	public float ControlParticlesSpeedStartValue;
	public float ControlParticlesSpeedEndValue;
	public bool ControlParticlesLifetime;
	public float ControlParticlesLifetimeStartValue;
	public float ControlParticlesLifetimeEndValue;
	/// <summary>
	/// Ranges computed once in Start; partVal is the blend factor and is not clamped.
	/// </summary>
	private float lifetimeAm;
	private float speedAm;
	private float partVal;
	private bool fire;
    private bool fireOneByOne;
    private float fireStartTime;
    private float fireInterval;

    /// <summary>
    /// Set to the chosen prefab index by ChangeGun, then reused by Update as the rotating slot for
    /// one-by-one firing.
    /// </summary>
    internal int curGunInd;

	private void RaiseGunChange() {
		if (GunChange != null) {
			GunChange(this, EventArgs.Empty);
		}
	}

	public void GunFireOff() {
	}

    internal GameObject gunsParent;

    /// <summary>
    /// gunIndex here selects a slot in Guns, not a prefab number.
    /// </summary>
    public void CreateNetworkProjectile(Vector3 pos, Vector3 dir, float vel, int gunIndex) {

            Guns[gunIndex].CreateNetworkProjectile(pos, dir, vel);
    }

    public void ChangeGun(int gunIndex) {
        DogController.InventoryItem inItem = this.DogController.FindGunInInventory(gunIndex);
        curGunInd = gunIndex;
        if (Guns.Count == 0) {
            Init(DogController);
        }
        string selectString;
        // For example, gunIndex 3 loads "Prefabs/JetpackGuns/Gun_03".
        selectString = "Prefabs/JetpackGuns/Gun_" + gunIndex.ToString("00");



        List<Vector3> pos = new List<Vector3>();
        List<Quaternion> rot = new List<Quaternion>();
        // Saves each old gun's local pose so the new prefab fills the same slots, one new gun per
        // old one.
        while (Guns.Count > 0) {
            Gun curGun = Guns[0];
            curGun.inventoryItem = inItem;
            pos.Add(curGun.transform.localPosition);
            rot.Add(curGun.transform.localRotation);
            Guns.RemoveAt(0);
            curGun.Release();
            GameObject.Destroy(curGun.gameObject);
        }
        MeshObject = transform.FindChild("_Mesh").gameObject;
        GameObject guns = MeshObject.transform.Find("_Guns").gameObject;
        GameObject source = (GameObject)Resources.Load(selectString, typeof(GameObject));

        for (int i = 0; i < pos.Count; i++ ) {
            GameObject go = (GameObject)GameObject.Instantiate(source);
            go.transform.parent = guns.transform;
            go.transform.localPosition = pos[i];
            go.transform.localRotation = rot[i];

            Gun curGun = go.GetComponent<Gun>();
            curGun.inventoryItem = inItem;
            curGun.Jetpack = this;
            Guns.Add(curGun);
            if (i == 0) {
                // The first slot is mirrored on X, presumably to face the opposite side.
                curGun.transform.localScale = new Vector3(-1, 1, 1);
            }
        }
        if (Guns.Count > 0) {
            // The pacing of one-by-one firing always comes from the first gun.
            fireOneByOne = Guns[0].FireOneByOne;
            fireInterval = Guns[0].FireDelay;
        }

        if (DogFight.Current != null) {
            // Only the local player's own dog broadcasts the change, so a change received over the
            // network is not sent back.
            if (DogFight.Current.IsNetworkGame && !DogController.isNetDog && DogController.IsPlayer) {
                DogFight.netClient.SendChangeWeapon(gunIndex);
            }
        }
        RaiseGunChange();

}

	public void Release() {
		foreach (var gun in Guns) {
			gun.Release();
		}
	}

	public void Init(DogController dogController) {
		DogController = dogController;
		ParticleSystems.Clear();
		Guns.Clear();
		MeshObject = transform.FindChild("_Mesh").gameObject;
		gunsParent = MeshObject.transform.FindChild("_Guns").gameObject;
		for (int i=0;i<gunsParent.transform.childCount;i++) {
			GameObject child = gunsParent.transform.GetChild(i).gameObject;
			Gun gun = (Gun)child.GetComponent(typeof(Gun));
			gun.Jetpack = this;
			Guns.Add(gun);
		}

		GameObject particles = MeshObject.transform.FindChild("_ParticleEmitters").gameObject;
		for (int i=0;i<particles.transform.childCount;i++) {
			GameObject child = particles.transform.GetChild(i).gameObject;
			
			ParticleSystem particle = (ParticleSystem)child.GetComponent(typeof(ParticleSystem));
			ParticleSystems.Add(particle);

            // With the quality setting off, emitters are still listed but stopped and deactivated,
            // so Update keeps writing to inactive systems.
            if (!DogFight.Data.QualityJetpackParticles) {
                particle.emissionRate = 0;
                particle.enableEmission = false;
                particle.gameObject.SetActive(false);
            }
		}

        if (Guns.Count > 0) {
            fireOneByOne = Guns[0].FireOneByOne;
            fireInterval = Guns[0].FireDelay;
        }
        if (InitGunIndex >= 0)
        {
            ChangeGun(InitGunIndex);
        }
	}

	public bool Fire {
		get { 
			return fire; 
		} 
		set { 
			if (fire != value) {
				fire = value;
                if (fire) {
                    // Back-dating the start by one interval lets the first shot in Update come as
                    // soon as time advances, rather than a full interval later.
                    fireStartTime = Time.time - fireInterval;
                }
			}
		}
	}
	public float ParticleControlValue {
		get { 
			return partVal; 
		} 
		set { 
			partVal = value; 
		}
	}

	
	// Use this for initialization
	void Start () {
		speedAm = ControlParticlesSpeedEndValue - ControlParticlesSpeedStartValue;
		lifetimeAm = ControlParticlesLifetimeEndValue - ControlParticlesLifetimeStartValue;
	}
	
	// Update is called once per frame
	void Update () {
		foreach (var ps in ParticleSystems) {
			if (ControlParticlesLifetime) {
				// Linear blend, for example start 1, end 3, partVal 0.5 gives a lifetime of 2.
				ps.startLifetime = ControlParticlesLifetimeStartValue + lifetimeAm * partVal;
			}
			if (ControlParticlesSpeed) {
				ps.startSpeed = ControlParticlesSpeedStartValue + speedAm * partVal;
			}
		}
        if (fireOneByOne) {
            if (fire) {
                if (Time.time - fireStartTime > fireInterval) {
                    int ind = 0;
                    foreach (var item in Guns) {
                        // Turns off every gun except the next one. For example, with two guns and
                        // curGunInd 0, gun 0 stops, curGunInd becomes 1 and gun 1 starts.
                        if ((curGunInd + 1) % Guns.Count != ind) {
                            item.Fire = false;
                        }
                        ind++;
                    }
                    curGunInd++;
                    if (curGunInd >= Guns.Count) { curGunInd = 0; }
                    Guns[curGunInd].Fire = true;
                    fireStartTime = Time.time;
                }

            } else {
                foreach (var item in Guns) {
                    item.Fire = false;
                }
            }
        } else {
            foreach (var item in Guns) {
                item.Fire = fire;
            }
        }
	}
}
