/*
 * xUnit tests of a single-player level, plus a few that check Misc and Difficulty values alone.
 * Each level test builds a scene with LevelScene.Start, changing fields in the setup callback
 * before any Start runs. It then advances time with Frame and calls trigger and update methods
 * directly through LevelScene.Call. The Collection attribute runs these tests one after another,
 * which matters because LevelScene and the game keep static state. LevelTestBase resets that state
 * after each test.
 */
extern alias Game;
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Bullet = Game::Bullet;
using Destructible = Game::Destructible;
using Difficulty = Game::AssemblyCSharp.Difficulty;
using DogController = Game::DogController;
using DogFight = Game::DogFight;
using Gun = Game::Gun;
using Level = Game::Level;
using Misc = Game::Misc;
using PickupItem = Game::PickupItem;
using PlayerShield = Game::PlayerShield;
using Team = Game::Team;

namespace Tests
{
    // The single-player level on the stand-in, its scene built by LevelScene.
    [Collection("Game")]
    public class LevelTests : LevelTestBase
    {
        /// <summary>
        /// The body's "Body" child carries the SphereCollider that LevelScene.Body adds. Passing it
        /// to OnTriggerEnter acts as if something touched the dog.
        /// </summary>
        static Collider Body(DogController dog) { return dog.dogObject.transform.Find("Body").gameObject.collider; }

        /// <summary>
        /// Turns fire on and runs up to 20 frames of 0.1 s until gun 0 has a projectile, then
        /// returns that projectile's Bullet. Fire stays on afterwards, and if nothing is fired
        /// within 2 s the indexing fails.
        /// </summary>
        static Bullet Shoot(LevelScene s, DogController dog)
        {
            dog.SetFireGuns(true);
            for (int i = 0; i < 20 && dog._jetpack.Guns[0].Projectiles.Count == 0; i++) s.Frame();
            return dog._jetpack.Guns[0].Projectiles[0].GetComponent<Bullet>();
        }

        [Fact]
        public void SinglePlayerLevel_StartsAndTeamsSpawnBotsByDifficulty()
        {
            // Difficulty 2 and breed 1 are set before Level.Start reads them. Counts 1 and 2 put
            // the player alone on team 0 and two bots on team 1.
            LevelScene s = LevelScene.Start(sc => { sc.DogFight.difficultyLevel = 2; DogFight.Data.DogBreedIndex = 1; }, 1, 2);
            Assert.Same(s.Level, Level.CurrentLevel);
            Assert.True(s.Player.IsPlayer);
            Assert.Equal(1, s.Player.BreedIndex);
            Assert.Equal(s.Teams, s.Level.Teams);
            Assert.Equal(4, s.Level.RespawnObjects.Count);
            Assert.Equal(new[] { s.Player }, s.Teams[0].ActivePlayers);

            // Bots spawn over time: one after the first 0.1 s frame, still one after a further 1.5
            // s, and two once 2.5 s have passed.
            s.Frame();
            Assert.Single(s.Teams[1].ActivePlayers);
            s.Frame(0.5f, 3);
            Assert.Single(s.Teams[1].ActivePlayers);
            s.Frame(0.5f, 2);
            Assert.Equal(2, s.Teams[1].ActivePlayers.Count);
            s.Frame();
            // Team 0 counts the player as its one member, so no bot is added to it.
            Assert.Empty(s.Teams[0].ActivePlayers.Skip(1));
            Assert.Equal(s.Teams[1].ActivePlayers, s.Level.Enemies);
            // The player gets one target per enemy, here 2.
            Assert.Equal(2, s.Player.targets.Count);
            Input.heldKeys.Add(KeyCode.Escape); // pause; the leave-game menu's Cancel resumes
            s.Frame();
            Input.heldKeys.Clear();
            // While paused, every target is hidden; Cancel on a fresh confirm menu resumes and
            // shows them again.
            Assert.DoesNotContain(s.Player.targets, t => t.active);
            new GameObject("Menu_LeaveGameConfirm").AddComponent<Game::_Menu_WithButtons>().OnCancel();
            Assert.All(s.Player.targets, t => Assert.True(t.active));
            Difficulty dif = Difficulty.GetDifficulty(2);
            foreach (DogController bot in s.Level.Enemies)
            {
                // Each bot takes health, shield and maximum speed from the difficulty 2 table.
                Assert.Equal(new[] { dif.health, dif.shield, dif.maxSpeed }, new[] { bot.Health, bot.Shield, bot.maxSpeed });
                Assert.Same(s.Teams[1], bot.team);
                Assert.NotNull(bot._jetpack);
            }
        }

        [Fact]
        public void Dog_ThrottleEasesTurnsAndMovesTheRigidbody()
        {
            LevelScene s = LevelScene.Start(1, 0);
            // Three quarters of the screen width at mid height puts the mouse right of centre,
            // which steers right.
            Input.mousePosition = new Vector3(Screen.width * 0.75f, Screen.height * 0.5f, 0);
            // Throttle 3 is stored as a wanted throttle clamped to 1. The actual throttle eases
            // toward it: about 0.3 after ten 0.1 s frames, and back to exactly 0 within 1.5 s once
            // 0 is wanted.
            s.Player.Throttle = 3;
            Assert.Equal(1f, s.Player.wantedThrottle);
            s.Frame(0.1f, 10);
            Assert.InRange(s.Player.Throttle, 0.29f, 0.31f);
            Vector3 fwd = s.Player.transform.forward;
            Assert.True(fwd.x > 0.1f && fwd.z > 0, "turned right: " + fwd);
            // The forward motion comes from Frame moving the rigidbody by its velocity.
            Assert.True(s.Player.rigidbody.position.z > 0.1f && s.Player.rigidbody.velocity.magnitude > 0);
            s.Player.Throttle = 0;
            s.Frame(0.1f, 15);
            Assert.Equal(0f, s.Player.Throttle);
        }

        [Fact]
        public void Hit_TakesShieldThenHealth_KillScoresRespawnsPlayerAndRemovesBot()
        {
            // The team's TeamBot is set to gun 1 before Start, so the bot it spawns holds gun 1.
            LevelScene s = LevelScene.Start(sc => sc.Teams[1].transform.FindChild("_Bots").GetChild(0).GetComponent<Game::TeamBot>().GunIndex = 1, 1, 1);
            s.Frame(0.1f, 2);
            DogController bot = s.Teams[1].ActivePlayers[0];

            // The shield takes damage first: 30 shield minus 20 leaves 10. The next hit of 30
            // drains those 10 and puts the remaining 20 on health, 100 to 80, and the GUI shows
            // 80.
            s.Player.AddShield(30);
            s.Player.Hit(null, 20);
            Assert.Equal(new[] { 100f, 10f }, new[] { s.Player.Health, s.Player.Shield });
            s.Player.Hit(null, 30);
            Assert.Equal(new[] { 80f, 0f }, new[] { s.Player.Health, s.Player.Shield });
            Assert.Equal(80f, s.Gui.health.Health);

            // the bot, close behind the player's back, fires its preset gun 1 at it
            bot.rigidbody.position = new Vector3(0, 0, -8);
            Bullet bullet = Shoot(s, bot);
            Assert.Same(bot, bullet.ownerDogController);
            Assert.True(Vector3.Distance(bullet.transform.position, bot.rigidbody.position) < 1, "fired from the bot's gun");
            // At health 5 the bullet's damage of 10 kills. Team 1 scores, and the player comes
            // back at full health on a respawn point, unhurt by a hit straight after.
            s.Player.Health = 5;
            LevelScene.Call(bullet, "OnTriggerEnter", Body(s.Player));
            Assert.Equal(1, s.Teams[1].Score);
            Assert.Equal(100f, s.Player.Health);
            Assert.Contains(s.Player.rigidbody.position, LevelScene.RespawnPositions);
            Assert.Equal(100f, s.Player.Hit(null, 50)); // just respawned: not hurt

            s.Player.AddGunToInventory(2, 12);
            s.Player.AddGunToInventory(1, 40); // holds gun 1, third in the inventory
            // The player now holds gun 1 and fires it. Its shot kills the 5-health bot, team 0
            // scores, and the bot is destroyed (Unity's null comparison), leaving team 1 empty.
            bullet = Shoot(s, s.Player);
            bot.Health = 5;
            LevelScene.Call(bullet, "OnTriggerEnter", Body(bot));
            Assert.Equal(1, s.Teams[0].Score);
            Assert.Equal("Gun_01", s.Player._jetpack.Guns[0].GunName);
            Assert.True(bot == null);
            Assert.Empty(s.Teams[1].ActivePlayers);
            s.Frame();
            // The score text is rich text, and team 0's score of 1 appears in lime.
            Assert.Contains("Team0: </color><b><color=lime>1<", s.Gui.guiScore.scoreTextString);
            // Within 2.5 s team 1 spawns its bot again.
            s.Frame(0.5f, 5);
            Assert.Single(s.Teams[1].ActivePlayers);
        }

        [Fact]
        public void Weapons_InventoryNextWeaponFireIntervalAndEmptyGunDropped()
        {
            LevelScene s = LevelScene.Start(1, 1);
            Func<string> gun = () => s.Player._jetpack.Guns[0].GunName;
            Assert.Equal("Gun_00", gun());
            // Adding a gun switches to it, and a repeated gun merges ammo: 10 + 5 = 15 for gun 2.
            // The starting gun shows -1.
            s.Player.AddGunToInventory(1, 4);
            s.Player.AddGunToInventory(2, 10);
            s.Player.AddGunToInventory(2, 5);
            Assert.Equal("Gun_02", gun());
            Assert.Equal(new[] { -1, 4, 15 }, s.Player.inventoryItems.Select(i => i.ammo));
            // NextWeapon goes in inventory order and wraps from the last gun (2) to the first (0),
            // then on to 1.
            s.Player.NextWeapon();
            Assert.Equal("Gun_00", gun());
            s.Player.NextWeapon();
            Assert.Equal("Gun_01", gun());

            // two guns fire every 0.25 s: 4 shots and the 4 rounds are gone, so gun 1 is dropped for gun 0
            s.Player.SetFireGuns(true);
            s.Frame(0.1f, 4);
            Assert.Equal("Gun_00", gun());
            // Gun 1 leaves the inventory, leaving guns 0 and 2.
            Assert.Equal(new[] { 0, 2 }, s.Player.inventoryItems.Select(i => i.gunIndex));
            s.Frame(0.1f, 10);
            // After a further 1 s each of the two guns holds 4 projectiles.
            Assert.All(s.Player._jetpack.Guns, g => Assert.Equal(4, g.Projectiles.Count));
            GameObject shot = s.Player._jetpack.Guns[0].Projectiles[0];
            Assert.True(shot.active && shot.rigidbody.velocity.magnitude > 0);

            // Moved away and looking sideways, the fire target lies along the guns' forward within
            // 1 degree.
            s.Player.rigidbody.position = new Vector3(50, 0, 0);
            s.Player.guiLook = new Vector2(1, 0); // looking around: shots go where the guns point
            s.Frame(0.1f, 2);
            Transform guns = s.Player._jetpack.gunsParent.transform;
            Assert.InRange(Vector3.Angle(s.Player.FireTarget - guns.position, guns.forward), 0, 1);

            // a burst of two shots from gun 0 while the fire button is up
            s.Player.SetFireGuns(false);
            s.Frame();
            int shots = 0;
            s.Player._jetpack.Guns[0].GunFire += (o, e) => shots++;
            // DoFire(2) gives exactly two shots with the fire button up, counted by the GunFire
            // event over 1.2 s.
            s.Player._jetpack.Guns[0].DoFire(2);
            s.Frame(0.3f, 4);
            Assert.Equal(2, shots);

            // gun 3 fires its two barrels one at a time
            ((GameObject)Resources.assets["Prefabs/JetpackGuns/Gun_03"]).GetComponent<Gun>().FireOneByOne = true;
            s.Player.AddGunToInventory(3, 50);
            s.Player.SetFireGuns(true);
            s.Frame(0.1f, 3);
            Assert.Single(s.Player._jetpack.Guns, g => g.Fire);

            Bullet laser = LevelScene.Add<Bullet>("Laser", null); // a laser bullet shown is active
            laser.gameObject.AddComponent<Game::LaserBeam>();
            laser.MeshObject = LevelScene.Obj("_Mesh", laser.gameObject);
            laser.Visible = true;
            Assert.True(laser.gameObject.active);

            // a rocket that hits a wall where a bot is: the bot its blast kills counts for the shooter's team
            DogController bot = s.Teams[1].ActivePlayers[0];
            // The "rocket" is the player's next shot from gun 3, given a blast radius of 5
            // afterwards. The wall collider sits on the bot, so the blast around the hit point
            // reaches the 5-health bot.
            Bullet rocket = Shoot(s, s.Player);
            rocket.BlastRadius = 5;
            bot.Health = 5;
            Collider wall = LevelScene.Add<SphereCollider>("Wall", null);
            wall.transform.position = bot.rigidbody.position;
            LevelScene.Call(rocket, "OnTriggerEnter", wall);
            Assert.True(bot.Health <= 0);
            Assert.Equal(1, s.Teams[0].Score);
        }

        [Fact]
        public void Explosion_DamagesDogsAndDestructiblesInRadius_DestroyedOnesLeaveTheLevel()
        {
            Destructible[] des = new Destructible[3];
            LevelScene s = LevelScene.Start(sc =>
            {
                // The rocks stand at x 18, 12 and 40 around the blast at x 20. Only the first,
                // with a destroy threshold of 20, can be destroyed.
                float[] x = { 18, 12, 40 };
                for (int i = 0; i < 3; i++)
                {
                    des[i] = LevelScene.Add<Destructible>("Rock", sc.Root);
                    des[i].gameObject.tag = "Destructible";
                    des[i].transform.position = new Vector3(x[i], 0, 0);
                }
                des[0].DestroyDamage = 20;
            }, 1, 0);
            s.Player.rigidbody.position = new Vector3(25, 0, 0);
            GameObject prefab = s.DogFight.Explosions[0]; // its animated plane: a sprite sheet 4 wide and 2 high
            Game::AnimatedMaterial plane = prefab.GetComponent<Game::AnimatedMaterial>();
            plane.SliceHeight = 2;
            prefab.AddComponent<MeshRenderer>().material.mainTexture = plane.Texture = new Texture2D { width = 256, height = 128 };

            // Blast at x 20 with radius 10 and damage 40, with the player at x 25. The rock at 12
            // is 8 away: 40 * (1 - 8 / 10) = 8 damage, leaving 92. The rock at 40 is 20 away,
            // outside the radius.
            s.DogFight.CreateExplosion(0, new Vector3(20, 0, 0), new Vector3(1, 1, 1), 10, 40);
            Assert.Equal(80f, s.Player.Health);          // 40 * (1 - 5 / 10): the nearer, the more damage
            // The blast pushes the player away from its centre, toward +x.
            Assert.True(s.Player.rigidbody.velocity.x > 0);
            Assert.True(des[0] == null);                 // 2 from the centre: 32
            Assert.Equal(new[] { des[1], des[2] }, s.Level.destructibleObjects);
            Assert.Equal(new[] { 92f, 100f }, new[] { des[1].Health, des[2].Health });

            Game::ProjectileShrapnel shrapnel = LevelScene.Add<Game::ProjectileShrapnel>("Shrapnel", null);
            shrapnel.Damage = 40;
            shrapnel.BlastRadius = 10;
            Collider hit = LevelScene.Add<SphereCollider>("Wall", null);
            hit.transform.position = new Vector3(27, 0, 0);
            // The shrapnel's blast at x 27 uses radius 10 and damage 40.
            LevelScene.Call(shrapnel, "TriggerEnter", hit, 40f, false);
            Assert.Equal(48f, s.Player.Health);          // 2 from the shrapnel's blast: 32

            // Picks the explosion spawned at x 20; the prefab, which is not at that spot, is left
            // out.
            GameObject boom = UnityEngine.Object.FindObjectsOfType(typeof(Game::Explosion)).Cast<Component>().Single(e => e.transform.position.x == 20).gameObject;
            for (int i = 0; i < 6; i++) LevelScene.Frame(0.15f, boom); // Start, then frames 0 to 4
            Assert.Equal(new Vector2(0, 0), boom.renderer.material.mainTextureOffset); // frame 4: first column, second row
        }

        [Fact]
        public void Pickups_FoundInRangeAndAngle_TriggerGivesGunShieldHealth()
        {
            PickupItem[] items = new PickupItem[3];
            string[] types = { "Gun", "Shield", "Health" };
            LevelScene s = LevelScene.Start(sc =>
            {
                for (int i = 0; i < 3; i++)
                {
                    items[i] = LevelScene.Add<PickupItem>(types[i], sc.Level.pickupObjectsContainer);
                    items[i].Type = types[i];
                    items[i].gameObject.AddComponent<SphereCollider>();
                    items[i].ItemMesh = LevelScene.Obj("Mesh", items[i].gameObject);
                    items[i].transform.position = new Vector3(0, 0, -100 - i);
                }
                items[0].GunIndex = 2;
                items[0].GunAmmo = 30;
                items[1].GunAmmo = 40;
                items[2].GunAmmo = 25;
            }, 1, 0);
            s.Level.pickupObjectMaxAngle = 45;
            // Moves the gun pickup along z, at height 0.75, and asks which pickup the level finds
            // for the player. The other two items sit at z -100 to -102, too far to count.
            Func<float, PickupItem> at = z => { items[0].transform.position = new Vector3(0, 0.75f, z); return s.Level.FindClosePickupItem(s.Player); };
            // It is found 10 ahead and 3 behind, but not 35 ahead or 10 behind.
            Assert.Same(items[0], at(10));
            Assert.Null(at(35));
            Assert.Null(at(-10));
            Assert.Same(items[0], at(-3));

            s.Player.Health = 90;
            // Each item is triggered on the player's body. The gun item gives gun 2 with 30
            // rounds, the shield item 40 shield, and the health item 25 health, with 90 + 25
            // ending at 100.
            foreach (PickupItem item in items) LevelScene.Call(item, "OnTriggerEnter", Body(s.Player));
            Assert.Equal("Gun_02", s.Player._jetpack.Guns[0].GunName);
            Assert.Equal(30, s.Player.inventoryItems.Last().ammo);
            Assert.Equal(new[] { 40f, 100f }, new[] { s.Player.Shield, s.Player.Health });
            Assert.Equal(40f, s.Gui.health.Shield);
            // A taken item is disabled with its collider off and cannot be found, until 11 s later
            // both come back.
            Assert.False(items[0].IsEnabled || items[0].GetComponent<SphereCollider>().enabled);
            Assert.Null(s.Level.FindClosePickupItem(s.Player));
            s.Frame(1f, 11);
            Assert.True(items[0].IsEnabled && items[0].GetComponent<SphereCollider>().enabled);
        }

        [Fact]
        public void Bot_TurnsTowardItsTargetWhateverThePlayersOnScreenControls()
        {
            // On-screen controls are turned on for the player before Start; the bot must steer the
            // same either way.
            LevelScene s = LevelScene.Start(sc => DogFight.Data.UseOnScreenControls = true, 1, 1);
            s.Frame();
            DogController bot = s.Teams[1].ActivePlayers[0];
            bot.rigidbody.position = Vector3.zero;
            bot.rigidbody.rotation = new Quaternion(0, 0, 0, 1);
            // With the bot at the origin facing +z, the player at (30, 0, 10) is ahead and to the
            // right. After 2 s the bot turns right with no pitch.
            s.Player.rigidbody.position = new Vector3(30, 0, 10);
            s.Frame(0.1f, 20);
            Vector3 fwd = bot.transform.forward;
            Assert.True(fwd.x > 0.2f && Mathf.Abs(fwd.y) < 0.01f, "turned right, not up: " + fwd);
        }

        [Fact]
        public void Shield_ShowAndANewBurstComeBackWhileItFadesOut()
        {
            LevelScene s = LevelScene.Start(1, 0);
            PlayerShield shield = s.Player.playerShield;
            GameObject mesh = shield.shieldMeshObject;
            // Shown for 1 s, hidden, and shown again a frame later, the mesh is still visible 2.5
            // s on.
            shield.Show();
            s.Frame(0.1f, 10);
            shield.Hide();
            s.Frame();
            shield.Show();
            s.Frame(0.1f, 25);
            Assert.True(mesh.active);

            shield.Hide();
            s.Frame(0.1f, 40);
            Assert.False(mesh.active);
            // A new ShowInterval during the fade of the first one keeps the mesh visible.
            shield.ShowInterval(1, 0.5f);
            s.Frame(0.1f, 6); // the burst is over and fading
            shield.ShowInterval(1, 5);
            s.Frame(0.1f, 25);
            Assert.True(mesh.active);
        }

        [Fact]
        public void OtherBots_StopFiringOutOfRange_SteerTheShortWay_AndWaitWithoutATeam()
        {
            LevelScene s = LevelScene.Start(1, 1);
            s.Frame(0.1f, 2);
            Gun botGun = s.Teams[1].ActivePlayers[0]._jetpack.Guns[0];
            // Switching Fire off while DogFight.Current is null must not throw; the match object
            // is put back afterwards.
            botGun.Fire = true;
            DogFight df = DogFight.Current;
            DogFight.Current = null;
            botGun.Fire = false; // a team bot's gun stops with no match object
            DogFight.Current = df;

            // Bot: aims at the player's object and fires its guns only within 80 units
            GameObject go = LevelScene.Obj("Bot", null);
            go.AddComponent<Rigidbody>();
            // The gun copy is started by hand and linked to the player's jetpack, because this bot
            // is outside Root and Frame never reaches it.
            GameObject gunObj = (GameObject)UnityEngine.Object.Instantiate(Resources.assets["Prefabs/JetpackGuns/Gun_00"]);
            gunObj.transform.parent = LevelScene.Obj("_Guns", go).transform;
            gunObj.SendMessage("Start");
            Gun gun = gunObj.GetComponent<Gun>();
            gun.Jetpack = s.Player._jetpack;
            Game::Bot bot = go.AddComponent<Game::Bot>();
            LevelScene.Call(bot, "Start");
            // The player is 30 ahead of the bot at the origin, so the bot fires; at 300 ahead it
            // stops.
            s.Player.rigidbody.position = new Vector3(0, 0, 30);
            LevelScene.Call(bot, "Update");
            Assert.True(gun.Fire);
            s.Player.rigidbody.position = new Vector3(0, 0, 300); // still straight ahead, out of range
            LevelScene.Call(bot, "Update");
            Assert.False(gun.Fire);

            // DogBot_New, turned 5 degrees left of the player ahead: a small turn right
            s.Player.rigidbody.position = new Vector3(0, 0, 20);
            DogController dog = LevelScene.Dog("New").GetComponent<DogController>();
            dog.team = s.Teams[1];
            // A yaw of 355 degrees faces 5 degrees left of +z, with the player 20 ahead. The turn
            // comes out as a botAcceleration.y of -0.1 to three places.
            dog.rigidbody.rotation = Quaternion.Euler(0, 355, 0);
            Game::DogBot_New botNew = dog.gameObject.AddComponent<Game::DogBot_New>();
            LevelScene.Call(botNew, "Start");
            LevelScene.Call(botNew, "Update");
            Assert.Equal(-0.1f, dog.botAcceleration.y, 3);

            dog.team = null; // DogBot_Old with no team and no target waits
            Game::DogBot_Old botOld = dog.gameObject.AddComponent<Game::DogBot_Old>();
            LevelScene.Call(botOld, "Start");
            // No assertion: the test passes as long as Start and Update run without throwing.
            LevelScene.Call(botOld, "Update");
        }

        [Fact]
        public void Misc_TensionMapAndPhaseValues()
        {
            // Equal start and end values return that value, 7.
            Assert.Equal(2.5f, Misc.TensionValue(0f, 10f, -100, 100, 0.5f, 0.5f));
            Assert.Equal(1f, Misc.TensionValue(0f, 10f, -1, 1, 2f, 1f));
            Assert.Equal(-1f, Misc.TensionValue(0f, -10f, -1, 1, 2f, 1f));
            Assert.Equal(7f, Misc.TensionValue(7f, 7f, 0, 1, 2f, 1f));
            // MapValue maps -1..1 onto 0..1: 0.5 gives (0.5 + 1) / 2 = 0.75, and inputs out of
            // range clamp to 1 or 0.
            Assert.Equal(0.75f, Misc.MapValue(0.5f, -1, 1, 0, 1));
            Assert.Equal(1f, Misc.MapValue(5f, -1, 1, 0, 1));
            Assert.Equal(0f, Misc.MapValue(-5f, -1, 1, 0, 1));
            // PhaseValue wraps into 0 up to the period: 390 gives 30, -10 gives 350, and the
            // integer 7 with period 5 gives 2.
            Assert.Equal(30f, Misc.PhaseValue(390f, 360f));
            Assert.Equal(350f, Misc.PhaseValue(-10f, 360f));
            Assert.Equal(90f, Misc.PhaseValue(90f, 360f));
            Assert.Equal(2, Misc.PhaseValue(7, 5));
        }

        [Fact]
        public void Difficulty_LevelsAndUnknownLevelFallsBackToFirst()
        {
            // Reads each level's health, shield, maximum speed, rotation acceleration and gun
            // count as one array.
            Func<int, float[]> d = l => { Difficulty x = Difficulty.GetDifficulty(l); return new[] { x.health, x.shield, x.maxSpeed, x.rotationAcceleration, x.guns.Count }; };
            Assert.Equal(new[] { 100f, 0f, 0.7f, 0.3f, 4f }, d(0));
            Assert.Equal(new[] { 100f, 50f, 0.7f, 0.3f, 4f }, d(1));
            Assert.Equal(new[] { 100f, 100f, 1f, 0.4f, 4f }, d(2));
            // An unknown level, 7, gives level 0's values.
            Assert.Equal(d(0), d(7));
            Assert.Equal(15f, Difficulty.GetDifficulty(2).guns[2].fireBelowAngle);
        }

        [Fact]
        public void Team_GetClosestEnemyPlayer_OtherTeamsOnlyNotJustRespawned()
        {
            LevelScene s = LevelScene.Start(1, 1, 1);
            s.Frame();
            DogController b1 = s.Teams[1].ActivePlayers[0], b2 = s.Teams[2].ActivePlayers[0];
            // Three teams of one each: the player at x -3, b1 at 10 and b2 at 20.
            s.Player.rigidbody.position = new Vector3(-3, 0, 0);
            b1.rigidbody.position = new Vector3(10, 0, 0);
            b2.rigidbody.position = new Vector3(20, 0, 0);
            // Each team picks the nearest member of another team: from the origin team 0 gets b1
            // at 10 and team 1 gets the player at 3. From x 12, team 2 gets b1 at 2.
            Assert.Same(b1, s.Teams[0].GetClosestEnemyPlayer(Vector3.zero));
            Assert.Same(s.Player, s.Teams[1].GetClosestEnemyPlayer(Vector3.zero));
            Assert.Same(b1, s.Teams[2].GetClosestEnemyPlayer(new Vector3(12, 0, 0)));
            // A just-respawned dog is skipped, so team 0 falls back to b2.
            b1.justRespawned = true;
            Assert.Same(b2, s.Teams[0].GetClosestEnemyPlayer(Vector3.zero));
            s.Level.isEnabled = false;
            // With the level disabled no enemy is returned, and a lone Team outside any level
            // returns none either.
            Assert.Null(s.Teams[0].GetClosestEnemyPlayer(Vector3.zero));
            Assert.Null(new GameObject().AddComponent<Team>().GetClosestEnemyPlayer(Vector3.zero));
        }
    }
}
