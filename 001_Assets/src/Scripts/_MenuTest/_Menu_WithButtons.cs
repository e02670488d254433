/*
 * Shared button handling for menus. Start gives each button this menu's object, marks preselected
 * selectable buttons and registers the menu with MenuManager. Update hit-tests touches or mouse
 * clicks against the buttons' textures and goes back on Escape. On the first Update after Start it
 * calls MenuManager's menuLoadedHandler.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static _Menu;

public class _Menu_WithButtons: MonoBehaviour {
	
	public List<_Menu_Button> MenuButtons = new List<_Menu_Button>();
	
	public List<_Menu_Button> SelectableMenuButtons = new List<_Menu_Button>();
	
	internal _Menu_Button SelectedButton = null;
	
	bool isStarted = false;
	
	public void OnCancel()
	{
		MenuManager.RaiseCanceled();
	}
	
	public void OnConfirm()
	{
		MenuManager.RaiseConfirmed();
	}
	
	public void OnQuitConfirmed()
	{
		if(Level.CurrentLevel != null)
		{
			Level.CurrentLevel.Release();
		}
		MenuManager.Release();
		Application.Quit();
	}
	
	public void QuitGame()
	{
	}
	
	void Start()
	{
		foreach(_Menu_Button b in MenuButtons)
		{
			b.menuObject = gameObject;
		}
		
		foreach(_Menu_Button b in SelectableMenuButtons)
		{
			b.menuObject = gameObject;
			if(b.Selectable && b.Selected)
				b.IsSelected = true;
		}
		
		if(MenuManager != null)
		{
			MenuManager.SetCurrentMenu(gameObject);
		}
		
		isStarted = true;
	}
	
	void Update()
	{
		// Touch input is read on non-Windows platforms and on Windows in debug-Android mode. The
		// mouse branch below covers the remaining Windows case, so the two branches never both
		// run.
		if(!DogFight.IsWindows || (DogFight.IsWindows && DogFight.DebugAndroid))
		{
			if(Input.touchCount > 0)
			{
				foreach(Touch touch in Input.touches)
				{
					if(touch.phase == TouchPhase.Began)
					{
						// Each list stops at its first hit, so one press clicks at most one
						// selectable button and one regular button.
						foreach(_Menu_Button b in SelectableMenuButtons)
						{
							if(b.buttonTexture.HitTest(touch.position))
							{
								b.OnClick();
								break;
							}
						}
						
						foreach(_Menu_Button b in MenuButtons)
						{
							if(b.buttonTexture.HitTest(touch.position))
							{
								b.OnClick();
								break;
							}
						}
					}
				}
			}
		}
		
		if(DogFight.IsWindows && !DogFight.DebugAndroid)
		{
			
			if(Input.GetMouseButtonDown(0))
			{
				foreach(_Menu_Button b in SelectableMenuButtons)
				{
					if(b.buttonTexture.HitTest(Input.mousePosition))
					{
						b.OnClick();
						break;
					}
				}
				
				foreach(_Menu_Button b in MenuButtons)
				{	
					if(b.buttonTexture.HitTest(Input.mousePosition))
					{
						b.OnClick();
						break;
					}
				}
			}
		}
		
		
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			MenuManager.GoBack();
		}
		
		// Because the loaded callback is deferred to Update, it fires once, from the first Update
		// after Start registered the menu.
		if(isStarted)
		{
			isStarted = false;
			if(MenuManager != null)
			{
				if(MenuManager.menuLoadedHandler != null)
				{
					MenuManager.menuLoadedHandler(this, EventArgs.Empty);
				}
			}
		}
	}
}
