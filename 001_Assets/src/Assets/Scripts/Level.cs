/*
 * Keeps the state of one dogfight scene: the local player, enemy dogs, teams, respawn points,
 * destructibles, pickup items and networked moveables. Start checks that DogFight is initialised,
 * gathers these from named children and tags, sets up an optional refraction render texture and
 * preloads dog parts. In a network game the level then stays disabled until StartNetworkLevel
 * places the player. Update polls keys, filters the accelerometer into AccelerationRotation and
 * places the target marker over the closest enemy. Network callbacks find dogs by playerID in
 * Enemies and moveables by id, and the Enabled property pauses or resumes the GUI and enemies
 * together.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pixel.Server.Clients.DogFight.Data;

public class Level : MonoBehaviour
{
	public Camera levelCamera;
	public GameObject levelCameraObject;
	public Material levelCameraTextureMaterial;
	public Camera levelRefractionCamera;
	
	/// <summary>
	/// Set in Start only after the DogFight.IsInit check passes, and cleared by LeaveGame; the
	/// static Log does nothing while it is null.
	/// </summary>
	public static Level CurrentLevel;
	
	public GameObject player;
	public DogController playerController;
	/// <summary>
	/// Recomputed every enabled Update from the low-pass filtered accelerometer.
	/// </summary>
	public Quaternion AccelerationRotation = new Quaternion();
	
	/// <summary>
	/// Overwritten from the player's transform in Start for local games, or from the chosen respawn
	/// point in StartNetworkLevel.
	/// </summary>
	private Vector3 startPosition = new Vector3(00.0f, 01.7f, -10f);
	private Quaternion startRotation = new Quaternion(270, 0.0f, 0.0f, 0f);

	public int SongIndex = 0;
	public bool SongUsePlaylist = false;
	public bool SongPlaylistRandom = true;
	public string SongPlaylist = string.Empty;

	/// <summary>
	/// Rebuilt by GetTeams from the components under the "_Teams" child.
	/// </summary>
	internal List<Team> Teams = new List<Team>();	
	
	public Team playerTeam;
	
	internal GameObject enemiesObj;
	/// <summary>
	/// Filled by GetRespawnObjects; StartNetworkLevel indexes it with the respawn index held by
	/// netClient, so that index must be below its count.
	/// </summary>
	internal List<GameObject> RespawnObjects = new List<GameObject>();
	/// <summary>
	/// Holds the components under "_Enemies" plus the network dogs added by CreateNetworkPlayer;
	/// FindNetworkDogByID scans it in order.
	/// </summary>
	internal List<DogController> Enemies = new List<DogController>();
	
	public int CurrentRespawnIndex = 0;
	
	public bool isEnabled = true;
	private GameObject networkEnemyPrefab;
	
	/// <summary>
	/// Chosen by UpdateClosestEnemy and read by Update to place PlayerTargetGUITexture.
	/// </summary>
	private DogController ClosestEnemy = null;

	internal List<Destructible> destructibleObjects = new List<Destructible>();
	
	private float updateClosestInterval = 0.5f;
	/// <summary>
	/// Starting at 6.0 delays the first throttled refresh: Time.time - 6.0 &lt; 0.5 holds until
	/// Time.time reaches 6.5 seconds, unless a caller passes now = true.
	/// </summary>
	private float updateClosestTime = 6.0f;
	
	public GameObject GUIPlayer;
	public GameObject GUIMain;
	public GameStats GameStatsObject;

	/// <summary>
	/// Copied from DogFight.Current.IsMaster; it decides whether moveables run their ConstantForce
	/// and whether Start sends the initial moveable state.
	/// </summary>
	internal bool isMaster = false;
	
	private bool guiVisible = true;

	/// <summary>
	/// Keyed by Moveable data id. In a network game Start numbers the ids 1..n as Count + 1, so
	/// each key equals the id stored in the moveable's data.
	/// </summary>
	private SortedList<int, Moveable> moveables = new SortedList<int, Moveable>();
	
	public bool PreloadJetpacks = true;
	public bool PreloadGuns = true;
	public bool PreloadSuits = true;
	public bool PreloadDogs = true;
	
	public GameObject flareObject;
	public GameObject pickupObjectsContainer;
	/// <summary>
	/// Filled in Start from the direct children of pickupObjectsContainer that carry a PickupItem.
	/// </summary>
	private List<PickupItem> pickupItems = new List<PickupItem>();
	public float pickupObjectMaxDistance = 30.0f;
	public float pickupObjectMaxAngle = 180.0f;
	public float pickupObjectMinAngleDistance = 5.0f;
	public ShieldTextureRenderer playerShieldTextureRenderer;
	
	public Color ambientLight = Color.black;
	
	internal int currentDifficulty = 0;
	private RenderTexture refractionRenderTexture;
	internal bool hasRefractionCamera = false;
	
	/// <summary>
	/// Returns the first item in list order that passes the tests, not the nearest one. The test
	/// point is the dog's rigidbody raised 0.75 units. An item passes if it is closer than
	/// pickupObjectMaxDistance and either lies within pickupObjectMaxAngle of the dog's forward or
	/// is closer than pickupObjectMinAngleDistance. With the defaults 30, 180 and 5, an item 20
	/// units straight behind gives an angle of 180 and fails, while one 4 units behind passes on
	/// distance.
	/// </summary>
	public PickupItem FindClosePickupItem(DogController dogCont)
	{
		Vector3 mPos = dogCont.rigidbody.position;
		mPos.y += 0.75f;
		foreach(PickupItem pickItem in this.pickupItems)
		{
			// Both the component's enabled flag and the item's own IsEnabled must be set.
			if(pickItem.enabled && pickItem.IsEnabled)
			{
				Vector3 pPos = pickItem.transform.position;
				Vector3 dir = pPos - mPos;
				dir.Normalize();
				float ang = Vector3.Angle(dogCont.rigidbody.transform.forward, dir);
				float dist = Vector3.Distance(mPos, pPos);
				
				if(dist < this.pickupObjectMaxDistance)
				{
					if(ang < this.pickupObjectMaxAngle || dist < this.pickupObjectMinAngleDistance )
					{
						return pickItem;
					}
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Does nothing for an unknown id. The key removed is the moveable's data id, which matches the
	/// dictionary key because Start assigned both from the same value.
	/// </summary>
	public void DestroyMovableByID(int id)
	{
		Moveable movable = FindMovableByID(id);
		if(movable!= null)
		{
			Destroy(movable.gameObject);
			this.moveables.Remove(movable.data.id);
		}
	}
	
	/// <summary>
	/// TryGetValue leaves the out value null on a miss, so callers get null for unknown ids.
	/// </summary>
	internal Moveable FindMovableByID(int id)
	{
		Moveable movable = null;
		this.moveables.TryGetValue(id, out movable);
		return movable;
	}
	
	/// <summary>
	/// Copies position, rotation and both velocities into the existing data and raises
	/// stateChanged. States for ids that are not registered are dropped.
	/// </summary>
	public void SetMovableState(MoveableData tm)
	{
		Moveable movable = this.FindMovableByID(tm.id);
		if(movable != null)
		{
			movable.data.pos = tm.pos;
			movable.data.rot = tm.rot;
			movable.data.vel = tm.vel;
			movable.data.angVel = tm.angVel;
			movable.stateChanged = true;
		}
	}
	
	/// <summary>
	/// Ignored when the id matches no dog in Enemies.
	/// </summary>
	public void EnemyHealthChange(int enID, int health)
	{
		DogController dogCont = this.FindNetworkDogByID(enID);
		if(dogCont != null)
		{
			dogCont.Health = health;
		}
	}
	
	/// <summary>
	/// Only the master client keeps ConstantForce enabled on moveables. Moveables without that
	/// component are left untouched.
	/// </summary>
	public void MasterChanged()
	{
		isMaster = DogFight.Current.IsMaster;
		foreach(Moveable movable in this.moveables.Values)
		{
			ConstantForce force = movable.GetComponent<ConstantForce>();
			if(force != null)
			{
				force.enabled = isMaster;
			}
		}
	}
	
	/// <summary>
	/// Unknown ids still fall through to the closest-enemy refresh and target rebuild at the end.
	/// </summary>
	public void SetPlayerActive(int plID, bool active)
	{
		DogController dogCont = this.FindNetworkDogByID(plID);
		if(dogCont != null)
		{
			if(dogCont._EnemyHealth != null)
			{
				dogCont._EnemyHealth.healthObj.SetActiveRecursively(active);
			}
			// When a dog that has a jetpack is hidden, this re-applies the local player's current
			// gun. It sets curGunInd to -1 and then calls ChangeGun with the saved index.
			if(dogCont._jetpack != null  && !active)
			{
				int curIndex = this.playerController._jetpack.curGunInd;
				this.playerController._jetpack.curGunInd = -1;
				this.playerController._jetpack.ChangeGun(curIndex);
			}
			dogCont.Visible = active;
			dogCont.gameObject.SetActiveRecursively(active);
		}
		
		// Uses the throttled overload, so it may be skipped if a refresh ran less than
		// updateClosestInterval ago.
		UpdateClosestEnemy();
		playerController.CreateTargets();
	}
	
	/// <summary>
	/// Returns early while the player is visible, so stats only appear once the player has been
	/// hidden, as PlayerKilled does. Setting Enabled to false also hides enemies and GUI before the
	/// stats object is filled from the XML.
	/// </summary>
	public void ShowGameStats(string gsXML)
	{
		if(this.playerController.Visible)
		{
			return;
		}
		
		this.Enabled = false;
		this.playerController.Visible = false;
		LevelGUI.Current.Visible = false;
		this.GameStatsObject.Init(gsXML);
		this.GameStatsObject.Visible = true;
		
	}
	
	/// <summary>
	/// Hides the player, the target marker and the level GUI, then asks netClient for game stats.
	/// </summary>
	internal void PlayerKilled()
	{
		this.Enabled = false;
		this.playerController.Visible = false;
		this.playerController.PlayerTargetGUITexture.active = false;
		LevelGUI.Current.Visible = false;
		
		DogFight.netClient.GetGameStats();
	}
	
	/// <summary>
	/// isDestructible is always the opposite of isDogCont, because the constructor derives one from
	/// the other.
	/// </summary>
	public struct NearObjectStruct
	{
		public GameObject obj;
		public float dist;
		public bool isDogCont;
		public bool isDestructible;
		
		public NearObjectStruct(GameObject gObj, float d, bool IsDogController)
		{
			this.obj = gObj;
			this.dist = d;
			this.isDogCont = IsDogController;
			this.isDestructible = !IsDogController;
		}
	}
	
	/// <summary>
	/// Returns the local player, active enemies and active destructibles strictly closer than dist,
	/// in that order and unsorted. Dogs are measured from their rigidbody position and
	/// destructibles from their transform. The local player is checked without an active test.
	/// </summary>
	public List<NearObjectStruct> GetNearObjects(Vector3 pos, float dist)
	{
		List<NearObjectStruct> objs = new List<NearObjectStruct>();
		
		float tempDist = Vector3.Distance(pos, this.playerController.rigidbody.position);
		if(tempDist < dist)
		{
			objs.Add(new NearObjectStruct(this.playerController.gameObject, tempDist, true));
		}
		
		foreach(DogController enemy in this.Enemies)
		{
			if(enemy != null && enemy.gameObject.active)
			{
				tempDist = Vector3.Distance(pos, enemy.rigidbody.position);
				if(tempDist < dist)
				{
					objs.Add(new NearObjectStruct(enemy.gameObject, tempDist, true));
				}
			}
		}
		
		foreach(Destructible des in this.destructibleObjects)
		{
			if(des != null && des.gameObject.active)
			{
				tempDist = Vector3.Distance(pos, des.transform.position);
				if(tempDist < dist)
				{
					objs.Add(new NearObjectStruct(des.gameObject, tempDist, false));
				}
			}
		}
		
		return objs;
	}
	
	/// <summary>
	/// Moves the player to the server-assigned respawn point with zero velocity and records it as
	/// the start pose. Setting Enabled to true runs Resume. The step then releases the menu, tells
	/// the server the level has started and re-applies master-only forces.
	/// </summary>
	public void StartNetworkLevel()
	{
		this.playerController.rigidbody.position = this.RespawnObjects[DogFight.netClient.GameCurrentRespawnIndex].transform.position;
		this.playerController.rigidbody.rotation = this.RespawnObjects[DogFight.netClient.GameCurrentRespawnIndex].transform.rotation;
		this.playerController.rigidbody.velocity = new Vector3();
		this.playerController.rigidbody.angularVelocity = new Vector3();

		this.startPosition = playerController.rigidbody.position;
		this.startRotation = playerController.rigidbody.rotation;

		this.CurrentRespawnIndex = DogFight.netClient.GameCurrentRespawnIndex;
		
		this.Enabled = true;
		
		_Menu.MenuManager.Release();
		
		DogFight.netClient.SendLevelStarted();
		
		this.MasterChanged();
	}
	
	public void UpdateClosestEnemy()
	{
		UpdateClosestEnemy(false);
	}
	
	/// <summary>
	/// Unless now is set, calls within updateClosestInterval of the last refresh return at once.
	/// Each run also refreshes pickup targets for non-player dogs. In network games every active
	/// dog is a candidate whatever its team. Only dogs under the 100000 starting distance can be
	/// picked.
	/// </summary>
	public void UpdateClosestEnemy(bool now)
	{
		if(Time.time - updateClosestTime < updateClosestInterval && !now)
		{
			return;
		}
		
		float closestDist = 100000.0f;
		
		this.ClosestEnemy = null;
		foreach(DogController enController in this.Enemies)
		{
			if(enController != null && enController.gameObject.active)
			{
				if(!enController.IsPlayer)
				{
					enController.closePickupItem = this.FindClosePickupItem(enController);
					enController.hasClosePickupItem = enController.closePickupItem != null;
					if(enController.hasClosePickupItem)
					{
						enController.closePickupItemDistance = Vector3.Distance(
							enController.rigidbody.position,
							enController.closePickupItem.transform.position
							);
					}
					else
					{
						// Sentinel distance meaning no pickup is within reach.
						enController.closePickupItemDistance = 100000.0f;
					}
				}

				if(enController.team != playerController.team || DogFight.Current.IsNetworkGame)
				{
					if(enController.enabled && enController.gameObject.active)
					{
						float dist  = Vector3.Distance(this.player.rigidbody.position, enController.rigidbody.position);
						if(dist < closestDist)
						{
							closestDist = dist;
							this.ClosestEnemy = enController;				
						}
					}
				}
			}
		}
		
		// Written only after a full pass, so early returns do not restart the interval.
		this.updateClosestTime = Time.time;
	}
	
	/// <summary>
	/// The order matters: the server is told first, then Release tears down dogs and menu handlers,
	/// the level object is destroyed, CurrentLevel is cleared and the main menu is loaded.
	/// </summary>
	public void LeaveGame()
	{
		DogFight.netClient.LeaveGame();
		this.isEnabled = false;
		this.Release();
		if(this != null && this.gameObject != null)
		{
			Destroy(this.gameObject);
		}
		
		CurrentLevel = null;
		_Menu.MenuManager.LoadMenu("Menu_Main");
	}
	
	public void ChangeEnemyWeapon(int enID, int wid)
	{
		DogController dogCont = this.FindNetworkDogByID(enID);
		if(dogCont!= null)
		{
			dogCont._jetpack.ChangeGun(wid);
		} 
	}
	
	/// <summary>
	/// Linear search that returns the first dog whose playerID matches, or null.
	/// </summary>
	public DogController FindNetworkDogByID(int dID)
	{
		foreach(DogController dogCont in this.Enemies)
		{
			if(dogCont.playerID == dID)
			{
				return dogCont;
			}
		}
		return null;
	}
	
	/// <summary>
	/// The dog leaves Enemies before it is destroyed, and the forced refresh at the end keeps
	/// ClosestEnemy from pointing at it.
	/// </summary>
	public void RemoveNetworkPlayer(int plID)
	{
		DogController dogCont = this.FindNetworkDogByID(plID);
		if(dogCont != null)
		{
			this.Enemies.Remove(dogCont);
			if(dogCont._jetpack != null)
			{
				dogCont._jetpack.Release();
			}
			dogCont.Release();
			GameObject.DestroyObject(dogCont.gameObject);
			this.playerController.CreateTargets();
		}
		
		UpdateClosestEnemy(true);
	}
	
	/// <summary>
	/// The prefab is loaded on first use. A call for an id that already exists returns without
	/// change. The new dog gets a Player record shared with its DogNetworkReceive and is parented
	/// under enemiesObj, so GetEnemies keeps it on Reset. Its object name pads the id to three
	/// digits, so id 7 gives "Enemy_007".
	/// </summary>
	public void CreateNetworkPlayer(int plID, string name, int plDogBreed, int plDogJetpack, int plDogSuit, int gunIndex)
	{
		if(this.networkEnemyPrefab == null)
		{
			this.networkEnemyPrefab = (GameObject)Resources.Load("Prefabs/DogNetwork");
		}
		
		DogController dogCExist = this.FindNetworkDogByID(plID);
		if(dogCExist != null)
		{
			return;
		}
		GameObject obj = (GameObject)Instantiate(this.networkEnemyPrefab);
		DogController dogCont = obj.GetComponent<DogController>();
		Player dPlayer = new Player();
		dPlayer.ID = plID;
		dPlayer.DogBreed = plDogBreed;
		dPlayer.DogJetpack = plDogJetpack;
		dPlayer.DogSuit = plDogSuit;
		
		dogCont.Player = dPlayer;
		
		DogNetworkReceive dogNR = obj.GetComponent<DogNetworkReceive>();
		dogNR.player = dPlayer;
		dogNR.player.ID = plID;
		
		dogCont.playerID = plID;
		dogCont.dogObject = obj.transform.FindChild("_Dog").gameObject;
		dogCont.GunIndex = gunIndex;
		dogNR.dogController = dogCont;
		obj.transform.parent = this.enemiesObj.transform;
		dogCont.gameObject.SetActiveRecursively(this.isEnabled);
		obj.name = "Enemy_" + plID.ToString("000");
		dogCont.InitJetpackIndex = plDogJetpack;
		dogCont.InitSuitIndex = plDogSuit;
		// Left inactive here; SetPlayerActive below activates it and shows its health object.
		dogCont.gameObject.SetActiveRecursively(false);
		this.Enemies.Add(dogCont);
		this.playerController.CreateTargets();
		this.SetPlayerActive(plID, true);
		
		UpdateClosestEnemy(true);
	}

	/// <summary>
	/// Each team's ActivePlayers list is emptied by removing index 0 on every pass. The loop ends
	/// even for null entries or the local player, which are removed without being destroyed. The
	/// player controller and player object are released separately afterwards.
	/// </summary>
	public void Release()
	{
		_Menu.MenuManager.Confirmed -= new EventHandler(MenuManager_Confirmed);
		_Menu.MenuManager.Canceled -= new EventHandler(MenuManager_Canceled);
		
		DogFight.Current.IsNetworkGame = false;
		foreach(Team team in this.Teams)
		{
			while(team.ActivePlayers.Count > 0)
			{
				DogController dogCont = team.ActivePlayers[0];
				if(dogCont != this.playerController && dogCont != null)
				{
					dogCont._jetpack.Release();
					Destroy(dogCont._jetpack);
					dogCont.Release();
					if(dogCont != null)
					{
						Destroy(dogCont.gameObject);
					}
				}
				team.ActivePlayers.RemoveAt(0);
			}
		}
		
		this.playerController.Release();
		
		if(this.player != null)
		{
			Destroy(this.player);
		}
	}
	
	/// <summary>
	/// Only direct children of enemiesObj with a DogController are collected.
	/// </summary>
	internal void GetEnemies()
	{
		this.Enemies.Clear();
		for(int i=0; i < this.enemiesObj.transform.childCount; i++)
		{
			GameObject obj = this.enemiesObj.transform.GetChild(i).gameObject;
			DogController dogCont = obj.GetComponent<DogController>();
			if(dogCont != null)
			{
				this.Enemies.Add(dogCont);
			}
		}
	}
	
	/// <summary>
	/// Needs a child named "_Teams". Each team found has its respawn time and score reset and is
	/// pointed back at this level.
	/// </summary>
	private void GetTeams()
	{
		this.Teams.Clear();
		GameObject teamsObj = this.transform.FindChild("_Teams").gameObject;
		for(int i=0; i < teamsObj.transform.childCount; i++)
		{
			GameObject obj = teamsObj.transform.GetChild(i).gameObject;
			Team team = obj.GetComponent<Team>();
			if(team != null)
			{
				team.ResetRespawnTime();
				team.Level = this;
				team.Score = 0;
				this.Teams.Add(team);
				team.inLevel = true;
			}
		}
	}
	
	/// <summary>
	/// Needs a child named "_RespawnPositions" whose children each have a renderer. The markers are
	/// hidden and kept only as transforms.
	/// </summary>
	private void GetRespawnObjects()
	{
		this.RespawnObjects.Clear();
		GameObject respawnObj = this.transform.FindChild("_RespawnPositions").gameObject;
		for(int i=0; i < respawnObj.transform.childCount; i++)
		{
			GameObject obj = respawnObj.transform.GetChild(i).gameObject;
			if(obj != null)
			{
				obj.renderer.enabled = false;
				this.RespawnObjects.Add(obj);
			}
		}
	}
	
	/// <summary>
	/// Called by the Enabled setter when set to true. It reactivates GUI, target marker, player and
	/// enemies, then restarts music from the playlist or the fixed SongIndex.
	/// </summary>
	public void Resume()
	{
		this.isEnabled = true;
		this.playerController.PlayerTargetGUITexture.active= this.isEnabled;
		if(LevelGUI.Current != null)
		{
			LevelGUI.Current.Visible = this.isEnabled;
		}
		this.playerController.Visible = this.isEnabled;
		this.GUIPlayer.SetActiveRecursively(true);
		
		GameObject guiPlayerAlt = GameObject.Find("GUI_Player");
		if(guiPlayerAlt != null)
		{
			guiPlayerAlt.SetActiveRecursively(this.isEnabled);
		}
		
		foreach(DogController enemy in this.Enemies)
		{
			enemy.gameObject.SetActiveRecursively(this.isEnabled);
		}
		if(DogFight.Data.MusicEnabled)
		{
			if(this.SongUsePlaylist)
			{
				DogFight.CurrentMusic.PlayNext();
			}
			else
			{
				DogFight.CurrentMusic.ChangeSong(this.SongIndex, true);
			}
		}
	}
	
	/// <summary>
	/// Teams are reset and Enemies rebuilt before targets are recreated, so targets reflect the
	/// current children of "_Enemies".
	/// </summary>
	public void Reset()
	{
		foreach(Team team in this.Teams)
		{
			team.Reset();
		}
		this.GetEnemies();
		this.playerController.CreateTargets();
		this.ResetShip();
	}
	
	/// <summary>
	/// Sends a "Reset" message to the player object and zeroes the GUI throttle; it does nothing
	/// before Start has found the player.
	/// </summary>
	public void ResetShip()
	{	
		if(player == null)
		{
			return;
		}
		this.player.SendMessage("Reset");
		LevelGUI.Current.ValueThrottle = 0.0f;
	}
	
	private void DoLog(string msg)
	{
		if(!DogFight.EnableLog)
		{
			return;
		}

	}
	
	/// <summary>
	/// Forwards to the current level's DoLog and is silent when no level is current.
	/// </summary>
	public static void Log(string msg)
	{
		if(Level.CurrentLevel != null)
		{
			Level.CurrentLevel.DoLog(msg);
		}
	}
	
	/// <summary>
	/// Each filtered axis is scaled by 180, so a filtered x of 0.5 gives a roll of 90 degrees. The
	/// three angles go to Quaternion.Euler as (pitch, yaw, roll).
	/// </summary>
	public Quaternion GetAccelerationRotation()
	{
		Vector3 lowPassed = LowPassFilterAccelerometer();
				
		float roll = lowPassed.x * 180.0f;
		float pitch = lowPassed.y * 180.0f;
		float yaw = lowPassed.z * 180.0f;

		return Quaternion.Euler(pitch, yaw, roll);
	}
	
	
	
	private Vector3 lowPassValue = new Vector3();
	
	/// <summary>
	/// Swaps the axes so the new x is the raw y and the new y is the negated raw x. Each axis is
	/// then eased toward the input with Time.deltaTime as the Lerp factor. At 60 fps that moves
	/// about 1.7% of the gap per frame, and Lerp clamps the factor at 1 for very long frames.
	/// </summary>
	private Vector3 LowPassFilterAccelerometer()
	{
		Vector3 input = Input.acceleration;
		float oldX = -input.x;
		input.x = input.y;
		input.y = oldX;

		lowPassValue.x = Mathf.Lerp(lowPassValue.x, input.x, Time.deltaTime);
		lowPassValue.y = Mathf.Lerp(lowPassValue.y, input.y, Time.deltaTime);
		lowPassValue.z = Mathf.Lerp(lowPassValue.z, input.z, Time.deltaTime);
		return lowPassValue;
	}

	/// <summary>
	/// Builds one enemy dog far from play at (100, 0, 100) and cycles it through breeds and, when
	/// their flags are set, suits, jetpacks and guns, then destroys it. The counts are fixed here:
	/// 2 breeds, 4 suits, 3 jetpacks and 4 guns. Jetpack 1 is selected first so DogAnim can be
	/// initialised with a jetpack.
	/// </summary>
	void DoDogsPreload()
	{
		int breedCount = 2;
		
		GameObject enemyPrefab = (GameObject)Resources.Load("Prefabs/DogEnemy", typeof(GameObject));
			
		GameObject dogInit = (GameObject)Instantiate(enemyPrefab, new Vector3(100.0f, 0.0f, 100.0f), new Quaternion());
		
		DogController dogIController = dogInit.GetComponent<DogController>();
		
		dogIController.ChangeJetpack(1);
		DogAnim da = dogIController.dogObject.GetComponent<DogAnim>();
		da.Initialize(dogIController._jetpack);
		
		if(PreloadSuits)
		{
			int suitCount = 4;
			for(int j=0; j < suitCount; j++)
			{
				dogIController.ChangeSuit(j);
			}
		}
		
		if(PreloadJetpacks)
		{
			int jetCount = 3;
			for(int j=0; j < jetCount; j++)
			{
				dogIController.ChangeJetpack(j);
			}
		}
		
		if(PreloadGuns)
		{
			int gunCount = 4;
			for(int j=0; j < gunCount; j++)
			{
				dogIController._jetpack.ChangeGun(j);
			}
		}

		for(int i=0; i < breedCount; i++)
		{
			
			dogIController.ChangeBreed(i);
		}
		
		GameObject.DestroyObject(dogInit);
	}
	
	void DoJetpacksPreload()
	{
		
	}
	
	void DoGunsPreload()
	{
		
	}
	
	void DoSuitsPreload()
	{
		
	}
	
	/// <summary>
	/// Runs when the leave-game confirmation menu is confirmed. Update also calls it directly for
	/// Home or Q.
	/// </summary>
	void MenuManager_Confirmed(object sender, EventArgs e)
	{
		_Menu.MenuManager.ExitCurrentMenu();
		_Menu.MenuManager.Release();
		this.LeaveGame();
	}
	
	/// <summary>
	/// Closes the menu and sets Enabled to true, which resumes the GUI, enemies and music.
	/// </summary>
	void MenuManager_Canceled(object sender, EventArgs e)
	{
		_Menu.MenuManager.Release();
		LevelGUI.Current.Visible = true;
		this.Enabled = true;
	}
	
	/// <summary>
	/// Returns early when DogFight is not initialised, leaving the level disabled and CurrentLevel
	/// unassigned. Much of what follows reads DogFight.Current and DogFight.Data.
	/// </summary>
	void Start()
	{
		if(!DogFight.IsInit)
		{
			isEnabled = false;
			return;
		}
		
		
		if(levelCameraObject != null)
		{
			// Stretches the camera quad to the screen aspect, for example 1920x1080 gives an x
			// scale of about 1.78.
			levelCameraObject.transform.localScale = new Vector3(((float)Screen.width / (float)Screen.height), 1, 1);
		}
		
		if(this.levelRefractionCamera != null && DogFight.Data.EnableRefraction)
		{
			int refRenWidth;
			int refRenHeight;
			// RenderingResolution 1 renders at 75% and 2 at 50%; any other value uses the full
			// screen. The texture is then halved again, so 1920x1080 at setting 1 becomes 1440x810
			// and then a 720x405 texture.
			switch(DogFight.Data.RenderingResolution)
			{
			case 1:
				refRenWidth = (int)(Screen.width * 0.75f);
				refRenHeight = (int)(Screen.height * 0.75f);
				break;
			case 2:
				refRenWidth = (int)(Screen.width * 0.5f);
				refRenHeight = (int)(Screen.height * 0.5f);
				break;
			default:
				refRenWidth = Screen.width;
				refRenHeight = Screen.height;
				break;
			}
			this.refractionRenderTexture = new RenderTexture(refRenWidth / 2, refRenHeight / 2, 0,RenderTextureFormat.Default);
			this.refractionRenderTexture.MarkRestoreExpected();
			this.levelRefractionCamera.targetTexture = this.refractionRenderTexture;
			
			this.levelRefractionCamera.gameObject.SetActive(true);
			this.hasRefractionCamera = true;
			
			if(this.levelCameraObject != null)
			{
				this.levelCameraObject.renderer.material.SetTexture("_RefractTex", this.refractionRenderTexture);
			}
		}
		else if(this.levelRefractionCamera != null)
		{
			this.levelRefractionCamera.gameObject.SetActive(false);
			foreach(Transform trans in this.levelCameraObject.transform)
			{
				PostProcess pp = trans.gameObject.GetComponent<PostProcess>();
				if(pp != null)
				{
					pp.enabled = false;
					pp.gameObject.SetActive(false);
				}
			}
		}
		
		currentDifficulty = DogFight.Current.difficultyLevel;
		
		if(PreloadDogs)
		{
			DoDogsPreload();
		}
		
		if(PreloadJetpacks)
		{
			DoJetpacksPreload();
		}
		
		if(PreloadGuns)
		{
			DoGunsPreload();
		}
		
		if(PreloadSuits)
		{
			DoSuitsPreload();
		}
		
		// Only direct children of the container are scanned.
		if(this.pickupObjectsContainer != null)
		{
			foreach(Transform trans in this.pickupObjectsContainer.transform)
			{
				PickupItem pickupItem = trans.gameObject.GetComponent<PickupItem>();
				if(pickupItem != null)
				{
					this.pickupItems.Add(pickupItem);
				}
			}
		}
		
		if(this.flareObject != null)
		{
			this.flareObject.SetActiveRecursively(DogFight.Data.QualityEnableLensFlare);
		}
		
		
		// Set sleep timeout
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		// Assigned here so the Log calls below reach DoLog.
		Level.CurrentLevel = this;
		
		this.player = this.transform.FindChild("_Player").gameObject;
		this.playerController = player.GetComponent<DogController>();
		this.isMaster = DogFight.Current.IsMaster;
		
		if(DogFight.Current == null)
		{
			Application.LoadLevelAdditive("DogFight_Init");
		}
		
		if(DogFight.Data != null)
		{
			Level.Log("DL AX: " + DogFight.Data.AccelerationXCenter);
			Level.Log("DL AZ: " + DogFight.Data.AccelerationZCenter);
		}
		
		if(DogFight.Data.MusicEnabled)
		{
			if(DogFight.CurrentMusic != null)
			{
				if(this.SongPlaylist.Length > 0 && DogFight.CurrentMusic.PlaylistCSV != this.SongPlaylist)
				{
					DogFight.CurrentMusic.PlaylistCSV = this.SongPlaylist;
				}
				if(DogFight.CurrentMusic.UsePlaylist != this.SongUsePlaylist)
				{
					DogFight.CurrentMusic.UsePlaylist = this.SongUsePlaylist;
				}
				if(DogFight.CurrentMusic.PlaylistRandom != this.SongPlaylistRandom)
				{
					DogFight.CurrentMusic.PlaylistRandom = this.SongPlaylistRandom;
				}
				
				if(this.SongUsePlaylist)
				{
					DogFight.CurrentMusic.PlayNext();
				}
				else
				{
					DogFight.CurrentMusic.ChangeSong(this.SongIndex, true);
				}
			}
		}
		playerController.InitBreedIndexd = DogFight.Data.DogBreedIndex;
		
		// Moveable ids follow the order FindObjectsOfType returns, starting at 1.
		if(DogFight.Current.IsNetworkGame)
		{
			foreach(Moveable item in GameObject.FindObjectsOfType(typeof(Moveable)))
			{
				item.data.id = this.moveables.Count + 1;
				this.moveables.Add(item.data.id, item);
			}
		}

		// Teams, respawn points and enemies are gathered before the network layer is told how many
		// respawn points exist.
		this.GetTeams();
		this.GetRespawnObjects();
		this.enemiesObj = this.transform.FindChild("_Enemies").gameObject;
		this.GetEnemies();
		DogController playerDog = this.player.GetComponent<DogController>();
		playerDog.IsPlayer = true;
		this.playerController = playerDog;
		
		_Menu.MenuManager.Confirmed += new EventHandler(MenuManager_Confirmed);
		_Menu.MenuManager.Canceled += new EventHandler(MenuManager_Canceled);
		
		// Reports the respawn count to the server and attaches DogNetworkSend to the player so its
		// state is sent.
		if(DogFight.Current.UseNetworkLevelSettings)
		{
			DogFight.netClient.LevelLoaded(this.RespawnObjects.Count);
			DogNetworkSend dogNSend = player.AddComponent<DogNetworkSend>();
			dogNSend.dogController = playerController;
		}
		
		
		// Each tagged object's ID is its index in the tag search result. In a network game the
		// server's list decides its state. Entries with health of 0 or less are destroyed and not
		// tracked, entries with positive health restore it, and objects without an entry start at
		// DestroyDamage. Local games only set the ID.
		GameObject[] destObjs = GameObject.FindGameObjectsWithTag("Destructible");
		for(var i=0; i < destObjs.Length; i++)
		{
			GameObject obj = destObjs[i];
			Destructible dest = obj.GetComponent<Destructible>();
			if(dest == null)
			{
				dest = obj.AddComponent<Destructible>();
			}
			if(DogFight.Current.IsNetworkGame)
			{
				dest.ID = i;
				Pixel.Server.Clients.DogFight.Data.Destructible destInfo = Pixel.Server.Clients.DogFight.Data.Destructible.FindByID(ref DogFight.Current.destructibles, i);
				if(destInfo != null)
				{
					if(destInfo.health <= 0)
					{
						GameObject.Destroy(obj);
					}
					else
					{
						dest.Health = destInfo.health;
						this.destructibleObjects.Add(dest);
					}
				}
				else
				{
					dest.Health = dest.DestroyDamage;
					this.destructibleObjects.Add(dest);
				}
			}
			else
			{
				dest.ID = i;
				this.destructibleObjects.Add(dest);
			}
		}
		
		// A network level stays disabled until StartNetworkLevel. A local level records the
		// player's scene pose as the start pose.
		if(DogFight.Current.IsNetworkGame)
		{
			this.Enabled = false;
		}
		else
		{
			startPosition = player.transform.position;
			startRotation = player.transform.rotation;
		}
		
		_Menu.MenuManager.Release();

		
		// The master sends the moveable count as 4 bytes from BitConverter, in platform byte
		// order. Each moveable's state bytes follow in ascending id order, because SortedList
		// values are kept sorted by key.
		if(this.isMaster)
		{
			List<byte> bytes = new List<byte>();
			bytes.AddRange(BitConverter.GetBytes(this.moveables.Count));
			foreach(Moveable m in this.moveables.Values)
			{
				bytes.AddRange(m.GetMoveableStateData());
			}
			DogFight.netClient.SendMoveablesState(bytes.ToArray());
		}
		
		// Matches the refraction camera to the player camera's field of view and to the full
		// screen rectangle.
		if(this.levelCameraObject != null && this.hasRefractionCamera)
		{
			this.levelRefractionCamera.fieldOfView = this.playerController.dogCamera.dogCamera.fieldOfView;
			this.levelRefractionCamera.pixelRect = new Rect(0.0f, 0.0f, Screen.width, Screen.height);
		}
		
		RenderSettings.ambientLight = ambientLight;
	}
	
	public void OnDestroy()
	{
	}
	
	/// <summary>
	/// Does nothing while disabled, so the pause menu also stops key handling and targeting. R uses
	/// GetKey and resets the ship on every frame it is held. Menu, Escape or M (Windows only)
	/// disable the level and load the leave-game confirmation menu.
	/// </summary>
	void Update()
	{
		if(!isEnabled)
		{
			return;
		}
		
		if(DogFight.IsWindows && Input.GetKeyDown(KeyCode.L))
		{
			this.playerController.ChangeBreed();
		}
		if(DogFight.IsWindows && Input.GetKeyDown(KeyCode.O))
		{
			this.playerController.ChangeJetpack();
		}
		
		if(Input.GetKey(KeyCode.R))
		{
			Level.Log("Key: R");
			ResetShip();
		}
		
		if(Input.GetKey(KeyCode.Menu) || ((Input.GetKey(KeyCode.M) && DogFight.IsWindows) || Input.GetKey(KeyCode.Escape)))
		{
			this.isEnabled = false;
			Level.CurrentLevel.Enabled = false;
			LevelGUI.Current.Visible = false;
			this.playerController.PlayerTargetGUITexture.active = false;
			this.GUIPlayer.SetActiveRecursively(false);
			_Menu.MenuManager.LoadMenu("Menu_LeaveGameConfirm");
		}
		
		// Leaves the game through the confirm handler before quitting the application.
		if(Input.GetKey(KeyCode.Home) || Input.GetKey(KeyCode.Q))
		{
			this.MenuManager_Confirmed(this, EventArgs.Empty);
			Application.Quit();
			
		}
		
		// Returns right after requesting stats, skipping the accelerometer and targeting work for
		// this frame.
		if(DogFight.Current.IsNetworkGame && DogFight.IsWindows && Input.GetKeyDown(KeyCode.S))
		{
			DogFight.netClient.GetGameStats();
			this.Enabled = false;
			return;
		}
		
		this.AccelerationRotation = this.GetAccelerationRotation();
		
		this.UpdateClosestEnemy();
		
		if(this.ClosestEnemy != null)
		{
			// Projects a point 0.5 units above the enemy along its up axis into viewport space. A
			// negative z means the point is behind the camera, so the marker is hidden. Otherwise
			// z is forced to -150 before the point is used as the marker's position.
			Vector3 pos = Camera.mainCamera.WorldToViewportPoint(this.ClosestEnemy.rigidbody.position + (this.ClosestEnemy.rigidbody.transform.up * 0.5f));
			if(pos.z < 0)
			{
				this.playerController.PlayerTargetGUITexture.active = false;
			}
			else
			{
				pos.z = -150.0f;
				this.playerController.PlayerTargetGUITexture.transform.position = pos;
				this.playerController.PlayerTargetGUITexture.active = true;
			}
		}
		else
		{
			this.playerController.PlayerTargetGUITexture.active = false;
		}
	}
	
	/// <summary>
	/// Setting true first runs Resume. For either value it then switches the GUIPlayer children,
	/// target marker, LevelGUI, player visibility, player targets and all enemies to match. The
	/// getter just returns isEnabled.
	/// </summary>
	public bool Enabled
	{
		get
		{
			return this.isEnabled;
		}
		set
		{
			this.isEnabled = value;
			if(this.isEnabled)
			{
				this.Resume();
			}
			this.guiVisible = this.isEnabled;
			if(this.GUIPlayer != null)
			{
				for(int i=0; i < this.GUIPlayer.transform.childCount; i++)
				{
					this.GUIPlayer.transform.GetChild(i).gameObject.SetActiveRecursively(this.isEnabled);
				}
			}
			this.playerController.PlayerTargetGUITexture.active= this.isEnabled;
			if(LevelGUI.Current != null)
			{
				LevelGUI.Current.Visible = this.isEnabled;
			}
			this.playerController.Visible = this.isEnabled;
			
			foreach(GameObject target in this.playerController.targets)
			{
				target.gameObject.SetActive(this.isEnabled);
			}
			
			foreach(DogController enemy in this.Enemies)
			{
				enemy.gameObject.SetActiveRecursively(this.isEnabled);
			}
		}
	}
	
	/// <summary>
	/// Checks the child itself and then each parent up to the root, returning the first component
	/// of the given type or null.
	/// </summary>
	public static Component FindParentComponent(Transform child, Type componentType)
	{
		Component component = child.gameObject.GetComponent(componentType);
		if(component != null)
		{
			return component;
		}
		else if(child.parent != null)
		{
			return FindParentComponent(child.parent, componentType);
		}
		
		return null;
	}
	
	/// <summary>
	/// Same upward walk as FindParentComponent but returns the owning GameObject.
	/// </summary>
	public static GameObject FindParentWithComponent(Transform child, Type componentType)
	{
		Component component = child.gameObject.GetComponent(componentType);
		if(component != null)
		{
			return component.gameObject;
		}
		else if(child.parent != null)
		{
			return FindParentWithComponent(child.parent, componentType);
		}
		
		return null;
	}
	
	/// <summary>
	/// Depth-first and parent-first. The result includes the starting object when it has the
	/// component and is an empty array when nothing matches.
	/// </summary>
	public static GameObject[] FindChildrenWithComponent(Transform parent, Type componentType)
	{
		List<GameObject> objs = new List<GameObject>();
		Component component = parent.gameObject.GetComponent(componentType);
		if(component != null)
		{
			objs.Add(component.gameObject);
		}
		
		foreach(Transform child in parent)
		{
			GameObject[] childObjs = FindChildrenWithComponent(child, componentType);
			if(childObjs.Length > 0)
			{
				objs.AddRange(childObjs);
			}
		}
		
		return objs.ToArray();
	}
}
