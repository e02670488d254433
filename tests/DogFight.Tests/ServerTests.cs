/*
 * Drives the dog-fight game server end to end and checks the pieces it rests on. ServerTests uses
 * the shared PixelServer through TestClient connections: it creates game 1, joins players and
 * compares the exact replies and forwarded commands each client receives. ServerRuleTests runs
 * without a server and covers stream framing, XmlData serialization, player-state bytes and
 * free-id allocation. The ids 1 and 2 that the server tests expect depend on the base class
 * clearing server data and the data file before each test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pixel.Server.Clients.DogFight;
using Pixel.Server.Clients.DogFight.Data;
using Pixel.Server.Clients.DogFight.Data.Requests;
using Pixel.Server.Utils;
using Xunit;

namespace Tests
{
    // The game server's jobs, through a real listener and DogFightClient speaking the protocol.
    [Collection("Server")]
    public class ServerTests : ServerTestBase
    {
        public ServerTests(ServerFixture fx) : base(fx) { }

        /// <summary>
        /// No ID is set on the game, so the server assigns one; the listing test shows the first
        /// game after a reset gets ID 1.
        /// </summary>
        static readonly string GameXml = XmlData.GetObjectXml(new Game { Name = "Arena", LevelName = "Level_1", GameType = "dm", MaxPlayers = 4 });

        static string Join(TestClient c, string name)
        {
            // Every join targets game 1 with breed 2. The reply's args are returned so callers can
            // check is_master, respawn_index and desobjs.
            c.Command("join_game", XmlData.GetObjectXml(new JoinGameReq { GameID = 1, PlayerName = name, DogBreed = 2 }));
            return c.Wait("join_game");
        }

        // Two players in game 1; a created it and is its master.
        (TestClient, TestClient) TwoInGame()
        {
            // Connect blocks until player_id arrives, so a is always player 1 and b player 2.
            // Because a joins first, a becomes the master.
            TestClient a = Connect(), b = Connect();
            a.Command("create_game", GameXml);
            Join(a, "A");
            Join(b, "B");
            return (a, b);
        }

        [Fact]
        public void EachConnectionGetsItsOwnPlayerId()
        {
            TestClient a = Connect(), b = Connect();
            Assert.Equal(new[] { 1, 2 }, new[] { a.Id, b.Id });
        }

        [Fact]
        public void CreatedGameIsListedSavedAndReadBackAtTheNextStart()
        {
            TestClient a = Connect();
            a.Command("create_game", GameXml);
            // The games list comes back as an XmlList fragment, which WaitList returns as an
            // object array.
            a.GetData("games");
            Game g = (Game)Assert.Single(a.WaitList());
            Assert.Equal(new object[] { 1, "Arena", "Level_1", "dm", 4 }, new object[] { g.ID, g.Name, g.LevelName, g.GameType, g.MaxPlayers });

            // Creating the game alone writes the data file, so reading it back with DogFightData
            // shows the game was saved without any further command.
            DogFightData saved = new DogFightData();
            saved.ReadXml(ServerFixture.DataFile);
            Assert.Equal("Arena", Assert.Single(saved.Games).Name);

            CloseAll(); // as a new server process: no data in memory, the first connection loads the file
            Pixel.Server.Clients.PixelServerDogFightClient.dataSet = null;
            // The data file is left in place, so b can only see the game if it is loaded from
            // disk.
            TestClient b = Connect();
            b.GetData("games");
            Assert.Equal("Level_1", ((Game)Assert.Single(b.WaitList())).LevelName);
        }

        [Fact]
        public void JoinAnswersMasterFlagAndTheGameAnswersPlayersAndStats()
        {
            TestClient a = Connect(), b = Connect();
            a.Command("create_game", GameXml);
            // The first joiner gets respawn index 0 and the master flag, and an empty desobjs
            // because no world objects exist yet.
            Assert.Equal("<join_game status=\"done\" respawn_index=\"0\" is_master=\"1\"><desobjs></desobjs></join_game>", Join(a, "A"));
            // The ampersand and angle brackets in this name check escaping in the stats reply
            // further down.
            Assert.Contains("is_master=\"0\"", Join(b, "B & <Co>"));

            b.Command("get_game_players", "1");
            // Players are listed in the order they joined.
            Assert.Equal(new[] { "A", "B & <Co>" }, Array.ConvertAll(b.WaitList(), p => ((Player)p).Name));

            a.Command("get_game_stats", "1");
            string st = a.Wait("game_stats");
            Assert.StartsWith("<game_stats id=\"1\"><name>Arena</name><level>Level_1</level><type>dm</type>", st);
            // m_id is the master's player id, c counts the players, and the name comes back
            // entity-escaped inside its attribute.
            Assert.EndsWith("<m_id>1</m_id><players c=\"2\"><player id=\"1\" name=\"A\" kills=\"0\" /><player id=\"2\" name=\"B &amp; &lt;Co&gt;\" kills=\"0\" /></players></game_stats>", st);
        }

        [Fact]
        public void LevelStartSequence()
        {
            (TestClient a, TestClient b) = TwoInGame();
            // b reports a level with four respawn points; the reply value 1 matches the respind
            // sent in the level info that follows.
            b.Command("level_loaded", "<linfo respcnt=\"4\" />");
            Assert.Equal("1", b.Wait("start_level"));

            b.Command("level_started", "");
            // Line breaks are stripped because the level info XML spans several lines. Its enemies
            // are the other players, here A with ID 1.
            Assert.Matches("^<level_info><respind>1</respind><enemies><Player>.*<ID>1</ID>.*</Player></enemies></level_info>$", b.Wait("set_level_info").Replace("\r\n", ""));
            // Four zero bytes mean a movable count of zero, since the movs layout starts with an
            // int count.
            Assert.Equal(new byte[4], Conv.StringToByteArray(b.Wait("movs_data")));
            Assert.Equal("<ens><eh id=\"1\" h=\"100\" a=\"0\" /></ens>", b.Wait("en_hchange"));
            // The player already in the game is told about the newcomer.
            Assert.Contains("<ID>2</ID>", a.Wait("level_adde"));
        }

        [Fact]
        public void InMatchMessagesReachTheOtherPlayer()
        {
            (TestClient a, TestClient b) = TwoInGame();
            byte[] st = new PlayerStateReq(new Vector3(1, 2, 3), new Quaternion(0, 0, 0, 1), new Vector3(4, 5, 6), new Vector3(0, 0.5f, 0), 7).GetData();
            b.Command("pl_st", Conv.ByteArrayToString(st));
            // The forwarded state is the sender's bytes followed by BitConverter bytes of the
            // sender's id 2.
            Assert.Equal(st.Concat(BitConverter.GetBytes(2)), Conv.StringToByteArray(a.Wait("en_st")));

            b.Command("gun_fire", "<gf gi=\"0\" />");
            Assert.Equal("<gf gi=\"0\" />", a.Wait("gf"));
            // Sending identical bytes again must still be forwarded rather than dropped.
            b.Command("gun_fire", "<gf gi=\"0\" />"); // the same bytes again
            Assert.Equal("<gf gi=\"0\" />", a.Wait("gf"));
            b.Command("gun_fire_off", "<gf gi=\"1\" />");
            Assert.Equal("<gf gi=\"1\" />", a.Wait("gfo"));
            b.Command("ch_we", "3");
            Assert.Equal("<wc id=\"2\">3</wc>", a.Wait("en_wc"));
            b.Command("player_hchange", "40");
            Assert.Equal("<ens><eh id=\"2\" h=\"40\" a=\"1\" /></ens>", a.Wait("en_hchange"));
            // The argument is the killer's id: the stats show A's kills rising to 1, while the
            // victim b is deactivated for the others.
            b.Command("player_killed", "1");
            Assert.Equal("2", a.Wait("player_deactivate"));
            Assert.Contains("<player id=\"1\" name=\"A\" kills=\"1\" />", a.Wait("game_stats"));
            b.Command("player_activated", "");
            Assert.Equal("2", a.Wait("player_activate"));

            TestClient c = Connect(); // joins late: b respawned
            Join(c, "C");
            c.Command("level_started", "");
            // The health b last reported, 40, is stored with the game and replayed to a player who
            // starts later.
            Assert.Contains("<eh id=\"2\" h=\"40\" a=\"1\" />", c.Wait("en_hchange"));
        }

        [Fact]
        public void WorldObjectsAreKeptForTheGame()
        {
            (TestClient a, TestClient b) = TwoInGame();
            // An object added and then hit keeps its hit health (7 to 30). One added but never hit
            // shows 0 (8). A hit on an id never added is stored too (9 to 40).
            b.Command("add_deso", "7");
            b.Command("des_he", "7;30");
            b.Command("add_deso", "8");
            b.Command("des_he", "9;40"); // an intact object hit
            // one movable (id 5): the layout of a player state with the id in place of the time
            string movs = Conv.ByteArrayToString(BitConverter.GetBytes(1).Concat(BitConverter.GetBytes(5))
                .Concat(new PlayerStateReq(new Vector3(1, 2, 3), new Quaternion(0, 0, 0, 1), new Vector3(), new Vector3(), 0).GetData().Skip(4)).ToArray());
            // The movables blob is forwarded unchanged to the other player and also stored, so b
            // gets it back on level_started.
            b.Command("movs_states", movs);
            Assert.Equal(movs, a.Wait("movs_data"));
            b.Command("level_started", "");
            Assert.Equal(movs, b.Wait("movs_data"));

            // Destroying movable 5 is forwarded and removes it from storage, so c later receives a
            // zero count.
            a.Command("mvb_des", "5");
            Assert.Equal("5", b.Wait("mvb_des"));

            TestClient c = Connect();
            // A late joiner receives every stored world object in its join reply, in the order
            // they were recorded.
            Assert.Contains("<desobjs><o id=\"7\" h=\"30\" /><o id=\"8\" h=\"0\" /><o id=\"9\" h=\"40\" /></desobjs>", Join(c, "C"));
            c.Command("level_started", "");
            Assert.Equal(new byte[4], Conv.StringToByteArray(c.Wait("movs_data")));
        }

        [Fact]
        public void LeavingOrDroppingTellsTheOthersAndHandsOnTheMaster()
        {
            (TestClient a, TestClient b) = TwoInGame();
            a.Command("leave_game", "1");
            // Leaving sends the remaining player a player_setm and a removal of player 1, and a
            // rejoining a is no longer master.
            Assert.Equal("1", b.Wait("player_setm"));
            Assert.Contains("<ID>1</ID>", b.Wait("level_reme"));
            Assert.Contains("is_master=\"0\"", Join(a, "A"));

            // Closing the connection is handled like leaving: a gets the master message and b's
            // removal.
            b.Close();
            Assert.Equal("1", a.Wait("player_setm"));
            Assert.Contains("<ID>2</ID>", a.Wait("level_reme"));

            CloseAll(); // the game is empty again: the next player to join is its master
            Assert.Contains("is_master=\"1\"", Join(Connect(), "C"));
        }
    }

    // The rules the server jobs rest on.
    public class ServerRuleTests
    {
        [Fact]
        public void StreamFramesCommandsAndListsAcrossAndWithinChunks()
        {
            List<DogFightDataEventArgs> got = new List<DogFightDataEventArgs>();
            DogFightDataStream s = new DogFightDataStream(e => got.Add(e));
            byte[] one = s.GetCommand("join_game", "<x a=\"1\" />"), two = s.GetCommand("level_started", "");
            // Six bytes are not a whole command, so no event may fire until the rest arrives.
            s.Append(one.Take(6).ToArray());
            Assert.Empty(got);
            // One chunk finishes the first command and carries two more; all three come out in
            // order, and the NUL and control characters in the arguments survive.
            s.Append(one.Skip(6).Concat(two).Concat(s.GetCommand("movs_data", "\0\u0001")).ToArray());
            Assert.Equal(new[] { "join_game:<x a=\"1\" />", "level_started:", "movs_data:\0\u0001" },
                got.Select(e => (DogFightDataStream.Data_Command)e.pDataObj).Select(c => c.Name + ":" + c.Args));

            got.Clear();
            // The list name "games" selects Game as the element type when the fragment is parsed.
            s.Append(s.GetXmlList("<games><Game><ID>3</ID><Name>N</Name></Game></games>", "games"));
            Assert.Equal(DogFightDataStream.DataFragmentType.XmlList, got.Single().pFragType);
            Game g = (Game)((object[])got.Single().pDataObj).Single();
            Assert.Equal((3, "N"), (g.ID, g.Name));
        }

        [Fact]
        public void XmlDataRoundTripsMarkedFieldsOfObjectsAndLists()
        {
            Game g = (Game)XmlData.ObjectFromXml(XmlData.GetObjectXml(new Game { ID = 3, Name = "Tom & <Jerry>", LevelName = "L", GameType = "dm", MaxPlayers = 6, CurrentRespawnPosition = 2 }), typeof(Game));
            // CurrentRespawnPosition comes back 0, so it is not one of the fields XmlData writes.
            // The name with markup survives the round trip.
            Assert.Equal(new object[] { 3, "Tom & <Jerry>", "L", "dm", 6, 0 }, new object[] { g.ID, g.Name, g.LevelName, g.GameType, g.MaxPlayers, g.CurrentRespawnPosition });

            // ListFromXml reads the children of a root element, so the list XML is wrapped in one.
            object[] ps = XmlData.ListFromXml(typeof(Player), "<l>" + XmlData.GetListXml(new object[] { new Player { ID = 1, Name = "A" }, new Player { ID = 2, Name = "B", DogSuit = 4 } }) + "</l>");
            Assert.Equal(new[] { "1A0", "2B4" }, ps.Cast<Player>().Select(p => p.ID + p.Name + p.DogSuit));

            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US"); // a period as the decimal separator
            try
            {
                Assert.Equal(1.5f, ((PlayerStateReq)XmlData.ObjectFromXml(XmlData.GetObjectXml(new PlayerStateReq { UpdateTime = 1.5f }), typeof(PlayerStateReq))).UpdateTime);
                // SingleToStr writes a comma and four decimals even under en-US, and
                // StringToSingle reads that form back.
                Assert.Equal("1234,5000", Conv.SingleToStr(1234.5f));
                Assert.Equal(1234.5f, Conv.StringToSingle(Conv.SingleToStr(1234.5f)));
                PlayerStateReq r = PlayerStateReq.FromXml(new PlayerStateReq(new Vector3(1234.5f, -2, 3), new Quaternion(0, 0, 0, 1), new Vector3(), new Vector3(), 1500).GetXml());
                Assert.Equal((1234.5f, -2f, 1f, 1500f), (r.Position.x, r.Position.y, r.Rotation.w, r.UpdateTime));
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void PlayerStateBytesRoundTripAndShortDataIsIgnored()
        {
            byte[] d = new PlayerStateReq(new Vector3(1, 2, 3), new Quaternion(4, 5, 6, 7), new Vector3(8, 9, 10), new Vector3(11, 12, 13), 0.25f).GetData(new byte[] { 9 });
            // Fourteen floats (three vectors, a quaternion and the time) give 56 bytes, plus the
            // one extra byte, for 57.
            Assert.Equal(57, d.Length);
            PlayerStateReq r = new PlayerStateReq();
            r.SetData(d);
            Assert.Equal((0.25f, 2f, 7f, 13f), (r.UpdateTime, r.Position.y, r.Rotation.w, r.AngularVelocity.z));
            // 55 bytes are one short of a state, so SetData ignores them and GetData still returns
            // the first 56 bytes of d.
            r.SetData(new byte[55]);
            Assert.Equal(d.Take(56), r.GetData());
        }

        [Fact]
        public void FreeIdsFollowTheHighestTaken()
        {
            DogFightData d = new DogFightData();
            Assert.Equal((1, 1), (d.FindFreeGameID(), d.FindFreePlayerID()));
            d.Games.Add(new Game { ID = 5 });
            d.Games.Add(new Game { ID = 2 });
            d.Players.Add(new Player { ID = 3 });
            // A free id is the highest taken id plus one: 5 gives 6 even though 2 is taken, and
            // lower ids are not reused. An empty set gives 1.
            Assert.Equal((6, 4), (d.FindFreeGameID(), d.FindFreePlayerID()));
        }
    }
}
