/*
 * Runs an accelerometer calibration screen. Each frame it remaps the device acceleration, tilts a
 * model to match, and keeps a min/max range around the reading, which four marker objects show.
 * While "Auto" is ticked the range half-width comes from the slider. Otherwise the range grows
 * outward from the reading captured at the last reset. OnDoneClick turns the range into offsets
 * from the current centre, rounds everything to one decimal, writes it into
 * _Menu_Settings.tempSaveData and goes back.
 */
using System;
using UnityEngine;

public class _Menu_Calibrate : MonoBehaviour
{
    public GameObject calibrateObj;

    public GameObject xMinObj;
    public GameObject xMaxObj;
    public GameObject yMinObj;
    public GameObject yMaxObj;
    
    /// <summary>
    /// curAcc is the value that drives the model and the ranges; wantedAcc holds the remapped raw
    /// reading of the current frame.
    /// </summary>
    Vector3 curAcc = new Vector3();
    Vector3 wantedAcc = new Vector3();
    
    Vector3 curRangeMin = new Vector3(0-0.1f, 0-0.1f, 0);
    Vector3 curRangeMax = new Vector3(0.1f, 0.1f, 0);

    public GUIStyle CheckStyle = new GUIStyle();
    public Rect autoRangesCheckRect = new Rect(0.5f, 0.36f, 0.37f, 1);
    Rect autoRangesCheckDrawRect = new Rect();

    private bool autoRangesChecked = true;
    
    /// <summary>
    /// autoRanges keeps last frame's toggle state, so Update can detect when the user changes the
    /// "Auto" toggle.
    /// </summary>
    bool autoRanges = true;
    bool freeRanges;
    Vector3 resetAcc = new Vector3();

    public GUIStyle HorizontalSliderStyle = new GUIStyle();
    public GUIStyle HorizontalSliderHandleStyle = new GUIStyle();

    public float RangeLabelYAdjust;
    
    public Rect rangeSliderRect = new Rect(0.5f, 0.36f, 0.37f, 1);
    Rect rangeSliderDrawRect = new Rect();

    float rangeSliderValue = 0.3f;
    
    /// <summary>
    /// The width is a fraction of the screen width and the height follows the orSize aspect; the
    /// rect is centred on the srcRect.x/y screen fractions. Example: width 0.37 on a 1000 px screen
    /// gives 370 px, and a 256x64 aspect (4) gives 92.5 px height.
    /// </summary>
    Rect GetDrawRect(Rect srcRect, Vector2 orSize)
    {              
        float x, y, width, height;
        float ratio = orSize.x / orSize.y;
        
        width = Screen.width * srcRect.width;
        height = width / ratio;

        x = srcRect.x * Screen.width - width * 0.5f;
        y = srcRect.y * Screen.height - height * 0.5f;
        
        Rect dr = new Rect(x, y, width, height);

        return dr;
    }

    void UpdateDrawRects()
    {
        autoRangesCheckDrawRect = GetDrawRect(autoRangesCheckRect, new Vector2(256, 64));
        rangeSliderDrawRect = GetDrawRect(rangeSliderRect, new Vector2(128, 64));
    }

    void OnGUI()
    {
        autoRangesChecked = GUI.Toggle(autoRangesCheckDrawRect, autoRangesChecked, "Auto", CheckStyle);
        
        if (autoRangesChecked)
        {
            rangeSliderValue = GUI.HorizontalSlider(rangeSliderDrawRect, rangeSliderValue, 0.1f, 1f, HorizontalSliderStyle, HorizontalSliderHandleStyle);
        }
    }
    
    public void OnDoneClick()
    {
        // The stored limits become offsets from the centre. For example, centre x 0.2 and min x
        // 0.1 store -0.1.
        curRangeMin = (curRangeMin - curAcc);
        curRangeMax = (curRangeMax - curAcc);

        // Rounding to one decimal turns 0.26 into 0.3, and the same rounding is applied to the
        // centre and both limits.
        Vector3 tempAccCenter = new Vector3((float)Math.Round(curAcc.x, 1), (float)Math.Round(curAcc.y, 1), (float)Math.Round(curAcc.z, 1));
        Vector3 tempAccMin = new Vector3((float)Math.Round(curRangeMin.x, 1), (float)Math.Round(curRangeMin.y, 1),  (float)Math.Round(curRangeMin.z, 1));
        Vector3 tempAccMax = new Vector3((float)Math.Round(curRangeMax.x, 1), (float)Math.Round(curRangeMax.y, 1), (float)Math.Round(curRangeMax.z, 1));
        
        _Menu_Settings.tempSaveData.AccelerationXCenter = tempAccCenter.x;
        _Menu_Settings.tempSaveData.AccelerationYCenter = tempAccCenter.y;
        _Menu_Settings.tempSaveData.AccelerationZCenter = tempAccCenter.z;
        
        _Menu_Settings.tempSaveData.AccelerationMinX = tempAccMin.x;
        _Menu_Settings.tempSaveData.AccelerationMinY = tempAccMin.y;
        
        _Menu_Settings.tempSaveData.AccelerationMaxX = tempAccMax.x;
        _Menu_Settings.tempSaveData.AccelerationMaxY = tempAccMax.y;
        
        _Menu.MenuManager.GoBack();
    }
    
    // Use this for initialization
    void Start()
    {        
        UpdateDrawRects();
        
        // At Start curAcc is still zero, so the initial range is ±0.05 around the origin.
        OnResetRangesClick();
    }
    
    public void OnResetRangesClick()
    {           
        resetAcc = curAcc;
        
        float default_range = 0.05f;
        
        curRangeMin = new Vector3(0-default_range, 0-default_range, 0);
        curRangeMin += curAcc;
        
        curRangeMax = new Vector3(default_range, default_range, 0);
        curRangeMax += curAcc;
    }

    // Update is called once per frame
    void Update()
    {
        UpdateDrawRects();
        
        if (autoRanges != autoRangesChecked)
        {
            autoRanges = autoRangesChecked;
            
            // Unticking "Auto" resets the range around the current reading, so manual growth
            // starts from ±0.05.
            if (!autoRanges)
            {
                OnResetRangesClick();
            }
        }
        
        wantedAcc = Input.acceleration;

        // acceleration is borked.
        
        float f = -wantedAcc.x;
        // The axes are swapped with one sign flip: a reading of (0.5, 0.2) becomes (0.2, -0.5).
        wantedAcc.x = wantedAcc.y;
        wantedAcc.y = f;

        // curAcc follows wantedAcc through Misc.TensionValue, scaled by the frame time, instead of
        // taking the raw value directly.
        curAcc = Misc.TensionValue(curAcc, wantedAcc, -2, 2, 2, Time.deltaTime);
    
        // Each unit of acceleration tilts the model by -90 degrees, so a reading of 1 gives -90.
        Quaternion rot = Quaternion.Euler(curAcc.x * -90f, 0, curAcc.y * -90f);
        
        calibrateObj.transform.rotation = rot;
        
        if (autoRanges)
        {
            float rs = rangeSliderValue;
            
            curRangeMin = new Vector3(0-rs, 0-rs, 0);
            curRangeMin += curAcc;
            
            curRangeMax = new Vector3(rs, rs, 0);
            curRangeMax += curAcc;
        }
        else if (freeRanges)
        {
        
            if (curAcc.x > curRangeMax.x) curRangeMax.x = curAcc.x;
            if (curAcc.y > curRangeMax.y) curRangeMax.y = curAcc.y;
            
            if (curAcc.x < curRangeMin.x) curRangeMin.x = curAcc.x;
            if (curAcc.y < curRangeMin.y) curRangeMin.y = curAcc.y;
        }
        else
        {
            // The range is kept symmetric about the reset reading and only grows. Example: reset x
            // 0.1 and current x 0.4 give an expansion of 0.3, so max 0.4 and min -0.2 when 0.4
            // exceeds the old max.
            float expandX = Mathf.Abs(resetAcc.x - curAcc.x);
            float expandY = Mathf.Abs(resetAcc.y - curAcc.y);
            
            if ((resetAcc.x + expandX) > curRangeMax.x)
            {
                curRangeMax.x = (resetAcc.x + expandX);
                curRangeMin.x = resetAcc.x - expandX;
            }
            
            if ((resetAcc.y + expandY) > curRangeMax.y)
            {
                curRangeMax.y = (resetAcc.y + expandY);
                curRangeMin.y = resetAcc.y - expandY;
            }
        }
        
        xMinObj.transform.localEulerAngles = new Vector3(curAcc.x * -90f, 0, curRangeMin.y * -90f);
        
        xMaxObj.transform.localEulerAngles = new Vector3(curAcc.x * -90f, 0, curRangeMax.y * -90f);
        
        yMinObj.transform.localEulerAngles = new Vector3(curRangeMax.x * -90f, 0, 0);
        
        yMaxObj.transform.localEulerAngles = new Vector3(curRangeMin.x * -90f, 0, 0);
    }
}
