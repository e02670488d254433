extern alias Game;
using System;
using System.IO;
using UnityEngine;
using DogFight = Game::DogFight;
using Level = Game::Level;
using MusicPlayer = Game::MusicPlayer;
using NetClient = Game::NetClient;

namespace Tests
{
    // Assembly-CSharp is referenced as "Game" (extern alias): its global types (Path, Conv, Console...) would hide others.
    // The host's part of the game's first scene: one object with DogFight, NetClient and the music player, then Start.
    public static class GameScene
    {
        /// <summary>
        /// Builds the object the first scene holds and starts it. Each later Start replaces
        /// DogFight.Current, which the settings round-trip test relies on.
        /// </summary>
        public static DogFight Start()
        {
            GameObject go = new GameObject("DogFight_Init");
            DogFight df = go.AddComponent<DogFight>();
            go.AddComponent<NetClient>();
            go.AddComponent<AudioSource>();
            // Three clips, because the playlist test names songs 0, 1 and 2.
            go.AddComponent<MusicPlayer>().Songs = new[] { new AudioClip(), new AudioClip(), new AudioClip() };
            // SendMessage reaches every component on the object, so DogFight, NetClient and
            // MusicPlayer all get Start from this one call.
            go.SendMessage("Start");
            return df;
        }

        public static void Reset()
        {
            // Clearing these statics makes the next Start load settings again from the settings
            // folder rather than reuse the ones in memory.
            DogFight.Current = null; DogFight.Data = null; DogFight.IsInit = false;
            DogFight.CurrentMusic = null; DogFight.netClient = null; Level.CurrentLevel = null;
        }
    }

    // Game tests run one at a time (collection "Game"), each with its own settings folder and no statics left behind.
    public abstract class GameTestBase : IDisposable
    {
        readonly string oldDataPath = Application.dataPath;
        protected readonly string dir = Directory.CreateTempSubdirectory("dogfight").FullName;

        /// <summary>
        /// Points the game's data folder at this test's temp folder, so anything saved lands there
        /// and is deleted in Dispose.
        /// </summary>
        protected GameTestBase() { Application.dataPath = dir; }

        public virtual void Dispose()
        {
            // Statics go first, so no later test sees this test's DogFight or Level.
            GameScene.Reset();
            Application.dataPath = oldDataPath;
            Directory.Delete(dir, true);
        }
    }
}
