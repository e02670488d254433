/*
 * Positions a score text and its background GUITexture each frame from a screen-relative
 * rectangle. Update forces the text to scoreTextString, which uses rich-text colour tags, and
 * computes a pixel rectangle with GetDrawRect anchored LowerLeft. The text goes at the rectangle's
 * horizontal centre, and the background takes the rectangle's width at the reference aspect. The
 * text's x scale is multiplied by screen height over width, starting from the scale captured at
 * Start.
 */
using UnityEngine;

public class GUI_Score : MonoBehaviour
{
    public GUIText scoreText;
    public Texture backTexture;
    public GUITexture backGUITexture;
    public int myScore;
    public int enemyScore;
    public float scoreTextScale = 0.4f;

    public Rect rectangle = new Rect(0.5f, 0.5f, 0.5f, 0.5f);
    private Rect drawRect = new Rect();
    public Vector2 originalSize = new Vector2(512.0f, 64.0f);
    public TextAnchor anchor = TextAnchor.MiddleCenter;

    public GUIStyle style = new GUIStyle();
    public Vector2 textAdjust = new Vector2();
    public string scoreTextString = "<color=silver>Team: </color><b><color=lime>0</color></b><color=grey> | </color><color=silver>Enemies: </color><b><color=orange>0</color></b>";

    /// <summary>
    /// Works like the centred case, plus LowerLeft: x is scaled by height over width and y is
    /// lowered by the rectangle height. For example, on 1000x500 with rect x 0.5, y 0.5, width 0.5
    /// and size 512x64, w is 500, h 62.5, x 250 and y 187.5.
    /// </summary>
    private Rect GetDrawRect(Rect srcRect, Vector2 orSize, bool fitWidth, TextAnchor cAnchor)
    {
        float x, y, w, h;
        float aspectOriginal = orSize.x / orSize.y;
        Vector2 sSize = new Vector2((float)Screen.width, (float)Screen.height);
        if (fitWidth)
        {
            w = sSize.x * srcRect.width;
            h = w / aspectOriginal;
            if (cAnchor == TextAnchor.UpperLeft)
            {
                float aspectInv = sSize.x / sSize.y;
                x = srcRect.x * sSize.x;
                y = srcRect.y * aspectInv * sSize.y;
            }
            else if (cAnchor == TextAnchor.LowerLeft)
            {
                float aspectInv = sSize.y / sSize.x;
                x = srcRect.x * sSize.x * aspectInv;
                y = srcRect.y * sSize.y;
                y -= h;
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
    }

    // Use this for initialization
    void Start()
    {
        // Replaces the public scoreTextScale with the text's own scene scale, so any inspector
        // value is overwritten at start.
        scoreTextScale = scoreText.transform.localScale.x;
    }

    // Update is called once per frame
    void Update()
    {
        if (scoreText.text != scoreTextString)
        {
            scoreText.text = scoreTextString;
        }

        drawRect = GetDrawRect(rectangle, originalSize, true, TextAnchor.LowerLeft);

        //scoreText adjust
        float aspectInv = (float)Screen.height / (float)Screen.width;
    
        Vector3 scale = new Vector3(aspectInv, 1.0f, 1.0f);
        scale *= scoreTextScale;

        scoreText.transform.localScale = scale;
        Vector3 position = scoreText.transform.position;

        position.x = (drawRect.x + drawRect.width * 0.5f) / Screen.width;
        // The pixel y is turned into a 0 to 1 fraction and flipped with 1 minus, then offset by
        // textAdjust.y in the same units.
        position.y = 1.0f - drawRect.y / Screen.height + textAdjust.y;
       
        scoreText.transform.position = position;
        float gWidth = drawRect.width;
        float gHeight = gWidth * (originalSize.y / originalSize.x);
        // The background uses the rectangle's x, but its y comes straight from rectangle.y
        // measured from the bottom, as GUITexture insets are; its height keeps the reference
        // aspect.
        Rect newBackRect = new Rect(drawRect.x, Screen.height - Screen.height * rectangle.y, gWidth, gHeight);
        backGUITexture.pixelInset = newBackRect;
    }
}
