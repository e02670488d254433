/*
 * Spawns and tracks the fighters of one team. While inLevel is set, Update keeps ActivePlayers
 * topped up to NumberOfBots through CreateBot, either at once or after RespawnDelay. CreateBot
 * draws a TeamBot preset and a respawn point at random without repeats, builds a fighter from the
 * DogEnemy prefab, and configures it from the preset and the current difficulty. GetClosestPlayer
 * and GetClosestEnemyPlayer answer nearest-fighter queries and pass distances through each
 * DogController's _teamTempDist. TeamBot holds one preset; its stats are overwritten from the
 * difficulty at Start.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using AssemblyCSharp;


public class Team : MonoBehaviour
{
    internal Level Level;
    internal bool inLevel = false;

    public string Name = "My";
    public int NumberOfBots = 2;
    public float RespawnDelay = 2.0f;
    public bool SpawnFirstImmediatly = true;

    internal List<TeamBot> Bots = new List<TeamBot>();
    internal List<TeamBot> TempBots = new List<TeamBot>();
    internal List<DogController> ActivePlayers = new List<DogController>();
    private List<GameObject> respawnPositions = new List<GameObject>();

    private GameObject enemyObjPre = null;

    internal int Score = 0;

    // use for player spawn also and to start, the beginning time
    private float respawnTime = -100;

    public int SuitIndex;
    public bool UseTeamSuit = true;

    public List<GameObject> targetObjects = new List<GameObject>();

    public void Reset()
    {
        // Destroys every active fighter except the level's own player. It then puts the player
        // back if the player belongs to this team, so the player keeps filling a slot.
        while (ActivePlayers.Count > 0) {
            DogController dog = ActivePlayers[0];
            ActivePlayers.RemoveAt(0);
            if (dog != Level.CurrentLevel.playerController) {
                GameObject.DestroyObject(dog.gameObject);
            }
        }
        if (Level.CurrentLevel.playerController.team == this) {
            Level.CurrentLevel.playerController.team.ActivePlayers.Add(Level.CurrentLevel.playerController);
        }
    }

    public DogController GetClosestEnemyPlayer(Vector3 pos)
    {
        DogController dogc = null;

        SortedList<float, DogController> distList = new SortedList<float, DogController>();

        if (this.Level == null) {
            return null;
        }
        // Asks each other team for its nearest fighter and sorts them by the distance
        // GetClosestPlayer stored in _teamTempDist. Fighters flagged justRespawned are skipped,
        // and on an exact distance tie the first team's fighter is kept.
        for (int i = 0; i < this.Level.Teams.Count; i++) {
            Team te = this.Level.Teams[i];
            if (te != this) {
                DogController dc = te.GetClosestPlayer(pos);
                if (dc != null) {
                    if (!dc.justRespawned) {
                        if (!distList.ContainsKey(dc._teamTempDist)) {
                            distList.Add(dc._teamTempDist, dc);
                        }
                    }
                }
            }
        }

        if (distList.Count > 0) {
            dogc = distList.Values[0];
        }

        return dogc;
    }

    public DogController GetClosestPlayer(Vector3 pos)
    {
        if (!Level.isEnabled) {
            return null;
        }

        DogController dogc = null;


        // SortedList orders by distance, so Values[0] is the index of the nearest fighter:
        // fighters at 7 and 3 units return the one at 3. On equal distances the earlier entry is
        // kept.
        SortedList<float, int> distList = new SortedList<float, int>();
        for (int i = 0; i < ActivePlayers.Count; i++) {
            DogController dc = ActivePlayers[i];
            float dist = Vector3.Distance(pos, dc.rigidbody.position);
            if (!distList.ContainsKey(dist)) {
                distList.Add(dist, i);
            }
        }

        if (distList.Count > 0) {
            dogc = ActivePlayers[distList.Values[0]];
            // The winning distance is written onto the fighter, and GetClosestEnemyPlayer reads it
            // from there.
            dogc._teamTempDist = distList.Keys[0];
        }

        return dogc;
    }


    internal void ResetRespawnTime()
    {
        respawnTime = Time.time;
    }

    TeamBot GetNextTeamBot()
    {
        // Presets are drawn without repeats. The pool refills from Bots only once it is empty, so
        // with three presets each is used once per round. If the refill leaves the pool empty,
        // Range(0, 0) returns 0 and the index check yields null.
        if (TempBots.Count == 0) {
            UpdateTempBots();
        }
        int index = UnityEngine.Random.Range(0, TempBots.Count);
        if (index < TempBots.Count) {
            TeamBot tb = TempBots[index];
            TempBots.RemoveAt(index);
            return tb;
        }
        return null;
    }

    GameObject GetNextRespawnObj()
    {
        if (respawnPositions.Count == 0) {
            UpdateRespawnPositions();
        }
        // Draws without repeats in the same way as GetNextTeamBot, over Level.RespawnObjects.
        int index = UnityEngine.Random.Range(0, respawnPositions.Count);
        if (index < respawnPositions.Count) {
            GameObject go = respawnPositions[index];
            respawnPositions.RemoveAt(index);
            return go;
        }
        return null;
    }

    void UpdateTempBots()
    {
        TempBots.Clear();
        if (inLevel) {
            TempBots.AddRange(Bots.ToArray());
        }
    }

    private void UpdateRespawnPositions()
    {
        respawnPositions.Clear();
        if (inLevel) {
            respawnPositions.AddRange(Level.RespawnObjects.ToArray());
        }
    }

    void GetBots()
    {
        Bots.Clear();

        // Requires a child named "_Bots". Only its direct children that carry a TeamBot are
        // collected.
        Transform botsTr = transform.FindChild("_Bots");
        GameObject botsObj = botsTr.gameObject;
        for (int i = 0; i < botsObj.transform.childCount; i++) {
            GameObject go = botsObj.transform.GetChild(i).gameObject;
            TeamBot tb = go.GetComponent<TeamBot>();
            if (tb != null) {
                Bots.Add(tb);
            }
        }
    }

    internal GameObject CreateBot()
    {
        // Returns null when the team is exactly at NumberOfBots.
        if (ActivePlayers.Count == NumberOfBots) {
            return null;
        }

        TeamBot tb = GetNextTeamBot();

        GameObject respawnObj = GetNextRespawnObj();

        if (enemyObjPre == null) {
            enemyObjPre = (GameObject)Resources.Load("Prefabs/DogEnemy", typeof(GameObject));
        }

        GameObject enemyObj = (GameObject)GameObject.Instantiate(enemyObjPre);
        enemyObj.transform.parent = Level.enemiesObj.transform;
        enemyObj.transform.position = respawnObj.transform.position;
        enemyObj.transform.rotation = respawnObj.transform.rotation;

        DogBot bot = enemyObj.GetComponent<DogBot>();
        // Fire thresholds come from the difficulty's gun table for the preset's gun, not from the
        // preset's own FireBelowAngle and FireBelowDistance fields.
        var difGun = tb.GetDifficultyGun(tb.GunIndex);
        bot.FireBelowAngle = difGun.fireBelowAngle;
        bot.FireBelowDistance = difGun.fireBelowDistance;
        bot.RotationAcceleration = tb.RotationAcceleration;
        bot.trackPath = tb.TrackPath;
        bot.followPath = tb.FollowPath;


        DogController dog = enemyObj.GetComponent<DogController>();
        dog.Health = tb.Health;
        dog.Shield = tb.Shield;
        dog.maxSpeed = tb.MaxSpeed;
        dog.InitJetpackIndex = tb.JetpackIndex;
        // Suit priority: the player's team copies the player's suit; otherwise the team suit is
        // used when UseTeamSuit is set; otherwise the preset's own suit is used.
        if (this == Level.playerController.team) {
            dog.InitSuitIndex = Level.playerController.SuitIndex;
        } else if (this.UseTeamSuit) {
            dog.InitSuitIndex = this.SuitIndex;
        } else {
            dog.InitSuitIndex = tb.SuitIndex;
        }

        dog.ChangeJetpack(tb.JetpackIndex);
        if (this == Level.playerController.team) {
            dog.ChangeSuit(Level.playerController.curSuitIndex);
        } else if (this.UseTeamSuit) {
            dog.ChangeSuit(this.SuitIndex);
        } else {
            dog.ChangeSuit(tb.SuitIndex);
        }

        dog.inventoryItems[0].gunIndex = tb.GunIndex;
        dog._jetpack.ChangeGun(tb.GunIndex);
        // Keeps the bot's fire thresholds in step with later gun switches through
        // _jetpack_GunChange.
        dog._jetpack.GunChange += new EventHandler(_jetpack_GunChange);
        dog.GunIndex = tb.GunIndex;
        DogAnim animCont = dog.dogObject.GetComponent<DogAnim>();
        animCont.Initialize(dog._jetpack);

        dog.PlayerTeam = this;

        ActivePlayers.Add(dog);

        Level.GetEnemies();

        Level.playerController.CreateTargets();

        return enemyObj;
    }

    void _jetpack_GunChange(object sender, EventArgs e)
    {
        Jetpack jp = (Jetpack)sender;
        DogBot db = jp.DogController.GetComponent<DogBot>();
        if (db != null) {
            // Looks up the new gun in the current difficulty's gun table, as CreateBot does for
            // the first gun.
            var difGun = DogFight.Current.CurrentDifficulty.guns[jp.curGunInd];
            db.FireBelowAngle = difGun.fireBelowAngle;
            db.FireBelowDistance = difGun.fireBelowDistance;
        }
    }

    void Start()
    {
        if (enemyObjPre == null) {
            enemyObjPre = (GameObject)Resources.Load("Prefabs/DogEnemy", typeof(GameObject));
        }

        GetBots();
    }

    void Update()
    {
        if (!inLevel) {
            return;
        }

        if (ActivePlayers.Count < NumberOfBots) {
            int presetIndex = 0;
            // The player's own controller sits in this team's ActivePlayers, so with presetIndex
            // 1, "no bots yet" means a count of one.
            if (this == Level.playerController.team) {
                presetIndex = 1; // to add player
            }
            if (ActivePlayers.Count == presetIndex && SpawnFirstImmediatly) { // no enemies yet, create immediately and don't wait for timer
                respawnTime = Time.time;
                CreateBot();
            } else if (Time.time - respawnTime > RespawnDelay) { // normal respawn
                CreateBot();
                respawnTime = Time.time;
            }
        } else {
            // While the team is full the clock keeps resetting, so the delay counts from when a
            // slot frees. With RespawnDelay 2, a fighter lost at t = 10 is replaced just after t =
            // 12.
            respawnTime = Time.time;
        }
    }
}


public class TeamBot : MonoBehaviour
{
    public int SuitIndex;
    public int JetpackIndex;
    public float Health = 10;
    public float Shield = 0.0f;
    public int GunIndex;
    public Path TrackPath;
    public bool FollowPath;
    public List<int> GunIndexes = new List<int>();
    public float FireBelowDistance = 5.0f;
    public float FireBelowAngle = 5.0f;

    public float MaxSpeed = 0.7f;
    public float RotationAcceleration = 0.2f;

    /// <summary>
    /// Returns the current difficulty's gun entry. gunIndex must be within that gun list.
    /// </summary>
    public DifficultyGun GetDifficultyGun(int gunIndex)
    {
        Difficulty curDif = DogFight.Current.CurrentDifficulty;
        return curDif.guns[gunIndex];
    }

    void Start()
    {
        // Replaces the preset's Health, Shield, MaxSpeed and RotationAcceleration with the
        // difficulty's values. The difficulty comes from the current level when there is one, and
        // otherwise from DogFight.Current.
        Difficulty dif = null;
        if (Level.CurrentLevel != null) {
            dif = Difficulty.GetDifficulty(Level.CurrentLevel.currentDifficulty);
        } else {
            dif = DogFight.Current.CurrentDifficulty;
        }

        this.Health = dif.health;
        this.Shield = dif.shield;
        this.MaxSpeed = dif.maxSpeed;
        this.RotationAcceleration = dif.rotationAcceleration;
    }
}
