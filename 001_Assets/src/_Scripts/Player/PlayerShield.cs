/*
 * Fades a dog's shield mesh in and out and plays its sound. Show fades it fully in and Hide fades
 * it out; ShowInterval shows it at a given opacity for a burst that later calls can lengthen.
 * Update eases opacity towards the target and writes alpha and colour to the material. When
 * opacity reaches zero it deactivates the mesh and uncounts it from the shared
 * ShieldTextureRenderer, which runs while any counted shield is visible. Start calls Initialize,
 * which must come first: the other methods use the DogController and texture renderer it resolves.
 */
using UnityEngine;

public class PlayerShield : MonoBehaviour
{
    DogController dogController;

    public GameObject shieldMeshObject;    
    internal ShieldTextureRenderer shTexRend;
    public GameObject playerShieldTextureRenderer;
    
    bool isVisible = false;
    float currentOpacity;
    float wantedOpacity = 0.0f;
    float useOpacity = 0.0f;
    float burstStartTime = 0.0f;
    float burstLength = 0.0f;
    bool doBurstValue;

    public AudioPlayer shieldAudio = null;
    public AudioPlayer shieldAudioLoop = null;

    bool audioEnabled = true;

    public Color shieldColor = Color.white;

    public float maxAlpha = 1.0f;

    /// <summary>
    /// During a burst, len is added only while the burst is still running: 0.5 s into a 2 s burst,
    /// len 1 makes it 3 s, with opacity unchanged. A call after the burst has timed out but before
    /// Update clears it is dropped.
    /// </summary>
    public void ShowInterval( float val, float len )
    {        
        if (doBurstValue)
        {
            float time = Time.time - burstStartTime;
            if (burstLength > time)
            {
                burstLength += len;
            }
        }
        else
        {
            burstStartTime = Time.time;
            burstLength = len;
            doBurstValue = true;
            wantedOpacity = val;
            // The shield is counted in activeShields only when it turns visible, so repeated calls
            // don't count it twice.
            if (!isVisible)
            {
                shTexRend.activeShields++;
                shTexRend.running = true;
                shieldMeshObject.SetActive(true);
                isVisible = true;
            }

            
            if (audioEnabled)
            {
                // The player's own shield uses Play(false); other dogs' shields play at this
                // position.
                if (dogController.IsPlayer)
                {
                    shieldAudio.Play(false);
                }
                else
                {
                    shieldAudio.Play(transform.position);
                }
            }			
	    }
    }


    public void Show()
    {
        wantedOpacity = 1.0f;        
        if (isVisible) return;
        shTexRend.activeShields++;
        shTexRend.running = true;
        shieldMeshObject.SetActive(true);
        isVisible = true;
		if (audioEnabled)
        {
            if (dogController.IsPlayer)
            {
                shieldAudio.Play(false);
            }
            else
            {
				shieldAudio.Play(transform.position);
            }
        }
    }
    
    /// <summary>
    /// Only sets the fade target; the mesh stays active until Update sees the opacity reach zero.
    /// </summary>
    public void Hide()
    {
        if (!isVisible) return;
        wantedOpacity = 0.0f;

        if (audioEnabled && shieldAudio.IsPlaying)
        {
            shieldAudio.FadeOut(1.0f);
        }
    }

    public void Initialize()
    {

        if (shieldAudio == null)
        {
            audioEnabled = false;
        }

        // Expects the DogController two levels up; without it, shTexRend is set only if it was
        // already assigned.
        dogController = gameObject.transform.parent.parent.gameObject.GetComponent<DogController>();
        if (dogController != null)
        {
            if (shTexRend == null)
            {
                if (playerShieldTextureRenderer != null)
                {
                    shTexRend = playerShieldTextureRenderer.GetComponent<ShieldTextureRenderer>();
                }
                else
                {
                    shTexRend = Level.CurrentLevel.playerShieldTextureRenderer.GetComponent<ShieldTextureRenderer>();
                }
            }
        }

        shTexRend.PlayerShields.Add(this);
    }


	// Use this for initialization
	void Start ()
    {
        Initialize();
    }


    // Update is called once per frame
    void Update()
    {
        if (DogFight.IsWindows)
        {
        }

        if (doBurstValue)
        {
            float time = Time.time - burstStartTime;
            if (time >= burstLength)
            {
                doBurstValue = false;
                wantedOpacity = 0.0f;
            }
        }

        currentOpacity = Misc.TensionValue(currentOpacity, wantedOpacity, 0.0f, 1.0f, 2.0f, Time.deltaTime);

        // Values within 0.01 of either end snap to 0 or 1, so the off-check below can fire.
        if (currentOpacity < 0.01f)
        {
            useOpacity = 0.0f;
        }
        else if (currentOpacity > 0.99f)
        {
            useOpacity = 1.0f;
        }
        else
        {
            useOpacity = currentOpacity;
        }

        // useOpacity is mapped into 0..maxAlpha for the shader's _Alpha.
        float alpha = Misc.MapValuePos(useOpacity, 0.0f, maxAlpha);

        shieldMeshObject.renderer.material.SetFloat("_Alpha", alpha);


        shieldMeshObject.renderer.material.SetColor("_DrawColor", shieldColor);

        if (audioEnabled)
        {
            // Fades the sound out once the target is zero and no fade is already under way.
            if (wantedOpacity == 0.0f && shieldAudio.IsPlaying && !shieldAudio.IsStopping)
            {
                shieldAudio.FadeOut(1.5f);
            }
        }



        if (!isVisible) return;

        if (useOpacity <= 0f)
        {
            shTexRend.activeShields--;
            // The shared renderer keeps running while any counted shield is still visible.
            if (shTexRend.activeShields == 0)
            {
                shTexRend.running = false;
            }
            shieldMeshObject.SetActive(false);
            isVisible = false;
            doBurstValue = false;
        }

    }
}
