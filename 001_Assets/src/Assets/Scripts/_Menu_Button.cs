/*
 * Drives one on-screen menu button drawn with a GUITexture. It sizes and places the texture from
 * screen-relative settings, swaps between normal, selected and disabled textures, and turns a
 * click or touch into an action carried out through the static _Menu.MenuManager. Selection is
 * exclusive within the owning _Menu_WithButtons: selecting one button makes it that menu's
 * SelectedButton and deselects its siblings. Start captures the normal texture and applies the
 * inspector's Selected and Enabled values. Update polls input only when menuObject is null.
 */
using System;
using System.Globalization;
using Pixel;
using UnityEngine;

public class _Menu_Button : MonoBehaviour 
{
    /// <summary>
    /// Says which corner of the button sits at ButtonPosition. BottomLeft needs no shift because
    /// pixelInset y counts up from the screen bottom.
    /// </summary>
    public enum MenuButtonAlign
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }
    
    /// <summary>
    /// With None, Update returns before any input polling, so the button never reacts to clicks.
    /// </summary>
    public enum MenuButtonAction
    {
        None,
        LoadMenu,
        Back,
        Exit,
        SendMessage,
        LoadScene,
        LoadLevel,
    }

    public GUITexture buttonTexture;
    /// <summary>
    /// Captured from buttonTexture in Start and restored whenever the button is enabled or
    /// deselected.
    /// </summary>
    Texture normalTexture;
    public Texture SelectedTexture;
    public Texture DisabledTexture;
    
    bool isInit;
    
    public MenuButtonAlign ButtonAlign;
    public MenuButtonAction ButtonAction;
    
    public GameObject ButtonMessageTarget;
    
    public float ButtonSize = 0.1f;
    public Vector2 ButtonPosition = new Vector2();
    public Vector2 ButtonPositionRelative = new Vector2();
    
    public int ButtonTextureWidth = 128;
    public int ButtonTextureHeight = 128;
    
    public string MenuButtonActionParameter = string.Empty;
    
    public bool SizeByWidth = true;
    
    internal GameObject menuObject;
    
    public bool Selectable;
    bool isSelected;
    /// <summary>
    /// Selected and Enabled are inspector start values, applied once in Start; at run time use
    /// IsSelected and IsEnabled.
    /// </summary>
    public bool Selected;
    bool isEnabled = true;
    public bool Enabled = true;
    
    public bool IsEnabled
    {
        get
        {
            return isEnabled;
        }

        set 
        {
            // Acts only on a change. Because isEnabled starts true, Start's IsEnabled = true does
            // nothing and leaves the captured normal texture in place.
            if (isEnabled != value)
            {
                isEnabled = value;
                
                if (isEnabled)
                {
                    if (Selectable)
                    {
                        if (isSelected)
                        {
                            buttonTexture.texture = SelectedTexture;
                        }
                        else
                        {
                            buttonTexture.texture = normalTexture;
                        }
                    }
                    else
                    {
                        buttonTexture.texture = normalTexture;
                    }
                }
                else
                {
                    if (buttonTexture != null)
                    {
                        buttonTexture.texture = DisabledTexture;
                    }
                }
            }
        }
    }
    
    public bool IsSelected
    {
        get
        {
            return isSelected;
        }
        
        set
        {
            isSelected = value;
            
            // Only a true value walks the siblings. Each sibling receives false, which skips this
            // branch, so the recursion stops after one level.
            if (isSelected)
            {
                if (menuObject != null)
                {
                    _Menu_WithButtons menu = menuObject.GetComponent<_Menu_WithButtons>();
                    
                    menu.SelectedButton = this;
                    
                    foreach (_Menu_Button b in menu.SelectableMenuButtons)
                    {
                        if (b != this)
                        {
                            b.IsSelected = false;
                        }
                    }
                }
            }
            
            // A disabled button keeps its disabled texture even when its selection changes.
            if (Selectable)
            {
                if (isEnabled) 
                {
                    if (isSelected)
                    {
                        buttonTexture.texture = SelectedTexture;
                    }
                    else
                    {
                        buttonTexture.texture = normalTexture;
                    }
                }
            }
        }
    }
    
    public void OnClick()
    {        
        // A disabled button ignores the click entirely, including selection.
        if (!isEnabled)
            return;
        
        if (Selectable)
        {
            // Selection is applied before the action runs, so a SendMessage target can read the
            // menu's SelectedButton.
            IsSelected = true;
        }

        switch (ButtonAction)
        {
            case MenuButtonAction.Exit:                
                _Menu.MenuManager.ExitCurrentMenu();
                break;   
            case MenuButtonAction.LoadMenu:            
                _Menu.MenuManager.ExitCurrentMenu();
                _Menu.MenuManager.LoadMenu(MenuButtonActionParameter);
                break;   
            case MenuButtonAction.Back:            
                _Menu.MenuManager.GoBack();
                break;   
            // The parameter has the form "Component.Method" and is split at its first dot. For
            // example, "_Menu_Calibrate.OnDoneClick" gives the component "_Menu_Calibrate" and the
            // method "OnDoneClick". A leading dot or a missing dot leaves processed false.
            case MenuButtonAction.SendMessage:
                {
                    bool processed = false;
                    
                    String cname = string.Empty;
                    String fname = string.Empty;
                    
                    int ind = MenuButtonActionParameter.IndexOf('.');
                    
                    if (ind > 0)
                    {
                        cname = MenuButtonActionParameter.Substring(0, ind);
                        fname = MenuButtonActionParameter.Substring(ind+1);
                        
                        if (cname.Length > 0 && fname.Length > 0)
                        {
                            Component componentCheck;
                            
                            // An explicit ButtonMessageTarget takes priority over the menu that
                            // owns the button.
                            if (ButtonMessageTarget != null)
                            {
                                componentCheck = ButtonMessageTarget.GetComponent(cname);
                            }
                            else
                            {
                                componentCheck = menuObject.GetComponent(cname);
                            }
                            
                            if (componentCheck != null)
                            {
                                componentCheck.SendMessage(fname);
                                processed = true;
                            }
                        }
                    }
                    
                    // If the component or method name is missing, or the component is not found,
                    // the button acts as Back.
                    if (!processed)
                        _Menu.MenuManager.GoBack();
                }
                break;
            case MenuButtonAction.LoadScene:
                _Menu.MenuManager.Release();
                // The parameter is ignored here; this action always loads the Level_00 scene.
                Application.LoadLevelAdditive("Level_00");
                break;
            case MenuButtonAction.LoadLevel:
            {
                    _Menu.MenuManager.Release();
                
                    int level = 0;
                    double parsedLevel;
                    
                    // The parameter must parse as an integer-style number. For example, "3" starts
                    // level 3 through DogFight.Current, or else loads the scene "Level_03". If
                    // parsing fails, the menus are still released and nothing is loaded.
                    if (double.TryParse(MenuButtonActionParameter, NumberStyles.Integer, CultureInfo.CurrentCulture.NumberFormat, out parsedLevel))
                    {
                        level = Convert.ToInt32(parsedLevel);
                    
                        if (DogFight.Current != null)
                        {
                            DogFight.Current.StartLevel(level);
                        }
                        else
                        {
                            Application.LoadLevelAdditive("Level_" + level.ToString("00"));
                        }
                    }
                }
                break;
        }
    }
    
    /// <summary>
    /// Width or height is ButtonSize times the screen width or height, and the other side follows
    /// the texture aspect. Example: a 800x480 screen, ButtonSize 0.1, SizeByWidth, 128x128 gives
    /// 80x80. ButtonPosition (1,1) with TopRight gives x 720, y 400. ButtonPositionRelative
    /// (-0.5,0) then shifts x by -40 to 680.
    /// </summary>
    void UpdateButtonSize()
    {
        float ratio = (float)ButtonTextureWidth / (float)ButtonTextureHeight;
        
        float width = 0;
        float height = 0;
                        
        if (SizeByWidth)
        {
            width = Screen.width * ButtonSize;
            height = width / ratio;
        }
        else
        {
            height = Screen.height * ButtonSize;
            width = height * ratio;
        }
        
        float x = Screen.width * ButtonPosition.x;
        float y = Screen.height * ButtonPosition.y;
        // The relative offset is measured in button widths and heights, not in screen fractions.
        float r = ButtonPositionRelative.x * width;
        float b = ButtonPositionRelative.y * height;
        
        switch (ButtonAlign)
        {
            case MenuButtonAlign.BottomRight:
                x -= width;
                break;
            case MenuButtonAlign.TopLeft:
                y -= height;
                break;
            case MenuButtonAlign.TopRight:
                x -= width;
                y -= height;
                break;
        }

        x += r;
        y += b;
        
        Rect drawRect = new Rect(x, y, width, height);
        
        buttonTexture.pixelInset = drawRect; 
    }
    
    // Use this for initialization
    void Start ()
    {
        if (buttonTexture == null)
        {
            // When nothing is assigned, the texture comes from a child named "_Button_Texture".
            buttonTexture = transform.FindChild("_Button_Texture").gameObject.guiTexture;
        }
        
        if (buttonTexture != null)
        {
            normalTexture = buttonTexture.texture;
            
            isInit = true;
            UpdateButtonSize();
        }
        
        if (Selected)
        {
            IsSelected = true;
        }
        
        IsEnabled = Enabled;
    }
    
    // Update is called once per frame
    void Update () 
    {   
        if (isInit)
        {
            // Only on Windows does the size follow the screen each frame; elsewhere it stays as
            // computed in Start.
            if (DogFight.IsWindows)
            {
                UpdateButtonSize();
            }
        }
        
        if (isInit && menuObject == null)
        {
            if (ButtonAction == MenuButtonAction.None)
                return;
            
            // Windows uses the left mouse button unless DebugAndroid is set; otherwise touches are
            // used, and only the first new touch that hits the button triggers a click.
            if (DogFight.IsWindows && !DogFight.DebugAndroid && Input.GetMouseButtonDown(0))
            {
                if (buttonTexture.HitTest(Input.mousePosition))
                {
                    OnClick();
                }
            }
            
            if (!DogFight.IsWindows || DogFight.DebugAndroid)
            {
                if (Input.touchCount > 0)
                {
                    foreach (Touch touch in Input.touches)
                    {
                        if (touch.phase == TouchPhase.Began)
                        {
                            if (buttonTexture.HitTest(touch.position))
                            {
                                OnClick();
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
