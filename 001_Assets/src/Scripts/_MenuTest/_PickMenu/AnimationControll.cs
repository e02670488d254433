using UnityEngine;

public class AnimationControll : MonoBehaviour {

	Animation curAnim;
	
	public bool LoopAnimation = false;
	
	// Use this for initialization
	void Start () {
		curAnim = animation;
	}
	
	// Update is called once per frame
	void Update () {
		// When LoopAnimation is set, the animation restarts from the beginning once it stops.
		if(curAnim.isPlaying == false && LoopAnimation)
		{
			curAnim.Rewind();
			curAnim.Play();
		}
	}
}
