// LevelScene: ready
extern alias Game;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Bullet = Game::Bullet;
using DogAnim = Game::DogAnim;
using DogCamera = Game::DogCamera;
using DogController = Game::DogController;
using DogFight = Game::DogFight;
using DogNetworkReceive = Game::DogNetworkReceive;
using EnemyTarget = Game::EnemyTarget;
using Explosion = Game::Explosion;
using Gun = Game::Gun;
using GUIButton = Game::GUIButton;
using Jetpack = Game::Jetpack;
using Level = Game::Level;
using LevelGUI = Game::LevelGUI;
using Menu = Game::_Menu;
using PlayerShield = Game::PlayerShield;
using Team = Game::Team;

namespace Tests
{
    // The host's part of a level scene: builds in code the objects the scene holds and the prefabs the level loads
    // (registered in Resources.assets), starts the level on top of GameScene.Start() (offline), and runs frames.
    public sealed class LevelScene
    {
        public DogFight DogFight;
        public Level Level;
        public GameObject Root;
        public DogController Player;
        public Team[] Teams;
        public LevelGUI Gui;

        static readonly HashSet<GameObject> started = new HashSet<GameObject>();
        public static readonly Vector3[] RespawnPositions = { new Vector3(0, 0, -40), new Vector3(40, 0, 0), new Vector3(-40, 0, 0), new Vector3(0, 0, 40) };

        // bots[i] = NumberOfBots of team i (team 0 is the player's, where the player counts as one); setup runs before Level.Start.
        public static LevelScene Start(params int[] bots) { return Start(null, bots); }

        /// <summary>
        /// Builds the scene in a fixed order. It seeds the random generator, gets the match object
        /// and explosion prefab, and registers the prefabs. It creates the menu manager if there is
        /// none, then builds the level tree (teams, respawns, player, GUI). Last come the setup
        /// callback and the Start messages.
        /// </summary>
        public static LevelScene Start(Action<LevelScene> setup, params int[] bots)
        {
            // With no counts given there are two teams: the player alone on team 0 and one bot on
            // team 1.
            if (bots.Length == 0) bots = new[] { 1, 1 };
            // A fixed seed makes every random draw repeat from run to run, so spawn timings and
            // positions asserted by tests stay stable.
            UnityEngine.Random.seed = 1;
            LevelScene s = new LevelScene { DogFight = GameScene.Start() };
            s.DogFight.Explosions = new[] { ExplosionPrefab() };
            Prefabs();
            // The manager is kept if one already exists and is cleared only by Reset, so two
            // Starts in one test share it.
            if (Menu.MenuManager == null)
            {
                Menu.MenuManager = Obj("_Menu", null).AddComponent<Menu>();
                Menu.MenuManager.MenuCamera = Add<Camera>("MenuCamera", Menu.MenuManager.gameObject);
            }

            s.Root = Obj("Level", null);
            s.Level = s.Root.AddComponent<Level>();
            s.Level.playerShieldTextureRenderer = Add<Game::ShieldTextureRenderer>("_ShieldRenderer", s.Root);
            s.Level.pickupObjectsContainer = Obj("_PickupItems", s.Root);
            GameObject teams = Obj("_Teams", s.Root), respawns = Obj("_RespawnPositions", s.Root);
            s.Teams = new Team[bots.Length];
            // One Team per entry, each named and suited by its index, with a _Bots child holding
            // one TeamBot component.
            for (int i = 0; i < bots.Length; i++)
            {
                Team t = s.Teams[i] = Add<Team>("Team" + i, teams);
                t.Name = "Team" + i;
                t.NumberOfBots = bots[i];
                t.SuitIndex = i;
                Add<Game::TeamBot>("Bot", Obj("_Bots", t.gameObject));
            }
            // Four respawn objects, one per entry of RespawnPositions, so a respawned dog's
            // position can be checked against that array.
            foreach (Vector3 p in RespawnPositions) Add<MeshRenderer>("Respawn", respawns).transform.position = p;
            Obj("_Enemies", s.Root);

            // The player is parented under Root so that Frame, which walks only Root's tree,
            // starts and updates it.
            GameObject player = Dog("_Player");
            player.transform.parent = s.Root.transform;
            s.Player = player.GetComponent<DogController>();
            s.Player.PlayerTeam = s.Teams[0];
            s.Player.PlayerTargetGUITexture = Add<GUITexture>("_PlayerTarget", player);
            GameObject target = Obj("_Target", Obj("_Targets", player));
            target.AddComponent<EnemyTarget>();
            Add<MeshRenderer>("_Mesh", target);
            DogCamera cam = Add<DogCamera>("_Camera", player);
            cam.dogController = s.Player;
            cam.dogCamera = Add<Camera>("Camera", cam.gameObject);
            // The MainCamera tag is what Unity's Camera.main lookup finds.
            cam.dogCamera.gameObject.tag = "MainCamera";
            cam.dogCamera.gameObject.AddComponent<GUILayer>();

            GameObject gui = s.Level.GUIPlayer = Obj("GUI_Player", s.Root);
            s.Gui = gui.AddComponent<LevelGUI>();
            s.Gui.level = s.Level;
            s.Gui.ThrottleSlider = Add<Game::VerticalSlider>("Throttle", gui);
            // One 64x256 texture serves as both slider back and handle; the two buttons below
            // share a 64x64 one.
            s.Gui.ThrottleSlider.SliderBackTexture = s.Gui.ThrottleSlider.SliderHandleTexture = new Texture2D { width = 64, height = 256 };
            s.Gui.FireButton = Add<GUIButton>("Fire", gui);
            s.Gui.WeaponButton = Add<GUIButton>("Weapon", gui);
            s.Gui.FireButton.ButtonTexture = s.Gui.WeaponButton.ButtonTexture = new Texture2D { width = 64, height = 64 };
            s.Gui.FPSText = Add<GUIText>("FPS", gui);
            s.Gui.health = Add<Game::GUI_Health>("Health", gui);
            s.Gui.guiScore = Add<Game::GUI_Score>("Score", gui);
            s.Gui.guiScore.scoreText = Add<GUIText>("ScoreText", s.Gui.guiScore.gameObject);
            s.Gui.guiScore.backGUITexture = Add<GUITexture>("ScoreBack", s.Gui.guiScore.gameObject);

            // Setup runs once every object exists but before any Start, so it can change fields
            // that Start reads.
            if (setup != null) setup(s);
            StartNew(gui); // the GUI starts first: a network level hides it in Level.Start
            // Root is marked started before it gets Start directly, so Level's Start runs before
            // its children's. The StartNew walk that follows then skips Root and the already
            // started GUI.
            started.Add(s.Root);
            s.Root.SendMessage("Start");
            StartNew(s.Root);
            return s;
        }

        // One frame: Time advances by dt; active objects not started yet get Start, then every active object gets Update
        // and its rigidbody moves by its velocity (the engine's physics step, without drag).
        public void Frame(float dt = 0.1f, int count = 1)
        {
            // Each repetition is a full frame with the same dt; for example count 10 at 0.1
            // advances Time.time by 1.
            for (int i = 0; i < count; i++) Frame(dt, Root);
        }

        /// <summary>
        /// Takes any roots, so objects outside Root, such as a spawned explosion, can be run on
        /// their own. Time.time only grows and is not cleared by Reset.
        /// </summary>
        public static void Frame(float dt, params GameObject[] roots)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            // The tree is collected once, before any Update. Objects created during this frame's
            // Updates are not in the list, so they get Start and their first Update on the next
            // frame.
            List<GameObject> all = StartNew(roots);
            foreach (GameObject go in all)
            {
                // Rechecked because an earlier Update in this loop may have destroyed or
                // deactivated the object.
                if (go == null || !go.active) continue;
                go.SendMessage("Update");
                Rigidbody rb = go.rigidbody;
                // The velocity step uses the frame's dt: velocity (0,0,5) with dt 0.1 moves the
                // body 0.5 along z. Kinematic bodies are left in place.
                if (rb != null && !rb.isKinematic) rb.position += rb.velocity * dt;
            }
        }

        /// <summary>
        /// The list is depth-first with parents before children, so Start reaches a parent before
        /// its children. started.Add returns false for an object seen before, so each object gets
        /// Start once until Reset.
        /// </summary>
        static List<GameObject> StartNew(params GameObject[] roots)
        {
            List<GameObject> all = new List<GameObject>();
            foreach (GameObject r in roots) Collect(r, all);
            foreach (GameObject go in all)
                if (go != null && go.active && started.Add(go)) go.SendMessage("Start");
            return all;
        }

        static void Collect(GameObject go, List<GameObject> list)
        {
            // An inactive object cuts off its whole subtree: its children are neither started nor
            // updated, even when they are active.
            if (go == null || !go.active) return;
            list.Add(go);
            foreach (Transform t in go.transform) Collect(t.gameObject, list);
        }

        // What the engine calls with an argument (OnTriggerEnter(Collider)...), public or not.
        public static object Call(object target, string method, params object[] args)
        {
            // Looks up the overload by the runtime types of the arguments through the default
            // binder, so a SphereCollider finds a method taking Collider. A null argument fails in
            // GetType, and a missing method leaves GetMethod null, so Invoke fails.
            try { return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Array.ConvertAll(args, a => a.GetType()), null).Invoke(target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); return null; }
        }

        public static GameObject Obj(string name, GameObject parent)
        {
            GameObject go = new GameObject(name);
            // Without a parent the object sits at the scene's top level, outside Root, so
            // Frame(Root) never reaches it.
            if (parent != null) go.transform.parent = parent.transform;
            return go;
        }

        public static T Add<T>(string name, GameObject parent) where T : Component
        {
            return Obj(name, parent).AddComponent<T>();
        }

        // A dog: rigidbody, DogController, the _Dog body (with its jetpack) and a shield two levels down.
        public static GameObject Dog(string name)
        {
            GameObject dog = Obj(name, null);
            dog.AddComponent<Rigidbody>();
            DogController dc = dog.AddComponent<DogController>();
            dc.dogObject = Body();
            dc.dogObject.transform.parent = dog.transform;
            dc.playerShield = Add<PlayerShield>("Shield", Obj("_Shield", dog));
            dc.playerShield.shieldMeshObject = Add<MeshRenderer>("_Mesh", dc.playerShield.gameObject).gameObject;
            return dog;
        }

        public static GameObject Body()
        {
            GameObject body = Obj("_Dog", null);
            body.AddComponent<Animation>();
            DogAnim anim = body.AddComponent<DogAnim>();
            // One "Bip001" object serves as both the jetpack and head bone link.
            anim.JetpackBoneLink = anim.HeadBoneLink = Obj("Bip001", body);
            foreach (string part in new[] { "Head", "Ears", "Body", "Tail" }) Add<SkinnedMeshRenderer>(part, body);
            // Only the "Body" part gets the Dog tag and a collider. The tests trigger hits and
            // pickups on a dog through this collider.
            body.transform.Find("Body").gameObject.tag = "Dog";
            body.transform.Find("Body").gameObject.AddComponent<SphereCollider>();
            // Every body carries a jetpack built with index 0; only the registered jetpack prefabs
            // use other indices.
            Jetpack(0).transform.parent = body.transform;
            return body;
        }

        static GameObject Jetpack(int index)
        {
            GameObject jp = Obj("_Jetpack", null);
            jp.AddComponent<Jetpack>().InitGunIndex = 0;
            GameObject mesh = Obj("_Mesh", jp), guns = Obj("_Guns", mesh);
            // Two guns go under _Guns inside _Mesh, both named by the same index.
            for (int i = 0; i < 2; i++) Gun(index).transform.parent = guns.transform;
            Add<ParticleSystem>("Particles", Obj("_ParticleEmitters", mesh));
            Obj("_Mesh", Obj("_Helmet", jp));
            return jp;
        }

        // A gun: fires every FireInterval while Fire is on; its projectile is a Bullet with a rigidbody.
        static GameObject Gun(int index)
        {
            // The index is written with two digits: 3 gives "Gun_03". GunName copies it, which is
            // how tests tell which gun is held.
            GameObject go = Obj("Gun_" + index.ToString("00"), null);
            Gun gun = go.AddComponent<Gun>();
            gun.GunName = go.name;
            gun.FireInterval = 0.25f;
            gun.UnlimitedAmmo = true;
            Add<MeshRenderer>("_Emitter", go);
            // The projectile template is a child of the gun object.
            gun.projectileObject = Obj("_Projectile", go);
            gun.projectileObject.AddComponent<Rigidbody>();
            gun.projectileObject.AddComponent<SphereCollider>();
            Bullet bullet = gun.projectileObject.AddComponent<Bullet>();
            bullet.MeshObject = Add<MeshRenderer>("_Mesh", gun.projectileObject).gameObject;
            bullet.Damage = 10;
            return go;
        }

        /// <summary>
        /// Registers every object the level loads by path, with four indexed variants (00 to 03) of
        /// guns, jetpacks, bodies and suit materials. Each call makes fresh objects and overwrites
        /// the keys. These objects are live at the scene's top level, so Frame(Root) never updates
        /// them, and Reset destroys them.
        /// </summary>
        public static void Prefabs()
        {
            GameObject enemy = Dog("DogEnemy");
            enemy.AddComponent<Game::DogBot>();
            Resources.assets["Prefabs/DogEnemy"] = enemy;
            GameObject net = Dog("DogNetwork");
            net.GetComponent<DogController>().isNetDog = true;
            net.AddComponent<DogNetworkReceive>();
            Resources.assets["Prefabs/DogNetwork"] = net;
            for (int i = 0; i < 4; i++)
            {
                Resources.assets["Prefabs/JetpackGuns/Gun_" + i.ToString("00")] = Gun(i);
                Resources.assets["Prefabs/Jetpacks/Jetpack_" + i.ToString("00")] = Jetpack(i);
                Resources.assets["Prefabs/Dogs/Dog_" + i.ToString("00")] = Body();
                Resources.assets["Dogs/Materials/Body/BodyMaterial_" + i.ToString("00")] = new Material { name = "Suit" + i };
            }
            Resources.assets["Materials/EnemyTarget"] = new Material { name = "EnemyTarget" };
            Resources.assets["Materials/FriendlyTarget"] = new Material { name = "FriendlyTarget" };
        }

        /// <summary>
        /// The explosion's animated plane shares its object, and the shock wave is a child with its
        /// own particle system. It lives outside Root.
        /// </summary>
        public static GameObject ExplosionPrefab()
        {
            GameObject prefab = Obj("Explosion", null);
            prefab.AddComponent<AudioSource>();
            Explosion explosion = prefab.AddComponent<Explosion>();
            explosion.ExplosionPlane = prefab.AddComponent<Game::AnimatedMaterial>();
            explosion.explosionShockWave = Add<Game::GT.Unity.ExplosionShockWave>("ShockWave", prefab);
            explosion.explosionShockWave.gameObject.AddComponent<ParticleSystem>();
            return prefab;
        }

        // Unloads the scene: every live object goes, and the statics the level and its GUI set.
        public static void Reset()
        {
            // Destroys every live GameObject, including the registered prefabs and the explosion
            // prefab, not just Root's tree.
            foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(GameObject))) UnityEngine.Object.Destroy(o);
            // Clearing started lets a new scene's objects get Start again.
            started.Clear();
            Resources.assets.Clear();
            Menu.MenuManager = null;
            Menu.CurrentMenu = null;
            LevelGUI.Current = null;
            EnemyTarget.enemyMat = EnemyTarget.friendMat = null;
            // Tests set held keys and the mouse position directly, so these are cleared to keep
            // one test's input from leaking into the next.
            Input.heldKeys.Clear();
            Input.keysDown.Clear();
            Input.mousePosition = Vector3.zero;
        }
    }

    // Game tests that build a level: the scene is unloaded after each.
    public abstract class LevelTestBase : GameTestBase
    {
        /// <summary>
        /// Runs Reset before the base class's own Dispose.
        /// </summary>
        public override void Dispose()
        {
            LevelScene.Reset();
            base.Dispose();
        }
    }
}
