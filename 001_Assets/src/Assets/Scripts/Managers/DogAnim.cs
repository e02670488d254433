/*
 * Drives a dog's idle, gun-holding and hit animations and keeps its jetpack and helmet pinned to
 * skeleton bones every frame. Initialize must run before Update does anything; it resolves the
 * jetpack, helmet and helmet mesh, registers the clips, mirrors them on a PlayerShield's Animation
 * if one is linked, and starts Idle. WithGun and Hit crossfade both animations, Update returns to
 * idle after a hit, and AnimationFadeDone fires once a WithGun fade has elapsed.
 */
using UnityEngine;
using System;

public class DogAnim : MonoBehaviour {

    /// <summary>
    /// Gate for Update: cleared at the start of Initialize and by Release, and set once the child
    /// objects are found.
    /// </summary>
    private bool isInit = false;

    private GameObject jetpackObj = null;
    private GameObject helmetObj = null;
    private Jetpack _jetpack = null;

    public GameObject JetpackBoneLink;
    public GameObject HeadBoneLink;

    public Vector3 jetpackPositionAdjust = new Vector3();
    public Vector3 helmetPositionAdjust = new Vector3();
    public Vector3 helmetRotationAdjust = new Vector3();

    private GameObject helmetMesh;

    public AnimationClip IdleAnimation;
    public AnimationClip IdleWithGunAnimation;
    public AnimationClip HitAnimation;

    private bool pWithGun = false;

    private float fadeStartTime;
    private float fadeDuration;
    private bool animationFade = false;

    public bool Stopped = false;

	public event System.EventHandler AnimationFadeDone;

    private bool pHit = false;

    public GameObject playerShieldObject;
    private PlayerShield playerShield;

    public void Release()
    {
        this.isInit = false;
    }

    public void Initialize()
    {
        Initialize(null);
    }

    public void Initialize(Jetpack jetpack)
    {
        DogFight.Log("DogAnim: Init...");

        this.isInit = false;

        bool isPlayerShield = false;

        if (playerShieldObject != null)
        {
            playerShield = playerShieldObject.GetComponent<PlayerShield>();
            if (playerShield != null)
            {
                isPlayerShield = true;
            }
        }

        if (jetpack != null)
        {
            _jetpack = jetpack;
            jetpackObj = _jetpack.gameObject;

        }
        else
        {
            // Without a given jetpack, the dog must have a _Jetpack child. The helmet and its
            // _Mesh are then looked up under whichever jetpack is used.
            jetpackObj = transform.FindChild("_Jetpack").gameObject;

            _jetpack = jetpackObj.GetComponent<Jetpack>();
        }

        helmetObj = jetpackObj.transform.FindChild("_Helmet").gameObject;

        helmetMesh = helmetObj.transform.FindChild("_Mesh").gameObject;

        GameObject boneObj = transform.FindChild("Bip001").gameObject;
        boneObj.SetActiveRecursively(false);

        // Head and ears are hidden only when a jetpack was passed in and its controller reports
        // jpVisible.
        if (jetpack != null && jetpack.DogController.jpVisible)
        {
            GameObject headObj = transform.FindChild("Head").gameObject;
            headObj.renderer.enabled = false;
            GameObject earsObj = transform.FindChild("Ears").gameObject;
            earsObj.renderer.enabled = false;
        }

        this.isInit = true;

        // Idle uses frames 0 to 48 of its clip and IdleWithGun frames 50 to 149 of its own clip,
        // both with a loop frame added.
        animation.AddClip(this.IdleAnimation, "Idle", 0, 48, true);
        animation["Idle"].speed = 0.7f;

        animation.AddClip(this.IdleWithGunAnimation, "IdleWithGun", 50, 149, true);

        if (isPlayerShield)
        {
            Animation anim = playerShield.animation;
            anim.AddClip(this.IdleAnimation, "Idle", 0, 48, true);
            anim["Idle"].speed = 0.7f;
            anim.AddClip(this.IdleWithGunAnimation, "IdleWithGun", 50, 149, true);

            // The shield reads Stopped before the quality setting below can change it, so it
            // follows the field's value at call time.
            if (Stopped)
            {
                anim["Idle"].speed = 0;
            }
            anim.Play("Idle");
        }

        if (this.HitAnimation != null)
        {
            animation.AddClip(this.HitAnimation, "Hit");
        }

        if (_jetpack != null && !_jetpack.DogController.IsPlayer)
        {
            // For non-player dogs, the quality option decides whether animation is frozen,
            // overriding any Stopped value set beforehand.
            Stopped = !DogFight.Data.QualityEnemyAnimation;
        }

        if (Stopped)
        {
            animation["Idle"].speed = 0;
        }

        animation.Play("Idle");
    }

    public bool WithGun
    {
        get { return pWithGun; }

        set
        {
            // Only a real change starts a fade, so setting the same value again does nothing and
            // does not restart the timer.
            if (value != pWithGun)
            {
                pWithGun = value;
                fadeStartTime = Time.time;
                fadeDuration = 0.5f;
                animationFade = true;

                if (pWithGun)
                {
                    animation.CrossFade("IdleWithGun", fadeDuration, PlayMode.StopAll);

                    if (playerShield != null)
                    {
                        playerShield.animation.CrossFade("IdleWithGun", fadeDuration, PlayMode.StopAll);
                    }

                }
                else
                {
                    animation.CrossFade("Idle", fadeDuration, PlayMode.StopAll);
                    
                    if (playerShield != null)
                    {
                        playerShield.animation.CrossFade("Idle", fadeDuration, PlayMode.StopAll);
                    }
                }

            }
        }

    }

    public bool Hit {

        get { return pHit; }

        set
        {
            // Only a change from false to true plays Hit; setting false does nothing, because
            // Update clears the flag itself. fadeDuration is only assigned by WithGun, so before
            // the first WithGun change it is 0.
            if (!pHit && value)
            {
                pHit = true;
                animation.CrossFade("Hit", fadeDuration, PlayMode.StopAll);
                if (playerShield != null)
                {
                    playerShield.animation.CrossFade("Hit", fadeDuration, PlayMode.StopAll);
                }
            }
        }
    }

    private void RaiseAnimationFadeDone()
    {
		if (AnimationFadeDone != null)
		{
			AnimationFadeDone(this, EventArgs.Empty);
		}
    }

	// Use this for initialization

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

        if (isInit)
        {
            if (_jetpack == null)
            {
                return;
            }

            // Offsets are reapplied every frame, so editing the adjust vectors takes effect while
            // running. The jetpack follows only the bone's position, while the helmet copies both
            // position and rotation.
            _jetpack.MeshObject.transform.localPosition = jetpackPositionAdjust;

            jetpackObj.transform.position = JetpackBoneLink.transform.position;


            helmetMesh.transform.localPosition = helmetPositionAdjust;
            helmetMesh.transform.localEulerAngles = helmetRotationAdjust;

            helmetObj.transform.position = HeadBoneLink.transform.position;
            helmetObj.transform.rotation = HeadBoneLink.transform.rotation;

            if (animationFade)
            {
                float elapsedTime = Time.time - this.fadeStartTime;
                // Fires on the first frame at or past the fade length, for example 0.5 seconds
                // after WithGun changed.
                if (elapsedTime >= fadeDuration)
                {
                    animationFade = false;
                    this.RaiseAnimationFadeDone();
                }
            }

            // Once the Hit clip stops playing, the dog and shield crossfade back to whichever idle
            // matches WithGun.
            if (pHit && !animation.isPlaying)
            {
                pHit = false;
                animation.CrossFade(pWithGun ? "IdleWithGun" : "Idle", fadeDuration, PlayMode.StopAll);
                if (playerShield != null)
                {
                    playerShield.animation.CrossFade(pWithGun ? "IdleWithGun" : "Idle", fadeDuration, PlayMode.StopAll);
                }
            }
        }

	}
}
