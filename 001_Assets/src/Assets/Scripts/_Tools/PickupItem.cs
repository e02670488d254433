/*
 * A trigger pickup that gives a gun, shield or health to the DogController that touches it, then
 * respawns after a random delay. While available, Update spins the mesh and, with an animation
 * object, pulses material colours with a sine. On pickup an Out clip plays and the visuals and
 * collider switch off when it ends; without a clip they switch off at once. Once the delay has
 * passed, the item becomes available, plays In and reactivates.
 */
using UnityEngine;
using System.Collections.Generic;


public class PickupItem : MonoBehaviour
{
    bool isInit = false;
    /// <summary>
    /// These objects' _DrawColor pulses between ItemMaterialColorFrom and ItemMaterialColorTo;
    /// setColorObjects do the same with the setColor pair.
    /// </summary>
    public List<GameObject> ItemsMaterialColor = new List<GameObject>();

    /// <summary>
    /// Respawn delay bounds in seconds, redrawn after each pickup.
    /// </summary>
    public int RecreateIntervalFrom = 5;
    public int RecreateIntervalTo = 10;

    public string Type = "Gun";

    public GameObject ItemDummy;
    public GameObject ItemMesh;

    public GameObject AnimationObject;
    public GameObject ItemOtherMesh;
    bool hasAnimationObject = false;
    bool hasOtherMesh = false;
            
    public int GunIndex;
    /// <summary>
    /// Amount handed over for every type: ammo for Gun, shield for Shield, health for Health.
    /// </summary>
    public int GunAmmo = 100;

    public Color ItemMaterialColorFrom = Color.gray;
    public Color ItemMaterialColorTo = Color.white;

    public List<GameObject> setColorObjects = new List<GameObject>();

    public Color setColorFrom = Color.gray;
    public Color setColorTo = Color.white;

    private float colPos;

    float pickupTime;
    float currentRecreateInterval = 5.0f;

    bool isEnabled = true;

    internal bool IsEnabled
    {
        get
        {
            return isEnabled;
        }
    }

    public float AnimationPosition;
    bool inAnimation = false;

    SphereCollider sphColl;

    // Use this for initialization
	void Start ()
    {
	    sphColl = GetComponent<SphereCollider>();
        isInit = true;
        // Without ItemMesh the item stays inert, because Update returns at once.
        if (ItemMesh == null)
        {
            isInit = false;
        }

        if (ItemOtherMesh != null)
        {
            hasOtherMesh = true;
        }

        if (AnimationObject != null)
        {
            hasAnimationObject = true;
        }

        // Out plays at double speed, so leaving takes half its clip length.
        if (AnimationObject != null)
        {
            //sets normal speed for in-animation and double the speed for out animation ...
            AnimationObject.animation["In"].speed = 1.0f;
            AnimationObject.animation["Out"].speed = 2.0f;
        }
    

    }
	
	// Update is called once per frame
	void Update ()
    {
        if (!isInit) return;

        if (isEnabled)
        {
            if (hasAnimationObject)
            {
                // The frame the In clip has finished only clears inAnimation; on every other
                // available frame, including while In plays, the item spins and pulses.
                if (inAnimation && !AnimationObject.animation.isPlaying)
                {
                    inAnimation = false;
                }
                else
                {
                    // lets rotate ...

                    float dt = Time.deltaTime;
                    // colPos advances 3 radians a second, so the colour pulse repeats about every
                    // 2.1 seconds; the mesh turns 50 degrees a second.
                    colPos += dt * 3.0f;

                    float gunYRot = dt * 50.0f;
                    ItemMesh.transform.Rotate(0.0f, gunYRot, 0.0f);

                    if (hasOtherMesh)
                    {                    
                        ItemOtherMesh.transform.Rotate(0.0f, -gunYRot * 0.7f, 0.0f);
                    }


                    // do sinus color stuff ...
                    float perc = Misc.MapValue(Mathf.Sin(colPos), -1.0f, 1.0f, 0.0f, 1.0f);

                    // The sine of colPos, remapped from -1..1 to 0..1, is the blend factor for
                    // both colour pairs.
                    Color drawcol = Misc.InterpolateColor(perc, ItemMaterialColorFrom, ItemMaterialColorTo);

                    foreach (GameObject go in ItemsMaterialColor)
                    {
                        go.renderer.material.SetColor("_DrawColor", drawcol);
                    }

                    Color drawcol2 = Misc.InterpolateColor(perc, setColorFrom, setColorTo);

                    foreach (GameObject go in setColorObjects)
                    {
                        go.renderer.material.SetColor("_DrawColor", drawcol2);
                    }
                }
            }
            else
            {
                // Without an animation object the item only spins; no colours are set.
                float dt = Time.deltaTime;
                colPos += dt * 3.0f;

                float gunYRot = dt * 50.0f;
                ItemMesh.transform.Rotate(0.0f, gunYRot, 0.0f);
            }
        }
        else
        {
            if (hasAnimationObject)
            {
                // When the Out clip ends, the collider and visuals switch off.
                if (inAnimation && !AnimationObject.animation.isPlaying)
                {
                    SetInnerActive(false);
                    inAnimation = false;
                }

                // Once the random delay has passed since pickup, the item is available again and
                // plays In while reactivating.
                float dt = Time.time - pickupTime;
                
                if (dt > currentRecreateInterval)
                {
                    isEnabled = true;
                    inAnimation = true;
                    AnimationObject.animation.Play("In");
                    SetInnerActive(true);
                }
            }
            else
            {
                float dt = Time.time - pickupTime;                
                if (dt > currentRecreateInterval)
                {

                    isEnabled = true;
                    if (hasAnimationObject)
                    {
                        inAnimation = true;
                        AnimationObject.animation.Play("In");
                    }                    

                    SetInnerActive(true);
                }
            }
        }
	}

    void SetInnerActive(bool act)
    {
        sphColl.enabled = act;
        if (hasAnimationObject)
        {
            AnimationObject.SetActive(act);
        }
        if (ItemDummy != null)
        {
            ItemDummy.SetActive( act );
        }

    }
    
    /// <summary>
    /// Walks up from obj through its parents and returns the first object that carries compoType,
    /// obj itself included, or null past the root.
    /// </summary>
    GameObject FindParentWithComponent(GameObject obj, System.Type compoType)
    {
        Component compo = obj.GetComponent(compoType);
        if (compo != null)
        {
            return obj;
        }

        else if (obj.transform.parent != null)
        {
            return FindParentWithComponent(obj.transform.parent.gameObject, compoType);
        }
        return null;
    }

    
    void Pickup(Collider other)
    {
        // Touches are ignored while respawning, and from anything without a DogController on
        // itself or an ancestor.
        if (!isEnabled) return;
        GameObject dogObj = FindParentWithComponent(other.gameObject, typeof(DogController));

        if (dogObj != null)
        {
            DogController dogCont = dogObj.GetComponent<DogController>();

            // An unknown Type still uses up the pickup without granting anything.
            if (Type == "Gun")
            {
                dogCont.AddGunToInventory(GunIndex, GunAmmo);
            }
            else if (Type == "Shield")
            {
                dogCont.AddShield(GunAmmo);
            }
            else if (Type == "Health")
            {
                dogCont.AddHealth(GunAmmo);
            }
        }
        else
        {            
            return;
        }


        // From 5 and To 10 give a delay anywhere from 5 to 10 seconds.
        currentRecreateInterval = Random.Range((float)RecreateIntervalFrom, (float)RecreateIntervalTo);
        pickupTime = Time.time;
        
        isEnabled = false;

        // With an animation object, hiding waits in Update for Out to finish; otherwise the item
        // disappears now.
        if (hasAnimationObject)
        {
            inAnimation = true;
            AnimationObject.animation.Play("Out");
        }
        else
        {
            SetInnerActive(false);
        }
    }

    
    void OnTriggerEnter(Collider other)
    {
        Pickup( other );
    }

    /// <summary>
    /// DoOut and DoIn only show or hide the item and leave isEnabled and the respawn timer
    /// untouched.
    /// </summary>
    public void DoOut()
    {
        if (hasAnimationObject)
        {
            AnimationObject.animation.Play("Out");
        }
        else
        {
            SetInnerActive(false);
        }
    }

    public void DoIn()
    {
        if (hasAnimationObject)
        {
            AnimationObject.animation.Play("In");
        }
        else
        {
            SetInnerActive(true);
        }
    }
}
