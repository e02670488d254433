/*
 * Animates a shield texture by moving planesObject in the XY plane while running is set. It
 * activates or deactivates planesObject and cameraObject together when running changes. With speed
 * above zero the offset follows a sum of sines and cosines of time; otherwise it comes from
 * scrollPos. In both cases the offset goes through Misc.PhaseValue with period 2 and is scaled by
 * 100.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShieldTextureRenderer : MonoBehaviour
{

	public GameObject planesObject;

	private bool isInit;

	public bool running;
	private bool prunning;

    internal List<PlayerShield> PlayerShields = new List<PlayerShield>();

	public GameObject cameraObject;

	public Vector2 scrollPos = new Vector2();
	public float speed = 1;

	  private float pi2 = Mathf.PI*2;
    private float pi12 = Mathf.PI/2.0f;
    private float pi14 = Mathf.PI/4.0f;

    internal int activeShields;

	void Start()
	{
		// Both objects are required. If either is missing, Update never does anything.
		isInit = true;
		if (planesObject == null)
		{
			isInit = false;
		}

	    if (cameraObject == null)
	    {
	        isInit = false;
	    }
	}

	void Update()
	{
		if (!isInit)
		{
			return;
		}
		

		// prunning starts false, so running set true in the Inspector activates both objects on
		// the first frame.
		if (prunning != running)
		{
			prunning = running;

			if (running)
			{
				planesObject.SetActive(true);
                cameraObject.SetActive(true);
			}
			else
			{
				planesObject.SetActive(false);
                cameraObject.SetActive(false);
				
			}
		}
		

		if (running)
		{

			if (speed > 0)
			{
				Vector2 pos = new Vector2();
				// At speed 1, f advances by 2π every 10 seconds.
				float f = Time.time * speed*0.1f;
				f *= pi2;

				float fx = f + pi14;
				float fy = f + pi12;

				float Ax = 1f;
				float Bx = 0.4f;
				float Cx = 0.3f;
				pos.x = Mathf.Cos(f * 2) * Ax + Mathf.Cos(fx * 3) * Bx + Mathf.Cos(fy * 2) * Cx;

				float Ay = 1f;
				float By = 0.4f;
				float Cy = 0.3f;
				pos.y = Mathf.Sin(f) * Ay + Mathf.Sin(fy * 4) * By + Mathf.Sin(fy * 1.3f) * Cy;

				pos.x += 1;
				pos.y += 1;
				Vector2 main = new Vector2(Misc.PhaseValue(pos.x, 2), Misc.PhaseValue(pos.y, 2));
				main.x -= 1;
				main.y -= 1;

				main *= 100;
				planesObject.transform.position = new Vector3(main.x, main.y, 0);
			}
			else // user control
			{
				Vector2 main = new Vector2(Misc.PhaseValue(scrollPos.x, 2), Misc.PhaseValue(scrollPos.y, 2));
				main.x -= 1;
				main.y -= 1;
				main *= 100;
				planesObject.transform.position = new Vector3(main.x, main.y, 0);
			}
			

		}
		
		
	}
}
