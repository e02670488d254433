/*
 * Scales a background GUITexture to cover the whole screen at the image's aspect ratio, cropping
 * the overflow equally on both sides. It recomputes this every frame once initialised, so
 * resolution or orientation changes are followed. It also publishes its game object as
 * _Menu._Background so the menu manager can find and destroy it.
 */
using UnityEngine;
using Pixel;

public class _Background : MonoBehaviour 
{
    public GUITexture BackgroundTexure;
    public int BackgroundWidth = 512;
    public int BackgroundHeight = 512;
    public GameObject BackgroundPlane;
    
    Rect drawRect;
    bool isInit;
    
    // Use this for initialization
    void Start ()
    {
        if (BackgroundTexure != null)
        {
            UpdateDrawRect();    
            isInit = true;
        }
        
        _Menu._Background = this.gameObject;
    }
    
    void UpdateDrawRect()
    {
        float ratio = (float)BackgroundWidth / (float)BackgroundHeight;
        float screenRatio = (float)Screen.width / (float)Screen.height;
        
        float x = 0;
        float y = 0;
        float width = 0;
        float height = 0;
                        
        // The image is wider than the screen, so it fills the height and is shifted left. Example:
        // a 512x512 image (ratio 1) on a 1024x768 screen (ratio 1.33) takes the else branch: width
        // 1024, height 1024, y = (768 - 1024) * 0.5 = -128.
        if (ratio > screenRatio)
        {
            width = Screen.height * ratio;
            height = Screen.height;
            x = (width - Screen.width) * -0.5f;
        }
        else
        {
            width = Screen.width;
            height = Screen.width / ratio;
            x = 0;
            y = (Screen.height - height) * 0.5f;
        }
        
        drawRect = new Rect(x, y, width, height);
        
        BackgroundTexure.pixelInset = drawRect;                
    }
        
    void OnGUI()
    {    
    }
    
    // Update is called once per frame
    void Update () 
    {   
        // isInit is set only when a texture was assigned in Start, so UpdateDrawRect never runs
        // without one.
        if (isInit) 
        {
            UpdateDrawRect();
            
            if (BackgroundPlane != null)
                BackgroundPlane.SetActive(BackgroundPlane.active);
        }
    }
}
