/*
 * Serves one TCP connection of the dog-fight game. Incoming bytes are appended to a
 * DogFightDataStream, which hands parsed fragments back to OnDogFightData. There, each command
 * name updates shared game state and either replies to the sender or relays to the other players
 * in the same game. Every instance shares the static dataSet holding all games and players; it is
 * loaded from an XML file beside the entry assembly when the first client is constructed and
 * written back when a game is created. A client's Player is registered in the constructor, enters
 * a Data.Game through join_game or level_loaded, and is detached by leave_game and Dispose, which
 * pass the master role on and reset a game left empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Security;
using Data = Pixel.Server.Clients.DogFight.Data;


namespace Pixel.Server.Clients
{
    public class PixelServerDogFightClient : PixelServerClient
    {
        /// <summary>
        /// Shared by every client in the process, so games, players and IDs changed by one
        /// connection are seen by all of them.
        /// </summary>
        public static Data.DogFightData dataSet;
        /// <summary>
        /// Parser for this connection; it was given dataHandler, so the fragments it completes end
        /// up in OnDogFightData.
        /// </summary>
        DogFight.DogFightDataStream dataStr;

        /// <summary>
        /// The player this connection controls; Dispose sets it to null.
        /// </summary>
        Data.Player player = new Data.Player();

        DogFight.DogFightDataEventHandler dataHandler;

        public event DogFight.DogFightDataEventHandler DogFightDataReceived;

        public PixelServerDogFightClient(PixelServer pixelServer, TcpClient tcpClient)
            : base(pixelServer, tcpClient)
        {
            // The handler is built before the stream because the stream receives the delegate
            // value at construction, and a handler added to this field afterwards would not reach
            // it.
            dataHandler += new DogFight.DogFightDataEventHandler(OnDogFightData);
            dataStr = new DogFight.DogFightDataStream(dataHandler);

            // Only the first client creates and loads the shared data; later clients reuse what is
            // already there.
            if (dataSet == null)
            {
                dataSet = new Data.DogFightData();
                DataLoad();
            }

            player.client = this;
            // The ID is taken from the shared set, and the player is registered there before the
            // client is told its ID with player_id.
            player.ID = dataSet.FindFreePlayerID();            
            dataSet.Players.Add(player);

            player.client.Send(dataStr.GetCommand("player_id", player.ID.ToString()));
        }

        /// <summary>
        /// Dispatches one parsed fragment. Only Command fragments are handled, and a command name
        /// not listed below is ignored. Most cases read player.game, so they expect join_game or
        /// level_loaded to have run for this connection.
        /// </summary>
        private void OnDogFightData(DogFight.DogFightDataEventArgs e)
        {
            switch (e.pFragType)
            {                
                case DogFight.DogFightDataStream.DataFragmentType.Command:                    
                    DogFight.DogFightDataStream.Data_Command cmd = (DogFight.DogFightDataStream.Data_Command)e.pDataObj;
                    switch (cmd.Name)
                    {
                        #region destructible_hit
                        // Args are "id;health". For example, "7;40" sets destructible 7 to health
                        // 40, adding it to the game if it is not tracked yet. Nothing is relayed
                        // to the other players.
                        case "des_he":
                            {
                                string[] args = cmd.Args.Split(';');

                                int id = Convert.ToInt32(args[0]);
                                int health = Convert.ToInt32(args[1]);

                                Data.Destructible d = this.player.game.FindDestructibleByID(id);
                                if (d != null)
                                {
                                    d.health = health;
                                }
                                else
                                {
                                    this.player.game.destructibles.Add(new Data.Destructible(id, health));
                                }
                            }
                            break;
                        #endregion

                        #region movable_destruction
                        // Args are a movable ID. The removal is relayed to the other players only
                        // when the movable was known, so an unknown ID is dropped without a reply.
                        case "mvb_des":
                            {
                                int id = Convert.ToInt32(cmd.Args);

                                Data.Movable m = this.player.game.FindMovableById(id);
                                if (m != null)
                                {
                                    player.game.movables.Remove(m);

                                    foreach (Data.Player p in player.game.Players)
                                    {
                                        if (p.ID != player.ID)
                                        {
                                            p.client.Send(
                                                dataStr.GetCommand("mvb_des", cmd.Args));
                                        }
                                    }         
                                }
                            }
                            break;
                        #endregion

                        #region movables_states
                        case "movs_states":
                            {
                                // The binary payload is a four-byte count followed by one 56-byte
                                // record per movable.
                                byte[] data = Utils.Conv.StringToByteArray(cmd.Args);

                                int iCount = BitConverter.ToInt32(data, 0);
                                
                                // sizeof(int) + iCount * 56 bytes per movable
                                int needed_len = sizeof(int) + iCount * 56;

                                // A payload shorter than its count requires is rejected before any
                                // state changes. For example, a count of 2 needs 4 + 2 * 56 = 116
                                // bytes. A negative count passes this check but runs no
                                // iterations.
                                if (data.Length < needed_len) return;

                                int pos = sizeof(int);
                                for(int i = 0; i<iCount; i++)
                                {
                                    // The offsets give this record layout: ID at 0, position at 4,
                                    // rotation at 16, velocity at 32 and angular velocity at 44.
                                    // That leaves 12 bytes for each vector and 16 for the
                                    // quaternion. The first record starts at pos 4, so the second
                                    // starts at 60 and its position is read at 64.
                                    int id = BitConverter.ToInt32(data, pos);
                                    Data.Requests.Vector3 position = Utils.Conv.Vector3FromByteArray(data, 4 + pos);
                                    Data.Requests.Quaternion rotation = Utils.Conv.QuaternionFromByteArray(data, 16 + pos);
                                    Data.Requests.Vector3 velocity = Utils.Conv.Vector3FromByteArray(data, 32 + pos);
                                    Data.Requests.Vector3 angularVelocity = Utils.Conv.Vector3FromByteArray(data, 44 + pos);
                                    pos += 56;

                                    Data.Movable m = player.game.FindMovableById(id);

                                    // A movable unknown to the game is created from the record; a
                                    // known one is overwritten field by field.
                                    if (m == null)
                                    {
                                        m = new Data.Movable(id, position, rotation, velocity, angularVelocity);
                                        player.game.movables.Add(m);
                                    }
                                    else
                                    {
                                        m.pos = position;
                                        m.rot = rotation;
                                        m.vel = velocity;
                                        m.angvel = angularVelocity;
                                    }

                                    // Other players receive the payload under the name movs_data,
                                    // the same name level_started uses for the full movables
                                    // snapshot.
                                    foreach (Data.Player p in player.game.Players)
                                    {
                                        if (p.ID != player.ID)
                                        {
                                            p.client.Send(
                                                dataStr.GetCommand("movs_data", cmd.Args));
                                        }
                                    }
                                }

                            }
                            break;
                        #endregion

                        #region player_hchange
                        case "player_hchange":
                            {
                                // Args are the new health value. It is sent on as an ens element
                                // with a="1", the same format level_started uses for each enemy.
                                string ens =   "<ens><eh id=\"" + player.ID.ToString() + "\" h=\"" + cmd.Args + "\" a=\"1\" /></ens>";

                                player.CurrentHealth = Convert.ToInt32(cmd.Args);

                                foreach (Data.Player p in player.game.Players)
                                {
                                    if (p.ID != player.ID)
                                    {
                                        p.client.Send(
                                            dataStr.GetCommand("en_hchange", ens));
                                    }
                                }
                            }
                            break;
                        #endregion

                        #region level_started
                        case "level_started":
                            {
                                // Builds the reply for a player entering the level: the game's
                                // current respawn index and the XML of every other player in the
                                // game.
                                string level_info = "<level_info>";
                                level_info += "<respind>" + player.game.CurrentRespawnPosition.ToString() + "</respind>";

                                level_info += "<enemies>";
                                foreach (Data.Player p in player.game.Players)
                                {
                                    if (p.ID != player.ID) // Send enemies data
                                    {
                                        level_info += Utils.XmlData.GetObjectXml(p);                        
                                       
                                        // In the same loop, each other player is told about this
                                        // one with level_adde.
                                        string playerXml = Utils.XmlData.GetObjectXml(player);
                                        p.client.Send(dataStr.GetCommand("level_adde", playerXml));
                                    }
                                }               
                                level_info += "</enemies>";

                                level_info += "</level_info>";

                                // Send level_info
                                Send(dataStr.GetCommand("set_level_info", level_info));
                                // Send movables data                           
                                Send(dataStr.GetCommand("movs_data", Utils.Conv.ByteArrayToString( player.game.GetMovablesData())));

                                // Send enemies health/spawn state       
                                string ens = "<ens>";

                                // After level_info and the movables snapshot, the sender gets one
                                // en_hchange message. It lists every other player's health, with
                                // a=1 when that player is active and 0 otherwise.
                                foreach (Data.Player p in player.game.Players)
                                {
                                    if (p.ID != player.ID) // Send enemies data
                                    {
                                        int spawned = 0;
                                        if (p.IsActive == true) spawned = 1;
                                        ens += "<eh id=\"" + p.ID.ToString() + "\" h=\"" + p.CurrentHealth.ToString() + "\" a=\"" + spawned.ToString() + "\" />";
                                    }
                                }
                                ens += "</ens>";

                                Send(dataStr.GetCommand("en_hchange", ens));
                                 
                                server.Log("Level Started: " + player.ID.ToString());

                            }
                            break;
                        #endregion

                        #region player_spawn
                        case "player_activated":
                            {
                                // Without a game, only a log line is written. With one, the player
                                // is marked active and player_activate goes to every player in the
                                // game, the sender included.
                                if (player.game != null)
                                {
                                    player.IsActive = true;
                                    foreach (Data.Player p in player.game.Players)
                                    {
                                        p.client.Send(dataStr.GetCommand("player_activate", player.ID.ToString()));
                                    }

                                    server.Log("Player Activated: " + player.Name);
                                }
                                else
                                {
                                    server.Log("Player Activated (NO GAME!): " + player.Name);
                                }
                            }
                            break;
                        #endregion

                        #region get_game_stats
                        case "get_game_stats":
                            {
                                Data.Game cg = player.game;

                                // Empty args ask for the sender's own game; otherwise args are a
                                // game ID. If no game is found, break leaves the inner switch and
                                // nothing is sent.
                                if (cmd.Args.Length > 0)
                                {
                                    cg = dataSet.FindGameByID(Convert.ToInt32(cmd.Args));
                                }
                                if (cg == null) break;

                                string gameStat = GetGameStatsXml(cg);
                                Send(dataStr.GetCommand("game_stats", gameStat));
                                
                            }
                            break;
                        #endregion     

                        #region player_killed
                        case "player_killed":
                            {
                                // Args are the killer's player ID. A value of -1 takes one kill
                                // off the dead player instead of crediting anyone.
                                int killerId = Convert.ToInt32(cmd.Args);

                                server.Log("Player Killed: " + player.Name + ", By: " + cmd.Args);                                

                                player.IsActive = false;

                                // player_deactivate goes to everyone in the game, the victim
                                // included.
                                foreach (Data.Player p in player.game.Players)
                                {
                                    p.client.Send(dataStr.GetCommand("player_deactivate", player.ID.ToString()));
                                }

                                if (killerId == -1)
                                {
                                    player.Kills--; 
                                }
                                else
                                {
                                    // Only the killer is sent the refreshed stats. An ID not found
                                    // in this game credits nobody.
                                    Data.Player kp = player.game.FindPlayerByID(killerId);
                                    if (kp != null)
                                    {
                                        kp.Kills++;
                                        kp.client.Send(
                                            dataStr.GetCommand("game_stats", GetGameStatsXml(player.game)));
                                    }
                                }                                
                            }
                            break;
                        #endregion

                        #region add_deso
                        case "add_deso":
                            {
                                if (player == null) break;

                                // Args are a destructible ID. It is recorded as destroyed with
                                // health 0, created if missing, and nothing is relayed.
                                int did = Convert.ToInt32(cmd.Args);
                                Data.Destructible des = player.game.FindDestructibleByID(did);

                                if (des == null)
                                {
                                    player.game.destructibles.Add(new Data.Destructible(did, 0));
                                }
                                else
                                {
                                    des.health = 0;
                                }
                            }
                            break;
                        #endregion

                        #region gun_fire_off
                        case "gun_fire_off":
                            {
                                // Fire start and stop events are relayed unchanged to the other
                                // players, under the shorter names gfo here and gf below.
                                foreach (Data.Player p in player.game.Players)
                                {
                                    if (p.ID != player.ID)
                                    {
                                        p.client.Send(dataStr.GetCommand("gfo", cmd.Args));
                                    }
                                }
                            }
                            break;
                        #endregion

                        #region gun_fire
                        case "gun_fire":
                            {                                
                                foreach (Data.Player p in player.game.Players)
                                {
                                    if (p.ID != player.ID)
                                    {
                                        p.client.Send(dataStr.GetCommand("gf", cmd.Args));
                                    }
                                }
                            }
                            break;
                        #endregion

                        #region change_weapon
                        case "ch_we":
                            {
                                if (player != null)
                                {
                                    player.DogWeapon = Convert.ToInt32(cmd.Args);
                                }

                                // The weapon number is stored on the player and relayed to the
                                // others inside a wc element carrying the sender's ID.
                                string xml = "<wc id=\"" + player.ID.ToString() + "\">" + cmd.Args + "</wc>";

                                foreach (Data.Player p in player.game.Players)
                                {
                                    if (p.ID != player.ID)
                                    {
                                        p.client.Send(dataStr.GetCommand("en_wc", xml));
                                    }
                                }
                            }
                            break;
                        #endregion

                        #region player_states
                        case "pl_st":
                            {
                                if (player == null) break;

                                // Args carry the raw state bytes, which are stored on the player.
                                // The data relayed as en_st is rebuilt by state.GetData from the
                                // stored state and the four bytes of the sender's ID.
                                byte[] playerState = Utils.Conv.StringToByteArray(cmd.Args);
                                player.state.SetData(playerState);                                
                                byte[] state = player.state.GetData(BitConverter.GetBytes(player.ID));

                                string states = Utils.Conv.ByteArrayToString(state);

                                foreach (Data.Player p in player.game.Players)
                                {
                                    if (p.ID != player.ID)
                                    {
                                        p.client.Send(dataStr.GetCommand("en_st", states));
                                    }
                                }

                            }
                            break;
                        #endregion

                        #region create_game
                        case "create_game":
                            {
                                // Args are a Data.Game serialized as XML. The server overrides its
                                // ID and start time, adds it to the shared set and writes the set
                                // to disk at once. The creator does not join the game here.
                                Data.Game newGame = (Data.Game)Utils.XmlData.ObjectFromXml(cmd.Args, typeof(Data.Game));
                                newGame.ID = dataSet.FindFreeGameID();
                                newGame.startTime = DateTime.Now;

                                dataSet.Games.Add(newGame);
                                DataSave();

                                server.Log("Create Game: ID:" + newGame.ID);
                            }
                            break;
                        #endregion

                        #region join_game
                        case "join_game":
                            {
                                // Args are a JoinGameReq in XML. An unknown game ID ends the
                                // command without a reply.
                                Data.Requests.JoinGameReq jgr = (Data.Requests.JoinGameReq)Utils.XmlData.ObjectFromXml(cmd.Args, typeof(Data.Requests.JoinGameReq));
                                
                                Data.Game g = dataSet.FindGameByID(jgr.GameID);
                                if (g == null) break;
                                int is_master = 0;
                                // The first player to join a game with no master becomes master
                                // and is told so with is_master=1.
                                if (g.MasterPlayer == null)
                                {
                                    g.MasterPlayer = player;
                                    is_master = 1;
                                }
                                else
                                {
                                    // When a master is still set but nobody is playing, movables
                                    // left over from the previous round are dropped.
                                    if (g.Players.Count == 0) // Its new game
                                    {
                                        g.movables.Clear();
                                    }
                                }

                                // Kills restart at zero, and the cosmetic choices from the request
                                // replace the player's current ones before the player is added.
                                player.Kills = 0;
                                player.Name = jgr.PlayerName;
                                player.DogBreed = jgr.DogBreed;
                                player.DogJetpack = jgr.DogJetpack;
                                player.DogSuit = jgr.DogSuit;
                                player.game = g;
                                g.Players.Add(player);                                

                                server.Log("Player Join Game: GameID: " + g.ID.ToString() + " PlayerID:" + player.ID.ToString());

                                // The reply carries the respawn index, the master flag and the
                                // game's destroyed objects, e.g. join_game status="done"
                                // respawn_index="2" is_master="1" wrapping that XML.
                                string join_game_data = "<join_game status=\"done\" respawn_index=\""+g.CurrentRespawnPosition.ToString()+"\" is_master=\"" + is_master.ToString() + "\">";
                                join_game_data += g.GetDestroyedObjectsXml();
                                join_game_data += "</join_game>";

                                Send(dataStr.GetCommand("join_game", join_game_data));                                                                                                
                            }
                            break;
                        #endregion

                        #region leave_game
                        case "leave_game":
                            {
                                if (player.game != null)
                                {
                                    server.Log("Player Leave Game: GameID: " + player.game.ID.ToString() + " PlayerID:" + player.ID.ToString());

                                    // newMaster is set when the leaving player was master. The
                                    // first other player reached in the loop takes over and gets
                                    // player_setm, and the flag is then cleared so only that one
                                    // player is promoted.
                                    bool newMaster = false;

                                    if (player.game.MasterPlayer == player)
                                    {
                                        newMaster = true;
                                        player.game.MasterPlayer = null;
                                    }

                                    foreach(Data.Player p in player.game.Players)
                                    {
                                        if (p.ID != player.ID)
                                        {                         
                                            string playerXml = Utils.XmlData.GetObjectXml(player);
                                            if (newMaster == true)
                                            {
                                                p.client.Send(dataStr.GetCommand("player_setm", "1"));
                                                newMaster = false;
                                                player.game.MasterPlayer = p;
                                            }                                          

                                            // Every other player is told to remove the leaver with
                                            // level_reme.
                                            p.client.Send(dataStr.GetCommand("level_reme", playerXml));
                                        }
                                    }

                                    player.game.Players.Remove(player);

                                    // A game left with no players forgets its master,
                                    // destructibles and movables, so the next round starts from an
                                    // empty state.
                                    if (player.game.Players.Count == 0)
                                    {
                                        player.game.MasterPlayer = null;
                                        player.game.destructibles.Clear();
                                        player.game.movables.Clear();
                                    }
                                }

                                // Cleared whether or not a game was set.
                                player.game = null;                                
                            }
                            break;
                        #endregion

                        #region get_game_players
                        case "get_game_players":
                            {
                                // Args are a game ID. The reply lists that game's players as XML
                                // inside a gplayers element, sent under the list name GamePlayers.
                                // An unknown ID sends nothing.
                                int gid = Convert.ToInt32(cmd.Args);
                                
                                Data.Game g = dataSet.FindGameByID(gid);
                                if (g == null) break;
                                
                                string xmlPlayers = "<gplayers gid=\"" + gid.ToString() + "\">" + Utils.XmlData.GetListXml ( g.Players.ToArray()) + "</gplayers>";

                                Send(dataStr.GetXmlList(xmlPlayers, "GamePlayers"));
                            }
                            break;
                        #endregion

                        #region get_data
                        case "get_data":
                            {                                
                                GetData(cmd.Args);
                            }
                            break;
                        #endregion

                        #region set_player_info
                        case "set_player_info":
                            {
                                // Only the name and dog appearance are copied from the XML player;
                                // ID, kills, game and state are kept.
                                Data.Player p = (Data.Player)Utils.XmlData.ObjectFromXml(cmd.Args, typeof(Data.Player));

                                player.Name = p.Name;
                                player.DogBreed = p.DogBreed;
                                player.DogJetpack = p.DogJetpack;
                                player.DogSuit = p.DogSuit;
                            }
                            break;
                        #endregion

                        #region level_loaded
                        case "level_loaded":
                            {
                                // Args are XML whose first node carries respcnt, the level's
                                // respawn position count. If the player has no game, a new
                                // Data.Game is created for it alone and is not added to the shared
                                // set.
                                XmlDocument doc = new XmlDocument();
                                // A null resolver keeps XmlDocument from fetching external DTDs or
                                // entities named in the received text.
                                doc.XmlResolver = null;
                                doc.LoadXml(cmd.Args);

                                int respCnt = Convert.ToInt32(doc.FirstChild.Attributes["respcnt"].Value);

                                if (player.game == null)
                                {
                                    player.game = new Data.Game();
                                }

                                player.IsActive = true;

                                player.game.RespawnPositionsCount = respCnt;
                                // The game's respawn index advances and wraps. For example, with
                                // respcnt 3 an index of 2 becomes 3 and then 0. The result is sent
                                // back with start_level.
                                player.game.CurrentRespawnPosition++;
                                if (player.game.CurrentRespawnPosition >= player.game.RespawnPositionsCount)
                                {
                                    
                                    player.game.CurrentRespawnPosition = 0;
                                }

                                
                                server.Log("Level Loaded: PlayerID: " + player.ID.ToString());

                                Send(dataStr.GetCommand("start_level", player.game.CurrentRespawnPosition.ToString()));                              
                            }
                            break;
                        #endregion

                    }
                    break;                
            }            
        }

        /// <summary>
        /// Detaches the player when the connection closes. Other players in its game get
        /// level_reme, the master role passes to another player if this one held it, and a game
        /// left empty is reset. The player then leaves the shared list before the base class is
        /// disposed.
        /// </summary>
        public override void Dispose()
        {
            if (player != null && player.game!=null)
            {
                player.game.Players.Remove(player);
            }


            if (player != null)
            {
                if (player.game != null)
                {
                    foreach (Data.Player p in player.game.Players)
                    {
                        if (p.ID != player.ID)
                        {
                            string playerXml = Utils.XmlData.GetObjectXml(player);
                            if (player.game.MasterPlayer == player) { player.game.MasterPlayer = p; p.client.Send(dataStr.GetCommand("player_setm", "1")); }
                            p.client.Send(dataStr.GetCommand("level_reme", playerXml));
                        }
                    }

                    player.game.Players.Remove(player);

                    if (player.game.Players.Count == 0)
                    {
                        player.game.MasterPlayer = null;
                        player.game.destructibles.Clear();
                        player.game.movables.Clear();
                    }
                }

                dataSet.Players.Remove(player);
            }

            player = null;
            
            base.Dispose();            
        }

        /// <summary>
        /// Builds the game_stats XML used by get_game_stats and player_killed. Names, level and
        /// game type pass through SecurityElement.Escape, so characters such as &lt; or &amp;
        /// cannot break the markup. m_id is -1 when the game has no master, and the c attribute of
        /// players holds the player count.
        /// </summary>
        private string GetGameStatsXml(Data.Game cg)
        {
            string gameStat = "";

            gameStat += "<game_stats id=\"" + cg.ID.ToString() + "\">";

            gameStat += "<name>" + SecurityElement.Escape(cg.Name) + "</name>";
            gameStat += "<level>" + SecurityElement.Escape(cg.LevelName) + "</level>";
            gameStat += "<type>" + SecurityElement.Escape(cg.GameType) + "</type>";
            gameStat += "<st>" + cg.startTime.ToString("yyyyMMdd_hhmmss") + "</st>";

            int masterId = -1;
            if (cg.MasterPlayer != null) masterId = cg.MasterPlayer.ID;

            gameStat += "<m_id>" + masterId.ToString() + "</m_id>";

            gameStat += "<players c=\"" + cg.Players.Count.ToString()  + "\">";
            
            foreach (Data.Player p in cg.Players)
            {
                gameStat += "<player id=\"" + p.ID.ToString() + "\" name=\"" + SecurityElement.Escape(p.Name) + "\" kills=\"" + p.Kills.ToString() + "\" />";                                                
            }
            gameStat += "</players>";

            gameStat += "</game_stats>";

            return gameStat;
        }

        /// <summary>
        /// Only the name "games" produces a reply, listing every game in the shared set; any other
        /// name sends nothing.
        /// </summary>
        public void GetData(string dataName)
        {
            switch (dataName)
            {
                case "games":
                    {
                        string xml = "<games>" + Utils.XmlData.GetListXml(dataSet.Games.ToArray(),1) + "</games>";                           
                        Send(dataStr.GetXmlList(xml, dataName));
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads DogFight_Data.xml from the folder holding the entry assembly. Everything after the
        /// last directory separator is cut from the assembly path, so a path ending in
        /// bin/Server.exe becomes bin/DogFight_Data.xml.
        /// </summary>
        public void DataLoad()
        {
            string path = Assembly.GetEntryAssembly().Location;
            int index = path.LastIndexOf(Path.DirectorySeparatorChar);
            path = path.Substring(0, index);
            path += Path.DirectorySeparatorChar + "DogFight_Data.xml";

            DataLoad(path);
        }

        /// <summary>
        /// Makes sure the shared set exists; a null path leaves it empty instead of reading a file.
        /// </summary>
        public void DataLoad(string filePath)
        {
            if (dataSet == null)
            {
                dataSet = new Data.DogFightData();
            }

            if (filePath == null) return;
            dataSet.ReadXml(filePath);
        }

        /// <summary>
        /// Writes to the same file DataLoad reads, with the path built the same way from the entry
        /// assembly's folder.
        /// </summary>
        public void DataSave()
        {
            string path = Assembly.GetEntryAssembly().Location;
            int index = path.LastIndexOf(Path.DirectorySeparatorChar);
            path = path.Substring(0, index);
            path += Path.DirectorySeparatorChar + "DogFight_Data.xml";

            DataSave(path);
        }

        /// <summary>
        /// An existing file is deleted before the set is written out. When no set is loaded,
        /// nothing is touched.
        /// </summary>
        public void DataSave(string filePath)
        {
            if (dataSet == null) return;

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            dataSet.WriteXml(filePath);
        }

        /// <summary>
        /// Raw socket bytes only go into the stream; commands are acted on when the stream hands a
        /// parsed fragment to OnDogFightData.
        /// </summary>
        protected internal override void OnDataReceived(byte[] data)
        {
            dataStr.Append(data);
        }

        /// <summary>
        /// Raises DogFightDataReceived with a Command fragment whose sender is this client; nothing
        /// happens when no handler is attached.
        /// </summary>
        private void RaiseDogFightData(object data)
        {
            if (DogFightDataReceived != null)
            {
                DogFightDataReceived(new DogFight.DogFightDataEventArgs
                     (DogFight.DogFightDataStream.DataFragmentType.Command,
                      this,
                      data));
            }
        }        
    }
}
