/*
 * Keeps the game's shared state in statics: the running instance, the settings object Data and a
 * few flags. Start fills them. It loads Data from an XML file in the application's data folder, or
 * uses defaults when that file is absent. It then copies the saved difficulty and starts the music
 * player on the same object if music is on. Anything that reads Data, such as MusicPlayer.Play,
 * needs Start to have run first. ExecuteCommand changes Data fields by name, and DoSaveData writes
 * Data back to the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using UnityEngine;
using AssemblyCSharp;

public class DogFight : MonoBehaviour
{
	public class SaveData
	{
		public float AccelerationSensitivity = 1.0f;
		public float AccelerationXCenter;
		public float AccelerationYCenter;
		public float AccelerationZCenter;
		public float AccelerationMinX = -1.0f;
		public float AccelerationMinY = -1.0f;
		public float AccelerationMaxX = 1.0f;
		public float AccelerationMaxY = 1.0f;
		public float SoundEffectsVolume = 1.0f;
		public bool SoundEnabled = true;
		public bool MusicEnabled = true;
		public bool UseOnScreenControls;
		public bool QualityJetpackParticles = true;
		public bool QualityEnemyAnimation = true;
		public bool QualityEnableLensFlare = true;
		public bool EnableRefraction = true;
		public int RenderingResolution;
		public int QualityDrawDistance = 1000;
		public int DogBreedIndex;
		public int DogJetpackIndex;
		public int DogSuitIndex;
		public int DifficultyLevel;
		public string PlayerName = "Player";

		/// <summary>
		/// Private, so XmlSerializer neither writes nor reads it; UpdateAccRange rebuilds it from
		/// the min/max fields after a load or a change.
		/// </summary>
		private Vector3 range = new Vector3(2, 2, 2);

		public SaveData Clone()
		{
			// The fields are value types and a string, so editing the copy leaves the original
			// unchanged.
			return (SaveData)MemberwiseClone();
		}

		public void UpdateAccRange()
		{
			// With the default limits of -1 and 1 this gives (2, 2, 2), the same as the initial
			// value; z stays 2.
			range = new Vector3(AccelerationMaxX - AccelerationMinX, AccelerationMaxY - AccelerationMinY, 2);
		}

		public Vector3 accRange()
		{
			return range;
		}
	}

	public static DogFight Current;
	public static SaveData Data;
	public static NetClient netClient;
	public static MusicPlayer CurrentMusic;

	public static bool IsInit;
	public static bool IsWindows = true;
	public static bool DebugAndroid;
	public static bool EnableLog;
	public static bool guiEnabled = true;

	public bool IsNetworkGame;
	public bool IsMaster;
	public bool UseNetworkLevelSettings;
	public int CurrentPlayerID;
	public int difficultyLevel;
	public List<Pixel.Server.Clients.DogFight.Data.Destructible> destructibles = new List<Pixel.Server.Clients.DogFight.Data.Destructible>();

	// Explosion prefabs, by the index CreateExplosion is given
	public GameObject[] Explosions = new GameObject[0];

	public Difficulty CurrentDifficulty
	{
		get { return Difficulty.GetDifficulty(difficultyLevel); }
	}

	public static void Log(string msg)
	{
		if(EnableLog)
		{
			Debug.Log(msg);
		}
	}

	private static string SaveDataPath
	{
		get { return System.IO.Path.Combine(Application.dataPath, "DogFight_Settings.xml"); }
	}

	public void DoSaveData()
	{
		using(StreamWriter writer = new StreamWriter(SaveDataPath))
		{
			new XmlSerializer(typeof(SaveData)).Serialize(writer, Data);
		}
	}

	private void DoLoadData()
	{
		Data = new SaveData();
		if(File.Exists(SaveDataPath))
		{
			using(StreamReader reader = new StreamReader(SaveDataPath))
			{
				Data = (SaveData)new XmlSerializer(typeof(SaveData)).Deserialize(reader);
			}
		}
		Data.UpdateAccRange();
	}

	public void StartLevel(string levelName)
	{
		Application.LoadLevelAdditive(levelName);
	}

	public void StartLevel(int level)
	{
		// Pads to two digits: 3 gives "Level_03" and 12 gives "Level_12".
		StartLevel("Level_" + level.ToString("00"));
	}

	public void CreateExplosion(int index, Vector3 position, Vector3 scale, float blastRadius, float blastDamage)
	{
		CreateExplosion(index, position, Vector3.up, scale, blastRadius, blastDamage, false);
	}

	public void CreateExplosion(int index, Vector3 position, Vector3 normal, Vector3 scale, float blastRadius, float blastDamage, bool alignToNormal)
	{
		GameObject explosionObj = (GameObject)Instantiate(Explosions[index]);
		explosionObj.transform.localScale = scale;
		if(alignToNormal)
		{
			explosionObj.transform.rotation = Quaternion.LookRotation(normal);
		}
		Explosion explosion = explosionObj.GetComponent<Explosion>();
		explosion.Index = index;
		explosion.Explode(position, blastRadius, blastDamage);
	}

	// A console line: "<SaveData field>" shows it, "<SaveData field> <value>" sets it.
	public object ExecuteCommand(string command)
	{
		// Splits into at most two parts, so the value may hold spaces: "PlayerName Big Dog" sets
		// PlayerName to "Big Dog".
		string[] parts = command.Trim().Split(new char[] { ' ' }, 2);
		// IgnoreCase lets "soundenabled" find SoundEnabled; only public fields match, so the
		// private range field can't be reached.
		FieldInfo field = typeof(SaveData).GetField(parts[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
		if(field == null)
		{
			return "Unknown command: " + parts[0];
		}
		if(parts.Length > 1)
		{
			try
			{
				// The invariant culture makes "0.5" parse the same whatever the machine's locale;
				// bool fields take "true" or "false".
				field.SetValue(Data, Convert.ChangeType(parts[1], field.FieldType, System.Globalization.CultureInfo.InvariantCulture));
			}
			catch(Exception e) when (e is FormatException || e is OverflowException)
			{
				return "Invalid value for " + field.Name + ": " + parts[1];
			}
			// Keeps range in step in case a min/max field was the one changed.
			Data.UpdateAccRange();
		}
		return field.Name + " = " + field.GetValue(Data);
	}

	void Start()
	{
		Current = this;
		DoLoadData();
		difficultyLevel = Data.DifficultyLevel;
		CurrentMusic = GetComponent<MusicPlayer>();
		// When music is off, Initialize is skipped. The player's IsEnabled then stays false, so
		// its Play does nothing even if music is turned on later.
		if(CurrentMusic != null && Data.MusicEnabled)
		{
			CurrentMusic.Initialize();
		}
		IsInit = true;
	}
}
