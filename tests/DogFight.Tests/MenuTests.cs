/*
 * Exercises the menu flow by creating by hand the objects each menu scene would hold. StartMenus
 * builds _Menu with its camera and the background. Open first asserts that _Menu requested a scene
 * and then creates that scene's menu object. StartAt reaches one menu through the main menu's
 * LoadMenu button. Application.loadedLevels serves as the record of requested scenes, and Open
 * clears it so each Open answers exactly one request. Frames and clicks are driven directly
 * through SendMessage and through buttons built by Button. Dispose resets the static menu and
 * settings state and the input and time values the tests set, so nothing carries into the next
 * test.
 */
extern alias Game;
using System;
using System.Threading;
using Pixel.Server.Clients;
using UnityEngine;
using Xunit;
using ButtonAction = Game::_Menu_Button.MenuButtonAction;
using Calibrate = Game::_Menu_Calibrate;
using CharacterSetup = Game::_Menu_CharacterSetup;
using DogController = Game::DogController;
using DogFight = Game::DogFight;
using GraphicsSetting = Game::_Menu_GraphicsSetting;
using GraphicsSettings = Game::_Menu_GraphicsSettings;
using Menu = Game::_Menu;
using MenuButton = Game::_Menu_Button;
using MenuWithButtons = Game::_Menu_WithButtons;
using NetClient = Game::NetClient;
using Settings = Game::_Menu_Settings;

namespace Tests
{
    // The menus as their scenes hold them: _Menu (with its camera) starts, the background scene registers itself,
    // and each menu _Menu asks for is an object with _Menu_WithButtons and the menu's script, started by the host.
    public abstract class MenuTestBase : GameTestBase
    {
        /// <summary>
        /// Each test starts with an empty record of requested scenes, so the first Open only
        /// accepts a request this test caused.
        /// </summary>
        protected MenuTestBase() { Application.loadedLevels.Clear(); }

        /// <summary>
        /// The camera is assigned before Start is sent, as a scene has its fields wired before its
        /// scripts start. The background is started next so that it registers itself as
        /// Menu._Background.
        /// </summary>
        protected static Menu StartMenus()
        {
            Menu menu = new GameObject("_Menu").AddComponent<Menu>();
            menu.MenuCamera = new GameObject("MenuCamera").AddComponent<Camera>();
            menu.SendMessage("Start");
            new GameObject("Menu_Background").AddComponent<Game::_Background>().SendMessage("Start");
            return menu;
        }

        /// <summary>
        /// setup runs before Start, so the fields a scene would have wired are in place when the
        /// menu starts. The menu object carries the name of its scene.
        /// </summary>
        protected static T Open<T>(string name, Action<T> setup = null) where T : Component
        {
            Assert.Contains(name, Application.loadedLevels); // _Menu asked for its scene
            // Because the record is cleared here, a later Open of the same name needs a new
            // request from _Menu.
            Application.loadedLevels.Clear();
            GameObject go = new GameObject(name);
            MenuWithButtons buttons = go.AddComponent<MenuWithButtons>();
            // When T is MenuWithButtons, the component just added is the menu and no second one is
            // added. Any other T is added beside it.
            T menu = buttons as T ?? go.AddComponent<T>();
            setup?.Invoke(menu);
            go.SendMessage("Start");
            return menu;
        }

        // From a fresh start of the menus, the main menu's button to that menu.
        protected static T StartAt<T>(string name, Action<T> setup) where T : Component
        {
            StartMenus();
            // The button's parameter is the scene name, so clicking it makes _Menu request that
            // scene, which the Open below asserts before creating it.
            Button(Open<MenuWithButtons>("Menu_Main"), ButtonAction.LoadMenu, name).OnClick();
            return Open(name, setup);
        }

        /// <summary>
        /// The button gets its own object, named after its parameter, with a GUITexture as its
        /// texture. menuObject ties it to the menu it acts for. For SendMessage actions the
        /// parameter takes the form script.method.
        /// </summary>
        protected static MenuButton Button(Component menu, ButtonAction action, string parameter)
        {
            MenuButton b = new GameObject(parameter).AddComponent<MenuButton>();
            b.buttonTexture = b.gameObject.AddComponent<GUITexture>();
            b.ButtonAction = action;
            b.MenuButtonActionParameter = parameter;
            b.menuObject = menu.gameObject;
            return b;
        }

        public override void Dispose()
        {
            // Every static the menus set is cleared, along with the temporary settings copy,
            // Input.acceleration and Time.deltaTime, before the base cleanup runs.
            Menu.MenuManager = null; Menu.CurrentMenu = null; Menu._Background = null;
            Settings.hasTempSaveData = false; Settings.tempSaveData = null;
            Input.acceleration = Vector3.zero; Time.deltaTime = 0;
            base.Dispose();
        }
    }

    [Collection("Game")]
    public class MenuTests : MenuTestBase
    {
        /// <summary>
        /// Every settings menu in these tests gets a CalibrateButtTexture before its Start.
        /// </summary>
        static readonly Action<Settings> texture = s => s.CalibrateButtTexture = new Texture2D();

        [Fact]
        public void SettingsDone_AfterCalibrate_SavesSettingsThatTheNextStartReadsBack()
        {
            // Settings leads to calibration and back, then its Done saves; after a reset, a new
            // start must read back the calibration, the difficulty and the music choice.
            DogFight df = GameScene.Start();
            Settings settings = StartAt("Menu_Settings", texture);
            Button(settings, ButtonAction.LoadMenu, "Menu_Calibrate").OnClick();
            Calibrate cal = Open<Calibrate>("Menu_Calibrate", c => c.calibrateObj = c.xMinObj = c.xMaxObj = c.yMinObj = c.yMaxObj = new GameObject());
            // With this held acceleration the expected saved centre is X -0.4 and Y -0.2: the X
            // centre takes the device's y value and the Y centre the negated x value.
            Input.acceleration = new Vector3(0.2f, -0.4f, 0);
            Time.deltaTime = 0.5f; // the tension reaches the held acceleration in one frame
            cal.SendMessage("Update");
            // Calibrate's Done is expected to request Menu_Settings again, which the next Open
            // asserts.
            Button(cal, ButtonAction.SendMessage, "_Menu_Calibrate.OnDoneClick").OnClick();

            Settings.tempSaveData.MusicEnabled = false; // an edit on the settings screen (its toggles write tempSaveData)
            // Difficulty is set on the running DogFight, not on tempSaveData, yet after the
            // restart it is expected to be 2.
            df.difficultyLevel = 2;
            settings = Open("Menu_Settings", texture);
            // One GUI pass of the reopened screen runs before Done, as a frame would.
            settings.SendMessage("OnGUI");
            Button(settings, ButtonAction.SendMessage, "_Menu_Settings.OnDoneClick").OnClick();
            // Done on settings requests only the main menu.
            Assert.Equal(new[] { "Menu_Main" }, Application.loadedLevels);
            // The range is max minus min per axis: 0.3 - (-0.3) = 0.6 for X and Y, with Z at 2. It
            // is already updated before any restart.
            Assert.Equal(new Vector3(0.6f, 0.6f, 2), DogFight.Data.accRange());

            // Resetting and starting the scene again makes the asserts below read the data the new
            // start loads, not the objects edited above.
            GameScene.Reset();
            df = GameScene.Start();
            DogFight.SaveData d = DogFight.Data;
            Assert.Equal(new[] { -0.4f, -0.2f, -0.3f, -0.3f, 0.3f, 0.3f }, new[] { d.AccelerationXCenter, d.AccelerationYCenter, d.AccelerationMinX, d.AccelerationMinY, d.AccelerationMaxX, d.AccelerationMaxY });
            Assert.Equal(new Vector3(0.6f, 0.6f, 2), d.accRange());
            Assert.Equal(2, df.difficultyLevel);
            Assert.False(DogFight.CurrentMusic.IsEnabled);

            // In the second round, music turned back on through tempSaveData takes effect as soon
            // as Done runs, with no restart.
            settings = StartAt("Menu_Settings", texture);
            Settings.tempSaveData.MusicEnabled = true;
            settings.OnDoneClick();
            Assert.True(DogFight.CurrentMusic.IsEnabled);
        }

        /// <summary>
        /// Each setting is a started GraphicsSetting of the given type with a Max of 2000.
        /// </summary>
        static GraphicsSetting Setting(string name, GraphicsSetting.GSType type)
        {
            GraphicsSetting g = new GameObject(name).AddComponent<GraphicsSetting>();
            g.Type = type;
            g.Max = 2000;
            g.SendMessage("Start");
            return g;
        }

        [Fact]
        public void GraphicsDone_StoresTheSlidersAndSettingsDoneSavesThem()
        {
            GameScene.Start();
            Settings settings = StartAt("Menu_Settings", texture);
            // OnGraphicsClick is expected to request Menu_GraphicsSettings, which the Open below
            // asserts.
            Button(settings, ButtonAction.SendMessage, "_Menu_Settings.OnGraphicsClick").OnClick();
            GraphicsSetting res = Setting("01_RenderingResolution", GraphicsSetting.GSType.Value);
            GraphicsSetting dist = Setting("02_DrawDistance", GraphicsSetting.GSType.Value);
            GraphicsSetting refr = Setting("03_EnableRefraction", GraphicsSetting.GSType.Toggle);
            GraphicsSettings graphics = Open<GraphicsSettings>("Menu_GraphicsSettings", m => m.GraphicsSettings.AddRange(new[] { res, dist, refr }));
            graphics.SendMessage("OnGUI");
            // After one GUI pass the controls show the current data: resolution 0, draw distance
            // 1000 and refraction on.
            Assert.Equal(new object[] { 0f, 1000f, true }, new[] { res.val, dist.val, refr.val });
            // The new values are saved as whole numbers: 2f becomes 2 and 1499.6 rounds to 1500,
            // as asserted after the restart.
            res.val = 2f;
            dist.val = 1499.6f;
            refr.val = false;
            Button(graphics, ButtonAction.SendMessage, "_Menu_GraphicsSettings.OnDoneClick").OnClick();

            // The graphics menu's Done is expected to lead back to settings, whose Done saves the
            // stored values. The restart then shows them read back.
            Open("Menu_Settings", texture).OnDoneClick();
            GameScene.Reset();
            GameScene.Start();
            Assert.Equal(new object[] { 2, 1500, false }, new object[] { DogFight.Data.RenderingResolution, DogFight.Data.QualityDrawDistance, DogFight.Data.EnableRefraction });
        }

        [Fact]
        public void MenuButtons_LoadMenuBackSendMessageAndDisabledGoThroughTheMenuManager()
        {
            GameScene.Start();
            // The settings scene here holds only MenuWithButtons, with no setup.
            MenuWithButtons next = StartAt<MenuWithButtons>("Menu_Settings", null);
            MenuButton disabled = Button(next, ButtonAction.Back, "");
            disabled.IsEnabled = false;
            // A disabled button's click does nothing: the current menu is still this one.
            disabled.OnClick();
            Assert.Same(next.gameObject, Menu.CurrentMenu);

            Button(next, ButtonAction.Back, "").OnClick(); // GoBack with a previous menu: that menu again
            // The destroyed menu compares equal to null through UnityEngine.Object's equality. The
            // Open below asserts that _Menu requested the main menu again.
            Assert.True(next == null);
            MenuWithButtons main = Open<MenuWithButtons>("Menu_Main");
            Button(main, ButtonAction.SendMessage, "_Menu_Settings.OnDoneClick").OnClick(); // no such script here: back
            Assert.True(main == null);
            Assert.Empty(Application.loadedLevels); // that menu was the way back: the menus close
            Assert.False(Menu.MenuManager.MenuCamera.gameObject.active);
        }

        [Fact]
        public void GoBack_WithoutPreviousMenu_AndLoadLevel_ReleaseTheMenus()
        {
            GameScene.Start();
            Menu menu = StartMenus();
            MenuWithButtons main = Open<MenuWithButtons>("Menu_Main");
            // Both references are taken before GoBack so that their destruction can be checked
            // afterwards.
            GameObject background = Menu._Background;
            menu.GoBack();
            Assert.True(main == null && background == null && Menu._Background == null);
            Assert.False(menu.MenuCamera.gameObject.active);

            // LoadMenu after the menus were released turns the camera back on and requests the
            // scene again.
            menu.LoadMenu("Menu_Main");
            Assert.True(menu.MenuCamera.gameObject.active);
            // The LoadLevel parameter 3 is expected to become the scene name Level_03. Loading a
            // level clears CurrentMenu and hides the menu camera.
            Button(Open<MenuWithButtons>("Menu_Main"), ButtonAction.LoadLevel, "3").OnClick();
            Assert.Null(Menu.CurrentMenu);
            Assert.False(menu.MenuCamera.gameObject.active);
            Assert.Equal(new[] { "Level_03" }, Application.loadedLevels);
        }

        [Fact]
        public void SaveData_CloneIsACopyAndAccRangeWaitsForUpdateAccRange()
        {
            DogFight.SaveData data = new DogFight.SaveData();
            // Clone gives an independent copy: edits to the copy leave the original's PlayerName
            // and AccelerationMinX as they were.
            DogFight.SaveData copy = data.Clone();
            copy.PlayerName = "Rex";
            copy.AccelerationMinX = -3;
            // accRange keeps its last computed value until UpdateAccRange runs. The default is 2
            // on each axis; after MinX -3 it becomes 4 for X, so the default max X is 1 (1 - (-3)
            // = 4).
            Assert.Equal(new Vector3(2, 2, 2), copy.accRange());
            copy.UpdateAccRange();
            Assert.Equal(new Vector3(4, 2, 2), copy.accRange());
            Assert.Equal(new Vector3(2, 2, 2), data.accRange());
            Assert.Equal("Player", data.PlayerName);
            Assert.Equal(-1f, data.AccelerationMinX);
        }
    }

    // The character setup sends the player's dog to the server the game's NetClient is connected to.
    [Collection("Server")]
    public class MenuServerTests : MenuTestBase
    {
        /// <summary>
        /// The shared server fixture, reset in the constructor so each test starts against an empty
        /// server.
        /// </summary>
        readonly ServerFixture fx;
        /// <summary>
        /// Kept so Dispose can release the client this test connected.
        /// </summary>
        NetClient net;

        public MenuServerTests(ServerFixture fx) { this.fx = fx; fx.Reset(); }

        [Fact]
        public void CharacterSetupDone_SavesTheDogAndTheServerPlayerGetsIt()
        {
            LevelScene.Prefabs();
            DogFight df = GameScene.Start();
            // The name set here is how the lookup below finds this player in the server's data.
            DogFight.Data.PlayerName = "Rex";
            net = DogFight.netClient;
            net.port = fx.Port;
            // The game's own NetClient is pointed at the fixture's port before it connects
            // locally.
            net.Connect(NetClient.ConnectionTarget.local);
            DogController dog = new GameObject("Character").AddComponent<DogController>();
            // The character dog gets a body as its child before the setup menu takes it as its
            // CharacterController.
            LevelScene.Body().transform.parent = dog.transform;
            CharacterSetup setup = StartAt<CharacterSetup>("Menu_CharacterSetup", m =>
            {
                // A selectable, already selected Breed button is registered with the menu's
                // MenuWithButtons, so Next acts on the breed. DoneButton is a SendMessage button
                // to OnDoneClick.
                MenuButton breed = Button(m, ButtonAction.None, "Breed");
                breed.Selectable = breed.Selected = true;
                m.GetComponent<MenuWithButtons>().SelectableMenuButtons.Add(breed);
                m.CharacterController = dog;
                m.DoneButton = Button(m, ButtonAction.SendMessage, "_Menu_CharacterSetup.OnDoneClick");
            });
            setup.SendMessage("Update");
            // One Next on the selected breed moves it from 0 to 1, the breed the server and the
            // next start are expected to hold.
            setup.OnNextClick();
            setup.DoneButton.OnClick();

            // dataSet is null until the server client has data, hence the ?. check.
            Func<Pixel.Server.Clients.DogFight.Data.Player> player = () => PixelServerDogFightClient.dataSet?.Players.Find(p => p.Name == "Rex");
            // Pumps the client's frames until the server holds Rex and the client has its ID, for
            // up to 5 s. If the deadline passes, the assert below fails.
            for (DateTime end = DateTime.Now.AddSeconds(5); (player() == null || df.CurrentPlayerID == 0) && DateTime.Now < end; Thread.Sleep(2))
                net.SendMessage("Update");
            // The server's player carries the client's ID, breed 1, and jetpack and suit 0.
            Assert.Equal(new[] { df.CurrentPlayerID, 1, 0, 0 }, new[] { player().ID, player().DogBreed, player().DogJetpack, player().DogSuit });
            Assert.Equal(new[] { "Menu_Main" }, Application.loadedLevels);

            // A new start of the game scene reads back the saved name and breed index.
            GameScene.Start();
            Assert.Equal(("Rex", 1), (DogFight.Data.PlayerName, DogFight.Data.DogBreedIndex));
        }

        public override void Dispose()
        {
            // Releasing first lets the server see the drop that WaitDropped waits for, so the
            // following Reset leaves no player from this test.
            if (net != null) net.Release();
            LevelScene.Reset();
            base.Dispose();
            fx.WaitDropped();
            fx.Reset();
        }
    }
}
