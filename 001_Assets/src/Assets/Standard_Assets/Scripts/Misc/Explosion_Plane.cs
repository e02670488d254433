/*
 * Plays a flip-book explosion. Init loads 23 frame textures from Resources and places the object
 * five units in front of the main camera. Play starts the clock, the particles and the sound.
 * Update turns the quad to face the camera, picks the frame from the elapsed time, and hides the
 * quad when a non-looping run ends. Init must run before Play, because Update indexes the loaded
 * textures.
 */
using System.Collections.Generic;
using UnityEngine;

public class Explosion_Plane : MonoBehaviour
{
	private float stTime;
	public float frameTime = 0.02f;

	public bool loop;
	public bool AutoStart = false;

	public ParticleSystem ParticleSys;

	public GUITexture tempTex;

	private int frameCount = 23;
	private List<Texture2D> textures = new List<Texture2D>();

	public void Init()
	{
		transform.position = Camera.mainCamera.transform.position + (Camera.mainCamera.transform.forward*5);
		
		for (int i = 0; i < frameCount; i++)
		{
			// Frame names are padded to four digits, so i = 0 loads
			// "Explosion_01/Explosion_01_0001".
			string path = "Explosion_01/Explosion_01_" + (i + 1).ToString("0000");
			textures.Add((Texture2D)Resources.Load(path, typeof(Texture2D)));
			tempTex.texture = textures[textures.Count - 1];
			
		}
		
		if (AutoStart)
		{
			renderer.enabled = true;
			running = true;
		}
		else
		{
			renderer.enabled = false;
		}
		
		if (DogFight.Data != null)
		{
			AudioSource asource = GetComponent<AudioSource>();
			asource.enabled = DogFight.Data.SoundEnabled;
		}
		if (ParticleSys != null) {
			ParticleSys.Stop();
		}

		tempTex.active = false;
		tempTex.enabled = false;
		
	}

    void Start()
    {
        renderer.enabled = false;
        if (ParticleSys != null) {
            ParticleSys.Stop();
        }
    }

    void Update()
    {
        Camera cam = Camera.mainCamera;
        if (cam != null) {
            // Looks along the camera's back vector with the camera's up vector, so the quad always
            // faces the viewer upright.
            transform.LookAt(transform.position + (cam.transform.rotation * Vector3.back), cam.transform.rotation * Vector3.up);
            int frame = 0;
            if (running) {
                // With frameTime 0.02, 0.1 s after Play gives frame 5, and all 23 frames take 0.46
                // s.
                frame = Mathf.FloorToInt((Time.time - stTime) / frameTime);
                if (frame < frameCount) {
                    // The texture is reassigned only when the frame index changes.
                    if (frame != currentFrame) {
                        currentFrame = frame;
                        renderer.material.mainTexture = textures[currentFrame];
                    }
                    renderer.enabled = true;
                } else {
                    if (loop) {
                        stTime = Time.time;
                    } else {
                        currentFrame = 0;
                        renderer.material.mainTexture = textures[currentFrame];
                        running = false;
                        renderer.enabled = false;
                    }
                }
            } else {
                renderer.enabled = false;
            }
        }
    }
	public void Play()
	{
		running = true;
		currentFrame = 0;
		stTime = Time.time;



        renderer.enabled = true;

		if (ParticleSys != null) {
			ParticleSys.Play();
		}

		if(DogFight.Data != null && DogFight.Data.SoundEnabled && audio != null)
			audio.PlayOneShot(audio.clip);
	}

	private bool running;

	private int currentFrame;
}
