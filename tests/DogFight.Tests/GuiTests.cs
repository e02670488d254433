/*
 * Tests the touch and mouse controls. Each test builds a control's GameObject with its GUITexture
 * parts, sends Start, then drives frames by setting the static Input state and sending Update.
 * Sliders are checked for values set by taps and drags, the button for when Up and Clicked fire,
 * and the screen objects for scaling to the screen size. Dispose puts the Input, Screen, Time and
 * IsWindows statics back, since every test shares them.
 */
extern alias Game;
using UnityEngine;
using Xunit;
using DogFight = Game::DogFight;
using GUIButton = Game::GUIButton;
using VerticalSlider = Game::VerticalSlider;

namespace Tests
{
    // The on-screen controls driven by touches and the mouse, as the host's input sets them each frame.
    [Collection("Game")]
    public class GuiTests : GameTestBase
    {
        /// <summary>
        /// One touch with a single tap; finger 0 unless another is given.
        /// </summary>
        static Touch T(TouchPhase phase, float x, float y, int finger = 0) { return new Touch { fingerId = finger, phase = phase, position = new Vector2(x, y), tapCount = 1 }; }

        /// <summary>
        /// One frame: the given touches replace Input.touches, and with none passed the array is
        /// empty, so touchCount is 0.
        /// </summary>
        static void Frame(Component c, params Touch[] touches)
        {
            Input.touches = touches;
            c.SendMessage("Update");
        }

        // A horizontal slider's parts: track 0..220, handle 20 wide moving from 0 (value 0) to 200 (value 1).
        static T Horizontal<T>(params string[] more) where T : Component
        {
            GameObject go = new GameObject("Slider");
            string[] names = { "_Back", "_Handle", "_HandleFull" };
            Rect[] rects = { new Rect(0, 0, 220, 20), new Rect(0, 0, 20, 20), new Rect(200, 0, 20, 20) };
            for (int i = 0; i < 3 + more.Length; i++)
            {
                GUITexture t = LevelScene.Add<GUITexture>(i < 3 ? names[i] : more[i - 3], go);
                t.transform.localScale = Vector3.zero;
                // Parts beyond the three named ones, such as "_Value", get the handle's rectangle.
                t.pixelInset = i < 3 ? rects[i] : rects[1];
            }
            T slider = go.AddComponent<T>();
            go.SendMessage("Start");
            return slider;
        }

        [Fact]
        public void HorizontalSliders_ATapOnTheTrackMovesToTheTappedSpot()
        {
            Game::HorizontalSlider h = Horizontal<Game::HorizontalSlider>();
            Frame(h, T(TouchPhase.Began, 110, 10)); // on the handle (value 0.5)
            Frame(h, T(TouchPhase.Ended, 110, 10));
            Frame(h, T(TouchPhase.Began, 150, 10));
            Assert.Equal(0.75f, h.value);

            DogFight.IsWindows = false; // the tension slider reads touches only off Windows
            // The time step is fixed at 0.1 for the tension-slider frames that follow; Dispose
            // sets it back to 0.
            Time.deltaTime = 0.1f;
            Game::HorizontalTensionSlider t = Horizontal<Game::HorizontalTensionSlider>("_Value");
            Frame(t, T(TouchPhase.Began, 110, 10));
            Frame(t, T(TouchPhase.Moved, 130, 10));
            // Compared to 4 decimal places.
            Assert.Equal(0.6f, t.value, 4);
            Frame(t, T(TouchPhase.Ended, 130, 10));
            Frame(t, T(TouchPhase.Began, 170, 10));
            Assert.Equal(0.85f, t.value, 4);
        }

        [Fact]
        public void VerticalSlider_TouchesGiveValuesFromMinToMax()
        {
            VerticalSlider v = new GameObject("Throttle").AddComponent<VerticalSlider>();
            v.SliderBackTexture = new Texture2D { width = 64, height = 256 };
            v.SliderHandleTexture = new Texture2D { width = 64, height = 64 };
            v.MinValue = 20;
            v.MaxValue = 120;
            v.SendMessage("Start");
            Frame(v);
            Frame(v);
            // Start built these two GUITextures from the textures given above, named after the
            // object.
            GUITexture back = v.transform.Find("Throttle_BackGUITexture").GetComponent<GUITexture>();
            GUITexture handle = v.transform.Find("Throttle_HandleGUITexture").GetComponent<GUITexture>();
            // track is an x just inside the back's right edge; range is the handle's travel, so
            // y(norm) is the y for a fraction of it. With MinValue 20 and MaxValue 120, 0.5 gives
            // 70, 0.75 gives 95 and 0.25 gives 45.
            float track = back.pixelInset.x + back.pixelInset.width - 1, range = back.pixelInset.height - handle.pixelInset.height;
            System.Func<float, float> y = norm => back.pixelInset.y + range * norm;

            Frame(v, T(TouchPhase.Began, track, y(0.5f))); // a tap on the track, beside the handle
            Assert.Equal(70f, v.Value, 3);
            Frame(v, T(TouchPhase.Moved, track, y(0.75f))); // a touch moving over it
            Assert.Equal(95f, v.Value, 3);
            // A frame with no touch ends the previous one, so the next Began is a new press.
            Frame(v);
            Rect h = handle.pixelInset;
            // Grabbing the handle at its centre keeps the value at 95; only the following move to
            // y(0.25) changes it, to 45.
            Frame(v, T(TouchPhase.Began, h.x + h.width / 2, h.y + h.height / 2)); // the handle, dragged
            Assert.Equal(95f, v.Value, 3);
            Frame(v, T(TouchPhase.Moved, h.x + h.width / 2, y(0.25f)));
            Assert.Equal(45f, v.Value, 3);
        }

        [Fact]
        public void GUIButton_UpAndClickOnlyForAPressThatBeganOnIt()
        {
            GUIButton b = new GameObject("Fire").AddComponent<GUIButton>();
            b.ButtonTexture = new Texture2D { width = 64, height = 64 };
            b.SendMessage("Start");
            int ups = 0, clicks = 0;
            b.Up += (o, e) => ups++;
            b.Clicked += (o, e) => clicks++;
            Rect r = b.transform.GetChild(0).GetComponent<GUITexture>().pixelInset;
            Vector2 on = new Vector2(r.x + r.width / 2, r.y + r.height / 2);
            // One frame of mouse input: both button sets are cleared first, so Update sees only
            // this frame's press or release at pos.
            System.Action<Vector2, bool> mouse = (pos, down) =>
            {
                Input.mousePosition = pos;
                Input.mouseButtonsDown.Clear();
                Input.mouseButtonsUp.Clear();
                (down ? Input.mouseButtonsDown : Input.mouseButtonsUp).Add(0);
                b.SendMessage("Update");
            };
            mouse(on, true);
            mouse(on, false);
            mouse(new Vector2(1000, 700), true); // pressed elsewhere, released on the button
            mouse(on, false);
            // Only the first press and release, both on the button, count; a release on the button
            // after a press elsewhere gives neither Up nor Clicked.
            Assert.Equal((1, 1), (ups, clicks));
        }

        [Fact]
        public void ScreenObjects_ResolutionKeepsProportions_ExplosionPlanePlaysWithoutSettings()
        {
            Screen.width = Screen.height = 512;
            Game::AdjustResolutionSize a = new GameObject("Adjust").AddComponent<Game::AdjustResolutionSize>(); // 512 x 256
            GameObject logo = new GameObject("Logo");
            a.objects.Add(logo);
            a.SendMessage("Start");
            Assert.Equal(new Vector3(1, 0.5f, 1), logo.transform.localScale);

            Game::Explosion_Plane plane = new GameObject("Plane").AddComponent<Game::Explosion_Plane>();
            plane.gameObject.AddComponent<MeshRenderer>();
            plane.Play(); // no settings loaded: no sound, no error
        }

        public override void Dispose()
        {
            // Statics go back to their starting values (no touches or buttons, a 1024 x 768
            // screen, IsWindows true) before the base clears the game's statics and settings
            // folder.
            Input.touches = new Touch[0];
            Input.mouseButtonsDown.Clear();
            Input.mouseButtonsUp.Clear();
            Input.mousePosition = Vector3.zero;
            Screen.width = 1024;
            Screen.height = 768;
            Time.deltaTime = 0;
            DogFight.IsWindows = true;
            base.Dispose();
        }
    }
}
