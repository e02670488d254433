/*
 * Draws a combined health and shield bar with immediate-mode GUI, once both textures are set and
 * DogFight.guiEnabled is true. The left half of the bar and of the bar texture shows health, and
 * the right half shows shield, each shrunk by its percentage of 100. GetDrawRect rebuilds the
 * screen rectangle every frame from a screen-relative rectangle and a reference size, so the bar
 * follows resolution changes.
 */
using UnityEngine;

public class GUI_Health : MonoBehaviour
{
    private bool isInit = false;
    public Texture backTexture;
    public Texture barTexture;

    public Rect rectangle = new Rect(0.0f, 0.0f, 0.5f, 0.5f);
    private Rect drawRect = new Rect();
    public Vector2 originalSize = new Vector2(200.0f, 50.0f);
    public TextAnchor anchor = TextAnchor.MiddleCenter;

    public float Health = 100.0f;
    public float Shield = 100.0f;

    /// <summary>
    /// With fitWidth, width is a fraction of the screen width and height follows the reference
    /// aspect: on 1000x500, width 0.5 and size 200x50 give 500x125. UpperLeft treats x,y as the
    /// corner, with y also scaled by the screen aspect; any other anchor centres the rectangle on
    /// x,y. Without fitWidth, height is a fraction of the screen height and the rectangle is
    /// centred.
    /// </summary>
    private Rect GetDrawRect(Rect srcRect, Vector2 orSize, bool fitWidth)
    {
        float x, y, w, h;
        float aspectOriginal = orSize.x / orSize.y;
        Vector2 sSize = new Vector2((float)Screen.width, (float)Screen.height);
        if (fitWidth)
        {
            w = sSize.x * srcRect.width;
            h = w / aspectOriginal;
            if (anchor == TextAnchor.UpperLeft)
            {
                float aspectInv = sSize.x / sSize.y;
                x = srcRect.x * sSize.x;
                y = srcRect.y * aspectInv * sSize.y;
            }
            else
            {
                x = srcRect.x * sSize.x - w * 0.5f;
                y = srcRect.y * sSize.y - h * 0.5f;
            }
        }
        else
        {
            h = Screen.height * srcRect.height;
            w = h * aspectOriginal;
            x = srcRect.x * Screen.width - w * 0.5f;
            y = srcRect.y * Screen.height - h * 0.5f;

        }


        return new Rect(x, y, w, h);
    }

    void OnGUI()
    {
        if (!isInit) return;
        if (!DogFight.guiEnabled) return;
        // Both values are percentages of a fixed 100, independent of any maximum, and are not
        // clamped.
        float hper = Health / 100.0f;
        float sper = Shield / 100.0f;
        GUI.DrawTexture(drawRect, backTexture);

        Rect rectHealth = drawRect;
        rectHealth.width *= 0.5f * hper;
        Rect uvHealth = new Rect(0.0f, 0.0f, 0.5f * hper, 1.0f);
        GUI.DrawTextureWithTexCoords(rectHealth, barTexture, uvHealth);

        Rect rectShield = drawRect;
        rectShield.width *= 0.5f * sper;
        // The shield segment starts where the drawn health segment ends, so with 50 health it
        // shifts left to close the gap.
        rectShield.x += rectHealth.width;
        Rect uvShield = new Rect(0.5f, 0.0f, 0.5f * sper, 1.0f);
        GUI.DrawTextureWithTexCoords(rectShield, barTexture, uvShield);
    }

    // Use this for initialization
    void Start()
    {
        isInit = true;
        if (backTexture == null || barTexture == null) isInit = false;
        drawRect = GetDrawRect(rectangle, originalSize, true);
    }

    // Update is called once per frame
    void Update()
    {
        drawRect = GetDrawRect(rectangle, originalSize, true);
    }
}
