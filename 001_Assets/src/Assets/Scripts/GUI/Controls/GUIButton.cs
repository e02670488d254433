/*
 * Turns a texture into a button that raises Down, Up and Clicked from mouse or touch input. Start
 * creates a child GUITexture, and UpdateDrawRects places it in pixels using LevelGUI.GetDrawRect,
 * from the screen-relative ButtonRect and the texture size; on Windows this runs every frame.
 * fingerID remembers which pointer pressed the button, so only that pointer's release raises Up,
 * and Clicked follows only if the release lands inside the rectangle.
 */
using System;
using UnityEngine;

public class GUIButton : MonoBehaviour
{


    public event EventHandler Clicked;
    public event EventHandler Down;
    public event EventHandler Up;
    public Texture2D ButtonTexture;
    public Rect ButtonRect = new Rect(0.0f, 0.0f, 0.2f, 0.2f);
    public bool FitHeight;
    private Rect ButtonDrawRect = new Rect();
    public LevelGUI.GUIAlign ButtonAlign = LevelGUI.GUIAlign.MiddleCenter;
    /// <summary>
    /// -1 means no press is held; 1222 marks a mouse press, and any other value is a touch finger
    /// id.
    /// </summary>
    private int fingerID = -1;
    private bool pVisible = true;
    private GUITexture buttonGUITexture;

    public bool Visible
    {
        get
        {
            return pVisible;
        }
        set
        {
            pVisible = value;
            if (buttonGUITexture != null)
            {
                buttonGUITexture.gameObject.active = pVisible;
            }
        }
    }

    private void UpdateDrawRects()
    {
        ButtonDrawRect = LevelGUI.GetDrawRect(ButtonRect, new Vector2(ButtonTexture.width, ButtonTexture.height), FitHeight, ButtonAlign);
        buttonGUITexture.pixelInset = ButtonDrawRect;
    }

    private void RaiseClicked()
    {
        if (Clicked != null)
        {
            Clicked(this, EventArgs.Empty);
        }
    }
    private void RaiseDown()
    {
        if (Down != null)
        {
            Down(this, EventArgs.Empty);
        }
    }
    private void RaiseUp()
    {
        if (Up != null)
        {
            Up(this, EventArgs.Empty);
        }
    }

    void Start()
    {
        GameObject go = new GameObject();
        go.name = this.name + "_ButtonGUITexture";
        buttonGUITexture = go.AddComponent<GUITexture>();
        buttonGUITexture.texture = ButtonTexture;
        buttonGUITexture.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
        // Zero position and scale leave the GUITexture sized and placed only by the pixelInset
        // that UpdateDrawRects sets.
        buttonGUITexture.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
        buttonGUITexture.transform.parent = this.transform;

        UpdateDrawRects();
    }

    void Update()
    {
        // A hidden button ignores all input.
        if (!pVisible) return;
        if (DogFight.IsWindows) UpdateDrawRects();
        // The mouse is handled on Windows unless DebugAndroid is set; the non-short-circuit &
        // still evaluates both flags.
        if (DogFight.IsWindows & !DogFight.DebugAndroid)
        {
            Vector2 loc = Input.mousePosition;
            if (Input.GetMouseButtonDown(0))
            {
                if (ButtonDrawRect.Contains(loc))
                {
                    fingerID = 1222;
                    RaiseDown();
                }
            }
            else if (Input.GetMouseButtonUp(0) && fingerID == 1222)
            {
                fingerID = -1;
                RaiseUp();
                if (ButtonDrawRect.Contains(loc))
                {
                    RaiseClicked();
                }
            }
        }
        if (Input.touchCount > 0)
        {
            foreach (Touch t in Input.touches)
            {
                Vector2 loc = new Vector2(t.position.x, t.position.y);
                // Began or Moved inside the rectangle counts as a press, so a finger sliding onto
                // the button raises Down, and Down repeats on every frame the finger moves inside
                // it.
                if (t.phase == TouchPhase.Began || t.phase == TouchPhase.Moved)
                {
                    if (ButtonDrawRect.Contains(loc))
                    {
                        fingerID = t.fingerId;
                        RaiseDown();
                    }
                }
                else if (t.phase == TouchPhase.Ended)
                {
                    // Only the finger that pressed can release it; other fingers ending anywhere
                    // are ignored.
                    if (fingerID == t.fingerId)
                    {
                        fingerID = -1;
                        RaiseUp();
                        if (ButtonDrawRect.Contains(loc))
                        {
                            RaiseClicked();
                        }
                    }
                }
                    
            }
        }
    }
}
