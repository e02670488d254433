/*
 * Models dog-fight games as a registry of games and players, where each game holds its players,
 * destructible objects and movable objects. DogFightData finds games by ID and gives out new IDs
 * one above the highest in use. It saves and loads the game list as XML through the XmlData
 * helpers, and writes that XML to a file and reads it back. Game turns its destructibles into a
 * short XML string and its movables into a byte block. Player ties a client to its game and keeps
 * its latest movement state and health.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Pixel.Server.Utils;
using System.IO;

namespace Pixel.Server.Clients.DogFight.Data
{
    public class Game
    {
        [XmlDataSerialize]
        public int ID;
        [XmlDataSerialize]
        public string Name;
        [XmlDataSerialize]
        public string LevelName;
        [XmlDataSerialize]
        public string GameType;
        [XmlDataSerialize]
        public int MaxPlayers;
        public int RespawnPositionsCount;
        public int CurrentRespawnPosition;
        public List<Player> Players = new List<Player>();
        public List<Destructible> destructibles = new List<Destructible>();
        internal List<Movable> movables = new List<Movable>();
        public Player MasterPlayer;
        public DateTime startTime;

        /// <summary>
        /// Builds one self-closing o element per destructible, wrapped in desobjs; ids 3 and 5 at
        /// health 40 and 0 give &lt;desobjs&gt;&lt;o id="3" h="40" /&gt;&lt;o id="5" h="0"
        /// /&gt;&lt;/desobjs&gt;, and an empty list gives &lt;desobjs&gt;&lt;/desobjs&gt;.
        /// </summary>
        public string GetDestroyedObjectsXml()
        {
            string res = "<desobjs>";

            foreach (Destructible d in destructibles)
            {
                res += "<o id=\"" + d.id.ToString() + "\" h=\"" + d.health.ToString() + "\" />";
            }

            res += "</desobjs>";

            return res;
        }

        /// <summary>
        /// Linear search that returns the first player with the ID, or null when none matches.
        /// </summary>
        public Player FindPlayerByID(int pid)
        {
            foreach (Player pl in Players)
            {
                if (pl.ID == pid) { return pl; }
            }
            return null;
        }

        internal Movable FindMovableById(int id)
        {
            foreach (Movable m in movables)
            {
                if (m.id == id) { return m; }
            }
            return null;
        }

        /// <summary>
        /// The count comes first as a 4-byte int in BitConverter's machine byte order, then each
        /// movable's state bytes in list order; an empty list yields only the four count bytes.
        /// </summary>
        public byte[] GetMovablesData()
        {
            List<byte> res = new List<byte>();

            byte[] movCount = BitConverter.GetBytes(movables.Count);
            res.AddRange(movCount);

            foreach (Movable mov in movables)
            {
                res.AddRange(mov.GetMoveableStateData());
            }

            return res.ToArray();
        }

        public Destructible FindDestructibleByID(int did)
        {
            // Any exception raised while walking the list, such as the list changing during the
            // loop, is swallowed, and the method returns null just as it does when nothing
            // matches.
            try
            {
                foreach (Destructible des in destructibles)
                {
                    if (des.id == did) { return des; }
                }
            }
            catch (Exception) { }
            return null;
        }
    }

    public class Player
    {
        public PixelServerDogFightClient client;
        public Game game;

        public int Kills;

        public bool IsActive;

        #region Xml Shit

        [XmlDataSerialize]
        public int ID;
        [XmlDataSerialize]
        public string Name;
        [XmlDataSerialize]
        public int DogBreed;
        [XmlDataSerialize]
        public int DogJetpack;
        [XmlDataSerialize]
        public int DogSuit;
        [XmlDataSerialize]
        public int DogWeapon;

        public Requests.PlayerStateReq state = new Requests.PlayerStateReq();
        public int CurrentHealth = 100;
        #endregion
    }

    public class DogFightData
    {
        public List<Game> Games = new List<Game>();
        public List<Player> Players = new List<Player>();

        public Game FindGameByID(int gameID)
        {
            int gameIndex = FindIndexGameByID(gameID);
            if (gameIndex == -1) { return null; }
            return Games[gameIndex];
        }

        public int FindIndexGameByID(int gameID)
        {
            for (int i = 0; i < Games.Count; i++)
            {
                if (Games[i].ID == gameID) { return i; }
            }
            return -1;
        }

        /// <summary>
        /// One more than the highest game ID, so IDs 3 and 7 give 8 and an empty list gives 1;
        /// freed IDs below the maximum are not handed out again.
        /// </summary>
        public int FindFreeGameID()
        {
            int lastId = 0;
            foreach (Game game in Games)
            {
                if (game.ID >= lastId) { lastId = game.ID; }
            }
            return lastId + 1;
        }

        public int FindFreePlayerID()
        {
            int lastId = 0;

            foreach (Player player in Players)
            {
                if (player.ID >= lastId) { lastId = player.ID; }
            }

            return lastId + 1;
        }
        /// <summary>
        /// Games is cleared before parsing, so a string that fails to load, or that lacks a data or
        /// games element, throws and leaves the list empty. Every child of games is read as a Game,
        /// whatever its element name.
        /// </summary>
        public void SetDataXml(string xmlStr)
        {
            Games.Clear();

            /*
             <data>
                <games>
                    <game>
                        .....
                    </game>
                    .........
                </games>
             </data>
             */
            
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities named in the
            // string.
            doc.XmlResolver = null;
            doc.LoadXml(xmlStr);
            XmlNode dogData = doc["data"];
            XmlNode gamesNode = dogData["games"];
            foreach (XmlNode gameNode in gamesNode.ChildNodes)
            {
                Game game = (Game)XmlData.ObjectFromXml(gameNode.OuterXml, typeof(Game));
                Games.Add(game);
            }
        }
        /// <summary>
        /// Writes the same data/games layout that SetDataXml reads, with each game serialized at
        /// nesting level 2.
        /// </summary>
        public string GetDataXml()
        {
            string nl = XmlData.nlStr;
            string t = XmlData.inStr;

            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>" + nl;
            xml += "<data>" + nl;
            
            xml += t+"<games>" + nl;
            foreach (Game game in Games)
            {
                xml += XmlData.GetObjectXml(game,2) + nl;
            }
            xml += t + "</games>" + nl;

            xml += "</data>";

            return xml;
        }

        /// <summary>
        /// An existing file is replaced. BinaryWriter writes the chars in its default UTF-8
        /// encoding with no length prefix, and ReadXml reads them back the same way.
        /// </summary>
        public void WriteXml(string filePath)
        {
            if (File.Exists(filePath)) { File.Delete(filePath); }

            FileStream fileStr = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
            BinaryWriter binWr = new BinaryWriter(fileStr);

            binWr.Write(GetDataXml().ToCharArray());

            binWr.Close();
            fileStr.Close(); fileStr.Dispose();
        }

        /// <summary>
        /// A missing file leaves the current games untouched. The byte length is passed as the char
        /// count, and ReadChars stops at the end of the stream, so multibyte UTF-8 text still reads
        /// whole.
        /// </summary>
        public void ReadXml(string filePath)
        {
            if (!File.Exists(filePath)) { return; }

            FileStream fileStr = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader binRd = new BinaryReader(fileStr);

            string xmlStr = new String(binRd.ReadChars((int)fileStr.Length));
            fileStr.Close(); fileStr.Dispose();

            SetDataXml(xmlStr);
        }
    }
}
