/*
 * A vertical slider that creates its own back and handle GUITextures at Start. It maps Value,
 * between MinValue and MaxValue, onto the handle's pixel y within the back's drawn rectangle. Both
 * outside code and touch handling write Value, and each Update compares it with curValue, clamps
 * it or accepts it, moves the handle and raises ValueChanged. Touches can drag the handle, tap the
 * track to jump, double-tap to jump to an end, and, with AllowTouchOverControl, slide in from
 * elsewhere. SliderEnabled turns off touch input only.
 */
using System;

using UnityEngine;

using Rect = UnityEngine.Rect;
using Vector2 = UnityEngine.Vector2;

public class VerticalSlider : MonoBehaviour
{
	public float HandleYMinAdjust;
	public float HandleYMaxAdjust;

	public Texture2D SliderBackTexture;
	public Texture2D SliderHandleTexture;
	
	public Rect SliderRect = new Rect(0.1f, 0.2f, 0.2f, 0.8f);
	private Rect SliderDrawRect = new Rect();
	private Rect SliderTouchRect = new Rect();
	
	public Rect HandleRect = new Rect(0.0f, 0.0f, 0.1f, 0.1f);
	private Rect HandleDrawRect = new Rect();
	private Rect HandleValueDrawRect = new Rect();
	
	public LevelGUI.GUIAlign SliderAlign;
	
	public float MaxValue = 100f;
	public float Value = 0f;
	public float MinValue = 0f;
	
	float handleMinY;
	float handleYRange;
	float valueNorm;
	private float ValueFactor = 100f;
	float curValue = 0f;
	
	private GUITexture sliderBackGUITexture,
		sliderHandleGUITexture;
	
	bool handleDown = false;
	int fingerID = -1;
	
	public event EventHandler ValueChanged;
	
	private bool pVisible = true;
	public bool Visible
	{
		get { return pVisible; }
		set {
			pVisible = value;
			sliderBackGUITexture.gameObject.active = pVisible;
			sliderHandleGUITexture.gameObject.active = pVisible;
		}
	}

	public bool AllowTouchOverControl = true;
	internal bool SliderEnabled = true;

	void UpdateHandleRect()
	{
		// Once Update has accepted a value, ValueFactor is 1/(MaxValue-MinValue), so valueNorm is
		// the position as a 0..1 fraction. For example, with a range of 0..100 and curValue 25,
		// the handle sits a quarter of handleYRange above handleMinY.
		valueNorm = (curValue - MinValue) * ValueFactor;
		HandleValueDrawRect = HandleDrawRect;
		HandleValueDrawRect.y = handleMinY + (handleYRange * valueNorm);
		sliderHandleGUITexture.pixelInset = HandleValueDrawRect;
	}
	
	private void UpdateDrawRects()
	{
		SliderDrawRect = LevelGUI.GetDrawRect(
			SliderRect, new Vector2(SliderBackTexture.width, SliderBackTexture.height),
			true,
			SliderAlign);
		
		HandleRect.x = SliderRect.x;
		HandleDrawRect = LevelGUI.GetDrawRect(
			HandleRect, new Vector2(SliderHandleTexture.width, SliderHandleTexture.height),
			true,
			LevelGUI.GUIAlign.MiddleCenter);
		
		float handleMinYAdjust = HandleYMinAdjust * Screen.height;
		float handleMaxYAdjust = HandleYMaxAdjust * Screen.height;

		handleMinY = SliderDrawRect.y + handleMinYAdjust;
		// The adjust fields are fractions of screen height. The min adjust raises the lowest
		// handle position, and the max adjust raises the highest. Subtracting the handle's height
		// keeps the handle's top at the track's top plus the max adjust. The touch rectangle is
		// shifted and stretched by the same amounts.
		handleYRange = SliderDrawRect.height - HandleDrawRect.height + (handleMaxYAdjust - handleMinYAdjust);
		
		SliderTouchRect = SliderDrawRect;
		SliderTouchRect.y += handleMinYAdjust;
		SliderTouchRect.height += (handleMaxYAdjust - handleMinYAdjust);
		
		UpdateHandleRect();
		
		sliderBackGUITexture.pixelInset = SliderDrawRect;
	}
	
	private void RaiseValueChanged()
	{
		if(ValueChanged != null)
		{
			ValueChanged(this, EventArgs.Empty);	
		}
	}
	
	void Start()
	{
		GameObject o = new GameObject();
		o.name = name + "_BackGUITexture";
		sliderBackGUITexture = o.AddComponent<GUITexture>();
		sliderBackGUITexture.texture = SliderBackTexture;
		sliderBackGUITexture.transform.position = new Vector3(0,0,0);
		// The larger z draws the handle over the back.
		sliderBackGUITexture.transform.localScale = new Vector3(0,0,0);
		sliderBackGUITexture.transform.parent = transform;
		
		o = new GameObject();
		o.name = name + "_HandleGUITexture";
		sliderHandleGUITexture = o.AddComponent<GUITexture>();
		sliderHandleGUITexture.texture = SliderHandleTexture;
		sliderHandleGUITexture.transform.position = new Vector3(0,0,1);
		sliderHandleGUITexture.transform.localScale = new Vector3(0,0,0);
		sliderHandleGUITexture.transform.parent = transform;
		
		
		UpdateDrawRects();
	}

	void Update()
	{
		// While the slider is hidden, nothing updates, including values written from outside. They
		// take effect once it is visible again.
		if(!pVisible)
			return;
		
		// An out-of-range value is only clamped in this frame. Because curValue still differs, it
		// is accepted and reported on the next frame. Writing a value equal to curValue raises no
		// event.
		if(Value != curValue)
		{
			if(Value > MaxValue)
				Value = MaxValue;
			else if(Value < MinValue)
				Value = MinValue;
			else
			{
				curValue = Value;
				ValueFactor = 1f / (MaxValue - MinValue);
				UpdateHandleRect();
				RaiseValueChanged();
			}
		}
		
		// On Windows the rectangles are rebuilt every frame, so they follow the current Screen
		// size.
		if(DogFight.IsWindows)
		{
			UpdateDrawRects();
		}
		
		// Get a touch event in the slider area
		if(Input.touchCount > 0 && SliderEnabled)
		{
			// Look through touches
			foreach(Touch touch in Input.touches)
			{
				Vector2 touchPos = new Vector2(touch.position.x, touch.position.y);
				
				if(handleDown)
				{
					if(touch.phase == TouchPhase.Moved)
					{
						if(touch.fingerId == fingerID)
						{
							// The finger's y is mapped onto the handle's travel. For example, with
							// handleMinY 100, a range of 400 and a touch at 300, thumbNorm is 0.5,
							// which gives a Value of 50 on a 0..100 slider.
							float thumbNorm = (touchPos.y - handleMinY) / handleYRange;
							if(thumbNorm < 0)
								thumbNorm = 0;
							if(thumbNorm > 1)
								thumbNorm = 1;
								
							float thumbVal = MinValue + (MaxValue - MinValue) * thumbNorm;
							Value = thumbVal;	
						}
					}
					else if(touch.phase == TouchPhase.Ended)
					{
						if(touch.fingerId == fingerID)
						{
							handleDown = false;
							fingerID = -1;
						}
					}
				}
				else
				{
					if(touch.phase == TouchPhase.Began)
					{
						// Every new touch clears the claimed finger first, so a touch that lands
						// off the control ends any earlier finger's claim.
						fingerID = -1;
						
						if(HandleValueDrawRect.Contains(touchPos))
						{
							handleDown = true;
							fingerID = touch.fingerId;
						}
						else if(SliderTouchRect.Contains(touchPos))
						{
							// A double tap jumps to MaxValue if it lands above the handle's
							// current position, or to MinValue if below. A tap exactly at the
							// current position changes nothing.
							if(touch.tapCount > 1)
							{
								fingerID = touch.fingerId;
								float thumbNorm = (touchPos.y - handleMinY) / handleYRange;
								if(thumbNorm < 0)
									thumbNorm = 0;
								if(thumbNorm > 1)
									thumbNorm = 1;
								
								if(thumbNorm > valueNorm)
									Value = MaxValue;
								
								if(thumbNorm < valueNorm)
									Value = MinValue;
							}
							else
							{
								fingerID = touch.fingerId;
								float thumbNorm = (touchPos.y - handleMinY) / handleYRange;
								if(thumbNorm < 0)
									thumbNorm = 0;
								if(thumbNorm > 1)
									thumbNorm = 1;
								
								float thumbVal = MinValue + (MaxValue - MinValue) * thumbNorm;
								Value = thumbVal;
							}
						}
					}
					else if(touch.phase == TouchPhase.Moved)
					{
						// Without holding the handle, a moving touch still sets the value while it
						// is over the track, if it is the claimed finger or if
						// AllowTouchOverControl lets any finger do so.
						if((touch.fingerId == fingerID || AllowTouchOverControl) && SliderTouchRect.Contains(touchPos))
						{
							float thumbNorm = (touchPos.y - handleMinY) / handleYRange;
							if(thumbNorm < 0)
								thumbNorm = 0;
							if(thumbNorm > 1)
								thumbNorm = 1;
							
							float thumbVal = MinValue + (MaxValue - MinValue) * thumbNorm;
							Value = thumbVal;	
						}
					}
				}
			}
		}
	}
}
