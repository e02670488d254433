/*
 * Controls one shrapnel piece spawned by a ProjectileWithShrapnels. Initialize builds alpha and
 * scale curves from the parent's key strings, launches the piece with an impulse and plays its
 * sound. Update then drives the curves over the piece's lifetime until it is destroyed. A trigger
 * contact damages dogs and destructibles, removes the piece from the parent's _shrapnels list,
 * destroys it and spreads linear blast damage. The projectile reference must be set before
 * Initialize runs.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Globalization;
using System.Xml.Serialization;
using UnityEngine;
using PxAnim;

public class ProjectileShrapnel : MonoBehaviour
{
    public float Damage = 10f;
    public float BlastRadius = 1.0f;
    internal ProjectileWithShrapnels projectile;

    internal DogController ownerDogCont;

    /// <summary>
    /// Start of the lifetime clock, set by Initialize; Update does nothing until isInit is set.
    /// </summary>
    internal float _createdTime;
    private float _lifeTime = 2f;
    /// <summary>
    /// Impulse strength applied along local z when Initialize runs.
    /// </summary>
    internal float _velocity;

    public List<MeshRenderer> objectsWithAlphaMaterial = new List<MeshRenderer>();
    internal Boolean isInit = false;

    internal float randomTorque;
    internal Boolean hasRandTorque = false;

    private ValueAnimation alphaAnim;
    private Boolean hasAlphaAnim = false;

    private ValueAnimation scaleAnim;
    private Boolean hasScaleAnim = false;

    private void SetScale(float scale)
    {
        this.gameObject.transform.localScale = new Vector3(scale, scale, scale);
    }

    private void SetAlpha(float alpha)
    {
        foreach (MeshRenderer rend in this.objectsWithAlphaMaterial)
        {
            rend.material.SetFloat("_Alpha", alpha);
        }
    }

    public float Lifetime
    {
        get
        {
            return _lifeTime;
        }
        set { 
            _lifeTime = value; 
        }
    }

    public void Initialize()
    {
        this.gameObject.SetActiveRecursively(true);

        if (projectile.ShrapnelAnimationAlphaKeys.Count > 0)
        {
            alphaAnim = new ValueAnimation();
            foreach (string key in projectile.ShrapnelAnimationAlphaKeys)
            {
                // Keys are "time;value" pairs. Dots become the current culture's decimal separator
                // and spaces are dropped, so Convert.ToSingle, which parses in the current
                // culture, can read them. For example, "0.5; 0.8" yields time 0.5 and value 0.8.
                // Entries that do not split into exactly two parts are skipped.
                string keyStr = key.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(" ", string.Empty);
                string[] parts = keyStr.Split(new char[] { ';' });
                if (parts.Length == 2)
                {
                    float time = Convert.ToSingle(parts[0]);
                    float value = Convert.ToSingle(parts[1]);
                    alphaAnim.Keys.Add(new PxAnim.ValueKey(value, time));
                }
            }
            // Set even if no key parsed, which leaves an empty curve.
            hasAlphaAnim = true;
        }
        else
        {
            hasAlphaAnim = false;
        }

        if (projectile.ShrapnelAnimationScaleKeys.Count > 0)
        {
            scaleAnim = new ValueAnimation();
            foreach (string key in projectile.ShrapnelAnimationScaleKeys)
            {
                string keyStr = key.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(" ", string.Empty);
                string[] parts = keyStr.Split(new char[] { ';' });
                if (parts.Length == 2)
                {
                    float time = Convert.ToSingle(parts[0]);
                    float value = Convert.ToSingle(parts[1]);
                    scaleAnim.Keys.Add(new PxAnim.ValueKey(value, time));
                }
            }
            hasScaleAnim = true;
        }
        else
        {
            hasScaleAnim = false;
        }

        // only keep renderers whose material supports alpha
        List<MeshRenderer> noAlpha = new List<MeshRenderer>();
        foreach (MeshRenderer rend in objectsWithAlphaMaterial)
        {
            if (!rend.material.HasProperty("_Alpha"))
            {
                noAlpha.Add(rend);
            }
        }

        // Removal happens in a second loop because the list cannot change while it is being
        // enumerated.
        foreach (MeshRenderer rend in noAlpha)
        {
            objectsWithAlphaMaterial.Remove(rend);
        }

        _createdTime = Time.time;
        isInit = true;

        // ForceMode.Impulse applies _velocity as an instant momentum change along the piece's
        // forward axis.
        rigidbody.AddRelativeForce(new Vector3(0f, 0f, _velocity), ForceMode.Impulse);

        if (DogFight.Data.SoundEnabled)
        {
            audio.PlayOneShot(audio.clip, DogFight.Data.SoundEffectsVolume);
        }
    }

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        // After its lifetime the piece waits for its sound: while audio plays it only leaves the
        // parent's list, and once silent it is destroyed. Before that, relLife runs from 0 to 1
        // over the lifetime; with the default 2 s, a piece 0.5 s old samples the curves at 0.25.
        if (isInit)
        {
            float lifeDur = Time.time - _createdTime;
            if (lifeDur > _lifeTime)
            {
                if (audio.isPlaying)
                {
                    // remove audio shrapnels later ...
                    if (projectile._shrapnels.Contains(this))
                    {
                        projectile._shrapnels.Remove(this);
                    }
                }
                else
                {
                    DestroyObject(this.gameObject);
                }
            }
            else
            {
                float relLife = lifeDur / _lifeTime;

                if (hasAlphaAnim)
                {
                    this.SetAlpha(alphaAnim.GetValueAtTime(relLife));
                }
                if (hasScaleAnim)
                {
                    this.SetScale(scaleAnim.GetValueAtTime(relLife));
                }
            }
        }
	}

    /// <summary>
    /// Destroys other shrapnels of the same parent within 2 units of this piece and removes them
    /// from _shrapnels. This piece itself is destroyed but not removed from the list here. Without
    /// a collider it returns and nothing is destroyed.
    /// </summary>
    public void DestroyNearBullets()
    {
        float deleteDist = 2f;

        if (collider == null)
            return;

        Vector3 pos = collider.transform.position;

        List<ProjectileShrapnel> near = new List<ProjectileShrapnel>();
        foreach (ProjectileShrapnel shrap in projectile._shrapnels)
        {
            if (shrap != this)
            {
                // Entries already destroyed compare equal to null and are skipped.
                if (shrap != null && shrap.gameObject != null)
                {
                    float dist = Vector3.Distance(pos, shrap.gameObject.transform.position);
                    if (dist < deleteDist) 
                    {                       
                        near.Add(shrap);
                    }
                }
            }
        }

        while (near.Count > 0)
        {
            ProjectileShrapnel obj = near[0];
            projectile._shrapnels.Remove(obj);
            near.RemoveAt(0);
            Destroy(obj.gameObject);
        }

        Destroy(this.gameObject);
    }

    /// <summary>
    /// There is no owner check here: the owner's dog is damaged directly, and only the blast step
    /// passes a null source for it. Both dog branches deal curDamage.
    /// </summary>
    void TriggerEnter(Collider collider, float curDamage, Boolean incrementDamage)
    {
        if (collider.CompareTag("ProjectileShrapnel"))
        {
            return;
        }

        if (collider.CompareTag("Dog"))
        {
            GameObject dogObj = collider.gameObject.transform.parent.parent.gameObject;
            DogController dogCont = dogObj.GetComponent<DogController>();

            if (dogCont.active)
            {
                if (incrementDamage)
                {
                    dogCont.Hit(this, curDamage);
                }
                else
                {
                    dogCont.Hit(this, curDamage);
                }
            }
        }
        else if (collider.CompareTag("Destructible"))
        {
            Destructible des = collider.GetComponent<Destructible>();

            if (incrementDamage)
            {
                des.Health -= curDamage;
            }
            else
            {
                des.Health -= Damage;
            }

            Moveable move = collider.GetComponent<Moveable>();

            // A destructible dies only below zero. In network games its destruction is announced,
            // with movables reported only by the master.
            if (des.Health < 0)
            {
                if (DogFight.Current != null && DogFight.Current.IsNetworkGame)
                {
                    DogFight.netClient.SendAddDestroyedObject(des.ID);

                    if (move != null &&
                        DogFight.Current.IsNetworkGame && Level.CurrentLevel.isMaster)
                    {
                        DogFight.netClient.SendMovableDestroyed(move.data.id);
                    }

                    Level.CurrentLevel.destructibleObjects.Remove(des);
                }
                Destroy(collider.gameObject);
                DogFight.Current.CreateExplosion(0, collider.transform.position, collider.transform.localScale, des.DestroyBlastRadius, des.DestroyBlastDamage);
            }
        }

        // The piece leaves the parent's list before DestroyObject. Destruction is deferred to the
        // end of the frame, so the blast step below still runs.
        if (projectile != null)
        {
            projectile._shrapnels.Remove(this);
        }

        DestroyObject(this.gameObject);

        if (BlastRadius > 0)
        {
            List<Level.NearObjectStruct> near = Level.CurrentLevel.GetNearObjects(collider.transform.position, BlastRadius);
            foreach (Level.NearObjectStruct n in near)
            {
                // Linear falloff rounded with halves to even: Damage 10, BlastRadius 1 and dist
                // 0.25 give 7.5 -> 8.
                int dmg = Mathf.RoundToInt(Damage * (1 - n.dist / BlastRadius));
                if (n.isDogCont)
                {
                    DogController cont = n.obj.GetComponent<DogController>();
                    cont.Hit(cont != ownerDogCont ? this : null, dmg);
                }
                else
                {
                    Destructible des = n.obj.GetComponent<Destructible>();
                    des.Health -= dmg;
                    if (des.Health < 0)
                    {
                        if (DogFight.Current != null && DogFight.Current.IsNetworkGame)
                        {
                            DogFight.netClient.SendAddDestroyedObject(des.ID);
                            Level.CurrentLevel.destructibleObjects.Remove(des);
                        }

                        Destroy(des.gameObject);
                        DogFight.Current.CreateExplosion(0, des.transform.position, des.transform.localScale, des.DestroyBlastRadius, des.DestroyBlastDamage);
                    }
                    else
                    {
                        if (DogFight.Current.IsNetworkGame & Level.CurrentLevel.isMaster)
                        {
                            DogFight.netClient.SendDestructibleHealth(des.ID, (int)des.Health);
                        }
                    }
                }
            }
        }
    }
    

    /// <summary>
    /// Unity trigger callback, treated as a one-off hit with the full Damage.
    /// </summary>
    void OnTriggerEnter(Collider collider)
    {
        TriggerEnter(collider, Damage, false);
    }
}
