/*
 * A vertical slider whose value runs from 0 to 1 and moves a child handle texture between the y
 * offsets of its _Handle and _HandleFull children, as read at Start. Each frame it places the
 * handle first and then reads input. On Windows the mouse can drag the handle. Touches either grab
 * the handle or jump to a tapped point on the back, and then drag. Mouse and touch share one move
 * flag, and fingerId records the touch that owns the drag.
 */
using UnityEngine;

public class SliderVertical : MonoBehaviour
{
	private GameObject handle, handleFull;
	private GUITexture backTex;
	private float ySt, yMax, yDiff;
	private bool move = false;
	
	internal float value;
	
	private float touchValNorm;
	private Vector2 touchPos = new Vector2();
	private int fingerId = -1;

	public void SetValue(float val)
	{
		value = val;
		touchValNorm = val;
	}

	void Start ()
	{
		handle = transform.FindChild("_Handle").gameObject;
		handleFull = transform.FindChild("_HandleFull").gameObject;
		backTex = transform.FindChild("_Back").gameObject.guiTexture;
		
		// The handle's starting inset y is the position for value 0, and _HandleFull's y is the
		// position for value 1. yDiff, their difference in pixels, turns pixel movement into
		// value.
		ySt = handle.guiTexture.pixelInset.y;
		yMax = handleFull.guiTexture.pixelInset.y;
		yDiff = yMax - ySt;
	}
	
	void Update ()
	{
		float hy = ySt + (yDiff * value);
		Rect hRect = handle.guiTexture.pixelInset;
		hRect.y = hy;
		handle.guiTexture.pixelInset = hRect;
		
		// MOUSE SIMULATION
		if(DogFight.IsWindows)
		{
			bool mdown = Input.GetMouseButtonDown(0);
			bool mup = Input.GetMouseButtonUp(0);
			Vector2 mpos = Input.mousePosition;
		
			if(move)
			{
				if(mup)
					move = false;
				else
				{
					// The value follows the movement relative to the press, not the absolute
					// position. For example, with yDiff 200, dragging up 50 pixels from a value of
					// 0.3 gives 0.55, clamped to 0..1.
					float mval = touchValNorm + ((mpos.y - touchPos.y)/yDiff);
					if(mval < 0) mval = 0;
					else if(mval > 1) mval = 1;
					
					value = mval;
				}
			}
			else
			{
				if(mdown)
				{
					if(handle.guiTexture.HitTest(mpos))
					{
						touchPos = mpos;
						touchValNorm = value;
						move = true;
					}
				}
			}
		}
		
		if(Input.touchCount > 0)
		{
			// Look through touches
			foreach(Touch touch in Input.touches)
			{
				if(move)
				{
					if(touch.fingerId == fingerId && touch.phase == TouchPhase.Ended)
					{
						move = false;
						fingerId = -1;
						break;
					}
					else if(touch.fingerId == fingerId)
					{
						
						float val = touchValNorm + ((touch.position.y - touchPos.y)/yDiff);
						if(val < 0) val = 0;
						else if(val > 1) val = 1;
						
						value = val;
						break;
					}
				}
				else
				{
					if(touch.phase == TouchPhase.Began)
					{
						// Tap on back?
						if(backTex.HitTest(touch.position))
						{
							
							touchPos = touch.position;
							// Measures the tap from the back texture's y position, which is a
							// viewport fraction scaled here to pixels, and divides by yDiff. The
							// tapped value then becomes the base for any further drag.
							float val = (touch.position.y - backTex.transform.position.y * Screen.height)/yDiff;
							if(val < 0) val = 0;
							else if(val > 1) val = 1;
							
							value = val;
							
							touchValNorm = value;
							fingerId = touch.fingerId;
							move = true;
							break;
						}
						// Hit on thumb
						else if(handle.guiTexture.HitTest(touch.position))
						{
							// Record touch
							
							touchPos = touch.position;
							touchValNorm = value;
							fingerId = touch.fingerId;
							move = true;
							break;
						}
					}
				}
			}
		}
	}
}
