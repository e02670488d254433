/*
 * Graphics options menu driven by a list of setting components, each drawn as a toggle, a slider
 * or a row of choices. Start copies the matching DogFight.Data values into each setting's val,
 * matched by object name. OnGUI stacks the settings vertically and edits val. Done writes the
 * values back to DogFight.Data before going back, while Back leaves DogFight.Data untouched.
 */
using UnityEngine;
using static _Menu;
using System.Collections.Generic;

public class _Menu_GraphicsSettings: MonoBehaviour {
	
	public Rect settRect = new Rect(.5f, .5f, .7f, .7f); // centered rect
	private Rect settDrawRect = new Rect();
	
	public List<_Menu_GraphicsSetting> GraphicsSettings = new List<_Menu_GraphicsSetting>();
	
	public GUIStyle ToggleStyle = new GUIStyle();
	public GUIStyle ValueStyle = new GUIStyle();
	public GUIStyle ValueHandleStyle = new GUIStyle();
	public GUIStyle LabelStyle = new GUIStyle();
	public GUIStyle SelectStyle = new GUIStyle();
	
	public float SelectItemSpacing = 0;
	
	_Menu_GraphicsSetting FindSettingByName(string settingName)
	{
		foreach(_Menu_GraphicsSetting g in GraphicsSettings)
		{
			if(g.gameObject.name == settingName)
			{
				return g;
			}
		}
		return null;
	}
	
	void UpdateDrawRects()
	{
		settDrawRect = LevelGUI.GetDrawRect(settRect, new Vector2(Screen.width, Screen.height), true, LevelGUI.GUIAlign.MiddleCenter);
	}
	
	
	public void OnDoneClick()
	{
		foreach(_Menu_GraphicsSetting g in GraphicsSettings)
		{
			switch(g.name)
			{
			case "01_RenderingResolution":
				// Convert.ToInt32 rounds a fractional slider value to the nearest whole number.
				DogFight.Data.RenderingResolution = System.Convert.ToInt32(g.val);
				break;
			case "02_DrawDistance":
				DogFight.Data.QualityDrawDistance = System.Convert.ToInt32(g.val);
				break;
			case "03_EnableRefraction":
				DogFight.Data.EnableRefraction = System.Convert.ToBoolean(g.val);
				break;
			}
		}
		MenuManager.GoBack();
	}
	
	public void OnBackClick()
	{
		MenuManager.GoBack();
	}
	
	void OnGUI()
	{
		// Layout runs in screen fractions from the top edge of settRect, advancing by each
		// setting's Height plus .02. With the default rect the first item sits at .15, and an item
		// .1 tall moves the next one to .27.
		Vector3 nowDrawLoc = new Vector3(.5f, settRect.y - settRect.height * .5f);
		
		float itemSpacing = .02f;
		
		foreach(_Menu_GraphicsSetting g in GraphicsSettings)
		{
			g.UpdateDrawRect(nowDrawLoc);
			nowDrawLoc.y += g.Height + itemSpacing;
			
			switch(g.Type)
			{
			case _Menu_GraphicsSetting.GSType.Toggle:
				g.val = GUI.Toggle(g.drawRect, (bool)g.val, g.Caption, ToggleStyle);
				break;
				
			case _Menu_GraphicsSetting.GSType.Value:
				GUI.Label(g.drawRect, g.Caption + ":", LabelStyle);
				// The label uses the whole rect, and the slider sits in the band from 20% to 70%
				// of its height.
				g.drawRect.y += g.drawRect.height * .2f;
				g.drawRect.height = g.drawRect.height * .5f;
				
				if(g.val == null)
				{
					g.val = g.Min;
				}
				
				float valueSpan = g.Max - g.Min;
				
				// The slider works on 0 to 1 and is mapped back to the Min..Max range. With Min 10
				// and Max 50, a val of 30 shows at .5, and dragging to .75 gives 40.
				g.val = g.Min + GUI.HorizontalSlider(g.drawRect, (System.Convert.ToSingle(g.val) - g.Min)/valueSpan,0,1, ValueStyle,
					ValueHandleStyle) * valueSpan;
				break;
				
			case _Menu_GraphicsSetting.GSType.Select:
				GUI.Label(g.drawRect, g.Caption + ":", LabelStyle);
				g.drawRect.y += g.drawRect.height * .5f;
				g.drawRect.height = g.drawRect.height * .5f;
				
				float spacingW = (SelectItemSpacing * Screen.width);
				
				// Items split the row evenly with a gap of SelectItemSpacing screen widths, half
				// of that gap placed before the first item. A 400 px row with 4 values and an 8 px
				// gap gives 92 px items, with the third starting 204 px in.
				float thingW = (g.drawRect.width / (float)g.selectValues.Count) - spacingW;
				
				
				
				int selectedIndex = System.Convert.ToInt32(g.val);
				for(int selInd = 0; selInd < g.selectValues.Count; ++selInd)
				{
					Rect oneSelectRect = new Rect(spacingW * .5f + g.drawRect.x + (selInd * (thingW + spacingW)),
						g.drawRect.y, thingW,
						g.drawRect.height);
					
					bool nowVal = false;
					if(selectedIndex == selInd) nowVal = true;
					
					bool isOn = GUI.Toggle(oneSelectRect, nowVal, g.selectValues[selInd], SelectStyle);
					// Only an off-to-on click changes the index; the break skips drawing the
					// remaining toggles for this frame.
					if(isOn != nowVal && isOn == true)
					{
						selectedIndex = selInd;
						break;
					}
				}
				
				
				g.val = selectedIndex;
				break;
			}
			
			
		}
	}
	
	void UpdateFontSizes()
	{
		int fsLabel = Screen.width / 40;
		int fsSelect = Screen.width / 50;
		
		if(fsLabel > 20) fsLabel = 20;
		if(fsSelect > 16) fsSelect = 16;
		
		LabelStyle.fontSize = fsLabel;
		ToggleStyle.fontSize = fsLabel;
		ValueStyle.fontSize = fsLabel;
		SelectStyle.fontSize = fsSelect;
	}
	
	// Use this for initialization
	void Start () {
		UpdateDrawRects();
		
		// Without saved data, font sizes and initial values are left as they are.
		if(DogFight.Data == null) return;
		
		UpdateFontSizes();
		
		foreach(_Menu_GraphicsSetting g in GraphicsSettings)
		{
			switch(g.name)
			{
			case "01_RenderingResolution":
				g.val = DogFight.Data.RenderingResolution;
				break;
			case "02_DrawDistance":
				g.val = DogFight.Data.QualityDrawDistance;
				break;
			case "03_EnableRefraction":
				g.val = DogFight.Data.EnableRefraction;
				break;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(DogFight.IsWindows)
		{
			UpdateFontSizes();
			UpdateDrawRects();
		}
	}
}
