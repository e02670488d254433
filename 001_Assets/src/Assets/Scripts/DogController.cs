/*
 * Flies one dog, which can be the local player, a bot or a network dog, and keeps its health,
 * shield, gun inventory and look (breed, suit and jetpack). Start builds the player's camera
 * render texture and then calls Initialize, which sets up the jetpack, suit, target markers and
 * breed. Update then eases the throttle, turns tilt, mouse, on-screen or bot input into rotation
 * and forward force, and runs the timed roll that DoRoll starts. Hit takes damage from the shield
 * first and then from health, and reports it to the GUI or the network client. On death it scores
 * the killer's team and hands off to the level, the bot or Reset. The inventory list and curGunInd
 * are shared by the inventory, weapon, Reset and Hit code, and each of them pushes the selected
 * gunIndex to the jetpack through ChangeGun.
 */
using UnityEngine;
using System.Collections.Generic;

using Pixel.Server.Clients.DogFight.Data;

public class DogController : MonoBehaviour
{
	#region Data
	public Player Player;
	#endregion
	#region Variables
	internal DogCamera dogCamera;

	/// <summary>
	/// throttle is the applied value, and Update eases it toward wantedThrottle at 0.3 per second.
	/// wantedThrottle is kept between 0 and 1.
	/// </summary>
	internal float throttle;
	internal float wantedThrottle;
	/// <summary>
	/// Update recomputes yaw and pitch every frame from normalized input and applies them through
	/// Rotate, scaled by delta * 30.
	/// </summary>
	private float yawAcc;
	private float pitchAcc;
	private float rollAcc;

	/// <summary>
	/// _jetpack is the Jetpack component on the "_Jetpack" child of "_Dog". hasJetpack becomes true
	/// once one has been initialised, and the Visible setter recomputes it from _jetpack.
	/// </summary>
	internal Jetpack _jetpack;
	GameObject _jetpackGameObject;
	private bool hasJetpack = false;

	private bool fireGuns;

	/// <summary>
	/// Indexes inventoryItems, not the jetpack's own gun list, so it must stay below
	/// inventoryItems.Count.
	/// </summary>
	private int curGunInd = 0;
	/// <summary>
	/// One gun slot. The default slot that ChangeJetpack creates uses gun 0 with ammo -1.
	/// </summary>
	public class InventoryItem
    {
		public DogController dogController;
		public int gunIndex;
		public int ammo;
		public string itemType = string.Empty;
    }

    /// <summary>
    /// Runs when an item's ammo reaches zero. It removes the slot and selects the slot before it,
    /// or slot 0. Example: with slots [default, A, B], emptying B (index 2) removes it, ind becomes
    /// 1 and gun A is selected. Emptying slot 0 selects whatever moved into slot 0. At least one
    /// slot must remain, because inventoryItems[ind] is read.
    /// </summary>
    internal void UpdateInventoryItem(InventoryItem ii)
    {
		if (ii.ammo == 0)
        {
			int ind = inventoryItems.IndexOf(ii);
			inventoryItems.Remove(ii);
			ind--;
			if (ind < 0)
			{
				ind = 0;
			}
			_jetpack.ChangeGun(inventoryItems[ind].gunIndex);
			curGunInd = ind;
		}
		
    }

    /// <summary>
    /// Slot 0 is the default gun added by ChangeJetpack, and Reset trims the list back to that
    /// slot.
    /// </summary>
    internal List<InventoryItem> inventoryItems = new List<InventoryItem>();

    /// <summary>
    /// Linear search that returns the first slot with this gunIndex, or null. AddGunToInventory
    /// relies on it to keep one slot per gun.
    /// </summary>
    internal InventoryItem FindGunInInventory(int gunIndex)
    {
        foreach (InventoryItem ii in inventoryItems)
        {
			if (ii.gunIndex == gunIndex)
				return ii;
		}
		return null;
	}

	/// <summary>
	/// Caps health at 100 whatever startHealth is. There is no lower bound, so a negative amount
	/// can push health below zero. Only the player's GUI is updated.
	/// </summary>
	public void AddHealth(int amount)
    {
		Health += amount;
		if (Health > 100)
			Health = 100;

		if (IsPlayer)
		{
			LevelGUI.Current.health.Health = Health;
		}
	}

	/// <summary>
	/// Same pattern as AddHealth, for the shield, which is capped at 100.
	/// </summary>
	public void AddShield(int amount)
	{
		Shield += amount;
		if (Shield > 100)
			Shield = 100;

        if (IsPlayer)
        {
			LevelGUI.Current.health.Shield = Shield;
		}
	}

	/// <summary>
	/// A new gun gets an appended slot and becomes the selected gun at once. A gun already held
	/// only gains ammo and the selection does not change. Example: picking up gun 1 with 50 ammo
	/// twice gives one slot with 100 ammo.
	/// </summary>
	public void AddGunToInventory(int gunIndex, int ammo)
	{
		InventoryItem ii = FindGunInInventory(gunIndex);
		if (ii == null)
		{
			ii = new InventoryItem();
			ii.dogController = this;
			ii.itemType = "gun";
			ii.ammo = 0;
			ii.gunIndex = gunIndex;

			inventoryItems.Add(ii);

            _jetpack.ChangeGun(ii.gunIndex);

			curGunInd = inventoryItems.Count - 1;
		}

		ii.ammo += ammo;
		
	}


    /// <summary>
    /// Applies the layer recursively to this object and every descendant.
    /// </summary>
    public void SetLayer(int layer)
	{
		SetLayer(gameObject, layer);
	}

	private void SetLayer(GameObject parent, int layer)
	{
		parent.layer = layer;
		foreach (Transform t in parent.transform)
		{
			GameObject child = t.gameObject;
			SetLayer(child, layer);
		}
	}

	/// <summary>
	/// Sets health directly, with no clamping and no GUI update.
	/// </summary>
	public void ChangeHealth(int health)
	{
		Health = health;
	}

	/// <summary>
	/// One marker object per enabled, active enemy, rebuilt by CreateTargets.
	/// </summary>
	internal List<GameObject> targets = new List<GameObject>();
	/// <summary>
	/// -1 means no suit has been loaded yet, so the first ChangeSuit with any index from 0 up loads
	/// a material.
	/// </summary>
	internal int curSuitIndex = -1;
	/// <summary>
	/// Breed indices run from 0 to nBreeds - 1. Both ChangeBreed overloads enforce this.
	/// </summary>
	private int nBreeds = 2;
    
	/// <summary>
	/// Cycles the breed 0, 1, 0 and so on. From the starting value of -1 it goes to 0.
	/// </summary>
	public void ChangeBreed()
	{
		curBreedIndex++;
		if (curBreedIndex >= nBreeds)
		{
			curBreedIndex = 0;
		}
		ChangeBreed(curBreedIndex);
	}

	/// <summary>
	/// The Visible setter combines these two flags. When pVisible is false, Hit also ignores all
	/// damage.
	/// </summary>
	internal bool jpVisible = true;
	private bool pVisible = true;
    /// <summary>
    /// Ignores indices out of range and the current index. Otherwise it swaps the "_Dog" child for
    /// a fresh breed prefab under the same parent, position and rotation. It keeps the existing
    /// jetpack and suit material and reinitialises DogAnim with that jetpack.
    /// </summary>
    public void ChangeBreed(int breedIndex)
	{
		if (breedIndex >= nBreeds)
		{
			return;
		}
		if (breedIndex < 0)
		{
			return;
		}

		if (breedIndex == curBreedIndex)
		{
			return;
		}

        dogObject = transform.FindChild("_Dog").gameObject;
		// The prefab name uses a two-digit index, so breed 1 loads "Prefabs/Dogs/Dog_01".
		GameObject fab = (GameObject)Resources.Load("Prefabs/Dogs/Dog_" + breedIndex.ToString("00"), typeof(GameObject));
        GameObject newDogObj = (GameObject)Instantiate(fab);
        newDogObj.transform.parent = dogObject.transform.parent;
        newDogObj.transform.position = dogObject.transform.position;
        newDogObj.transform.rotation = dogObject.transform.rotation;
        newDogObj.name = "_Dog";

        GameObject bodyObj = newDogObj.transform.FindChild("Body").gameObject;

        SkinnedMeshRenderer smr = bodyObj.GetComponent<SkinnedMeshRenderer>();

        // The new prefab's own "_Jetpack" is destroyed so only one remains. The live jetpack is
        // reparented before the old dog is destroyed below, so it is not destroyed with it.
        if (_jetpack != null)
        {
            Transform oldJP = newDogObj.transform.FindChild("_Jetpack");
            if (oldJP != null)
                DestroyObject(oldJP.gameObject);
            _jetpack.gameObject.transform.parent = newDogObj.transform;
        }

        // suitMaterial stays null until ChangeSuit has loaded one. Until then the prefab keeps its
        // default body material.
        if (suitMaterial != null)
            smr.material = suitMaterial;

		DogAnim anim = newDogObj.GetComponent<DogAnim>();
        anim.Initialize(_jetpack);

        Destroy(dogObject);
        dogObject = newDogObj;

		curBreedIndex = breedIndex;
    }

    /// <summary>
    /// Smoothed input. Update eases it toward the raw input every frame through Misc.TensionValue.
    /// </summary>
    Vector3 curAcc = new Vector3();

	/// <summary>
	/// Update adds throttle * maxSpeed * 5 * delta as a forward velocity change every frame.
	/// </summary>
	public float maxSpeed = 10.0f;
	
	/// <summary>
	/// Jetpack indices cycle from 0 to 2.
	/// </summary>
	private int nJets = 3;
	internal int curJetInd = -1;

	/// <summary>
	/// Above this throttle, turning lowers the effective throttle by up to this amount. Example:
	/// throttle 0.8 with full deflection (maxAcceleration 1) gives 0.8 - 0.3 = 0.5.
	/// </summary>
	public float TurnThrottleAmount = 0.3f;

	/// <summary>
	/// Non-player dogs use this in place of device or mouse input.
	/// </summary>
	internal Vector3 botAcceleration = new Vector3();

	/// <summary>
	/// The rate passed to TensionValue on all three axes, which sets how fast curAcc follows the
	/// input.
	/// </summary>
	public float AccelerationSensitivity = 5.0f;
	#endregion

	#region Health
	public float Health = 100.0f;

	/// <summary>
	/// Initialize copies this from Health, and Reset restores it.
	/// </summary>
	float startHealth = 100.0f;

	/// <summary>
	/// Clears _EnemyHealth after releasing it, so repeated calls release it only once.
	/// </summary>
	public void Release()
	{
		if (_EnemyHealth != null)
		{
			_EnemyHealth.Release();
			_EnemyHealth = null;
		}
		if (dogCamera != null)
		{
			dogCamera.Release();
		}
	}

	private bool prevPosSet = false;
	/// <summary>
	/// The seconds between the last two UpdateVelocity calls.
	/// </summary>
	internal float VelocityUpdateTime;
	private float lastVelUpdate = 0;

	public GUITexture PlayerTargetGUITexture;

	
	/// <summary>
	/// Back turns the dog 180 degrees. Left and Right turn it 90 degrees about its up axis.
	/// </summary>
	public enum DogRollType
    {
		Back = 0,
		Left,
		Right
    }
	/// <summary>
	/// These timings are defaults. DoRoll overwrites them for each roll.
	/// </summary>
	private DogRollType rollType = DogRollType.Back;
	float doRollAfter = 1.5f;
	float rollRotDuration = 0.8f;
    float rollCamDuration = 1f;
    float rollDuration = 3f;
	/// <summary>
	/// Impulse applied along local z once, when a roll starts.
	/// </summary>
	private float rollBoost = 100;
	private float camDist = -2.5f;

	/// <summary>
	/// Starts a roll and gives the dog a forward boost.
	/// </summary>
	/// <param name="dogRollType"></param>
	public void DoRoll(DogRollType dogRollType)
	{
		// Rolls are refused at a throttle of 0.2 or below, and while a roll is running. The camera
		// turns over rollCamDuration, and the body starts rotating at doRollAfter for
		// rollRotDuration. Example for Back: rollDuration = 1 + 0.6 = 1.6 s. For a side roll it is
		// 0.7 + 0.7 = 1.4 s.
		if (this.throttle <= 0.2f)
			return;

		if (inRoll)
			return;

		if (dogRollType == DogRollType.Back)
        {
			camDist = -2.5f;
			doRollAfter = 1f;
			rollCamDuration = 1f;
			rollRotDuration = 0.6f;
		}
        else
        {
			camDist = -1.5f;
			doRollAfter = 0.7f;
			rollCamDuration = 0.7f;
			rollRotDuration = 0.7f;
		}

        this.rigidbody.AddRelativeForce(new Vector3(0, 0, rollBoost), ForceMode.Impulse);

		this.rollType = dogRollType;
        this.rollStartTime = Time.time;
        this.inRoll = true;
        this.inRollAfter = false;
        this.inRollMid = false;

        rollDuration = doRollAfter + rollRotDuration;

        // Only the player has a camera. It turns 180 degrees for Back, -90 for Right and 90 for
        // Left.
        if (this.IsPlayer)
        {
            this.dogCamera.inRoll = true;
            if (rollType == DogRollType.Back)
            {
                this.dogCamera.DoCameraRot(true, 180, rollCamDuration, camDist);
            } 
			else if (rollType == DogRollType.Right)
			{
                this.dogCamera.DoCameraRot(true, -90, rollCamDuration, camDist);
            }
			else
            {
                this.dogCamera.DoCameraRot(true, 90, rollCamDuration, camDist);
            }
        }
	}
    /// <summary>
    /// Roll state. inRoll covers the whole roll, inRollAfter is set once body rotation begins, and
    /// rollStartRotQuat is the rotation taken at that moment.
    /// </summary>
    private float rollStartTime;
    bool inRoll = false;
    bool inRollAfter = false;
    Vector3 rollStartRot;
    Quaternion rollStartRotQuat;
    Vector3 rollStartUp;
    bool inRollMid = false;
	/// <summary>
	/// Calulates the velocity
	/// </summary>
	public void UpdateVelocity()
    {
        // The first call seeds prevPos, so the velocity starts at zero. After that the velocity is
        // displacement over elapsed time. Example: 2 units moved in 0.5 s gives 4 units/s. If no
        // time has passed, the raw displacement is kept.
        if (!prevPosSet)
        {
            prevPosSet = true;
            prevPos = this.rigidbody.position;
            lastVelUpdate = Time.time;
        }

        VelocityUpdateTime = Time.time - lastVelUpdate;

        Velocity = this.rigidbody.position - prevPos;
        if (VelocityUpdateTime > 0)
            Velocity /= VelocityUpdateTime;

        prevPos = this.rigidbody.position;
        lastVelUpdate = Time.time;
    }

    #endregion
    #region Weaponry
    public void NextWeapon()
    {
		// Wraps around the inventory. Example: with 3 slots and curGunInd 2, the next slot is 0.
		if (hasJetpack)
		{
			int ind = curGunInd+1;
			if (ind == inventoryItems.Count)
			{
				ind = 0;
			}
			_jetpack.ChangeGun(inventoryItems[ind].gunIndex);
			curGunInd = ind;
		}
	}
    #endregion
    #region Clothes

    /// <summary>
    /// Skips the call when the index is unchanged. Otherwise it loads
    /// "Dogs/Materials/Body/BodyMaterial_NN" and stores it in suitMaterial, which ChangeBreed
    /// reapplies to later dogs.
    /// </summary>
    public void ChangeSuit(int suitIndex)
	{
		if (curSuitIndex == suitIndex)
		{
			return;
		}

		curSuitIndex = suitIndex;

		string mpath = "Dogs/Materials/Body/BodyMaterial_" + curSuitIndex.ToString("00");
		suitMaterial = (Material)Resources.Load(mpath, typeof(Material));

		GameObject dog = transform.FindChild("_Dog").gameObject;
		if (dog == null)
		{
			return;
		}

		GameObject bodyObj = dog.transform.FindChild("Body").gameObject;
		SkinnedMeshRenderer smr = bodyObj.GetComponent<SkinnedMeshRenderer>();
		smr.material = suitMaterial;
	}
    #endregion

	/// <summary>
	/// -1 lets the first ChangeBreed call with 0 go ahead instead of being skipped as unchanged.
	/// </summary>
	internal int curBreedIndex = -1;

	private Material suitMaterial = null;
	/// <summary>
	/// Initialize applies this only to the player.
	/// </summary>
	public int InitBreedIndexd;

    /// <summary>
    /// Cycles the jetpack 0, 1, 2, 0. From -1 it goes to 0.
    /// </summary>
    public void ChangeJetpack()
	{
		int index = curJetInd;
		index++;
		if (index >= nJets)
		{
			index = 0;
		}
		ChangeJetpack(index);
	}
    #region Jetpack
    public void ChangeJetpack(int jetpackIndex)
	{
		// Adds the default slot (gun 0, ammo -1) before the unchanged-index check, so it happens
		// even when the jetpack is not replaced.
		if (inventoryItems.Count == 0)
		{
			InventoryItem ii = new InventoryItem();
			ii.dogController = this;
			ii.itemType = "gun";
			ii.gunIndex = 0;
			ii.ammo = -1;

			inventoryItems.Add(ii);
		}

		if (jetpackIndex == curJetInd)
		{
			return;
		}

		GameObject dog = transform.FindChild("_Dog").gameObject;
		if (dog == null)
		{
			return;
		}

		// Example: index 2 loads "Prefabs/Jetpacks/Jetpack_02".
		string jpInitFab = "Prefabs/Jetpacks/Jetpack_" + jetpackIndex.ToString("00");
		GameObject jetpackFab = (GameObject)Resources.Load(jpInitFab, typeof(GameObject));

		_jetpackGameObject = dog.transform.FindChild("_Jetpack").gameObject;

		// Releases whichever Jetpack is present, whether it is already tracked or only found on
		// the child, before that child is destroyed.
		if (_jetpack != null)
		{
			_jetpack.Release();
		}
		else
		{
			_jetpack = _jetpackGameObject.GetComponent<Jetpack>();
			if (_jetpack != null)
			{
				_jetpack.Release();
			}
		}

		Destroy(_jetpackGameObject);

		DogAnim anim = dog.GetComponent<DogAnim>();
		anim.Release();

		// This still reads the destroyed object's transform. That works because Unity defers
		// Destroy until the end of the frame, so the new jetpack spawns where the old one was.
		Vector3 pos = _jetpackGameObject.transform.position;
		Quaternion rot = _jetpackGameObject.transform.rotation;

		_jetpack = (Jetpack)((GameObject)Instantiate(jetpackFab, pos, rot)).GetComponent(typeof(Jetpack));
		_jetpack.transform.parent = dog.transform;
		_jetpack.name = "_Jetpack";
		// Passes the gun that the GunIndex setter stored while no jetpack existed.
		_jetpack.InitGunIndex = initGunIndex;
		_jetpack.Init(this);
		hasJetpack = true;

		// DogAnim was released above and is now reinitialised with the new jetpack.
		anim.Initialize(_jetpack);

		curJetInd = jetpackIndex;
	}
	#endregion
	#region Targets
	/// <summary>
	/// Destroys the old markers and then clones the targetObj template under targetsContObj for
	/// each enabled, active enemy. Each marker is linked to both dogs. Both objects are set only
	/// for the player, in Initialize.
	/// </summary>
	internal void CreateTargets()
	{
		while (targets.Count > 0)
		{
			GameObject obj = targets[0];
			targets.RemoveAt(0);
			Destroy(obj);
		}

		foreach (DogController dc in Level.CurrentLevel.Enemies)
		{
			if (dc.enabled && dc.gameObject.active)
			{
				GameObject targ = (GameObject)GameObject.Instantiate(targetObj);
				targ.transform.parent = targetsContObj.transform;
				targ.transform.localPosition = new Vector3(0, 0, 0);
				targ.transform.localRotation = new Quaternion();
				targ.name = this.name + "_Targ_" + dc.name;
				targ.SetActive(true);

				EnemyTarget et = targ.GetComponent<EnemyTarget>();
				et.DogController = dc;
				et.ParentDogController = this;
				et.hasDog = true;
				et.Init();

				targets.Add(targ);
				// Enemies that are in this dog's PlayerTeam.ActivePlayers get the friend material.
				// All others get the enemy material.
				if (!PlayerTeam.ActivePlayers.Contains(dc))
				{
					targ.transform.FindChild("_Mesh").gameObject.renderer.material = EnemyTarget.enemyMat;
				}
				else
				{
					targ.transform.FindChild("_Mesh").gameObject.renderer.material = EnemyTarget.friendMat;
				}
			}
		}
	}

	/// <summary>
	/// The "_Targets" child and the "_Target" template inside it.
	/// </summary>
	GameObject targetsContObj;
    GameObject  targetObj;
	#endregion
	#region Input
	/// <summary>
	/// For the player, Start overwrites these from saved data before Initialize runs.
	/// </summary>
	public int InitJetpackIndex;
	public int InitSuitIndex;
	#endregion

	#region Prefabs
	/// <summary>
	/// Absorbs damage before Health does. AddShield caps it at 100.
	/// </summary>
	public float Shield = 0;
	/// <summary>
	/// Things go bang.
	/// </summary>
	/// <param name="projObj"></param>
	/// <param name="damage"></param>
	/// <returns>Remaining health.</returns>
	internal float Hit(System.Object projObj, float damage)
	{
        // If health and shield together are already negative, both are zeroed and 0 is returned
        // with no further reaction.
        if (Health + Shield < 0)
        {
			Health = 0;
			Shield = 0;
			return 0;
		}

		// A hidden dog, or one still inside its respawn grace time, takes no damage and its health
		// is returned unchanged.
		if (!pVisible)
		{
			return Health;
		}

		if (justRespawned)
			return Health;

		// The shooter is found from the projectile type. It stays null for any other object and
		// for null, which the U debug key passes.
		DogController source = null;
        if (projObj is Bullet)
		{
			source = (projObj as Bullet).ownerDogController;
        }
		if (projObj is ProjectileShrapnel)
        {
			source = (projObj as ProjectileShrapnel).ownerDogCont;
        }
		if (projObj is LaserBeam)
		{
			source = (projObj as LaserBeam).bullet.ownerDogController;
        }

        if (projObj != null)
        {
            // A bot hit from within 30 units dodges with a random roll, since Random.Range(0, 2)
            // gives 0 or 1. DoRoll still refuses the roll at low throttle or during a roll.
            if (!IsPlayer)
            {
                float dist = Vector3.Distance((projObj as MonoBehaviour).gameObject.transform.position, this.transform.position);
                if (dist < 30)
                {
                    int rand = Random.Range(0, 2);
                    if (rand == 0)
                        this.DoRoll(DogRollType.Left);
                    else
                        this.DoRoll(DogRollType.Right);
                }
            }
        }

        // The shield absorbs damage first and any excess carries into health. Example: shield 10,
        // health 100, damage 25 leaves shield at -15, so health becomes 85 and shield 0.
        if (Shield > 0)
		{
			Shield -= damage;
			if (Shield < 0)
			{
				Health += Shield;
				Shield = 0;
			}
		}
        else
        {
			Health -= damage;
		}

		// In a network game only the player reports its integer health and updates the GUI, with
		// no hit flash or shield effect. Offline, both players and bots show the shield effect
		// while shield remains.
		if (DogFight.Current.IsNetworkGame)
		{
			if (IsPlayer)
            {
				DogFight.netClient.SendPlayerHealthChanged((int)Health);
				LevelGUI.Current.health.Health = Health;
				LevelGUI.Current.health.Shield = Shield;
			}
		}
		else
		{
			if (IsPlayer)
			{
				LevelGUI.Current.health.Health = Health;
				LevelGUI.Current.health.Shield = Shield;
				LevelGUI.Current.ShowPlayerHit();
				if (this.Shield > 0)
				{
					this.playerShield.ShowInterval(1, 1);
				}
			}
			else
            {
				if (this.Shield > 0)
				{
					this.playerShield.ShowInterval(1, 1);
				}
			}
		}

        // With a known killer, an explosion is spawned, and the killer's jetpack re-selects its
        // current inventory gun when that gun isn't index 0.
        if (Health <= 0)
        {
            if (source != null)
            {
				DogFight.Current.CreateExplosion(0, this.gameObject.transform.position, this.gameObject.transform.localScale, 2, 0);
				int sourceGunIndex = source.inventoryItems[source.curGunInd].gunIndex;

				if (sourceGunIndex > 0)
				{
					source._jetpack.ChangeGun(sourceGunIndex);
				}
			}
			if (IsPlayer)
			{
				// The killer's team gains one point only when it has a team that differs from this
				// dog's team.
				if (source != null)
				{
                    if (source.team != null)
                    {
                        if (source.team != this.team)
                        {
							source.team.Score += 1;
						}
                    }
				}

                if (DogFight.Current.IsNetworkGame)
                {
                    // The dead network player is hidden and reports its killer's id, or -1 when
                    // the killer is unknown, before the level handles the death.
                    Visible = false;

					int killerID = -1;
                    if (source != null)
                        killerID = source.playerID;

					DogFight.netClient.SendPlayerKilled(killerID);

					Level.CurrentLevel.PlayerKilled();
				}
                else
                {
					Level.CurrentLevel.ResetShip();
				}
			}
			else
			{
				if (source != null)
				{
					if (source.team != null)
					{
						if (source.team != this.team)
						{
							source.team.Score += 1;
						}
					}
				}
				// A bot with a DogBot hands the death to it. Otherwise the dog respawns itself
				// through Reset.
				DogBot db = GetComponent<DogBot>();
				if (db != null)
                {
					db.Killed();
				}
                else
                {
					Reset();
				}
			}
		}

		// Can be negative, because health is not clamped on death.
		return Health;
	}

    internal PickupItem closePickupItem;
    internal float closePickupItemDistance;
    internal bool hasClosePickupItem;
    public PlayerShield playerShield;
    /// <summary>
    /// Created in Start for the player when the level has a camera object and a camera.
    /// </summary>
    internal RenderTexture cameraRenderTexture;
    internal bool hasRenderTexture;

    /// <summary>
    /// Respawns the dog: stats are restored, justRespawned starts the grace period that Update
    /// ends, and the inventory is trimmed to slot 0. A bot switches to its jetpack's InitGunIndex.
    /// The player switches to curGunInd, which was just set to 0. Needs a jetpack and at least one
    /// respawn object.
    /// </summary>
    public void Reset()
	{
		throttle = 0;
		wantedThrottle = 0;
		yawAcc = 0;
		pitchAcc = 0;
		Health = startHealth;
		Shield = 0;
		respawnTime = Time.time;
		justRespawned = true;
		while (inventoryItems.Count > 1)
        {
			inventoryItems.RemoveAt(1);
		}

		curGunInd = 0;

		int gunIndex = _jetpack.InitGunIndex;
		
		if (this.IsPlayer)
			gunIndex = curGunInd;

		_jetpack.ChangeGun(gunIndex);

		
		if (DogFight.Current.IsNetworkGame)
		{
			int len = Level.CurrentLevel.RespawnObjects.Count;
			// Random.Range with ints excludes the upper bound, so any respawn object can be
			// picked.
			int index = Random.Range(0, len);

			this.rigidbody.transform.position = Level.CurrentLevel.RespawnObjects[index].transform.position;
			this.rigidbody.transform.rotation = Level.CurrentLevel.RespawnObjects[index].transform.rotation;
		}
		else
        {
			int len = Level.CurrentLevel.RespawnObjects.Count;
			int index = Random.Range(0, len);

			this.rigidbody.transform.position = Level.CurrentLevel.RespawnObjects[index].transform.position;
			this.rigidbody.transform.rotation = Level.CurrentLevel.RespawnObjects[index].transform.rotation;
		}

		if (IsPlayer)
		{
			LevelGUI.Current.ThrottleSlider.Value = 0;
			LevelGUI.Current.health.Health = Health;
			LevelGUI.Current.health.Shield = Shield;
		}

		// Velocities are cleared so no momentum from before death carries over.
		this.rigidbody.velocity = new Vector3(0, 0, 0);
		this.rigidbody.angularVelocity = new Vector3(0, 0, 0);
		
		if (DogFight.Current.IsNetworkGame)
		{
			DogFight.netClient.SendPlayerHealthChanged(System.Convert.ToInt32(startHealth));
			DogFight.netClient.SendPlayerActivated();
		}
	}

    #endregion
    #region Accessors
    /// <summary>
    /// Sets only the target. Update moves the applied throttle toward it over time.
    /// </summary>
    public void SetThrottle(float val)
	{
		wantedThrottle = val;

		if (wantedThrottle > 1)
			wantedThrottle = 1;
		if (wantedThrottle < 0)
			wantedThrottle = 0;
	}
	/// <summary>
	/// Stored here and passed to the jetpack in Update.
	/// </summary>
	public void SetFireGuns(bool fireGunsDown)
	{
		fireGuns = fireGunsDown;
	}
	#endregion

	#region Init
	bool isInit = false;
	/// <summary>
	/// Runs once, guarded by isInit. If no jetpack is tracked yet, it uses a Jetpack already on
	/// "_Jetpack", or builds one from InitJetpackIndex. The later ChangeJetpack call then only
	/// makes sure the default slot exists when the jetpack was built here. When an existing jetpack
	/// was found, curJetInd is still -1, so that call replaces it with prefab InitJetpackIndex.
	/// </summary>
	public void Initialize()
	{
		if (isInit)
			return;

		startPosition = gameObject.transform.position;
		startRotation = gameObject.transform.rotation;
		startHealth = Health;

		if (!hasJetpack)
		{
			curJetInd = -1;
			Transform child = this.transform.FindChild("_Dog");
			if (child != null)
			{
				_jetpackGameObject = child.FindChild("_Jetpack").gameObject;
				_jetpack = _jetpackGameObject.GetComponent<Jetpack>();
				if (_jetpack == null)
				{
					curJetInd = -1;
					ChangeJetpack(InitJetpackIndex);
				}
				else
				{
					_jetpack.Init(this);
					hasJetpack = true;
				}
			}
			else
			{
				Debug.Log("Dog Not Found", gameObject);
			}
		}

		ChangeSuit(InitSuitIndex);
		if (IsPlayer)
		{
            targetsContObj = transform.FindChild("_Targets").gameObject;
			targetObj = targetsContObj.transform.FindChild("_Target").gameObject;
            CreateTargets();
		}

		ChangeJetpack(InitJetpackIndex);		
		if (IsPlayer)
		{
			ChangeBreed(InitBreedIndexd);
		}
		isInit = true;
	}
	#endregion

	internal bool justRespawned;
	internal float respawnTime;
    /// <summary>
    /// Seconds after Reset during which Hit ignores damage.
    /// </summary>
    internal float RespawnNotVulnerableTime = 2.0f;

	#region Public Access

	public int BreedIndex
	{
		get
		{
			return curBreedIndex;
		}
	}

	public int JetpackIndex
	{
		get
		{
			return curJetInd;
		}
	}

	public int SuitIndex
	{
		get
		{
			return curSuitIndex;
		}
	}

	/// <summary>
	/// Before a jetpack exists, the value is kept in initGunIndex for ChangeJetpack to use. After
	/// that it becomes the jetpack's InitGunIndex and is applied at once. The getter returns the
	/// jetpack's own gun index, not the inventory slot.
	/// </summary>
	public int GunIndex
	{
		get
		{
			if (_jetpack == null)
            {
				return initGunIndex;
            }
			return _jetpack.curGunInd;
		}
		set
        {
			if (_jetpack == null)
			{
				initGunIndex = value;
			}
            else
            {
				_jetpack.InitGunIndex = value;
				_jetpack.ChangeGun(value);
			}
		}
	}

	int initGunIndex = 0;

	public bool Visible
	{
		get
        {
			return pVisible;
        }
		// Every gun's laser beam and shrapnel objects are deactivated first. When both the dog and
		// the jetpack are visible, the jetpack, body and tail are shown and the ears and head are
		// hidden. Otherwise all four body parts follow visibleWithoutJetpack.
		set
		{
			pVisible = value;

			hasJetpack = _jetpack != null;

			bool visible = pVisible && jpVisible;
			// Example: pVisible true and jpVisible false give visible false and
			// visibleWithoutJetpack true, so the whole dog shows without its jetpack. With
			// pVisible false, everything is hidden.
			bool visibleWithoutJetpack = pVisible && !visible;

			if (hasJetpack)
            {
                foreach (Gun g in _jetpack.Guns)
                {
                    Laser laser = g.projectileObject.GetComponent<Laser>();
                    if (laser != null)
                    {
                        laser.laserBeamObject.SetActiveRecursively(false);
                    }

                    ProjectileWithShrapnels projShr = g.projectileObject.GetComponent<ProjectileWithShrapnels>();
                    if (projShr != null)
                    {
                        projShr.shrapnelProjectile.SetActiveRecursively(false);
                    }
                }
            }

            if (visible)
            {
                if (hasJetpack)
                    _jetpack.gameObject.SetActiveRecursively(true);

                if (dogObject != null)
                {
                    dogObject.transform.FindChild("Body").gameObject.SetActiveRecursively(true);
                    dogObject.transform.FindChild("Ears").gameObject.SetActiveRecursively(false);
                    dogObject.transform.FindChild("Head").gameObject.SetActiveRecursively(false);
                    dogObject.transform.FindChild("Tail").gameObject.SetActiveRecursively(true);
                }
            }
            else
            {
                if (hasJetpack)
                    _jetpack.gameObject.SetActiveRecursively(visible);

                if (dogObject != null)
                {
                    dogObject.transform.FindChild("Body").gameObject.SetActiveRecursively(visibleWithoutJetpack);
                    dogObject.transform.FindChild("Ears").gameObject.SetActiveRecursively(visibleWithoutJetpack);
                    dogObject.transform.FindChild("Head").gameObject.SetActiveRecursively(visibleWithoutJetpack);
                    dogObject.transform.FindChild("Tail").gameObject.SetActiveRecursively(visibleWithoutJetpack);
                }
            }
        }
			
	}

	public bool JetpackVisible
	{
		get
		{
			return jpVisible;
		}
		// "_Dog" and "_Jetpack" are found again on every call. Head and ears, with their
		// renderers, are shown only while the jetpack is hidden, and the tail stays on. Start
		// calls this setter to apply the initial state.
		set
		{
			jpVisible = value;

			dogObject = transform.FindChild("_Dog").gameObject;
			_jetpackGameObject = dogObject.transform.FindChild("_Jetpack").gameObject;

			_jetpackGameObject.gameObject.SetActive(jpVisible);

			if (hasJetpack)
            {
				_jetpack.gameObject.gameObject.SetActive(jpVisible);
				foreach (Gun g in _jetpack.Guns)
				{
					Laser laser = g.projectileObject.GetComponent<Laser>();
					if (laser != null)
					{
						laser.laserBeamObject.gameObject.SetActive(false);
					}
				}
			}

			dogObject = transform.Find("_Dog").gameObject;
			GameObject h = dogObject.transform.FindChild("Head").gameObject;
			GameObject e = dogObject.transform.FindChild("Ears").gameObject;
			GameObject t = dogObject.transform.FindChild("Tail").gameObject;

			h.SetActive(!jpVisible);
			h.GetComponent<SkinnedMeshRenderer>().enabled = !jpVisible;
			e.SetActive(!jpVisible);
			e.GetComponent<SkinnedMeshRenderer>().enabled = !jpVisible;
			t.SetActive(true);
			t.GetComponent<SkinnedMeshRenderer>().enabled = true;
		}
	}
	#endregion

	#region Velocity
	Vector3 prevPos = new Vector3();
	internal Vector3 Velocity = new Vector3();
	#endregion
	#region Rotation
	/// <summary>
	/// The pitch, yaw and roll rates applied last. For isNetDog dogs, Update rotates by this value
	/// and does nothing else.
	/// </summary>
	internal Vector3 curRotationAcceleration = new Vector3();

	/// <summary>
	/// Scales the normalized input per axis. Off Windows, the x and y factors are swapped.
	/// </summary>
	Vector3 AccelerationFactor = new Vector3(3, 3, 1);
	#endregion
	#region Targeting
	/// <summary>
	/// The player's aim point, recomputed at the end of each Update.
	/// </summary>
	internal Vector3 FireTarget = new Vector3();
	#endregion

	#region Throttle
	/// <summary>
	/// The getter returns the applied, eased throttle, while the setter sets the clamped target.
	/// </summary>
	public float Throttle
	{
		get
		{
			return throttle;
		}
		set
		{
			SetThrottle(value);
		}
	}
	#endregion

	void Start()
	{
		// Does nothing until DogFight is initialised. In that case Initialize is not reached from
		// here either.
		if (!DogFight.IsInit)
			return;

		if (IsPlayer)
		{
			InitJetpackIndex = DogFight.Data.DogJetpackIndex;
			InitSuitIndex = DogFight.Data.DogSuitIndex;

			if (Level.CurrentLevel.levelCameraObject != null && Level.CurrentLevel.levelCamera != null)
			{
				int rtWidth, rtHeight;

				// Sets the render texture scale. Setting 1 renders at 75% and setting 2 at 50%,
				// and anything else at full size. Example: 1920x1080 with setting 1 gives
				// 1440x810.
				switch (DogFight.Data.RenderingResolution)
				{
					case 1:
                        {
							rtWidth = (int)(Screen.width * 0.75f);
							rtHeight = (int)(Screen.height * 0.75f);
							break;
						}
					case 2:
                        {
							rtWidth = (int)(Screen.width * 0.5f);
							rtHeight = (int)(Screen.height * 0.5f);
							break;
						}
					default:
                        {
							rtWidth = Screen.width;
							rtHeight = Screen.height;
							break;
						}
				}

				cameraRenderTexture = new RenderTexture(rtWidth, rtHeight, 0, RenderTextureFormat.Default);
				cameraRenderTexture.name = "DogCameraRenderTexture";
				cameraRenderTexture.MarkRestoreExpected();
				hasRenderTexture = true;

				this.dogCamera.dogCamera.targetTexture = cameraRenderTexture;
                dogCamera.dogCamera.farClipPlane = DogFight.Data.QualityDrawDistance;

				// With refraction on, the current material only receives the texture. With it off,
				// the level's plain camera material is used when one is given, and otherwise
				// _RefractTex is cleared.
				if (DogFight.Data.EnableRefraction)
				{
					Level.CurrentLevel.levelCameraObject.renderer.material.mainTexture = cameraRenderTexture;
				}
				else
				{
					if (Level.CurrentLevel.levelCameraTextureMaterial != null)
					{
						Level.CurrentLevel.levelCameraObject.renderer.material = Level.CurrentLevel.levelCameraTextureMaterial;
						Level.CurrentLevel.levelCameraObject.renderer.material.mainTexture = cameraRenderTexture;
					}
					else
					{
						Level.CurrentLevel.levelCameraObject.renderer.material.mainTexture = cameraRenderTexture;
						Level.CurrentLevel.levelCameraObject.renderer.material.SetTexture("_RefractTex", null);
					}
				}

				Level.CurrentLevel.levelCamera.gameObject.SetActive(true);

				this.dogCamera.dogCamera.GetComponent<GUILayer>().enabled = false;
			}
		}

		Initialize();

		// team copies PlayerTeam, and the dog adds itself once to ActivePlayers. CreateTargets
		// reads that list to colour markers.
		if (this.PlayerTeam != null)
		{
			team = this.PlayerTeam;

			if (!team.ActivePlayers.Contains(this))
			{
				team.ActivePlayers.Add(this);
			}
		}

		if (DogFight.Current.IsNetworkGame && IsPlayer)
		{
			playerID = DogFight.Current.CurrentPlayerID;
		}

		JetpackVisible = this.jpVisible;
	}

	internal int playerID = -1;
	List<ParticleSystem> particleSystems = new List<ParticleSystem>();
	internal float _teamTempDist;
	public bool isNetDog = false;

	void Update()
	{
		if (!DogFight.IsInit)
			return;



		// Windows debug keys. U hits any dog for 1, while Keypad1 gives the player gun 1 with 50
		// ammo and P spawns an explosion.
		if (DogFight.IsWindows)
		{
			if (IsPlayer)
			{
				if (Input.GetKeyDown(KeyCode.U))
				{
					Hit(null, 1);
				}
				if (Input.GetKeyDown(KeyCode.Keypad1))
				{
					AddGunToInventory(1, 50);
				}
				if (Input.GetKeyDown(KeyCode.P))
				{
					DogFight.Current.CreateExplosion(0, this.rigidbody.position, transform.localScale, 2, 0);
				}

			}
			else
			{
				if (Input.GetKeyDown(KeyCode.U))
				{
					Hit(null, 1);
				}
			}
		}

		if (isNetDog)
		{
			// Multiplying by delta * 30 makes the rate per frame at 30 fps, whatever the real
			// frame rate.
			Vector3 rot = curRotationAcceleration * Time.deltaTime * 30;
			rigidbody.transform.Rotate(rot.x, rot.y, rot.z);
			return;
		}

		if (Level.CurrentLevel == null)
			return;

		// While the level is disabled, the dog is frozen and stops firing, but particles still
		// follow the throttle.
		if (!Level.CurrentLevel.isEnabled)
		{
			this.rigidbody.velocity = new Vector3();
			this.rigidbody.angularVelocity = new Vector3();
			fireGuns = false;
			if (hasJetpack)
			{
				_jetpack.Fire = fireGuns;
				_jetpack.ParticleControlValue = throttle;
			}
			return;
		}

        if (justRespawned)
        {
            float dt = Time.time - respawnTime;

            if (dt > RespawnNotVulnerableTime)
            {
				justRespawned = false;
			}
        }

		float delta = Time.deltaTime;

		float lowThrottleLimit = 0.2f;
		DogFight.SaveData data = DogFight.Data;
		float accBoost = data.AccelerationSensitivity;

		// The roll takes over the whole frame, so there is no input, throttle change or thrust
		// until it ends. First it waits until doRollAfter, then it records the rotation and starts
		// the camera return. Then it rotates by the fraction ddt of the turn.
		if (inRoll)
		{
			float dt = Time.time - rollStartTime;

            if (inRollAfter)
            {
				// This test and the next are both the same as dt > rollDuration, because DoRoll
				// sets rollDuration to doRollAfter + rollRotDuration.
				if (dt - doRollAfter > rollRotDuration)
				{
					if (dt > rollDuration)
					{
						inRoll = false;

						if (IsPlayer)
						{
							dogCamera.DoCameraRot(true, 0, 0.3f, 0);
						}
					}
				}
				else
                {
					// Example for Back: dt 1.3, doRollAfter 1 and rollRotDuration 0.6 give ddt
					// 0.5, which is a 90-degree turn.
					float ddt = (dt - doRollAfter) / rollRotDuration;

					if (this.rollType == DogRollType.Back)
                    {
						// The rotation is reset to the recorded one each frame before turning, so
						// the angle is set from ddt rather than added up frame by frame.
						this.rigidbody.transform.rotation = rollStartRotQuat;
						this.rigidbody.transform.Rotate(0, 180 * ddt, 0);
					}
					else if (rollType == DogRollType.Right)
					{
						this.rigidbody.rotation = rollStartRotQuat * Quaternion.AngleAxis(90f * ddt, rigidbody.transform.up);
					}
                    else
                    {
						this.rigidbody.rotation = rollStartRotQuat * Quaternion.AngleAxis(-90f * ddt, rigidbody.transform.up);
					}
                }
            }
            else
            {
				if (dt > doRollAfter)
				{
					if (IsPlayer)
                    {
						if (rollType == DogRollType.Back)
						{
							dogCamera.DoCameraRot(true, 0, rollRotDuration, camDist - 0.2f);
						}
						else if (rollType == DogRollType.Right)
						{
							dogCamera.DoCameraRot(true, 0, rollCamDuration, 0);
						}
						else
						{
							dogCamera.DoCameraRot(true, 0, rollCamDuration, 0);
						}
					}
					rollStartRot = this.rigidbody.transform.localEulerAngles;
					rollStartRotQuat = this.rigidbody.rotation;
					rollStartUp = this.rigidbody.transform.right;

					inRollAfter = true;
				}
				else if (dt > rollCamDuration)
				{
					inRollMid = true;
				}				
			}

			return;
		}

		if (DogFight.IsWindows && !DogFight.DebugAndroid)
		{
			if (Input.GetKeyDown(KeyCode.T))
			{
				DoRoll(DogRollType.Back);
			}
			if (Input.GetKeyDown(KeyCode.H))
			{
				DoRoll(DogRollType.Right);
			}
			if (Input.GetKeyDown(KeyCode.F))
			{
				DoRoll(DogRollType.Left);
			}

		}

		float sensitivityBoost = accBoost;

		// Below a throttle of 0.2, turning sensitivity fades in a straight line. Example: throttle
		// 0.1 with sensitivity 5 gives 2.5.
		if (this.LowThrottleFade && throttle < lowThrottleLimit)
		{
			sensitivityBoost = throttle / lowThrottleLimit * sensitivityBoost;
		}

		if (!IsPlayer)
		{
			if (hasJetpack)
			{
				_jetpack.Fire = fireGuns;
				_jetpack.ParticleControlValue = throttle;
			}
		}
		else
		{
			bool fgun = fireGuns;
			if (DogFight.IsWindows && !DogFight.DebugAndroid && IsPlayer)
			{
				fgun = fireGuns || Input.GetKey(KeyCode.LeftControl);
			}
			if (hasJetpack)
			{
				_jetpack.Fire = fgun;
				_jetpack.ParticleControlValue = throttle;
			}
		}
		if (IsPlayer)
		{
			// A raises the wanted throttle by 1 per second, and Y or Z lowers it. The GUI slider
			// value is kept in step.
			if (Input.GetKey(KeyCode.A))
			{
				this.wantedThrottle += delta;
				if (wantedThrottle > 1)
					wantedThrottle = 1;
				LevelGUI.Current.ValueThrottle = wantedThrottle;
			}
			if (Input.GetKey(KeyCode.Y) || Input.GetKey(KeyCode.Z))
			{
				this.wantedThrottle -= delta;
				if (wantedThrottle < 0)
					wantedThrottle = 0;
				LevelGUI.Current.ValueThrottle = wantedThrottle;
			}
		}

		// Clamped again because wantedThrottle is internal and can be written directly.
		if (wantedThrottle > 1)
			wantedThrottle = 1;
		if (wantedThrottle < 0)
			wantedThrottle = 0;

		// Moves at 0.3 per second, so going from 0 to 1 takes about 3.3 s. Particle emission is
		// set to 100 * throttle only while the throttle is changing.
		if (this.throttle != this.wantedThrottle)
		{
			if (throttle < wantedThrottle)
			{
				throttle += delta * 0.3f;
				if (throttle > wantedThrottle)
				{
					throttle = wantedThrottle;
				}
			}
			if (throttle > wantedThrottle)
			{
				throttle -= delta * 0.3f;
				if (throttle < wantedThrottle)
				{
					throttle = wantedThrottle;
				}
			}

			foreach (ParticleSystem ps in this.particleSystems)
			{
				ps.emissionRate = 100f * throttle;
			}
		}

		float internalThrottle = throttle;

		Vector3 acc;

		// The player's input is the on-screen stick (y flipped, scaled to 75%) or the
		// accelerometer (axes swapped, with x negated). Bots use botAcceleration.
		if (IsPlayer)
		{
			if (DogFight.Data.UseOnScreenControls)
			{
				acc = new Vector3(guiRotate.x, -guiRotate.y, 0);
				acc *= 0.75f;
			}
			else
			{
				acc = Input.acceleration;
				float t = -acc.x;
				acc.x = acc.y;
				acc.y = t;
			}
		}
		else
		{
			acc = botAcceleration;
		}

		// On a device, tilt is recentred by the saved calibration. On Windows, the mouse position
		// is mapped across the calibrated range. Example: a centred mouse maps to min + 0.5 *
		// range, the middle of the range.
		if (DogFight.DebugAndroid | !DogFight.IsWindows)
		{
			if (this.IsPlayer && !DogFight.Data.UseOnScreenControls)
			{
				acc.x = acc.x - data.AccelerationXCenter;
				acc.y = acc.y - data.AccelerationYCenter;
				acc.z = acc.z - data.AccelerationZCenter;
			}
		}
		else if (DogFight.IsWindows && IsPlayer && !DogFight.Data.UseOnScreenControls)
		{
			Vector2 a = new Vector2();
			a.x = Input.mousePosition.x / Screen.width;
			a.y = Input.mousePosition.y / Screen.height;
			Vector3 accRange = data.accRange();
			a.x *= accRange.x;
			a.y *= accRange.y;
			a.x += data.AccelerationMinX;
			a.y += data.AccelerationMinY;

			acc = a;
		}

		if (!isNetDog)
		{
			Vector3 accelerationSensitivity = new Vector3(AccelerationSensitivity, AccelerationSensitivity, AccelerationSensitivity);
			Vector3 accelerationFactor = AccelerationFactor;
			Vector3 accelerationRange = data.accRange();

            // With on-screen controls the input is smoothed within -1 to 1 and divided by 2, so
            // the normalized value lies between -0.5 and 0.5.
            if (DogFight.Data.UseOnScreenControls && IsPlayer)
            {

				accelerationRange = new Vector3(2, 2, 2);

				curAcc.x = Misc.TensionValue(curAcc.x, acc.x, -1, 1, accelerationSensitivity.x, delta);
				curAcc.y = Misc.TensionValue(curAcc.y, acc.y, -1, 1, accelerationSensitivity.y, delta);
				curAcc.z = Misc.TensionValue(curAcc.z, acc.z, -1, 1, accelerationSensitivity.z, delta);

			}
			else
            {
				curAcc.x = Misc.TensionValue(curAcc.x, acc.x, data.AccelerationMinX, data.AccelerationMaxX, accelerationSensitivity.x, delta);
				curAcc.y = Misc.TensionValue(curAcc.y, acc.y, data.AccelerationMinY, data.AccelerationMaxY, accelerationSensitivity.y, delta);
				curAcc.z = Misc.TensionValue(curAcc.z, acc.z, -1, 1, accelerationSensitivity.z, delta);

			}

			Vector3 nAcc = new Vector3(curAcc.x / accelerationRange.x, curAcc.y / accelerationRange.y, curAcc.z / accelerationRange.z);

			// On Windows, x drives yaw and y drives pitch. Device tilt uses yaw = -y and pitch =
			// x. With the default factors (3, 3, 1), swapping x and y changes nothing.
			if (DogFight.IsWindows && !DogFight.DebugAndroid && IsPlayer)
			{
				nAcc.x *= accelerationFactor.x;
				nAcc.y *= accelerationFactor.y;
				nAcc.z *= accelerationFactor.z;

				yawAcc = nAcc.x * sensitivityBoost;
				pitchAcc = nAcc.y * sensitivityBoost;
			}
			else
			{
				nAcc.x *= accelerationFactor.y;
				nAcc.y *= accelerationFactor.x;
				nAcc.z *= accelerationFactor.z;

				if (DogFight.Data.UseOnScreenControls && IsPlayer)
                {
					yawAcc = nAcc.x * sensitivityBoost;
					pitchAcc = nAcc.y * sensitivityBoost;
				}
				else
				{
					yawAcc = -nAcc.y * sensitivityBoost;
					pitchAcc = nAcc.x * sensitivityBoost;
				}
			}

			// The average absolute deflection of x and y. Used with TurnThrottleAmount so that
			// turning cuts the effective throttle.
			float maxAcceleration = (Mathf.Abs(nAcc.x) + Mathf.Abs(nAcc.y)) / 2;

			if (internalThrottle > TurnThrottleAmount)
			{
				internalThrottle -= (maxAcceleration * TurnThrottleAmount);
			}

			curRotationAcceleration.x = pitchAcc;
			curRotationAcceleration.y = yawAcc;
			curRotationAcceleration.z = rollAcc;

			float m = delta * 30;

			rigidbody.transform.Rotate(pitchAcc * m, yawAcc * m, rollAcc * m);
			// The visual model leans with the input: it pitches by pitch * 5 and banks by yaw * -5
			// degrees.
			dogObject.transform.localEulerAngles = new Vector3(pitchAcc * 5, 0, yawAcc * -5);
		}

		// Example: throttle 1, maxSpeed 10 and delta 0.02 add 1 unit/s of forward velocity this
		// frame.
		this.rigidbody.AddRelativeForce(new Vector3(0, 0, internalThrottle * maxSpeed * 5 * delta), ForceMode.VelocityChange);

		if (IsPlayer)
		{

			// The weapon button appears only when there is more than one inventory slot.
			if (this.inventoryItems.Count > 1)
				LevelGUI.Current.WeaponButton.gameObject.SetActive(true);
			else
				LevelGUI.Current.WeaponButton.gameObject.SetActive(false);


			if (DogFight.IsWindows)
			{
				// X cycles jetpacks with the same wrap as ChangeJetpack(), and C moves to the next
				// weapon.
				if (Input.GetKeyDown(KeyCode.X))
				{
					int index = curJetInd;
					index++;
					if (index == nJets)
					{
						index = 0;
					}
					ChangeJetpack(index);
				}
				if (Input.GetKeyDown(KeyCode.C) && hasJetpack)
				{
					NextWeapon();
				}
			}

			// When the camera is not looking away, the dog aims at the viewport point (0.5,
			// 0.625), 10 units out, slightly above the centre. Otherwise it aims 10 units along
			// the gun mount's forward.
			if (Mathf.Abs(dogCamera.currentLookAngles.x) < 0.1f && Mathf.Abs(dogCamera.currentLookAngles.y) < 0.1f)
			{
				FireTarget = dogCamera.dogCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.625f, 10));
			}
			else
			{
				FireTarget = _jetpack.gunsParent.transform.position + _jetpack.gunsParent.transform.forward * 10;
			}
		}
	}

	public bool LowThrottleFade = true;

	/// <summary>
	/// The current "_Dog" child, which ChangeBreed replaces.
	/// </summary>
	public GameObject dogObject;
	public GameObject initJetpackObejct;
	internal bool IsPlayer = false;

	#region Start Position
	Vector3 startPosition;

	Quaternion startRotation;
	#endregion

	#region GUI

	/// <summary>
	/// The on-screen stick vector that Update reads when on-screen controls are enabled.
	/// </summary>
	internal Vector2 guiRotate = new Vector2();
	internal Vector2 guiLook = new Vector2();

	#endregion

	/// <summary>
	/// Copied from PlayerTeam in Start. Hit compares it with the killer's team.
	/// </summary>
	internal Team team;
	public Team PlayerTeam;
	public bool RotateCamera;

	internal EnemyHealth _EnemyHealth = null;
}
