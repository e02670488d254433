extern alias Game;
using System;
using UnityEngine;
using Xunit;
using DogController = Game::DogController;
using DogFight = Game::DogFight;
using GameConsole = Game::Console;
using Level = Game::Level;
using MusicPlayer = Game::MusicPlayer;

namespace Tests
{
    // The first scene's manager (DogFight, with NetClient and the music player on its object) on the stand-in.
    [Collection("Game")]
    public class GameTests : GameTestBase
    {
        [Fact]
        public void Start_LoadsDefaultsThenSettingsSavedByDoSaveData()
        {
            DogFight df = GameScene.Start();
            Assert.True(DogFight.IsInit);
            Assert.Same(df, DogFight.Current);
            Assert.Equal("Player", DogFight.Data.PlayerName);
            Assert.Equal(new Vector3(2, 2, 2), DogFight.Data.accRange());
            Assert.True(DogFight.CurrentMusic.IsEnabled);

            DogFight.Data.PlayerName = "Rex";
            DogFight.Data.DifficultyLevel = 2;
            DogFight.Data.AccelerationMaxX = 3;
            DogFight.Data.MusicEnabled = false;
            df.DoSaveData();
            // With the statics cleared, the second Start can only get "Rex" back from what
            // DoSaveData saved, not from the live Data object.
            GameScene.Reset();

            df = GameScene.Start();
            Assert.Equal("Rex", DogFight.Data.PlayerName);
            Assert.Equal(2, df.difficultyLevel);
            // AccelerationMaxX 3 comes back as an accRange x of 4, the same mapping the console
            // test checks.
            Assert.Equal(4f, DogFight.Data.accRange().x);
            Assert.False(DogFight.CurrentMusic.IsEnabled);
        }

        [Fact]
        public void CurrentDifficulty_FollowsDifficultyLevel()
        {
            DogFight df = GameScene.Start();
            // The expected shield value for difficulty levels 0, 1 and 2 in turn.
            float[] shields = { 0, 50, 100 };
            for (int i = 0; i < 3; i++)
            {
                df.difficultyLevel = i;
                Assert.Equal(shields[i], df.CurrentDifficulty.shield);
            }
        }

        /// <summary>
        /// A DogController on an object that also has a Rigidbody, placed at pos; the asserts take
        /// its starting Health to be 100.
        /// </summary>
        static DogController Dog(Vector3 pos)
        {
            GameObject go = new GameObject("Dog");
            go.AddComponent<Rigidbody>();
            go.transform.position = pos;
            return go.AddComponent<DogController>();
        }

        [Fact]
        public void CreateExplosion_HurtsDogsInsideTheBlastRadiusOnly()
        {
            DogFight df = GameScene.Start();
            GameObject prefab = LevelScene.ExplosionPrefab();
            df.Explosions = new[] { prefab };

            Level level = new GameObject("Level").AddComponent<Level>();
            Level.CurrentLevel = level;
            // The player sits 90 units from the blast, so it shows the player is spared as well as
            // the far enemy.
            level.playerController = Dog(new Vector3(100, 0, 0));
            DogController near = Dog(new Vector3(12, 0, 0)), far = Dog(new Vector3(15, 0, 0));
            level.Enemies.AddRange(new[] { near, far });

            // near is 2 units from the blast at (10,0,0) and far is 5, so with the 4 passed here
            // only near is hurt, from 100 to 75.
            df.CreateExplosion(0, new Vector3(10, 0, 0), new Vector3(1, 1, 1), 4, 50);

            Assert.Equal(75f, near.Health); // 50 * 2 / 4
            Assert.Equal(100f, far.Health);
            Assert.Equal(100f, level.playerController.Health);
            // The prefab itself must stay at the origin, so the explosion is placed on another
            // object, not on the prefab.
            Assert.Equal(Vector3.zero, prefab.transform.position);
        }

        [Fact]
        public void ExecuteCommand_ShowsAndSetsSettingsAndAnswersUnknown()
        {
            DogFight df = GameScene.Start();
            GameObject go = new GameObject("Console");
            GameConsole console = go.AddComponent<GameConsole>();
            // ExecuteCommand writes its answers into this GUIText, each line starting with a
            // newline.
            console.ConsoleText = go.AddComponent<GUIText>();

            console.ExecuteCommand("PlayerName");
            // Command names are matched without regard to case: this lowercase name sets
            // AccelerationMaxX.
            console.ExecuteCommand("accelerationmaxx 3");
            console.ExecuteCommand("fly away");
            console.ExecuteCommand("AccelerationSensitivity fast");
            Assert.Equal("\nPlayerName = Player\nAccelerationMaxX = 3\nUnknown command: fly\nInvalid value for AccelerationSensitivity: fast", console.ConsoleText.text);
            // The rejected value leaves AccelerationSensitivity at 1 and the earlier setting of
            // AccelerationMaxX stays in force.
            Assert.Equal(1f, DogFight.Data.AccelerationSensitivity);
            Assert.Equal(4f, DogFight.Data.accRange().x);
        }

        [Fact]
        public void MusicPlayer_PlayNextFollowsThePlaylistAndWraps()
        {
            GameScene.Start();
            MusicPlayer music = DogFight.CurrentMusic;
            // The playlist gives the order of song indexes; after its last entry PlayNext goes
            // back to the first, so four calls give 2, 0, 1, 2.
            music.PlaylistCSV = "2,0,1";
            int[] played = new int[4];
            for (int i = 0; i < played.Length; i++)
            {
                music.PlayNext();
                played[i] = music.CurrentSongIndex;
                // Each PlayNext also puts the chosen song on the AudioSource as its clip.
                Assert.Same(music.Songs[played[i]], music.audio.clip);
            }
            Assert.Equal(new[] { 2, 0, 1, 2 }, played);
        }
    }
}
