/*
 * Keeps a work list of colliders currently inside the beam trigger and feeds each one every frame
 * to the owning bullet's OnTriggerEnter as incremental damage. Laser assigns the bullet every
 * frame, and SetAlpha tints the beam material.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LaserBeam : MonoBehaviour
{
    internal Bullet bullet;

    public GameObject BeamMaterialObject;

    private List<Collider> colliders = new List<Collider>();

    public void Start()
    {
        
    }

    internal void Init()
    {
        
    }

    /// <summary>
    /// Writes white with the given alpha into the material's "_HealthColor"; without
    /// BeamMaterialObject nothing happens.
    /// </summary>
    public void SetAlpha(float alpha)
    {
        if (BeamMaterialObject != null)
        {
            BeamMaterialObject.renderer.material.SetColor("_HealthColor", new Color(1f, 1f, 1f, alpha));
        }
    }

    public void OnTriggerExit(Collider collider)
    {
        // remove collider from worklist when trigger leaves it ...
        colliders.Remove(collider);
    }

    public void OnTriggerEnter(Collider collider)
    {
        colliders.Add(collider);
    }

    public void Update()
    {
        // bullet touches collider
        if (bullet != null)
        {
            Boolean corrupted = false;

            // damage bullet collider iteratively
            foreach (Collider collider in colliders)
            {
                if (collider != null)
                {
                    // Damage is spread over time: Damage 2 at 60 frames per second deals about
                    // 0.033 per frame, or 2 per second.
                    bullet.OnTriggerEnter(collider, bullet.Damage * Time.deltaTime, true);
                }
                else
                {
                    corrupted = true;
                }
            }

            // clear not anymore touching colliders from work list
            if (corrupted)
            {
                List<Collider> rem = new List<Collider>();
                foreach (Collider en in colliders)
                {
                    if (en == null)
                    {
                        rem.Add(en);
                    }
                }

                foreach (Collider del in rem)
                {
                    colliders.Remove(del);
                }
            }
        }
    }
}
