/*
 * A touch-driven horizontal slider built from three child GUITextures: a back, a handle and a
 * marker for the full position. value runs from 0 to 1 and maps linearly to the handle's pixel x,
 * between the handle's starting inset and the full marker's inset. A touch that begins on the
 * handle drags relative to where it started. A touch that begins on the back jumps the value to
 * that point and then drags. One finger id is tracked until it ends or is cancelled.
 */
using UnityEngine;

public class HorizontalSlider : MonoBehaviour
{
    private GameObject back;
    private GameObject handle;
    private GameObject handleFull;
    private float xSt;
    private float xMax;
    private float xDiff;
    private bool move = false;
    private Vector2 touchPos = new Vector2();
    private float touchValNorm;
    internal float value = 0.5f;
    private int fingerId = -1;
    public float StartValue = 0.5f;
    internal float currentValue = 0.5f;
	// Use this for initialization
	void Start () {
        back = transform.FindChild("_Back").gameObject;
        handle = transform.FindChild("_Handle").gameObject;
        handleFull = transform.FindChild("_HandleFull").gameObject;
        xSt = handle.guiTexture.pixelInset.x;
        xMax = handleFull.guiTexture.pixelInset.x;
        // xDiff is the pixel travel for the whole 0 to 1 range: with a start of 100 and a full
        // position of 300 it is 200, so value 0.25 puts the handle at 150.
        xDiff = xMax - xSt;
        value = StartValue;
	}
	// Update is called once per frame
	void Update () {
        // Because currentValue is copied from value first, the handle position is the same whether
        // or not a drag is active.
        currentValue = value;
        float handlePos = xSt + xDiff * currentValue;
        if (move)
        {
            handlePos = xSt + xDiff * value;
        }
        else
        {
            handlePos = xSt + xDiff * currentValue;
        }

        Rect handleRect = handle.guiTexture.pixelInset;
        handleRect.x = handlePos;
        handle.guiTexture.pixelInset = handleRect;
        // Each frame handles at most one relevant touch; every branch that acts ends the scan with
        // break.
        if (Input.touchCount > 0)
        {
            foreach (Touch t in Input.touches)
            {
                if (move)
                {
                    if (t.fingerId == fingerId && (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled))
                    {
                        move = false;
                        fingerId = -1;
                        break;
                    }
                    if (t.fingerId == fingerId)
                    {
                        // The drag is relative: a 50-pixel move with xDiff 200 adds 0.25 to the
                        // value captured at touch start, and the result is clamped to 0 to 1.
                        float dx = (t.position.x - touchPos.x) / xDiff;
                        float val = touchValNorm + dx;
                        if (val < 0.0f) val = 0.0f;
                        else if (val > 1.0f) val = 1.0f;
                        value = val;
                        break;
                    }
                }
                else
                {
                    if (t.phase == TouchPhase.Began)
                    {
                        if (handle.guiTexture.HitTest(t.position))
                        {
                            touchPos = t.position;
                            touchValNorm = value;
                            fingerId = t.fingerId;
                            move = true;
                            break;
                        }
                        else if (back.guiTexture.HitTest(t.position))
                        {
                            // The back's transform x is a screen fraction, so multiplying by
                            // Screen.width gives its pixel x; the touch's offset from there,
                            // divided by the travel, becomes the new value.
                            float push = (t.position.x - back.transform.position.x * Screen.width) / xDiff;
                            float val = push;
                            if (val < 0.0f) val = 0.0f;
                            else if (val > 1.0f) val = 1.0f;
                            value = val;

                            touchPos = t.position;
                            touchValNorm = value;
                            fingerId = t.fingerId;
                            move = true;
                            break;
                        }                        
                    }
                }
            }
        }
	}
}
