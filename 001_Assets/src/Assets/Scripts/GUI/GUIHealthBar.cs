/*
 * Draws a health bar with immediate-mode GUI: a frame texture, with a fill texture over it cropped
 * horizontally to Health divided by MaxHealth. The pixel rectangle comes from
 * LevelGUI.GetDrawRect. It is recomputed only when Update sees Health differ from the last value
 * seen.
 */
using UnityEngine;

public class GUIHealthBar : MonoBehaviour
{
    public Texture2D HealthBarTexture;
    public Texture2D HealthBarFillTexture;
    private bool pVisible = true;
    public Rect HealthBarRect = new Rect(0.0f, 0.0f, 0.3f, 0.1f);
    private Rect HealthBarDrawRect = new Rect();
    private Rect HealthFillDrawRect = new Rect();
    public LevelGUI.GUIAlign ButtonAlign = LevelGUI.GUIAlign.MiddleCenter;
    public bool FitHeight;
    public float MaxHealth = 100.0f;
    public float Health = 50.0f;
    /// <summary>
    /// Starts at 0, so any non-zero Health triggers the first recompute; with Health 0 the fill
    /// stays empty.
    /// </summary>
    private float curHealth;
    private float healthNorm = 0.0f;

    private void UpdateDrawRects()
    {
        HealthBarDrawRect = LevelGUI.GetDrawRect(HealthBarRect, new Vector2(HealthBarTexture.width, HealthBarTexture.height), FitHeight, ButtonAlign);
        HealthFillDrawRect = HealthBarDrawRect;
        // Width and the texture's u range are both scaled by healthNorm, so at 50 of 100 half the
        // bar shows the left half of the fill image, not the whole image squashed. healthNorm is
        // not clamped, so Health above MaxHealth widens the fill past the frame.
        HealthFillDrawRect.width *= healthNorm;
    }

    public bool Visible
    {
        get
        {
            return pVisible;
        }
        set
        {
            pVisible = value;
        }
    }

    void OnGUI()
    {
        if (!pVisible) return;
        GUI.DrawTexture(HealthBarDrawRect, HealthBarTexture, ScaleMode.ScaleToFit, true);
        GUI.DrawTextureWithTexCoords(HealthFillDrawRect, HealthBarFillTexture, new Rect(0.0f, 0.0f, healthNorm, 1.0f), true);
    }

    void Start()
    {
        UpdateDrawRects();
    }

    // Update is called once per frame
    void Update()
    {
        if (Health != curHealth)
        {
            curHealth = Health;
            healthNorm = curHealth / MaxHealth;
            UpdateDrawRects();
        }
    }
}
