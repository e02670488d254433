/*
 * Plays this object's AudioSource and fades it out linearly: FadeOut only records the start time,
 * length and starting volume, and Update lowers the volume each frame until the length has passed.
 */
using UnityEngine;

// Plays this object's AudioSource, once or looped, and fades it out.
public class AudioPlayer : MonoBehaviour
{
	private float fadeStartTime;
	private float fadeDuration;
	private float startVolume = 1;
	private bool isStopping;

	public bool IsPlaying
	{
		get { return audio.isPlaying; }
	}

	public bool IsStopping
	{
		get { return isStopping; }
	}

	public void Play(bool loop)
	{
		isStopping = false;
		audio.volume = startVolume;
		audio.loop = loop;
		audio.Play();
	}

	public void Play(Vector3 worldPosition)
	{
		transform.position = worldPosition;
		Play(false);
	}

	public void FadeOut(float seconds)
	{
		if(isStopping)
		{
			return;
		}
		isStopping = true;
		fadeStartTime = Time.time;
		fadeDuration = seconds;
		startVolume = audio.volume;
	}

	void Update()
	{
		if(!isStopping)
		{
			return;
		}
		// With FadeOut(2) at volume 0.8, one second in gives t 0.5 and volume 0.4; at t 1 the
		// source stops and 0.8 is restored for the next Play.
		float t = (Time.time - fadeStartTime) / fadeDuration;
		if(t >= 1)
		{
			audio.Stop();
			audio.volume = startVolume;
			isStopping = false;
		}
		else
		{
			audio.volume = startVolume * (1 - t);
		}
	}
}
