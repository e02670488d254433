/*
 * A horizontal slider whose handle springs back to a rest value when released. While dragged,
 * value follows the pointer and the handle is drawn at it. Separately, currentValue moves from its
 * last value toward value each frame through Misc.TensionValue, with TensionSensitivity and the
 * frame time, and the _Value marker is drawn at currentValue. Releasing sets value to
 * TensionValue, so currentValue heads back and the undragged handle follows it. On Windows the
 * mouse drives it, otherwise the first relevant touch.
 */
using UnityEngine;

public class HorizontalTensionSlider : MonoBehaviour
{
    private GameObject back;
    private GameObject handle;
    private GameObject handleFull;
    private GameObject valueObj;
    private float xSt;
    private float xMax;
    private float xDiff;
    private bool move = false;
    private Vector2 touchPos = new Vector2();
    private float touchValNorm;
    internal float value = 0.5f;
    private int fingerId = -1;
    private bool prevMove;
    public float StartValue = 0.5f;
    public float TensionValue = 0.5f;
    public float TensionSensitivity = 1.0f;
    internal float currentValue = 0.5f;

    /// <summary>
    /// Also overwrites TensionValue, so after Reset the rest point is StartValue.
    /// </summary>
    public void Reset()
    {
        value = StartValue;
        TensionValue = StartValue;
        currentValue = StartValue;
        move = false;
    }

	// Use this for initialization
	void Start () {
        back = transform.FindChild("_Back").gameObject;
        handle = transform.FindChild("_Handle").gameObject;
        handleFull = transform.FindChild("_HandleFull").gameObject;
        valueObj = transform.FindChild("_Value").gameObject;
        xSt = handle.guiTexture.pixelInset.x;
        xMax = handleFull.guiTexture.pixelInset.x;
        // xDiff is the pixel travel for the whole 0 to 1 range, from the handle's starting inset
        // to the full marker's inset.
        xDiff = xMax - xSt;
	}
	// Update is called once per frame
	void Update () {
        // currentValue lags behind value: each frame it is recomputed from its previous value and
        // the target, scaled by TensionSensitivity and Time.deltaTime.
        currentValue = Misc.TensionValue(currentValue, value, 0.0f, 1.9f, TensionSensitivity,Time.deltaTime);

        float hPos = xSt + xDiff * currentValue;
        Rect valueRect = valueObj.guiTexture.pixelInset;
        valueRect.x = hPos;
        valueObj.guiTexture.pixelInset = valueRect;
        float handlePos = hPos;
        // During a drag the handle shows the pointer's value while the marker shows the lagging
        // currentValue; once released, both show currentValue.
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
        if (prevMove && !move)
        {
        }
        prevMove = move;
        // testWindows is a local false, so only DogFight.IsWindows selects the mouse path.
        bool testWindows = false;
        if (DogFight.IsWindows || testWindows)
        {
            bool down = Input.GetMouseButtonDown(0);
            bool up = Input.GetMouseButtonUp(0);
            Vector2 loc = Input.mousePosition;
            if (move)
            {
                if (up)
                {
                    move = false;
                    // Releasing snaps the target back to TensionValue; the handle then eases back
                    // along with currentValue.
                    value = TensionValue;
                }
                else
                {
                    // The drag is relative to the press point: a 40-pixel move with xDiff 200 adds
                    // 0.2 to the value at press time, clamped to 0 to 1.
                    float dx = (loc.x - touchPos.x) / xDiff;
                    float val = touchValNorm + dx;
                    if (val < 0.0f) val = 0.0f;
                    else if (val > 1.0f) val = 1.0f;
                    value = val;

                }
            }
            else
            {
                if (down)
                {
                    if (handle.guiTexture.HitTest(loc))
                    {
                        touchPos = loc;
                        touchValNorm = value;
                        move = true;
                    }
                    else if (back.guiTexture.HitTest(loc))
                    {
                        // A press on the back jumps to that point: the pixel offset from the
                        // back's screen-fraction x, divided by the travel. A drag then starts from
                        // there; the mouse path keeps no finger id.
                        float push = (loc.x - back.transform.position.x * Screen.width) / xDiff;

                        float val = push;
                        if (val < 0.0f) val = 0.0f;
                        else if (val > 1.0f) val = 1.0f;
                        value = val;
                        move = true;
                        touchPos = loc;
                        touchValNorm = value;

                    }
                }
                else if (up)
                {
                    // A mouse-up with no drag in progress also resets the target to TensionValue.
                    value = TensionValue;
                }
            }
        }
        else if (Input.touchCount > 0)
        {
            foreach (Touch t in Input.touches)
            {
                if (move)
                {
                    // Ending or cancelling the tracked finger releases the slider the same way a
                    // mouse-up does.
                    if (t.fingerId == fingerId && (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled))
                    {
                        move = false;
                        fingerId = -1;
                        value = TensionValue;
                        break;
                    }
                    if (t.fingerId == fingerId)
                    {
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
