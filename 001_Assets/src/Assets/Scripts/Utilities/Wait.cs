/*
 * Polled one-shot timer: WaitSeconds sets a deadline from Time.time, and Done and OnDone check it
 * when read. OnDone reports completion only once per wait.
 */
using UnityEngine;

public class Wait
{
	private bool isWaiting;
	private bool done;
	private float startTime;
	private float endTime;
	
	public Wait()
	{
	}
	
	public void WaitSeconds(float time)
	{
		startTime = Time.time;
		endTime = startTime + time;
		
		isWaiting = true;
		done = false;
	}
	
	private void UpdateDone()
	{
		if (!isWaiting)
		{
			return;
		}
		
		if (Time.time > endTime)
		{
			isWaiting = false;
			done = true;
		}
	}
	
	public bool Done
	{
		get
		{
			UpdateDone();
			return done;
		}
	}
	
	public bool OnDone
	{
		get
		{
			UpdateDone();
			if (done)
			{
				done = false;
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
