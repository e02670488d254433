/*
 * Plays clips from Songs on the AudioSource of the same object. Play has an effect only after
 * Initialize and while DogFight.Data.MusicEnabled is set, so DogFight.Data must be loaded first.
 * PlayNext turns the comma-separated PlaylistCSV into song indexes, taken in order or at random.
 */
using System;
using UnityEngine;

// The music player behind DogFight.CurrentMusic: plays Songs[index] on this object's AudioSource.
public class MusicPlayer : MonoBehaviour
{
	public AudioClip[] Songs = new AudioClip[0];
	public int CurrentSongIndex = -1;
	public string PlaylistCSV = string.Empty;
	public bool UsePlaylist;
	public bool PlaylistRandom;

	private int playlistPosition = -1;
	private bool isEnabled;

	public bool IsEnabled
	{
		get { return isEnabled; }
	}

	public bool IsPlaying
	{
		get { return audio.isPlaying; }
	}

	public void Initialize()
	{
		isEnabled = true;
		ChangeSong(Math.Max(CurrentSongIndex, 0), true);
	}

	public void ChangeSong(int index, bool play)
	{
		CurrentSongIndex = index;
		audio.clip = Songs[index];
		if(play)
		{
			Play();
		}
	}

	public void PlayNext()
	{
		string[] playlist = PlaylistCSV.Split(',');
		if(PlaylistRandom)
		{
			playlistPosition = UnityEngine.Random.Range(0, playlist.Length);
		}
		else
		{
			// Starting from -1, the playlist "2,0,1" plays songs 2, 0, 1, then wraps back to 2.
			playlistPosition = (playlistPosition + 1) % playlist.Length;
		}
		ChangeSong(Convert.ToInt32(playlist[playlistPosition]), true);
	}

	public void Play()
	{
		if(isEnabled && DogFight.Data.MusicEnabled)
		{
			audio.Play();
		}
	}

	public void Stop()
	{
		audio.Stop();
	}
}
