/*
 * Tests the game's NetClient against the real server of ServerFixture, with each frame driven by
 * sending Update. A Peer bundles one client's DogFight, NetClient and Level. The game reaches
 * these through statics, so Use must be called before acting as a peer, and Until calls it for
 * every pumped peer before that peer's Update. Connect adds a peer and waits for its player ID.
 * CreateAndList makes game 1 and waits until each peer lists it. InMatch builds a two-player match
 * in a level scene. Dispose releases every peer and waits for the server to drop them before
 * resetting it.
 */
extern alias Game;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Pixel.Server.Clients;
using UnityEngine;
using Xunit;
using DogController = Game::DogController;
using DogFight = Game::DogFight;
using Destructible = Game::Destructible;
using DogNetworkReceive = Game::DogNetworkReceive;
using Level = Game::Level;
using MenuButton = Game::_Menu_Button;
using MenuMain = Game::_Menu_Main;
using MenuMultiplayer = Game::_Menu_Multiplayer;
using Moveable = Game::Moveable;
using MoveableData = Game::MoveableData;
using NetClient = Game::NetClient;

namespace Tests
{
    // The game's NetClient against the real server, frames driven by calling Update.
    [Collection("Server")]
    public class NetTests : GameTestBase
    {
        // Each client in this process has its own DogFight (and Level); the game reaches them through the statics
        // DogFight.Current/netClient and Level.CurrentLevel, so a Peer puts its own in place before its frames and calls.
        public class Peer
        {
            public NetClient Net;
            public DogFight Df;
            public Level Level;
            /// <summary>
            /// Until only runs frames for pumped peers. A peer set to false can still send, but
            /// Until no longer calls its Update.
            /// </summary>
            public bool Pumped = true;

            /// <summary>
            /// Returning the peer lets a call chain start with Use, as in a.Use().Net.JoinGame(1).
            /// </summary>
            public Peer Use() { DogFight.Current = Df; DogFight.netClient = Net; Level.CurrentLevel = Level; return this; }
        }

        readonly ServerFixture Fx;
        /// <summary>
        /// Every peer made, pumped by Until and released in Dispose.
        /// </summary>
        readonly List<Peer> peers = new List<Peer>();

        public NetTests(ServerFixture fx) { Fx = fx; Fx.Reset(); }

        // The first scene's client (GameScene), or another one on its own object; connected to the test server.
        Peer Connect(DogFight df = null)
        {
            // Without a DogFight the peer gets an object of its own. With the scene's DogFight,
            // its existing NetClient is reused rather than a second one being added.
            Peer p = new Peer { Df = df ?? new GameObject("DogFight_Init").AddComponent<DogFight>() };
            p.Net = p.Df.gameObject.GetComponent<NetClient>() ?? p.Df.gameObject.AddComponent<NetClient>();
            // Use runs before Connect so the game's statics already point at this peer while it
            // connects.
            peers.Add(p.Use());
            p.Net.port = Fx.Port;
            p.Net.Connect(NetClient.ConnectionTarget.local);
            // A server-assigned ID above 0 marks the connection as complete.
            Until(() => p.Df.CurrentPlayerID > 0);
            return p;
        }

        // Runs frames of every peer until the condition holds (5 s deadline).
        void Until(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            // The condition is checked before any frame, so a condition that already holds returns
            // at once.
            while (!done())
            {
                // On timeout the failure names the unmet condition here, before any later assert
                // runs.
                Assert.True(DateTime.Now < end, "condition not reached");
                // Each peer is put in place before its Update, so its frame reads its own DogFight
                // and Level.
                foreach (Peer p in peers.Where(p => p.Pumped)) p.Use().Net.gameObject.SendMessage("Update");
                // The short sleep gives the server and the sockets time to answer between frames.
                Thread.Sleep(2);
            }
        }

        // a creates game 1 and both have it listed.
        void CreateAndList(Peer a, params Peer[] others)
        {
            // The arguments are the game name, level, game type and a maximum of 4 players. On the
            // freshly reset server this game gets ID 1.
            a.Use().Net.CreateGame("Arena", "Level_1", "dm", 4);
            // The creator lists first, then the others, and each waits for exactly one game.
            foreach (Peer p in others.Prepend(a))
            {
                p.Use().Net.GetData("games");
                Until(() => p.Net.servGames.Count == 1);
            }
        }

        public override void Dispose()
        {
            // Clients are released before WaitDropped so the server sees them leave and the next
            // test starts on a reset server.
            foreach (Peer p in peers) p.Net.Release();
            LevelScene.Reset();
            base.Dispose();
            Fx.WaitDropped();
            Fx.Reset();
        }

        [Fact]
        public void MainMenuConnectsToThisMachineAndItsButtonFollowsTheConnection()
        {
            DogFight df = GameScene.Start();
            // Starting a listener on port 0 picks a free loopback port. Stopping it leaves nothing
            // there, so connecting to it fails.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            DogFight.netClient.port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop(); // nothing listens there

            GameObject menu = new GameObject("Menu_Main");
            MenuButton button = menu.AddComponent<MenuButton>();
            button.buttonTexture = menu.AddComponent<GUITexture>();
            menu.AddComponent<MenuMain>().multiplayerButton = button;
            // Start makes the main menu read the client's state. The client is offline, so the
            // multiplayer button is disabled.
            menu.SendMessage("Start");
            Assert.True(DogFight.netClient.IsOffline);
            Assert.False(button.IsEnabled);
            DogFight.netClient.SendChangeWeapon(1); // offline: nothing is sent
            DogFight.netClient.SendAddDestroyedObject(3);

            // Added as a peer so Until pumps it and Dispose releases it. Use is not needed,
            // because these are already the game's statics.
            peers.Add(new Peer { Net = DogFight.netClient, Df = df });
            DogFight.netClient.port = Fx.Port;
            DogFight.netClient.Connect(NetClient.ConnectionTarget.local);
            // The button is enabled as soon as Connect returns, before any frame, so it follows
            // the connection change rather than the arrival of the player ID.
            Assert.True(button.IsEnabled);
            // The first player on a reset server gets ID 1.
            Until(() => df.CurrentPlayerID == 1);
            menu.SendMessage("OnDestroy"); // the menu is left: it no longer listens to the client
            // A null backing field means no handler is left on the event.
            Assert.Null(Handlers(DogFight.netClient, "ConnectedStateChanged"));
        }

        /// <summary>
        /// Reads the private field behind a field-like event by its name. The field is null when
        /// the event has no handlers.
        /// </summary>
        static Delegate Handlers(NetClient net, string evt) { return (Delegate)typeof(NetClient).GetField(evt, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(net); }

        /// <summary>
        /// Creates a named MenuButton through LevelScene.Add with the menu object, then gives it a
        /// GUITexture.
        /// </summary>
        static MenuButton Button(GameObject menu, string name)
        {
            MenuButton b = LevelScene.Add<MenuButton>(name, menu);
            b.buttonTexture = b.gameObject.AddComponent<GUITexture>();
            return b;
        }

        [Fact]
        public void GamesListAndPlayersOfAGame()
        {
            Peer a = Connect(GameScene.Start()), b = Connect();
            List<string> loaded = new List<string>();
            // b records the name of each data set it loads, in order.
            b.Net.DataLoaded += loaded.Add;
            CreateAndList(a, b);
            // The listed game carries the ID, name, level, type and player maximum given to
            // CreateGame.
            Assert.Equal(new object[] { 1, "Arena", "Level_1", "dm", 4 }, b.Net.servGames.Select(g => new object[] { g.ID, g.Name, g.LevelName, g.GameType, g.MaxPlayers }).Single());

            // a joins, so game 1 has one player, who carries the default name Player.
            a.Use().Net.JoinGame(1);
            Until(() => a.Df.IsNetworkGame);
            b.Use().Net.GetGamePlayers(1);
            Until(() => b.Net.gamePlayers.Count == 1);
            Assert.Equal("Player", b.Net.gamePlayers[0].Name);
            // Each request fires DataLoaded once with its set name, games before game_players.
            Assert.Equal(new[] { "games", "game_players" }, loaded);

            b.Use();
            GameObject go = new GameObject("Menu_Multiplayer"); // b's multiplayer menu lists the game, then is left
            MenuMultiplayer menu = go.AddComponent<MenuMultiplayer>();
            menu.GameListRefreshButton = Button(go, "Refresh");
            menu.GameListJoinButton = Button(go, "Join");
            menu.GameListCreateButton = Button(go, "Create");
            menu.SendMessage("Start");
            // The join button becomes enabled once the menu's own refresh has listed the game.
            Until(() => menu.GameListJoinButton.IsEnabled);
            menu.SendMessage("OnDestroy");
            // After OnDestroy only the test's handler is left. A new delegate to loaded.Add
            // compares equal to the subscribed one, so the menu removed its own handler.
            Assert.Equal(new Delegate[] { (NetClient.NetClientDataLoaded)loaded.Add }, Handlers(b.Net, "DataLoaded").GetInvocationList());
        }

        [Fact]
        public void JoinGameStartsItsLevelWithMasterFlagAndDestroyedObjects()
        {
            Peer a = Connect(GameScene.Start()), b = Connect();
            CreateAndList(a, b);
            // Cleared so the assert below sees only the level that the join loads.
            Application.loadedLevels.Clear();

            a.Use().Net.JoinGame(1);
            Until(() => a.Df.IsNetworkGame);
            // The first player to join a game is its master and uses the network's level settings.
            Assert.True(a.Df.IsMaster && a.Df.UseNetworkLevelSettings);
            Assert.Equal(new[] { "Level_1" }, Application.loadedLevels);
            a.Use().Net.SendAddDestroyedObject(3);
            // The server's record of game 1 is checked directly through the client library's data
            // set.
            Until(() => PixelServerDogFightClient.dataSet.FindGameByID(1).destructibles.Count == 1);

            b.Use().Net.JoinGame(1);
            Until(() => b.Df.IsNetworkGame);
            Assert.False(b.Df.IsMaster);
            // b joins after the object was reported, so its list holds id 3 with health 0.
            Assert.Equal(3, b.Df.destructibles.Single().id);
            Assert.Equal(0, b.Df.destructibles.Single().health);
        }

        // a plays game 1 in a level scene holding one Moveable; b joined first (the master) and only sends: its dog,
        // on a bare Level of its own, is a's network dog d (started and active).
        (Peer a, Peer b, LevelScene s, DogController d) InMatch()
        {
            Peer a = null, b = null;
            // The connections, the game and both joins are all set up inside the scene callback,
            // before LevelScene.Start returns.
            LevelScene s = LevelScene.Start(sc =>
            {
                a = Connect(sc.DogFight);
                // a's peer carries the scene's Level, so Use points Level.CurrentLevel at it.
                a.Level = sc.Level;
                // the level's GUI starts before the level (which hides it until the network start)
                LevelScene.Frame(0, sc.Level.GUIPlayer.transform.Cast<Transform>().Select(t => t.gameObject).ToArray());
                // The box is the level's only Moveable and is later found by ID 1.
                LevelScene.Add<Rigidbody>("Box", sc.Root).gameObject.AddComponent<Moveable>();
                // Two rocks tagged Destructible; rock 0 is the one b reports hit.
                for (int i = 0; i < 2; i++) LevelScene.Add<Destructible>("Rock" + i, sc.Root).gameObject.tag = "Destructible";
                b = Connect();
                // b creates game 1 and joins before a, which makes b the master.
                CreateAndList(b, a);
                b.Use().Net.JoinGame(1);
                Until(() => b.Df.IsNetworkGame);
                // From here on b only sends: Until no longer runs its frames.
                b.Pumped = false;
                // b's bare Level holds its own dog, whose playerID is b's server ID.
                b.Level = LevelScene.Add<Level>("LevelB", null);
                b.Level.playerController = LevelScene.Dog("DogB").GetComponent<DogController>();
                b.Level.playerController.playerID = b.Df.CurrentPlayerID;
                b.Net.SendChangeWeapon(2); // a joins to find b holding gun 2
                // Waits until the server holds the weapon, so that a sees it when it joins.
                Until(() => PixelServerDogFightClient.dataSet.FindGameByID(1).FindPlayerByID(b.Df.CurrentPlayerID).DogWeapon == 2);
                b.Net.SendDestructibleHealth(0, 40); // rock 0 is hit before a joins
                // The server's destructible list grows to 1 once rock 0's health is stored.
                Until(() => PixelServerDogFightClient.dataSet.FindGameByID(1).destructibles.Count == 1);
                a.Use().Net.JoinGame(1);
                Until(() => a.Df.IsNetworkGame);
                a.Use();
            }, 1);
            // a's view of b's dog, looked up by b's ID in a's level.
            Func<DogController> dog = () => a.Level.FindNetworkDogByID(b.Df.CurrentPlayerID);
            Until(() => dog() != null && !dog().gameObject.active); // set_level_info, then en_hchange: not spawned
            // A health change from b makes a spawn its dog with that health.
            b.Use().Net.SendPlayerHealthChanged(60);
            Until(() => dog().gameObject.active && dog().Health == 60);
            a.Use();
            // One scene frame runs for a before the match is handed to the test.
            s.Frame();
            return (a, b, s, dog());
        }

        [Fact]
        public void SecondPlayersMessagesReachTheLevelAndItsNetworkDog()
        {
            (Peer a, Peer b, LevelScene s, DogController d) = InMatch();
            DogController bDog = b.Level.playerController;
            // The weapon chosen before a joined shows on the network dog's first gun slot as
            // Gun_02.
            Assert.Equal("Gun_02", d._jetpack.Guns[0].GunName);
            Assert.Equal(2, a.Level.destructibleObjects.Count); // the hit rock and the intact one

            bDog.rigidbody.position = new Vector3(5, 6, 7);
            bDog.Velocity = new Vector3(10, 0, 0);
            bDog.VelocityUpdateTime = 1;
            // Waits until b's client has no send in progress before the state goes out.
            Until(() => !b.Net.client.SendingData);
            b.Use().Net.SendPlayerState(bDog);
            Until(() => d.GetComponent<DogNetworkReceive>().stateChanged);
            // Worked numbers for the frame: x goes from 5 to 5 + 10 × 0.1 = 6, while y and z stay
            // at 6 and 7.
            s.Frame();
            Assert.Equal(new Vector3(6, 6, 7), d.rigidbody.position); // moved on at its speed for 0.1 s

            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // the two machines write and read numbers their own ways
            // The last argument picks the gun, so the projectile is expected in Guns[1]. Written
            // under de-DE and read under fr-FR, the values 1500 and -2.5 must come through
            // unchanged.
            b.Use().Net.SendGunFire(new Vector3(1500, -2.5f, 3), Vector3.forward, 1000, 1); // 1000: Gun's FireVelocity
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            Until(() => d._jetpack.Guns[1].Projectiles.Count == 1);
            // The culture is restored before the asserts, so no later code runs under fr-FR.
            CultureInfo.CurrentCulture = culture;
            Assert.Equal(new Vector3(1500, -2.5f, 3), d._jetpack.Guns[1].Projectiles[0].transform.position);
            Assert.True(d._jetpack.Guns[1].Projectiles[0].active);

            b.Use().Net.SendChangeWeapon(3);
            // The weapon index sent becomes the network dog's current gun index.
            Until(() => d._jetpack.curGunInd == 3);

            // The kill message hides b's dog on a and resets its health to 100.
            b.Use().Net.SendPlayerKilled(a.Df.CurrentPlayerID);
            Until(() => !d.gameObject.active);
            Assert.Equal(100, d.Health);

            // ID 1 is the level's only Moveable, the box.
            Moveable box = a.Level.FindMovableByID(1);
            b.Use().Net.SendMoveableState(new MoveableData { id = 1, pos = new Vector3(7, 8, 9) }.GetMoveableStateData());
            // stateChanged marks a received state, and the position is applied on a's next frame.
            Until(() => box.stateChanged);
            a.Use();
            s.Frame();
            Assert.Equal(new Vector3(7, 8, 9), box.rigidbody.position);

            b.Use().Net.SendMovableDestroyed(1);
            // The destroyed box's object compares equal to null.
            Until(() => box.gameObject == null);
        }

        [Fact]
        public void LeavingPlayerIsRemovedAndTheMasterHandedOn()
        {
            (Peer a, Peer b, LevelScene s, DogController d) = InMatch();
            // b joined first, so a is not master until b leaves.
            Assert.False(a.Df.IsMaster);
            b.Use().Net.LeaveGame();
            // The network dog is destroyed, so d compares equal to null.
            Until(() => d == null);
            Assert.Null(a.Level.FindNetworkDogByID(b.Df.CurrentPlayerID));
            // Master passes to a on both its DogFight and its Level.
            Assert.True(a.Df.IsMaster && a.Level.isMaster);
        }
    }
}
