/*
 * Describes one graphics option row, which is a toggle, a numeric value or a selection. A caller
 * positions its rect through UpdateDrawRect. Its current value is boxed in val, which Start seeds
 * with false, 0f or index 0 according to Type, so readers must unbox it as bool, float or int to
 * match.
 */
using System.Collections.Generic;
using UnityEngine;
using Pixel;

public class _Menu_GraphicsSetting : MonoBehaviour 
{     
    public enum GSType
    {
        Toggle,
        Value,
        Select,
    }

    public GSType Type;

    public string Caption = "Toggle";

    public float Width = 0.6f;
    public float Height = 0.1f;
    public float Min;
    public float Max = 100;
    public float adjustY;
    
    internal Rect drawRect;
    internal object val;
    
    public List<string> selectValues = new List<string>();
    
    public void UpdateDrawRect(Vector3 pos)
    {
        drawRect = LevelGUI.GetDrawRect(new Rect(pos.x, pos.y + adjustY, Width, Height),
            new Vector2(Width, Height), true, LevelGUI.GUIAlign.TopCenter);
    }   

    // Use this for initialization
    void Start () 
    {        
        switch (Type)
        {
            case GSType.Toggle:
                val = false;
                break;
            case GSType.Value:
                val = 0f;
                break;
            case GSType.Select:
                val = 0;
                break;
        }
    }
}
