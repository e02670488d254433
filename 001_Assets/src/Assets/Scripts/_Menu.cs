/*
 * Coordinates menu scenes. LoadMenu additively loads a menu scene, plus the shared Menu_Background
 * scene when no background is registered, and switches the music to song 1. ExitCurrentMenu
 * destroys the active menu object and remembers its name. GoBack either reloads that remembered
 * menu or, with none remembered, tears the menu system down through Release and re-enables the
 * running level. State is shared through static fields: _Background registers itself,
 * SetCurrentMenu records the loaded menu's root, and only one step of history is kept.
 */
using UnityEngine;
using Pixel;
using System;

public class _Menu : MonoBehaviour
{
    /// <summary>
    /// Holds the callback passed to LoadMenu; every load overwrites it, and the one-argument
    /// overload sets it to null.
    /// </summary>
    internal EventHandler menuLoadedHandler;
    public event EventHandler Confirmed;
    public event EventHandler Canceled;
    
    public static GameObject _Background;
    public static _Menu MenuManager;
    public static GameObject CurrentMenu;
    
    public Camera MenuCamera;
    
    private string prevMenuName = string.Empty;
    private string curMenuName = string.Empty;
    
    private Camera prevCamera;

    internal void RaiseConfirmed()
    {
        if (Confirmed != null)
            Confirmed(this, EventArgs.Empty);
    }
    
    internal void RaiseCanceled()
    {
        if (Canceled != null)
            Canceled(this, EventArgs.Empty);
    }
    
    public void Release()
    {
        ExitCurrentMenu();
        
        if (_Background != null)
        {
            Destroy(_Background);
            _Background = null;
        }
        
        if (DogFight.CurrentMusic != null)
        {
            DogFight.CurrentMusic.Stop();
        }
        
        MenuCamera.gameObject.SetActiveRecursively(false);
        
        if (prevCamera != null)
        {
            prevCamera.gameObject.SetActiveRecursively(true);
            prevCamera.enabled = true;
        }
    }
    
    internal void SetCurrentMenu(GameObject curMenu)
    {
        CurrentMenu = curMenu;
    }
    
    public void LoadMenu(string name)
    {
        LoadMenu(name, null);
    }
    
    public void LoadMenu(string name, EventHandler menuLoaded)
    {
        menuLoadedHandler = menuLoaded;
        
        Application.LoadLevelAdditive(name);
        
        curMenuName = name;
        
        // A fresh background also clears the history, so Back from the first menu after it falls
        // into the Release path of GoBack.
        if (_Background == null)
        {
            Application.LoadLevelAdditive("Menu_Background");
            prevMenuName = string.Empty;
        }

        if (DogFight.CurrentMusic != null)
        {
            if (DogFight.CurrentMusic.CurrentSongIndex != 1)
                DogFight.CurrentMusic.ChangeSong(1, true);
        }
        
        if (Level.CurrentLevel == null)
        {
            MenuCamera.active = true;
        }
    }
    
    public void ExitCurrentMenu()
    {
        if (CurrentMenu != null)
        {            
            Destroy(CurrentMenu);      
            CurrentMenu = null;
            
            prevMenuName = curMenuName;
            curMenuName = string.Empty;
        }
    }
    
    public void GoBack()
    {        
        // No remembered menu means this is the root: Release restores the previous camera and
        // drops the background, and the paused level is switched back on.
        if (prevMenuName.Length == 0)
        {
            Release();
            ExitCurrentMenu();
            
            if (Level.CurrentLevel != null)
            {
                Level.CurrentLevel.Enabled = true;
            }
        }
        else 
        {        
            if (CurrentMenu != null)
            {
                // DestroyImmediate removes the old menu at once rather than at the end of the
                // frame. The history is cleared after LoadMenu, so a second Back from the reloaded
                // menu releases the menus.
                DestroyImmediate(CurrentMenu);      
                CurrentMenu = null;
                
                LoadMenu(prevMenuName);
                prevMenuName = string.Empty;
            }
        }
    }
    
    // Use this for initialization
    void Start ()
    {
        MenuManager = this;
    
        // The main menu loads only when no other menu has already registered itself as
        // CurrentMenu.
        if (CurrentMenu == null)
        {                        
            LoadMenu("Menu_Main");
        }
    }
    
    // Update is called once per frame
    void Update () 
    {   
    }
}
