using System;
using UnityEngine;

using Vector2 = UnityEngine.Vector2;

/// <summary>
/// On-screen joystick that follows only the touch whose fingerId equals fingerNumber. It reports
/// curPos, with each axis in [-1, 1], through the Changed and Closed events.
/// </summary>
public class Joystick : MonoBehaviour
{
	// The joystick GUI Textures
	public GUITexture backTexture;
	public GUITexture handleTexture;

	// The touch finger identifier
	public int fingerNumber = 0;

	// Joystick center
	public Vector2 position = new Vector2(0.5f, 0.5f);

	// Handle pos
	public Vector2 handlePosition = new Vector2();

	// Overall joystick size
	public float size = 0.2f;
	public float handleSize = 0.05f;

	// Size of drop-out border, % of joystick size
	public float borderSize = 2.5f;

	// Calculated GUI Texture inset regions
	private bool started = false;
	private Rect backDrawRect = new Rect();
	private Rect handleDrawRect = new Rect();
	/// <summary>
	/// PointInside writes the pixel offset from the joystick center into tp. Update reads tp
	/// afterwards, so PointInside must run before hp and curPos are computed.
	/// </summary>
	private Vector2 tp = new Vector2();

	// Last position
	private Vector2 curPos = new Vector2(0, 0);

	public event JoystickStateEventHandler Changed;
	public event JoystickStateEventHandler Closed;

	public bool JoystickEnabled = true;


	// Rectangle area to trigger the joystick
	public Rect triggerRectangle = new Rect(0.5f, 0.5f, 1.0f, 1.0f);

	// Triggerable area pixel coords
	private Rect triggerDrawRect = new Rect();

	/*
		Controlling behaviour of the joystick dead zones.
		axis 0.1f define 10% dead zone.
	*/
	public Vector2 deadZone = new Vector2(0.1f, 0.1f);

	/*
		This behaviour makes joystick be just square as UnityGUI. It allows you to use full movement range 
		of the control at the cost of precision of position diagonal movement. It is NOT recommended to combine this 
		with deadZones at all as joystick make no sense then.
	*/
	public bool SquareCoordinates = true;

	private void UpdateDrawRects()
	{
		backDrawRect = LevelGUI.GetDrawRect(new Rect(position.x - 0.5f, position.y - 0.5f, size, size), new Vector2(128, 128), true, LevelGUI.GUIAlign.MiddleCenter);
		backTexture.pixelInset = backDrawRect;

		handleDrawRect = LevelGUI.GetDrawRect(new Rect(position.x - 0.5f, position.y - 0.5f, handleSize, handleSize), new Vector2(32, 32), true, LevelGUI.GUIAlign.MiddleCenter);
		// The handle is offset in pixels by handlePosition times the back rect size. Both axes use
		// the back width and height, so handlePosition is in back-size units.
		handleDrawRect.x += handlePosition.x * backDrawRect.width;
		handleDrawRect.y += handlePosition.y * backDrawRect.height;
		handleTexture.pixelInset = handleDrawRect;

		// Update trigger area
		triggerDrawRect = LevelGUI.GetDrawRect(triggerRectangle, new Vector2(Screen.width, Screen.height), true, true, LevelGUI.GUIAlign.MiddleCenter);
	}

	// Is the point inside the joystick?
	private bool PointInside(Vector2 p)
	{
		// Get dist to joystick center in pixels
		float dist = (backDrawRect.width - handleDrawRect.width) * 0.5f;

		// Get pixel coordinates of joystick center
		tp = new Vector2(position.x * Screen.width, position.y * Screen.height);

		// Get pixel difference from joystick to given point
		tp.x = -(tp.x - p.x);
		tp.y = -(tp.y - p.y);

		// Check length is smaller than radius
		if(tp.magnitude <= dist)
			return true;
		return false;

	}

	void Start()
	{
		// Initialize GUI Textures?
		backTexture.gameObject.active = false;
		handleTexture.gameObject.active = false;

		UpdateDrawRects();
	}

	void Update()
	{
		// Hide joysticks
		if(!JoystickEnabled)
			if(backTexture.gameObject.active)
			{
				backTexture.gameObject.active = false;
				handleTexture.gameObject.active = false;
			}

		if(DogFight.IsWindows)
		{
			UpdateDrawRects();
		}

		// Without enough active touches, this finger cannot be present, so the loop is skipped.
		if(Input.touchCount > fingerNumber)
		{
			// Check all touches
			foreach(Touch touch in Input.touches)
			{
				if(touch.fingerId == fingerNumber) // Found our one
				{
					// Start touch?
					if(touch.phase == TouchPhase.Began)
					{
						// Are we within the joystick trigger area?
						if(triggerDrawRect.Contains(touch.position))
						{
							Vector2 touchPos = new Vector2(touch.position.x / Screen.width, touch.position.y / Screen.height);

							// The joystick recenters on the touch point. The first Began frame
							// therefore starts from a zero offset.
							position = touchPos;

                            backTexture.gameObject.active = true;
                            handleTexture.gameObject.active = true;
							started = true;
						}
						else
						{
							started = false;
						}
							
					}

					// Move joystick
					if(started)
					{
						if(touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved)
						{
							// Are we within the joystick?
							bool inside = false;
							// Besides the test, this call refreshes tp, which is used below.
							inside = PointInside(touch.position);

							// Get dist to joystick in pixels
							float bWidth = backDrawRect.width;

							// Get radius of control that must fit all events
							float radius = size + handleSize * borderSize;

							// Calculate handle position in joystick coords
							Vector2 hp = new Vector2(tp.x / bWidth, tp.y / bWidth);
							
							// Limit maximum radius
							if (hp.magnitude > radius) {
								// Scales hp back onto the circle and keeps its direction. A
								// magnitude of 0.65 with radius 0.325 is halved.
								hp *= radius / hp.magnitude;
							}

							// Cartesian coords of joystick tracker &  in [-1;1] range when moving joystick to the touch point
							// Think about joystick as a UnityGUI control which seems different when move is just switch it updates instantly.
							if (SquareCoordinates) {
								// This uses the unclamped tp, so values past 1 are possible here.
								// The clamp further down limits them.
								curPos = new Vector2(tp.x / bWidth, tp.y / bWidth);				// get coords relative to joystick center
								float invRadius = 1f / radius;									// get inverse radius value (multiplication faster than dividing)
								curPos.x *= invRadius;
								curPos.y *= invRadius;
							}
							else {	// polar coords
								float availableSpace = 1 - (size + handleSize * 2);				// get the rest of space in joystick (reduces when joystick size)
								float angle = Mathf.Atan2(tp.y, tp.x);							// get poly angle in radians
								// Evaluated left to right as (1 / availableSpace) * 2. With the
								// defaults, availableSpace = 1 - (0.2 + 0.1) = 0.7, giving about
								// 2.857.
								float invRadius = 1f / availableSpace * 2;
								float posX = Mathf.Cos(angle) * invRadius;				// calculate X and Y coords in [-1;1] range
								float posY = Mathf.Sin(angle) * invRadius;
								curPos = new Vector2(posX, posY);
								curPos *= hp.magnitude;
							}

							// Apply dead zones
							if (Mathf.Abs(curPos.x) < deadZone.x)
								curPos.x = 0;
							else {
								// Rescales past the dead zone so the live range still ends at 1.
								// With deadZone 0.1: 0.5 * 1.1 - 0.1 = 0.45, and 1.0 * 1.1 - 0.1 =
								// 1.0.
								curPos.x *= 1 + deadZone.x;
								if (curPos.x < 0)
									curPos.x += deadZone.x;
								else
									curPos.x -= deadZone.x;
							}
							if (Mathf.Abs(curPos.y) < deadZone.y)
								curPos.y = 0;
							else {
								curPos.y *= 1 + deadZone.y;
								if (curPos.y < 0)
									curPos.y += deadZone.y;
								else
									curPos.y -= deadZone.y;
							}

							// Recalc max rad
							if (curPos.x > 1)
								curPos.x = 1;
							if (curPos.x < -1)
								curPos.x = -1;
							if (curPos.y > 1)
								curPos.y = 1;
							if (curPos.y < -1)
								curPos.y = -1;

							// Set handle pos
							handlePosition = hp;

							UpdateDrawRects();

							RaiseStateChanged();

							// Once our finger has been handled, the remaining touches are ignored
							// for this frame.
							break; // Don't process other touches
						}
						else if(touch.phase == TouchPhase.Ended)
						{
							// End touch
							backTexture.gameObject.active = false;
							handleTexture.gameObject.active = false;

							RaiseClosed();
						}
					}
				}
				
			}
		}
	}

	private void RaiseStateChanged()
	{
		// A disabled joystick still tracks touches and moves its handle, but raises no events.
		if (!JoystickEnabled) return;

		if (Changed != null)
		{
			Changed(this, new JoystickStateEventArgs(curPos));
		}
	}

	private void RaiseClosed()
	{
		if (!JoystickEnabled) return;

		if (Closed != null)
		{
			Closed(this, new JoystickStateEventArgs(curPos));
		}
	}

}

/// <summary>
/// Vector2 is a struct, so position holds a copy of curPos taken when the event is raised.
/// </summary>
public class JoystickStateEventArgs
{
	public Vector2 position;

	public JoystickStateEventArgs(Vector2 pos)
	{
		position = pos;
	}
}
