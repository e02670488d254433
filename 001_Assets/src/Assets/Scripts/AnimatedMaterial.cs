/*
 * Plays a sprite-sheet animation by shifting the main texture offset across a SliceWidth by
 * SliceHeight grid, one frame whenever more than FrameTime seconds have passed. The renderer stays
 * hidden until the first frame is placed. A non-looping run hides it again and raises Done.
 */
using UnityEngine;

public class AnimatedMaterial : MonoBehaviour {
	public float FrameTime = 0.1f;
	public bool AutoPlay = true;
	public bool Loop = true;
	
	public int SliceWidth = 4;
	public int SliceHeight = 4;
	public int NumberOfFrames = 16; 
	
	private float lastFrameTime;
	private bool running;

	private int currentFrame;
	
	public Texture2D Texture;

	public event System.EventHandler Done;
	
	private float slWidth;
	private float slHeight;

	public void Play() {
		running = true;
		currentFrame = 0;
		lastFrameTime = Time.time;
	}
	
	public void Stop() {
		running = false;
		lastFrameTime = Time.time;
		this.renderer.enabled = false;
	}
	
	void Start() {
		// UV width of one cell: a 512-wide Texture cut 4 ways over a 512-wide main texture gives
		// 0.25.
		slWidth = (float)Texture.width / (float)SliceWidth / (float)this.renderer.material.mainTexture.width;
		slHeight = (float)Texture.height / (float)SliceHeight / (float)this.renderer.material.mainTexture.height;
		
		this.renderer.enabled = false;	
		
		if(AutoPlay) {
			Play();
		}
	}
	
	void Update() {
		if(running && ((Time.time - lastFrameTime) > FrameTime)) {
			lastFrameTime = Time.time;
			
			int slX = currentFrame % SliceWidth;
			// Rows count down from the top, so in a 4 by 4 grid frame 5 lands at column 1, row 2.
			int slY = (SliceHeight - Mathf.FloorToInt((float)currentFrame / (float)SliceWidth)) - 1;
			
			this.renderer.material.mainTextureOffset = new Vector2(slX * slWidth, slY * slHeight);
			
			if(! this.renderer.enabled) {
				this.renderer.enabled = true;
			}
			
			currentFrame++;
			
			if(currentFrame == NumberOfFrames) {
				currentFrame = 0;
				
				if(! Loop) {
					running = false;
					this.renderer.enabled = false;
					
					if (Done != null)
					{
						Done(this, System.EventArgs.Empty);
					}

				}
			}
		}
	}

}
