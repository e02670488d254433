/*
 * Runs the in-level heads-up display. It wires the throttle slider, the fire and weapon buttons
 * and two on-screen joysticks to the level's player controller. Each frame it refreshes the team
 * score text, an FPS readout, a fading hit flash and swipe-to-roll gestures. Start must run with
 * level assigned, or none of this wiring happens. GetDrawRect is a shared static helper that turns
 * a screen-relative rectangle and a texture size into pixel coordinates, and the joystick and
 * slider controls use it too.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Vector2 = UnityEngine.Vector2;

public class LevelGUI : MonoBehaviour
{
	public enum GUIAlign
	{
		TopLeft,
		TopCenter,
		TopRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		BottomLeft,
		BottomCenter,
		BottomRight,
	}
	
	/// <summary>
	/// Set at the start of Start, before the null-level check, so it points at the last LevelGUI
	/// that started, even one without a level.
	/// </summary>
	public static LevelGUI Current;

	public Level level;
	private bool levelSet = false;
	public VerticalSlider ThrottleSlider;
	public GUIText FPSText;

	
	public GUIButton FireButton;
	public GUIButton WeaponButton;

	private float pThrottle;

	private bool pVisible = true;
	
	private bool fpsEnabled = true;
	private int fpsFrameCount = 0;
	private int fpsFrameInterval = 100;
	private float fpsStartTime;
	internal float currentFPS;

    private bool fireButtonDown = false;

	public GUI_Score guiScore;
	private bool hasTeamsText = false;

	/// <summary>
	/// Keyed by fingerId, and holds the start position of each touch that began inside
	/// levelTouchDrawRect. Touches that began elsewhere are never added, so their end is ignored by
	/// the swipe check.
	/// </summary>
	private SortedList<int,Vector2> levelTouches = new SortedList<int, Vector2>();
	public Rect levelTouchRect = new Rect(0.5f, 0.5f, 1.0f, 1.0f);
	private Rect levelTouchDrawRect = new Rect();
	
	public GUITexture playerHitTexture = null;
	private float playerHitStartTime = 0f;
	private float playerHitDuration = 0.7f;
	private bool playerHit = false;

	public bool Visible
	{
		get { return pVisible; }
		set {
			pVisible = value;

			ThrottleSlider.Visible = pVisible;
			// The FPS text is shown only when the HUD is visible and fpsEnabled is also true.
			FPSText.gameObject.active = pVisible & fpsEnabled;
            FireButton.Visible = pVisible;
            WeaponButton.Visible = pVisible;
			health.gameObject.SetActive(pVisible);
        }
	}

	public float ValueThrottle
	{
		get { return pThrottle; }
		set {
			pThrottle = value;
			// Writing the slider's Value does not raise the event at once. The slider clamps it or
			// accepts it in its own Update, and then raises ValueChanged, which calls
			// ThrottleSliderValueChanged.
			ThrottleSlider.Value = value;
		}
	}

	public void ShowPlayerHit()
	{
		if (playerHitTexture == null)
			return;

		// A call made while a flash is still running is ignored, so the flash is never restarted
		// partway through. The colour starts fully transparent, and Update fades it in.
		if(playerHit) return;
		
		playerHitStartTime = Time.time;
		playerHit = true;
		playerHitTexture.color = new Color(0.5f, 0.5f, 0.5f, 0);
		
		playerHitTexture.gameObject.active = true;
	}

	// ===================================
	private void UpdateDrawRects()
	{
		// Width and height both come straight from levelTouchRect's fractions of the screen. The
		// default rectangle, centred at 0.5, 0.5 with size 1 by 1, covers the whole screen.
		levelTouchDrawRect = GetDrawRect(levelTouchRect, new Vector2(Screen.width, Screen.height), true, true, GUIAlign.MiddleCenter);
	}
	// ===================================
	public static Rect GetDrawRect(Rect srcRect, Vector2 orSize, bool fitHeight, GUIAlign align)
	{
		// fitWidth is passed as the opposite of fitHeight. Either way, one side comes from the
		// screen and the other from the texture's aspect ratio.
		return GetDrawRect(srcRect, orSize, fitHeight, !fitHeight, align);
	}
	public static Rect GetDrawRect(Rect srcRect, Vector2 orSize, bool fitHeight, bool fitWidth, GUIAlign align)
	{
		float rX, rY;
		float rW, rH;
		
		// With fitHeight, the height is srcRect.height times Screen.height, and the width keeps
		// the texture's aspect unless fitWidth also scales it by Screen.width. Example: a 128x128
		// texture with height 0.2 on a 1024x768 screen gives 153.6 by 153.6. Without fitHeight,
		// the width comes from the screen and the height from the aspect ratio.
		float imProp = orSize.x / orSize.y;
		
		if(fitHeight)
		{
			rH = Screen.height * srcRect.height;
			if(fitWidth)
				rW = Screen.width * srcRect.width;
			else
				rW = (imProp * rH);
		}
		else
		{
			rW = Screen.width * srcRect.width;
			rH = rW / imProp;
		}
		
		// srcRect.x and srcRect.y are an anchor point given as a fraction of the screen. Left and
		// Top use the anchor as the rectangle's x or y as it is, Center and Middle subtract half
		// the size, and Right and Bottom subtract the full size. MiddleCenter has no case of its
		// own and falls to the default, which centres the rectangle. Example: anchor x 0.5 with
		// width 153.6 on a 1024 screen gives rX = 512 - 76.8 = 435.2.
		switch(align)
		{
		case GUIAlign.TopLeft:
			rX = (srcRect.x * Screen.width);
			rY = (srcRect.y *  Screen.height);
			break;
		case GUIAlign.TopCenter:
			rX = (srcRect.x * Screen.width) - (rW * 0.5f);
			rY = (srcRect.y *  Screen.height);
			break;
		case GUIAlign.TopRight:
			rX = (srcRect.x * Screen.width) - rW;
			rY = (srcRect.y *  Screen.height);
			break;
		case GUIAlign.MiddleLeft:
			rX = (srcRect.x * Screen.width);
			rY = (srcRect.y * Screen.height) - (rH * 0.5f) ;
			break;
		case GUIAlign.MiddleRight:
			rX = (srcRect.x * Screen.width) - rW;
			rY = (srcRect.y * Screen.height) - (rH * 0.5f);
			break;
		case GUIAlign.BottomLeft:
			rX = (srcRect.x *  Screen.width);
			rY = (srcRect.y * Screen.height) - rH;
			break;
		case GUIAlign.BottomCenter:
			rX = (srcRect.x * Screen.width) - (rW * 0.5f);
			rY = (srcRect.y * Screen.height) - rH;
			break;
		case GUIAlign.BottomRight:
			rX = (srcRect.x * Screen.width) - rW;
			rY = (srcRect.y * Screen.height) - rH;
			break;		
		default:
			rX = (srcRect.x * Screen.width) - (rW * 0.5f);
			rY = (srcRect.y * Screen.height) - (rH * 0.5f);
			break;
		}
		
		return new Rect(rX, rY, rW, rH);
	}
	
	public void Release()
	{
		ThrottleSlider.ValueChanged -= new EventHandler(ThrottleSliderValueChanged);
		DestroyObject(ThrottleSlider);
	}

	public Joystick rotateJoystick;
	private void OnRotateJoyChanged(object sender, JoystickStateEventArgs e)
	{
		Level.CurrentLevel.playerController.guiRotate = e.position;

		// While the rotate joystick is held, the look joystick listens to finger 1, so a second
		// finger can drive it. Closing the rotate joystick sets it back to finger 0.
		if(lookJoystick != null)
			lookJoystick.fingerNumber = 1;

		// The throttle slider stops taking touches while either joystick is being moved, so a
		// joystick drag never moves the throttle.
		if(ThrottleSlider != null)
			ThrottleSlider.SliderEnabled = false;
	}

	private void OnRotateJoyClosed(object sender, JoystickStateEventArgs e)
	{
		Level.CurrentLevel.playerController.guiRotate = Vector2.zero;

		if(lookJoystick != null)
			lookJoystick.fingerNumber = 0;

		if(ThrottleSlider != null)
			ThrottleSlider.SliderEnabled = true;
	}

	public Joystick lookJoystick;
	private void OnLookJoyChanged(object sender, JoystickStateEventArgs e)
	{
		Level.CurrentLevel.playerController.guiLook = e.position;

		if(ThrottleSlider != null)
			ThrottleSlider.SliderEnabled = false;
	}
	private void OnLookJoyClosed(object sender, JoystickStateEventArgs e)
	{
		Level.CurrentLevel.playerController.guiLook = Vector2.zero;

		if(ThrottleSlider != null)
			ThrottleSlider.SliderEnabled = true;
	}

	private float swipeStartTime;
	private float swipeMaxTime = 0.5f;

	private void WeaponButton_Clicked(object sender, EventArgs e)
	{
		level.playerController.NextWeapon();
	}

	private void FireButton_Up(object sender, EventArgs e)
	{
		fireButtonDown = false;
		level.playerController.SetFireGuns(false);

		// Latest DoFire turn of
		if(DogFight.Current.IsNetworkGame)
		{
			// In a network game, each gun whose Fire flag is still set gets a fire-off message,
			// identified by its index in the Guns list.
			foreach(Gun g in level.playerController._jetpack.Guns)
				if(g.Fire)
					DogFight.netClient.SendGunFireOff(Vector3.zero, Vector3.zero, 0, level.playerController._jetpack.Guns.IndexOf(g));
		}
	}
		
	private void FireButton_Down(object sender, EventArgs e)
	{
		fireButtonDown = true;
		level.playerController.SetFireGuns(true);
	}

	private void ThrottleSliderValueChanged(object sender, EventArgs e)
	{
		pThrottle = ThrottleSlider.Value;

		// levelSet is true only after Start found a level, so slider changes made earlier are
		// stored in pThrottle but not sent to the player controller.
		if(levelSet)
			level.playerController.SetThrottle(pThrottle);
	}

    public GUI_Health health;
	void Start()
	{
		Current = this;

		// Without a level, Start stops here. No events get subscribed and no draw rectangles are
		// computed.
		if(level == null)
			return;

		levelSet = true;

		hasTeamsText = (guiScore != null);

		ThrottleSlider.ValueChanged += new EventHandler(ThrottleSliderValueChanged);
		
		FireButton.Down += new EventHandler(FireButton_Down);
		FireButton.Up += new EventHandler(FireButton_Up);
		WeaponButton.Clicked += new EventHandler(WeaponButton_Clicked);

		if(fpsEnabled)
		{
			fpsStartTime = Time.time;
			FPSText.text = string.Empty;
			FPSText.gameObject.active = fpsEnabled;
		}
        
        if(level.playerController != null)
        {
            health.Health = level.playerController.Health;
            health.Shield = level.playerController.Shield;
        }

		if(playerHitTexture != null)
		{
			playerHitTexture.color = new Color(0.5f, 0.5f, 0.5f, 0);
			playerHitTexture.gameObject.active = false;
		}
		
		UpdateDrawRects();

		if(rotateJoystick != null)
		{
			// The rotate joystick is hooked up only when on-screen controls are enabled. Otherwise
			// it is disabled, so it raises no events. The look joystick is always hooked up.
			if(DogFight.Data.UseOnScreenControls)
			{
				rotateJoystick.Changed += new JoystickStateEventHandler(OnRotateJoyChanged);
				rotateJoystick.Closed += new JoystickStateEventHandler(OnRotateJoyClosed);
			}
			else
			{
				rotateJoystick.JoystickEnabled = false;
			}
		}

		if (lookJoystick != null)
		{
			lookJoystick.Changed += new JoystickStateEventHandler(OnLookJoyChanged);
			lookJoystick.Closed += new JoystickStateEventHandler(OnLookJoyClosed);
		}
	}

	void Update()
	{
		if(hasTeamsText)
		{
			string scoreString = string.Empty;
			// Builds a rich-text line such as "Name: score | Name: score". Team i takes the colour
			// at cols[i], and a grey separator goes between teams but not after the last one.
			int lastTeam = level.Teams.Count-1;
			string[] cols = new string[]{"lime", "orange", "red", "blue"};
				
			for(int i=0; i<level.Teams.Count; i++)
			{
				Team t = level.Teams[i];
				scoreString += "<color=silver>" + t.Name + ": </color><b><color="+ cols[i] +">" + t.Score + "</color></b>";
				if(i < lastTeam)
					scoreString += "<color=grey> | </color>";
			}

			guiScore.scoreTextString = scoreString;
		}

		// FPS
		if(fpsEnabled)
		{
			fpsFrameCount++;
			if(fpsFrameCount == fpsFrameInterval)
			{
				float elapsed = Time.time - fpsStartTime;
				// The FPS is averaged over each block of 100 frames. For example, 100 frames in
				// 2.5 seconds shows "40.00".
				currentFPS = ((float)fpsFrameInterval)/elapsed;
				fpsStartTime = Time.time;
				FPSText.text = currentFPS.ToString("n2");
				fpsFrameCount = 0;
			}
		}

		// The player hit 'animation'
		if(playerHit)
		{
			float elapsed = Time.time - playerHitStartTime;
			// The flash lasts 0.7 seconds. Alpha rises linearly from 0 to 1 over the first 0.35
			// seconds, then falls back to 0. For example, at 0.5 seconds alpha = 1 - 0.15/0.35 ≈
			// 0.57. After 0.7 seconds the texture is hidden.
			float fadeTime = playerHitDuration * 0.5f;
			if(elapsed > playerHitDuration)
			{
				playerHit = false;
				playerHitTexture.gameObject.active = false;
			}
			else
			{
				float alpha;
				if(elapsed < fadeTime)
					alpha = elapsed / fadeTime;
				else
					alpha = 1f - (( elapsed - fadeTime) / fadeTime);
				playerHitTexture.color = new Color(0.5f, 0.5f, 0.5f, alpha);
			}
		}

		if(Input.touchCount > 0)
		{
			// Check all touches
			foreach(Touch touch in Input.touches)
			{
				// Begin
				if(touch.phase == TouchPhase.Began)
				{
					// Only touches that begin inside the level touch area are recorded. Each one
					// also resets the shared swipe start time.
					if(levelTouchDrawRect.Contains(touch.position))
					{
						// Add this touch
						levelTouches[touch.fingerId] = touch.position;

						// Set touch start time
						swipeStartTime = Time.time;
					}
				}
				// End
				else if(touch.phase == TouchPhase.Ended)
				{
					if(levelTouches.ContainsKey(touch.fingerId))
					{
						
						// Check for swipe
						if((Time.time - swipeStartTime <= swipeMaxTime)
						   && levelTouchDrawRect.Contains(touch.position))
						{
							Vector3 touchStart = levelTouches[touch.fingerId];
							Vector3 swipeDir = new Vector3((touch.position.x - touchStart.x)/Screen.width, (touch.position.y - touchStart.y)/Screen.height);
							
							// Thresholds are 15% of the screen in each axis, measured on the
							// start-to-end movement. For example, a 200-pixel move to the left on
							// a 1000-pixel-wide screen gives -0.2, which is a left swipe.
							bool swipeLeft = (swipeDir.x < -0.15f);
							bool swipeRight = (swipeDir.x > 0.15f);
							bool swipeUp = (swipeDir.y > 0.15f);
							bool swipeDown = (swipeDir.y < -0.15f);
							
							// Vertical movement wins: any up or down swipe gives a Back roll, even
							// if it also moved sideways. A left or right roll happens only when
							// there is no vertical swipe.
							if(!swipeUp && !swipeDown)
							{
								if(swipeLeft)
								{
									level.playerController.DoRoll(DogController.DogRollType.Left);
								}
								else if(swipeRight)
								{
									level.playerController.DoRoll(DogController.DogRollType.Right);
								}
							}
							else if(swipeUp || swipeDown)
							{
								level.playerController.DoRoll(DogController.DogRollType.Back);
							}
						}
						
						// Destroy the info for this touch
						levelTouches.Remove(touch.fingerId);
					}
				}
			}
		}
	}
}
