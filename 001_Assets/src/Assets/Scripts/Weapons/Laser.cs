/*
 * Turns a Bullet into a beam. The bullet is pinned to the gun's emitter line and moved out along
 * it as its lifetime passes. A separate beam object is stretched from the emitter to the bullet
 * and handed the bullet so LaserBeam can apply damage. Laser takes over lifetime handling and
 * destroys the bullet itself once Bullet.lifetimeElapsed is set.
 */
using UnityEngine;

public class Laser : MonoBehaviour {
    public GameObject laserBeamObject;

    internal Bullet bullet;

    private Vector3 lbPos;
    private bool lbPosSet = false;
    private LaserBeam lBeam;

    void Start()
    {
        bullet = gameObject.GetComponent<Bullet>();
        // Marks the bullet as fixed so Bullet.Initialize makes its rigidbody kinematic and physics
        // does not move it.
        bullet.FixedPosition = true;

        if (!lbPosSet)
        {
            lbPos = laserBeamObject.transform.localPosition;
            lbPosSet = true;
        }

        laserBeamObject.SetActiveRecursively(false);
        lBeam = laserBeamObject.GetComponent<LaserBeam>();
    }

    Vector3 emPos = new Vector3();
    Quaternion emRot = new Quaternion();


    // Update is called once per frame
    void Update()
    {
        lBeam.bullet = this.bullet;

        if (laserBeamObject == null)
        {
            Destroy(gameObject);
            return;
        }

        if (bullet != null)
        {
            bullet.updateGunLifetime = false;

            // Expiry is handled here instead of through the gun: the beam is hidden, and the
            // bullet is taken out of Gun.Projectiles and destroyed.
            if (bullet.lifetimeElapsed)
            {
                laserBeamObject.SetActiveRecursively(false);
                if (bullet.Gun != null)
                    bullet.Gun.Projectiles.Remove(bullet.gameObject);
                DestroyObject(bullet.gameObject);
                return;
            }

            laserBeamObject.SetActiveRecursively(true);

            // destroyed ...
            if (bullet.Gun == null)
                return;

            // bullet should fly ...
            float lifeCurrent = Time.time - bullet.createTime;
            // Distance along the emitter's forward grows linearly to FireVelocity at the end of
            // lifetime. For example, with lifetime 1 and FireVelocity 50, a bullet 0.2 s old is 10
            // units out, and the beam's z scale is set to the same 10.
            float travelFac = lifeCurrent / bullet.lifetime;
            float dist = travelFac * bullet.Gun.FireVelocity;

            bullet.transform.position = bullet.Gun.emitterObject.transform.position + 
                bullet.Gun.emitterObject.transform.forward * dist;

            emRot = bullet.Gun.emitterObject.transform.rotation;
            emPos = bullet.Gun.emitterObject.transform.position;

            laserBeamObject.transform.position = emPos;
            laserBeamObject.transform.rotation = emRot;
            laserBeamObject.transform.localScale = new Vector3(1f, 1f, travelFac * bullet.Gun.FireVelocity);

            lBeam.SetAlpha(1f);
        }
        else
        {
            laserBeamObject.SetActiveRecursively(false);
        }
    }
}
