/*
 * Connects the game to a DogFight server through one DogFightClient. It turns local game events
 * into named text commands and routes the server's replies into the current Level and the shared
 * DogFight state. Every command-sending method checks isOffline first, so it does nothing until
 * Connect succeeds, and again after a disconnect, Release or a failed connect. Update polls the
 * client each frame, and incoming data reaches client_DogFightDataReceived. There, commands are
 * dispatched by name, and game or player lists replace servGames or gamePlayers and raise
 * DataLoaded. Joining needs the game list first: JoinGame looks the game up in servGames, and the
 * join_game reply reads it back to pick the level to start.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using Pixel.Server.Utils;
using Pixel.Server.Clients.DogFight;
using Pixel.Server.Clients.DogFight.Data;
using Pixel.Server.Clients.DogFight.Data.Requests;

using ServerConv = Pixel.Server.Utils.Conv;
using Vector3 = UnityEngine.Vector3;

public class NetClient : MonoBehaviour {
     /// <summary>
     /// DataLoaded is raised with "games" or "game_players" only after the matching list has been
     /// fully replaced.
     /// </summary>
     public delegate void NetClientDataLoaded(string dataName);
     public event NetClientDataLoaded DataLoaded;

     /// <summary>
     /// ConnectedStateChanged is raised after a successful Connect and from client_Disconnected; a
     /// connect attempt that throws leaves it unraised.
     /// </summary>
     public event EventHandler ConnectedStateChanged;

     private void RaiseDataLoaded(string dataName) {
          if (DataLoaded != null) {
               DataLoaded(dataName);
          }
     }

     /// <summary>
     /// Null until the first Connect and again after Release or OnDestroy; Connect attaches the
     /// Disconnected and DogFightDataReceived handlers to each new instance.
     /// </summary>
     internal DogFightClient client;
     /// <summary>
     /// Starts true and turns false only at the end of a Connect that did not throw.
     /// </summary>
     private bool isOffline = true;

     public string host = "game-server.example";
     public int port = 20222;

     public enum ConnectionTarget { local }

     /// <summary>
     /// Stays -1 until a join_game reply with status "done" copies it from ActiveGame; LeaveGame
     /// sends whatever value it holds.
     /// </summary>
     private int ActiveGameID = -1;
     private string ActiveLevelName = String.Empty;

     /// <summary>
     /// Set by JoinGame from servGames, and null when the requested ID is not in that list; the
     /// join_game reply reads it.
     /// </summary>
     private Game ActiveGame;

     internal List<Game> servGames = new List<Game>();
     internal List<Player> gamePlayers = new List<Player>();

     /// <summary>
     /// Overwritten by the join_game reply and by set_level_info.
     /// </summary>
     public int GameCurrentRespawnIndex = 0;

     /// <summary>
     /// Stores this instance in the static DogFight.netClient, so the most recently constructed
     /// NetClient is the one the rest of the game reaches.
     /// </summary>
     public NetClient() {
          DogFight.netClient = this;
     }

     /// <summary>
     /// Subscribed in Start as the client library's log callback; incoming log events are
     /// discarded.
     /// </summary>
     private void OnLog(object sender, DogFightLogEventArgs e) {
     }

     #region Event Handlers
     /// <summary>
     /// Command fragments are switched on command.Name, with command.Args carrying a number, XML
     /// text or an encoded byte string depending on the command; unknown names are ignored. Only
     /// en_wc and en_st return early when no level is loaded, and game_stats skips its call; the
     /// other branches call Level.CurrentLevel directly.
     /// </summary>
     private void client_DogFightDataReceived(DogFightDataEventArgs e) {
          if (e.pFragType == DogFightDataStream.DataFragmentType.Command) {
               DogFightDataStream.Data_Command command = (DogFightDataStream.Data_Command)e.pDataObj;

               switch (command.Name) {
                    case "mvb_des":
                         // Args is the bare integer ID of the movable to remove.
                         int mvid = Convert.ToInt32(command.Args);
                         Level.CurrentLevel.DestroyMovableByID(mvid);
                         break;

                    case "movs_data":
                         #region movs_data
                         // The payload is a 4-byte Int32 count followed by 56-byte records. For
                         // example, 116 bytes with count 2 give records at offsets 4 and 60, and
                         // sti ends at 116.
                         byte[] mvsdta = ServerConv.StringToByteArray(command.Args);

                         // A payload shorter than 4 bytes yields a count of 0, so nothing is
                         // applied.
                         int mvscnt = mvsdta.Length >= 4 ? BitConverter.ToInt32(mvsdta, 0) : 0;
                         int sti = 4;
                         // Stops at the declared count or when fewer than 56 bytes remain, so a
                         // truncated tail record is skipped instead of read past the buffer.
                         for (int i = 0; i < mvscnt && sti + 56 <= mvsdta.Length; i++) {
                              MoveableData mdta = new MoveableData();
                              // A fresh buffer per record keeps each MoveableData from sharing
                              // bytes with the next one.
                              byte[] mvdta = new byte[56];
                              Array.Copy(mvsdta, sti, mvdta, 0, mvdta.Length);
                              mdta.SetMoveableStateData(mvdta);
                              Level.CurrentLevel.SetMovableState(mdta);
                              sti += 56;
                         }
                         #endregion
                         break;
                    case "en_hchange":
                         #region en_hchange
                         XmlDocument xedochp2 = new XmlDocument();
                         // Clearing the resolver stops the parser from fetching external resources
                         // that the payload might reference.
                         xedochp2.XmlResolver = null;
                         xedochp2.LoadXml(command.Args);

                         // Expects root "ens" whose children carry id, h (health) and a
                         // attributes.
                         XmlNode enemiesNode = xedochp2["ens"];

                         foreach (XmlNode en in enemiesNode.ChildNodes) {
                              int plid = Convert.ToInt32(en.Attributes["id"].Value);
                              int health = Convert.ToInt32(en.Attributes["h"].Value);
                              // Any nonzero "a" marks the player active, zero marks it inactive.
                              int active = Convert.ToInt32(en.Attributes["a"].Value);

                              Level.CurrentLevel.EnemyHealthChange(plid, health);
                              Level.CurrentLevel.SetPlayerActive(plid, active != 0);
                         }
                         #endregion
                         break;

                    case "player_setm":
                         #region player_setm
                         // Any positive value grants master; zero or negative clears it.
                         int isM = Convert.ToInt32(command.Args);
                         DogFight.Current.IsMaster = isM > 0;
                         Level.CurrentLevel.isMaster = isM > 0;
                         // MasterChanged runs only after both master flags hold the new value.
                         Level.CurrentLevel.MasterChanged();
                         #endregion
                         break;

                    case "player_deactivate":
                         #region player_deactivate
                         int plid_da = Convert.ToInt32(command.Args);
                         Level.CurrentLevel.SetPlayerActive(plid_da, false);
                         #endregion
                         break;

                    case "player_activate":
                         #region player_activate
                         int plid_a = Convert.ToInt32(command.Args);
                         Level.CurrentLevel.SetPlayerActive(plid_a, true);
                         #endregion
                         break;

                    case "game_stats":
                         #region game_stats
                         if (Level.CurrentLevel != null) {
                              Level.CurrentLevel.ShowGameStats(command.Args);
                         }
                         #endregion
                         break;

                    case "player_id":
                         #region player_id
                         int playerID = Convert.ToInt32(command.Args);
                         DogFight.Current.CurrentPlayerID = playerID;
                         #endregion
                         break;

                    case "gfo":
                         #region gfo
                         XmlDocument xdocp2_4 = new XmlDocument();
                         xdocp2_4.XmlResolver = null;
                         xdocp2_4.LoadXml(command.Args);

                         // The root element carries plid and gi; no velocity or vectors are read
                         // for this command.
                         int PlIdgfo = Convert.ToInt32(xdocp2_4.FirstChild.Attributes["plid"].Value);
                         int gunIndgfo = Convert.ToInt32(xdocp2_4.FirstChild.Attributes["gi"].Value);

                         DogController dogControllergfo = Level.CurrentLevel.FindNetworkDogByID(PlIdgfo);

                         // An unknown player or a gun index outside 0..Guns.Count-1 is silently
                         // ignored.
                         if (dogControllergfo != null && gunIndgfo >= 0 && gunIndgfo < dogControllergfo._jetpack.Guns.Count) {
                              dogControllergfo._jetpack.Guns[gunIndgfo].RaiseGunFireEnded(true);
                         }
                         #endregion
                         break;

                    case "gf":
                         #region gf
                         XmlDocument xdocp2_3 = new XmlDocument();
                         xdocp2_3.XmlResolver = null;
                         xdocp2_3.LoadXml(command.Args);

                         int PlId = Convert.ToInt32(xdocp2_3.FirstChild.Attributes["plid"].Value);
                         // The velocity text is normalised before invariant parsing: "- 2,5"
                         // becomes "-2.5" and parses to -2.5.
                         float prVel = Convert.ToSingle(xdocp2_3.FirstChild.Attributes["v"].Value.Replace("- ", "-").Replace(',', '.'), CultureInfo.InvariantCulture);
                         int gunInd = Convert.ToInt32(xdocp2_3.FirstChild.Attributes["gi"].Value);

                         // pos and dir are child elements whose x, y and z attributes are parsed
                         // invariantly.
                         Vector3 stPos = GetVectorFromXMLNode(xdocp2_3.FirstChild["pos"]);
                         Vector3 dir = GetVectorFromXMLNode(xdocp2_3.FirstChild["dir"]);

                         DogController dogController = Level.CurrentLevel.FindNetworkDogByID(PlId);

                         // A shot from a player ID with no network dog in the level is dropped.
                         if (dogController != null) {
                              dogController._jetpack.CreateNetworkProjectile(stPos, dir, prVel, gunInd);
                         }
                         #endregion
                         break;

                    case "en_wc":
                         #region en_wc
                         if (Level.CurrentLevel == null) return;

                         XmlDocument xdocp2_2 = new XmlDocument();
                         xdocp2_2.XmlResolver = null;
                         xdocp2_2.LoadXml(command.Args);

                         int Plid = Convert.ToInt32(xdocp2_2.FirstChild.Attributes["id"].Value);
                         // The weapon index is the element's inner text, and the player ID is its
                         // id attribute.
                         int wpIndex = Convert.ToInt32(xdocp2_2.FirstChild.InnerText);

                         // DOGS change the weapon by child index no matter what weapon
                         Level.CurrentLevel.ChangeEnemyWeapon(Plid, wpIndex);
                         #endregion

                         break;

                    case "en_st":
                         #region en_st
                         if (Level.CurrentLevel == null) return;

                         // The same byte buffer is decoded twice: once into the state request and
                         // once to read the player ID.
                         byte[] dataBytes = ServerConv.StringToByteArray(command.Args);

                         PlayerStateReq pstReq = new PlayerStateReq();
                         pstReq.SetData(dataBytes);

                         // The player ID is an Int32 at byte offset 56, so the buffer needs at
                         // least 60 bytes.
                         int plID = BitConverter.ToInt32(dataBytes, 56);

                         DogController dogCont = Level.CurrentLevel.FindNetworkDogByID(plID);

                         if (dogCont != null) {
                              DogNetworkReceive NetReceiver = dogCont.GetComponent<DogNetworkReceive>();

                              // When the receiver has no player, no state is copied, but
                              // stateChanged below is still set.
                              if (NetReceiver.player != null) {
                                   NetReceiver.player.state.Position = pstReq.Position;
                                   NetReceiver.player.state.Rotation = pstReq.Rotation;
                                   NetReceiver.player.state.Velocity = pstReq.Velocity;
                                   NetReceiver.player.state.AngularVelocity = pstReq.AngularVelocity;
                                   NetReceiver.player.state.UpdateTime = pstReq.UpdateTime;
                              }

                              NetReceiver.stateChanged = true;
                         }
                         #endregion
                         break;

                    case "join_game":
                         #region join_game
                         XmlDocument xdocp2 = new XmlDocument();
                         xdocp2.XmlResolver = null;
                         xdocp2.LoadXml(command.Args);

                         // Any status other than "done" leaves the join state untouched.
                         if (xdocp2.FirstChild.Attributes["status"].Value == "done") {
                              int isMaster = Convert.ToInt32(xdocp2.FirstChild.Attributes["is_master"].Value);
                              GameCurrentRespawnIndex = Convert.ToInt32(xdocp2.FirstChild.Attributes["respawn_index"].Value);

                              // ActiveGame must have been found by JoinGame, i.e. the game ID had
                              // to be present in servGames when JoinGame was called.
                              ActiveGameID = ActiveGame.ID;
                              ActiveLevelName = ActiveGame.LevelName;

                              // Destructibles are cleared before StartLevel and refilled right
                              // after it from the same reply.
                              DogFight.Current.destructibles.Clear();

                              DogFight.Current.UseNetworkLevelSettings = true;
                              DogFight.Current.IsNetworkGame = true;
                              DogFight.Current.IsMaster = (isMaster > 0);
                              DogFight.Current.StartLevel(ActiveLevelName);

                              #region Destructibles
                              // Each child of "desobjs" supplies an id and a starting health h.
                              XmlNode destrs = xdocp2.FirstChild["desobjs"];

                              foreach (XmlNode desnode in destrs.ChildNodes) {
                                   Pixel.Server.Clients.DogFight.Data.Destructible des = new Pixel.Server.Clients.DogFight.Data.Destructible(Convert.ToInt32(desnode.Attributes["id"].Value), Convert.ToInt32(desnode.Attributes["h"].Value));
                                   DogFight.Current.destructibles.Add(des);
                              }
                              #endregion
                         }
                         #endregion

                         break;

                    case "start_level":
                         #region start_level
                         // Args is the respawn index to use, set before the level is started.
                         Level.CurrentLevel.CurrentRespawnIndex = Convert.ToInt32(command.Args);
                         Level.CurrentLevel.StartNetworkLevel();
                         #endregion

                         break;

                    case "set_level_info":
                         #region set_level_info
                         XmlDocument xdocp22 = new XmlDocument();
                         xdocp22.XmlResolver = null;

                         xdocp22.LoadXml(command.Args);

                         // respind sets both the game-wide and the level's respawn index to the
                         // same value.
                         GameCurrentRespawnIndex = Convert.ToInt32(xdocp22.FirstChild["respind"].InnerText);
                         Level.CurrentLevel.CurrentRespawnIndex = GameCurrentRespawnIndex;

                         XmlElement el = xdocp22.FirstChild["enemies"];

                         foreach (XmlNode node in el.ChildNodes) {
                              // Each child of "enemies" is deserialised on its own into a Player
                              // and spawned as a network dog.
                              Player plm = (Player)XmlData.ObjectFromXml(node.OuterXml, typeof(Player));

                              Level.CurrentLevel.CreateNetworkPlayer(plm.ID, plm.Name, plm.DogBreed, plm.DogJetpack, plm.DogSuit, plm.DogWeapon);
                         }
                         #endregion

                         break;

                    case "level_adde":
                         #region level_adde
                         // Args is one serialised Player, added with its chosen breed, jetpack,
                         // suit and weapon.
                         Player plme = (Player)XmlData.ObjectFromXml(command.Args, typeof(Player));

                         Level.CurrentLevel.CreateNetworkPlayer(plme.ID, plme.Name, plme.DogBreed, plme.DogJetpack, plme.DogSuit, plme.DogWeapon);
                         #endregion
                         break;

                    case "level_reme":
                         #region level_reme
                         // Only the ID of the deserialised Player is used to remove it.
                         Player plmex = (Player)XmlData.ObjectFromXml(command.Args, typeof(Player));

                         Level.CurrentLevel.RemoveNetworkPlayer(plmex.ID);
                         #endregion
                         break;
               }
          } else if (e.pFragType == DogFightDataStream.DataFragmentType.XmlList) {
               // List fragments are routed by the element type's Name; types other than Game and
               // Player are ignored.
               if (e.pDataType.Name == "Game") {
                    object[] games = (object[])e.pDataObj;

                    // The list is cleared and refilled before DataLoaded, so listeners always see
                    // the complete new list.
                    servGames.Clear();
                    foreach (Game g in games) {
                         servGames.Add(g);
                    }

                    RaiseDataLoaded("games");
               } else if (e.pDataType.Name == "Player") {
                    object[] players = (object[])e.pDataObj;

                    gamePlayers.Clear();
                    foreach (Player player in players) {
                         gamePlayers.Add(player);
                    }

                    RaiseDataLoaded("game_players");
               }
          }
     }

     /// <summary>
     /// Marks offline first, so Send calls made by ConnectedStateChanged listeners are already
     /// no-ops.
     /// </summary>
     private void client_Disconnected(object sender, EventArgs e) {
          isOffline = true;
          RaiseConnectedStateChanged();
     }
     #endregion

     public bool IsOffline {
          get { return isOffline; }
     }

     /// <summary>
     /// Args join ID and health with a semicolon, e.g. ID 12 at health 40 sends "12;40".
     /// </summary>
     public void SendDestructibleHealth(int desid, int health) {
          if (isOffline) return;

          client.Command("des_he", desid.ToString() + ";" + health.ToString());
     }

     public void SendMovableDestroyed(int mvid) {
          if (isOffline) return;

          client.Command("mvb_des", mvid.ToString());
     }

     /// <summary>
     /// Wraps a single record in the count-prefixed layout that movs_data also uses: an N-byte
     /// record becomes N+4 bytes, with an Int32 count of 1 in front.
     /// </summary>
     public void SendMoveableState(byte[] movableData) {
          if (isOffline) return;

          List<byte> msgData = new List<byte>();
          msgData.AddRange(BitConverter.GetBytes(1));
          msgData.AddRange(movableData);
          SendMoveablesState(msgData.ToArray());
     }

     /// <summary>
     /// Expects data already prefixed with a record count; the bytes are turned into a string with
     /// the server's converter.
     /// </summary>
     public void SendMoveablesState(byte[] movableData) {
          if (isOffline) return;

          client.Command("movs_states", ServerConv.ByteArrayToString(movableData));
     }

     public void SendPlayerHealthChanged(int health) {
          if (isOffline) return;

          client.Command("player_hchange", health.ToString());
     }

     public void SendLevelStarted() {
          if (isOffline) return;

          client.Command("level_started", String.Empty);
     }

     public void SendPlayerActivated() {
          if (isOffline) return;

          client.Command("player_activated", String.Empty);
     }

     public void GetGameStats() {
          if (isOffline) return;

          client.Command("get_game_stats", String.Empty);
     }

     /// <summary>
     /// Health is reported as 100 before the kill itself is sent.
     /// </summary>
     public void SendPlayerKilled(int killedByPlayerID) {
          if (isOffline) return;

          SendPlayerHealthChanged(100);
          client.Command("player_killed", killedByPlayerID.ToString());
     }

     public void SendAddDestroyedObject(int objID) {
          if (isOffline) return;

          client.Command("add_deso", objID.ToString());
     }

     /// <summary>
     /// Missing x, y or z attributes throw; values are parsed with the invariant culture, so "1.5"
     /// always means one and a half.
     /// </summary>
     public static Vector3 GetVectorFromXMLNode(XmlNode vxm) {
          return new Vector3(Convert.ToSingle(vxm.Attributes["x"].Value, CultureInfo.InvariantCulture), Convert.ToSingle(vxm.Attributes["y"].Value, CultureInfo.InvariantCulture), Convert.ToSingle(vxm.Attributes["z"].Value, CultureInfo.InvariantCulture));
     }

     /// <summary>
     /// Writes each component with three decimals and invariant format; ("pos", (1.23456, -2, 0))
     /// gives &lt;pos x="1.235" y="-2.000" z="0.000" /&gt;.
     /// </summary>
     public static string GetVectorXML(string tagName, Vector3 vec) {
          string res = "<" + tagName + " x=\"";
          res += vec.x.ToString("F3", CultureInfo.InvariantCulture);

          res += "\" y=\"";
          res += vec.y.ToString("F3", CultureInfo.InvariantCulture);

          res += "\" z=\"";
          res += vec.z.ToString("F3", CultureInfo.InvariantCulture);

          res += "\" />";

          return res;
     }

     /// <summary>
     /// The velocity here is formatted with "n3" under the current culture, while SendGunFire uses
     /// invariant "F3".
     /// </summary>
     public void SendGunFireOff(Vector3 stPos, Vector3 dir, float vel, int gunIndex) {
          if (isOffline) return;

          // plid comes from the level's local player controller, so a level must be loaded.
          string data = "<gf plid=\"" + Level.CurrentLevel.playerController.playerID + "\"" + " gi=\"" + gunIndex + "\" v=\"" + vel.ToString("n3") + "\">";
          data += GetVectorXML("pos", stPos);
          data += GetVectorXML("dir", dir);
          data += "</gf>";

          client.Command("gun_fire_off", data);
     }

     public void SendGunFire(Vector3 stPos, Vector3 dir, float vel, int gunIndex) {
          if (isOffline) return;

          string data = "<gf plid=\"" + Level.CurrentLevel.playerController.playerID + "\"" + " gi=\"" + gunIndex + "\" v=\"" + vel.ToString("F3", CultureInfo.InvariantCulture) + "\">";
          data += GetVectorXML("pos", stPos);
          data += GetVectorXML("dir", dir);
          data += "</gf>";

          client.Command("gun_fire", data);
     }

     public void SendChangeWeapon(int weaponIndex) {
          if (isOffline) return;

          client.Command("ch_we", weaponIndex.ToString());
     }

     /// <summary>
     /// While the client is still sending, this update is dropped rather than queued; the next call
     /// sends fresh state.
     /// </summary>
     public void SendPlayerState(DogController dogCont) {
          if (isOffline) return;
          if (client.SendingData) return;

          Vector3 angVel = dogCont.curRotationAcceleration;

          // Position and rotation come from the rigidbody, and the angular velocity field is
          // filled from curRotationAcceleration.
          PlayerStateReq pst = new PlayerStateReq(Conv.Vector3ToReqVector3(dogCont.rigidbody.position), Conv.QuaternionToReqQuaternion(dogCont.rigidbody.rotation), Conv.Vector3ToReqVector3(dogCont.Velocity), Conv.Vector3ToReqVector3(angVel), dogCont.VelocityUpdateTime);

          client.Command("pl_st", ServerConv.ByteArrayToString(pst.GetData()));
     }

     public void LevelLoaded(int respawnPositionsCount) {
          if (isOffline) return;

          // Sends the respawn count as XML, e.g. 5 gives <linfo respcnt="5" />.
          client.Command("level_loaded", "<linfo respcnt=\"" + respawnPositionsCount.ToString() + "\" />");
     }

     public void LeaveGame() {
          if (isOffline) return;

          // Sends -1 when no join has completed.
          client.Command("leave_game", ActiveGameID.ToString());
     }

     /// <summary>
     /// Only name, breed, jetpack and suit are filled; ID is sent as 0 and DogWeapon is left unset.
     /// </summary>
     public void SetPlayerInfo(string playerName, int DogBreed, int DogJetpack, int DogSuit) {
          if (isOffline) return;

          Player p = new Player();

          p.Name = playerName;
          p.DogBreed = DogBreed;
          p.DogSuit = DogSuit;
          p.DogJetpack = DogJetpack;

          p.ID = 0;

          client.Command("set_player_info", XmlData.GetObjectXml(p, 0));
     }

     public void GetGamePlayers(int gameID) {
          if (isOffline) return;

          client.Command("get_game_players", gameID.ToString());
     }

     private Game FindServGameById(int gameID) {
          for (int i = 0; i < servGames.Count; i++) {
               if (servGames[i].ID == gameID) return servGames[i];
          }

          return null;
     }

     /// <summary>
     /// The join is finished asynchronously by the join_game reply in client_DogFightDataReceived.
     /// </summary>
     public void JoinGame(int gameID) {
          if (isOffline) return;

          // Clears the previous game's ID and level name, so a failed join leaves no stale values.
          ActiveGameID = -1;
          ActiveLevelName = String.Empty;

          ActiveGame = FindServGameById(gameID);

          JoinGameReq jgr = new JoinGameReq();

          jgr.GameID = gameID;
          jgr.PlayerName = DogFight.Data.PlayerName;
          jgr.DogBreed = DogFight.Data.DogBreedIndex;
          jgr.DogJetpack = DogFight.Data.DogJetpackIndex;
          jgr.DogSuit = DogFight.Data.DogSuitIndex;
          
          // The player's look comes from DogFight.Data, not from SetPlayerInfo's arguments.
          client.Command("join_game", XmlData.GetObjectXml(jgr, 0));
     }

     public void CreateGame(string name, string levelName, string gameType, int maxPlayers) {
          if (isOffline) return;

          Game g = new Game();

          g.Name = name;
          g.LevelName = levelName;
          g.GameType = gameType;
          g.MaxPlayers = maxPlayers;

          client.Command("create_game", XmlData.GetObjectXml(g, 0));
     }

     /// <summary>
     /// List replies arrive as XmlList fragments and end in servGames or gamePlayers plus a
     /// DataLoaded event.
     /// </summary>
     public void GetData(string dataName) {
          if (isOffline) return;

          client.GetData(dataName);
     }

     private void RaiseConnectedStateChanged() {
          if (ConnectedStateChanged != null) {
               ConnectedStateChanged(this, EventArgs.Empty);
          }
     }

     /// <summary>
     /// Uses the configured host with a 4-second wait.
     /// </summary>
     public void Connect() {
          Connect(4);
     }

     /// <summary>
     /// The target argument is not read; this always connects to localhost with a 4-second wait.
     /// </summary>
     public void Connect(ConnectionTarget target) {
          Connect("localhost", 4);
     }

     public void Connect(int waitSeconds) {
          Connect(host, waitSeconds);
     }

     /// <summary>
     /// Does nothing while already online, so repeated calls cannot replace a live client.
     /// </summary>
     private void Connect(string toHost, int waitSeconds) {
          if (!isOffline) return;

          try {
               // A leftover client is disposed before a new one is created.
               if (client != null) {
                    client.Dispose();
                    client = null;
                    isOffline = true;
               }
               client = DogFightClient.Connect(toHost, port, waitSeconds);
               // Handlers are attached before isOffline turns false, so no data is handled while
               // the client reports offline.
               client.Disconnected += new EventHandler(client_Disconnected);
               client.DogFightDataReceived += new DogFightDataEventHandler(client_DogFightDataReceived);

               isOffline = false;

               RaiseConnectedStateChanged();
          } catch (Exception) {
               isOffline = true;
          }
     }

     /// <summary>
     /// Marks offline before disposing, so later Send calls return early instead of touching a null
     /// client.
     /// </summary>
     public void Release() {
          if (client != null) {
               isOffline = true;

               client.Dispose();
               client = null;
          }
     }

     /// <summary>
     /// Subscribes to a static callback, which OnDestroy must remove again.
     /// </summary>
     private void Start() {
          DogFightClient.DogFightLogCallback += new DogFightLogEventHandler(OnLog);
     }

     /// <summary>
     /// Polls the client only while online; when it reports lost connection, the component goes
     /// offline and the current level, if any, leaves its game.
     /// </summary>
     private void Update() {
          if (!isOffline) {
               client.Update();

               if (!client.Connected) {
                    isOffline = true;

                    if (Level.CurrentLevel != null) {
                         Level.CurrentLevel.LeaveGame();
                    }
               }
          }
     }

     private void OnDestroy() {
          // A new delegate for the same target and method compares equal, so this removes the
          // subscription added in Start.
          DogFightClient.DogFightLogCallback -= new DogFightLogEventHandler(OnLog);
          if (client!=null) {
               client.Dispose();
               client = null;
          }
     }
}
