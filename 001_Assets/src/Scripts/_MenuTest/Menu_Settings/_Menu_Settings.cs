/*
 * Settings menu that edits a working copy of the saved settings. Start clones DogFight.Data into
 * the static tempSaveData unless hasTempSaveData shows a copy is already pending, so leaving for
 * the calibrate menu and coming back keeps unsaved edits. OnGUI draws the controls in pixel rects
 * computed from screen fractions. Done copies the values into DogFight.Data, applies the music
 * setting and saves. Back discards them.
 */
using UnityEngine;
using System.Collections.Generic;
using static _Menu;

public class _Menu_Settings : MonoBehaviour {
	
	public GUIStyle CalibrateButtStyle = new GUIStyle();
	public Rect calibrateButtRect = new Rect(.5f, .2f, .4f, 1.0f);
	private Rect calibrateButtDrawRect = new Rect();
	
	public Texture CalibrateButtTexture;
	
	public GUIStyle HorizontalSliderStyle = new GUIStyle();
	public GUIStyle HorizontalSliderHandleStyle = new GUIStyle();
	
	public Rect sensSliderRect = new Rect(.5f, .36f, .37f, 1.0f);
	public Vector2 sensSliderOrSize = new Vector2(10,2);
	private Rect sensSliderDrawRect = new Rect();
	
	private Rect sensSliderLabelDrawRect = new Rect();
	public Rect sensSliderLabelRect = new Rect(.5f, .36f, .37f, 1.0f);
	public Vector2 sensSliderLabeLabelOrSize = new Vector2(10,2);
	
	private float sensSliderValue = 1.5f;
	
	public Texture CheckTexture;
	public Texture CheckCheckedTexture;
	
	/// <summary>
	/// Static, so the pending copy and its flag outlive this component when menus are swapped; Back
	/// and Done clear the flag.
	/// </summary>
	public static bool hasTempSaveData = false;
	
	public GUIStyle LabelStyle = new GUIStyle();
	public GUIStyle CheckStyle = new GUIStyle();
	
	public Rect soundEffCheckRect = new Rect(.5f, .36f, .37f, 1.0f);
	private Rect soundEffCheckDrawRect = new Rect();
	private bool soundEffChecked = true;
	
	public Rect musicCheckRect = new Rect(.5f, .36f, .37f, 1.0f);
	private Rect musicCheckDrawRect = new Rect();
	
	private bool musicChecked = true;
	
	public Rect onScrContRect = new Rect(.5f, .50f, .37f, 1.0f);
	private Rect onScrContDrawRect = new Rect();
	
	private bool useOnScrContChecked = false;
	
	public static DogFight.SaveData tempSaveData = null;
	
	public Rect difficultyRect = new Rect(.5f, .36f, .37f, 1.0f);
	
	private Rect difficultyContDrawRect = new Rect();
	public Vector2 difficultyTextureSize = new Vector2(10,1);
	
	private List<Rect> difficultyDrawRects = new List<Rect>();
	private List<bool> difficultySelected = new List<bool>();
	
	private int nDiff = AssemblyCSharp.Difficulty.DifficultyCount;
	
	public Rect difficultyLabelRect = new Rect(.5f, .36f, .37f, 1.0f);
	public GUIStyle DifficultyCheckStyle = new GUIStyle();
	public GUIStyle DifficultyLabelStyle = new GUIStyle();
	private Rect difficultyLabelDrawRect = new Rect();
	public Vector2 difficultyLabelOrSize = new Vector2(10,2);
	private int selectedDiff = 0;
	
	public void OnGraphicsClick()
	{
		MenuManager.ExitCurrentMenu();
		MenuManager.LoadMenu("Menu_GraphicsSettings");
	}
	
	/// <summary>
	/// Font sizes scale with screen width and are capped. A 640 px screen gives 16 for labels and
	/// 12 for difficulty toggles. A 1024 px screen gives 25 and 20, which are capped to 20 and 16.
	/// The label and check styles share the larger size.
	/// </summary>
	void UpdateFontSizes()
	{
		int fsLabel = Screen.width / 40;
		int fsCheck = Screen.width / 50;
			
		if(fsLabel > 20) fsLabel = 20;
		if(fsCheck > 16) fsCheck = 16;
		
		LabelStyle.fontSize = fsLabel;
		CheckStyle.fontSize = fsLabel;
		DifficultyCheckStyle.fontSize = fsCheck;
	}
	
	/// <summary>
	/// Width is a fraction of screen width, height follows the orSize aspect ratio (srcRect.height
	/// is not used), and the rect is centred on the fractional x and y. Example: an 800x600 screen
	/// with sensSliderRect and orSize (10, 2) gives a ratio of 5, width 296, height 59.2 and origin
	/// (252, 186.4).
	/// </summary>
	Rect GetDrawRect(Rect srcRect, Vector2 orSize)
	{
		float x, y, dW, dH;
		
		float orRatio = orSize.x / orSize.y;
		dW = Screen.width * srcRect.width;
		dH = dW / orRatio;
		
		x = srcRect.x * Screen.width - dW * .5f;
		y = srcRect.y * Screen.height - dH * .5f;
		
		Rect res = new Rect(x, y, dW, dH);
		
		return res;
	}
	
	/// <summary>
	/// The check rects reuse the calibrate button texture's aspect ratio. The difficulty lists are
	/// rebuilt only when their count differs from nDiff, which in practice is the first call. They
	/// pick DogFight.Current's difficulty, or index 0 when there is no current game.
	/// </summary>
	void UpdateDrawRects()
	{
		calibrateButtDrawRect = GetDrawRect(calibrateButtRect,
			new Vector2(CalibrateButtTexture.width, CalibrateButtTexture.height));
		
		sensSliderDrawRect = GetDrawRect(sensSliderRect, sensSliderOrSize);
		sensSliderLabelDrawRect = GetDrawRect(sensSliderLabelRect, sensSliderLabeLabelOrSize);
		
		soundEffCheckDrawRect = GetDrawRect(soundEffCheckRect,
			new Vector2(CalibrateButtTexture.width, CalibrateButtTexture.height));
		
		musicCheckDrawRect = GetDrawRect(musicCheckRect,
			new Vector2(CalibrateButtTexture.width, CalibrateButtTexture.height));
		
		onScrContDrawRect = GetDrawRect(onScrContRect,
			new Vector2(CalibrateButtTexture.width, CalibrateButtTexture.height));
		
		if(difficultyDrawRects.Count != nDiff)
		{	
			difficultyDrawRects.Clear();
			difficultySelected.Clear();
			
			for(int i = 0; i < nDiff; ++i)
			{
				difficultyDrawRects.Add (new Rect());
				difficultySelected.Add(false);
				if(DogFight.Current != null)
				{
					if(DogFight.Current.difficultyLevel == i)
					{
						difficultySelected[i] = true;
						selectedDiff = i;
					}
					else
					{
						difficultySelected[i] = false;
					}
				}
				else
				{
					if(i == 0)
					{
						difficultySelected[i] = true;
					}
					else
					{
						difficultySelected[i] = false;
					}
				}
			}
		}
		
		difficultyContDrawRect = GetDrawRect(difficultyRect, difficultyTextureSize);
		
		// Splits the difficulty container into nDiff equal cells inset 5 px on each side. For
		// example, a 300 px container with 3 levels gives 100 px cells, and cell 1 starts 105 px
		// in with width 90.
		float oneW = difficultyContDrawRect.width / (float)nDiff;
		
		Vector2 spacingX_Y = new Vector2(5, 0);
		
		for(int i = 0; i < nDiff; ++i)
		{
			Rect retRect = difficultyContDrawRect;
			retRect.width = oneW;
			retRect.x += oneW * i;
			retRect.x += spacingX_Y.x;
			retRect.y += spacingX_Y.y;
			retRect.width -= spacingX_Y.x * 2;
			retRect.height -= spacingX_Y.y * 2;
			
			difficultyDrawRects[i] = retRect;
		}
		
		difficultyLabelDrawRect = GetDrawRect(difficultyLabelRect, difficultyLabelOrSize);
	}
	
	public void OnBackClick()
	{
		hasTempSaveData = false;
		MenuManager.ExitCurrentMenu();
		MenuManager.LoadMenu("Menu_Main");
		// Replacing the copy with a fresh clone of DogFight.Data drops any edits; because
		// hasTempSaveData is now false, the next Start clones again anyway.
		tempSaveData = null;
		tempSaveData = DogFight.Data.Clone();
	}
	
	public void OnDoneClick()
	{
		hasTempSaveData = false;
		
		// This menu sets only four of these fields itself. The acceleration centre and range come
		// from whatever tempSaveData holds, and UpdateAccRange runs after they are copied.
		DogFight.Data.AccelerationSensitivity = tempSaveData.AccelerationSensitivity;
		DogFight.Data.SoundEnabled = tempSaveData.SoundEnabled;
		DogFight.Data.MusicEnabled = tempSaveData.MusicEnabled;
		DogFight.Data.AccelerationXCenter = tempSaveData.AccelerationXCenter;
		DogFight.Data.AccelerationYCenter = tempSaveData.AccelerationYCenter;
		DogFight.Data.AccelerationZCenter = tempSaveData.AccelerationZCenter;
		DogFight.Data.AccelerationMinX = tempSaveData.AccelerationMinX;
		DogFight.Data.AccelerationMinY = tempSaveData.AccelerationMinY;
		DogFight.Data.AccelerationMaxX = tempSaveData.AccelerationMaxX;
		DogFight.Data.AccelerationMaxY = tempSaveData.AccelerationMaxY;
		DogFight.Data.UseOnScreenControls = tempSaveData.UseOnScreenControls;
		
		DogFight.Data.DifficultyLevel = selectedDiff;
		DogFight.Data.UpdateAccRange();
		DogFight.Current.difficultyLevel = selectedDiff;
		
		// Music off stops the current track. Music on initializes the track if it is not enabled
		// yet; otherwise it restarts playback only if the track has stopped.
		if(DogFight.Data.MusicEnabled == false)
		{
			if(DogFight.CurrentMusic != null)
			{
				DogFight.CurrentMusic.Stop();
			}
		}
		else
		{
			if(DogFight.CurrentMusic != null)
			{
				if(!DogFight.CurrentMusic.IsEnabled)
				{
					DogFight.CurrentMusic.Initialize();
				}
				else
				{
					if(!DogFight.CurrentMusic.IsPlaying)
					{
						DogFight.CurrentMusic.Play();
					}
				}
			}
		}

		DogFight.Current.DoSaveData();
		
		MenuManager.ExitCurrentMenu();
		
		MenuManager.LoadMenu("Menu_Main");
	}
	
	void OnGUI()
	{
		
		if(DogFight.IsWindows)
		{
			UpdateDrawRects();
		}
		
		
		if(GUI.Button(calibrateButtDrawRect, CalibrateButtTexture, CalibrateButtStyle))
		{
			MenuManager.ExitCurrentMenu();
			MenuManager.LoadMenu("Menu_Calibrate");
		}
		
		sensSliderValue = GUI.HorizontalSlider(sensSliderDrawRect, sensSliderValue, 0.5f, 3f, HorizontalSliderStyle, HorizontalSliderHandleStyle);
		
		GUI.Label(sensSliderLabelDrawRect,
			"Sensitivity:", LabelStyle);
		
		soundEffChecked = GUI.Toggle(soundEffCheckDrawRect, soundEffChecked,
			"Sound", CheckStyle);
		musicChecked = GUI.Toggle(musicCheckDrawRect, musicChecked,
			"Music", CheckStyle);
		useOnScrContChecked = GUI.Toggle(onScrContDrawRect, useOnScrContChecked,
			"Touch Cont.", CheckStyle);
		
		// Control values are pushed into tempSaveData every frame, so Done and the calibrate round
		// trip see the latest values without a separate apply step.
		tempSaveData.AccelerationSensitivity = sensSliderValue;
		tempSaveData.SoundEnabled = soundEffChecked;
		tempSaveData.MusicEnabled = musicChecked;
		tempSaveData.UseOnScreenControls = useOnScrContChecked;
		
		int index = 0;
		foreach(Rect r in difficultyDrawRects)
		{
			string caption = AssemblyCSharp.Difficulty.GetDifficultyName((AssemblyCSharp.Difficulty.Levels)index);
			bool oldSel = difficultySelected[index];
			difficultySelected[index] = GUI.Toggle(r, difficultySelected[index], caption, DifficultyCheckStyle);
			// Acts as a radio group: only an off-to-on click changes selectedDiff, and the
			// previously selected toggle is then unchecked.
			if(difficultySelected[index] != oldSel && oldSel == false)
			{
				difficultySelected[selectedDiff] = false;
				selectedDiff = index;
			}
			index++;
		}
		
		GUI.Label(difficultyLabelDrawRect, "Difficulty:", LabelStyle);
		

	}

	/// <summary>
	/// Draw rects depend only on textures and screen size, so they are computed before tempSaveData
	/// is prepared; the controls are then seeded from the copy.
	/// </summary>
	void Start () {
		UpdateDrawRects();
		
		if(hasTempSaveData == false)
		{
			if(DogFight.Data != null)
				tempSaveData = DogFight.Data.Clone();
			else
				tempSaveData = (new DogFight.SaveData()).Clone();
			
			hasTempSaveData = true;
		}
		
		sensSliderValue = tempSaveData.AccelerationSensitivity;
		soundEffChecked = tempSaveData.SoundEnabled;
		musicChecked = tempSaveData.MusicEnabled;
		useOnScrContChecked = tempSaveData.UseOnScreenControls;
		
		UpdateFontSizes();
	}
	
	// Update is called once per frame
	void Update () {
		// On Windows, font sizes are recomputed every frame here, while draw rects are recomputed
		// in OnGUI.
		if(DogFight.IsWindows)
		{
			UpdateFontSizes();
		}
	}
}
