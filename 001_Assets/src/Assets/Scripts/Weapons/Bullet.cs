/*
 * Drives one fired projectile. It counts its own lifetime from createTime, animates an optional
 * trail in and out around that lifetime, and resolves hits when Unity reports a trigger contact.
 * Initialize or Start sets the clock, and Update reports expiry to the owning Gun through
 * ProjectileLifetime. OnTriggerEnter applies damage to dogs, destructibles and level targets,
 * raises ObjectHit, clears nearby projectiles of the same gun and spreads radial blast damage.
 * LaserBeam reuses the three-argument OnTriggerEnter with per-frame incremental damage, and Laser
 * switches off updateGunLifetime so the gun is not told about expiry from here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;

public class Bullet : MonoBehaviour
{
    /// <summary>
    /// Seconds from createTime until the bullet counts as expired; also the end of the trail shrink
    /// window.
    /// </summary>
    public float lifetime = 1.0f;
    /// <summary>
    /// Reference time for lifetime. Start and Initialize reset it, Release pushes it one lifetime
    /// ahead, and Laser reads it to place its beam tip.
    /// </summary>
    internal float createTime;
    /// <summary>
    /// Age in seconds as of the last Update, clamped to lifetime once expired.
    /// </summary>
    internal float lifetimeCurrent;
    /// <summary>
    /// Expiry reports to Gun and DestroyNearBullets act only while this is set.
    /// </summary>
    internal Boolean inLevel = false;
    public GameObject MeshObject;
    public Gun Gun;

    public float BlastRadius;

    public float Damage = 2;
    public List<ParticleSystem> ParticleSystems = new List<ParticleSystem>();
    /// <summary>
    /// Cached by Initialize so that Visible skips the particle loop when the list was empty at that
    /// time.
    /// </summary>
    private Boolean hasParticles = false;
    internal Boolean hasTrail = false;
    public GameObject TrailObject;

    // for scale tap effect
    public Vector3 TrailScaleMin = new Vector3(0.35f, 0.35f, 0f);
    public Vector3 TrailScaleMax = new Vector3(1.0f, 1.0f, 1.0f);
    /// <summary>
    /// Per-second growth of the trail scale during scale-in: (TrailScaleMax - TrailScaleMin) /
    /// TrailScaleTime, set in Start.
    /// </summary>
    private Vector3 TrailScaleFac;
    /// <summary>
    /// Per-second shrink rate for scale-out: the same span divided by TrailOutScaleTime.
    /// </summary>
    private Vector3 TrailOutScaleFac;
    public float TrailScaleTime = 1f;
    public float TrailOutScaleTime = 1f;

    private Boolean pVisible = true;

    public Boolean RotateTail = true;
    public Boolean ScaleMeshOnLifeEnd = true;
    public float RotateTailSpeed = 200f;

    internal DogController ownerDogController;

    public delegate void BulletObjHit(Bullet bullet, GameObject hitObj);
    public event BulletObjHit ObjectHit;

    public Boolean FixedPosition;

    /// <summary>
    /// Set once Update sees the age pass lifetime and never cleared here; Laser polls it to remove
    /// its bullet.
    /// </summary>
    internal Boolean lifetimeElapsed = false;

    /// <summary>
    /// Laser clears this every frame so that its bullet's expiry is not reported to
    /// Gun.ProjectileLifetime.
    /// </summary>
    internal Boolean updateGunLifetime = true;

    public Boolean selfExplosion;

    /// <summary>
    /// Zeroes both linear and angular velocity of the attached rigidbody and leaves its kinematic
    /// state as it is.
    /// </summary>
    public void StopMotion()
    {
        rigidbody.velocity = new Vector3();
        rigidbody.angularVelocity = new Vector3();
    }

    /// <summary>
    /// Shows or hides the mesh, any LaserBeam on this object, the particle systems and the trail
    /// together. The particle and trail parts depend on flags set by Initialize and Start, so
    /// before those run the particles and trail are not toggled.
    /// </summary>
    public Boolean Visible
    {
        get
        {
            return pVisible;
        }
        set
        {
            pVisible = value;

            MeshObject.SetActiveRecursively(pVisible);

            LaserBeam lBeam = GetComponent<LaserBeam>();
            if (lBeam != null)
            {
                lBeam.gameObject.SetActiveRecursively(pVisible);
            }

            if (hasParticles)
            {
                foreach (ParticleSystem particleSystem in ParticleSystems)
                {
                    particleSystem.gameObject.SetActiveRecursively(pVisible);
                }
            }

            if (hasTrail)
            {
                TrailObject.SetActiveRecursively(pVisible);
            }
        }
    }

    /// <summary>
    /// Moves createTime one lifetime into the future. If the bullet is in the level and tracked by
    /// the gun, it also hands the bullet to Gun.ProjectileLifetime straight away.
    /// </summary>
    public void Release()
    {
        createTime = Time.time + lifetime;
        if (inLevel && updateGunLifetime)
        {
            Gun.ProjectileLifetime(this);
        }
    }

    /// <summary>
    /// Restarts the lifetime clock and caches whether particles exist. It makes the rigidbody
    /// kinematic for fixed-position bullets such as lasers and starts every listed particle system.
    /// </summary>
    public void Initialize()
    {
        createTime = Time.time;
        hasParticles = ParticleSystems.Count > 0;
        rigidbody.isKinematic = FixedPosition;
        if (hasParticles)
        {
            foreach (ParticleSystem particleSystem in ParticleSystems)
            {
                particleSystem.Play();
            }
        }
    }

    /// <summary>
    /// Falls back to a child named "_Mesh", or to this object itself, as MeshObject. It also
    /// prepares the trail scale rates, and the trail begins at TrailScaleMin.
    /// </summary>
    private void Start()
    {
        createTime = Time.time;

        if (MeshObject == null)
        {
            Transform meshObj = transform.FindChild("_Mesh");
            if (meshObj != null)
                MeshObject = meshObj.gameObject;
            else
                MeshObject = gameObject;
        }

        if (this.TrailObject != null)
        {
            hasTrail = true;
            TrailScaleFac = TrailScaleMax - TrailScaleMin;
            TrailOutScaleFac = TrailScaleFac / (TrailOutScaleTime);
            TrailScaleFac = TrailScaleFac / (TrailScaleTime);

            TrailObject.transform.localScale = this.TrailScaleMin;
        }
    }

    /// <summary>
    /// Ages the bullet and runs a three-phase trail animation: grow, hold at TrailScaleMax, then
    /// shrink to TrailScaleMin as lifetime ends.
    /// </summary>
    private void Update()
    {
        float lifeCurrent = Time.time - createTime;
        lifetimeCurrent = lifeCurrent;

        // Once the age is past lifetime, this branch fires on every later frame, so
        // Gun.ProjectileLifetime is called again each frame while the bullet still exists.
        if (lifeCurrent > lifetime)
        {
            lifetimeCurrent = lifetime;
            lifetimeElapsed = true;
            if (inLevel && updateGunLifetime)
            {
                Gun.ProjectileLifetime(this);
            }
        }

        if (hasTrail)
        {

            // Scale-in is checked first, so where TrailScaleTime overlaps the shrink window,
            // growth wins. With the defaults Min (0.35,0.35,0), Max (1,1,1) and TrailScaleTime 1,
            // the trail at 0.5 s is (0.675, 0.675, 0.5).
            if (lifeCurrent < TrailScaleTime)
            {
                TrailObject.SetActiveRecursively(true);

                Vector3 val = TrailScaleMin + TrailScaleFac * lifeCurrent;

                TrailObject.transform.localScale = val;

                if (this.ScaleMeshOnLifeEnd)
                    MeshObject.transform.localScale = new Vector3(1f, 1f, 1f);
            }
            else if (lifeCurrent > (lifetime - TrailOutScaleTime))
            {
                // Remaining life is clamped at zero, so an expired bullet holds at TrailScaleMin
                // instead of shrinking below it. When lifeRemaining equals TrailOutScaleTime, the
                // result is TrailScaleMax.
                float lifeRemaining = Mathf.Max(0f, lifetime - lifeCurrent);

                Vector3 val = TrailScaleMin + TrailOutScaleFac * lifeRemaining;

                TrailObject.transform.localScale = val;

                // scale bullet mesh also
                if (this.ScaleMeshOnLifeEnd)
                {
                    // The mesh shrinks uniformly from 1 to 0 across the same window; for example,
                    // TrailOutScaleTime 1 with 0.25 s left gives scale 0.25.
                    float outScale = lifeRemaining / TrailOutScaleTime;
                    MeshObject.transform.localScale = new Vector3(outScale, outScale, outScale);
                }
            }
            else
            {
                TrailObject.transform.localScale = this.TrailScaleMax;
            }

            // Spins the trail about its local z axis at RotateTailSpeed degrees per second.
            if (RotateTail)
                TrailObject.transform.Rotate(0f, 0f, Time.deltaTime * RotateTailSpeed);
        }
    }

    /// <summary>
    /// Acts only in the level. It removes and destroys every other projectile of the same Gun
    /// within 2 units of this bullet's collider, then removes and destroys this bullet. Without a
    /// collider it returns and nothing is destroyed.
    /// </summary>
    public void DestroyNearBullets()
    {
        float deleteDist = 2f;

        if (inLevel)
        {
            if (collider == null)
                return;

            Vector3 pos = collider.transform.position;

            List<GameObject> near = new List<GameObject>();
            // Candidates are collected first, so Gun.Projectiles is changed only after this loop
            // has finished iterating it.
            foreach (GameObject projvis in this.Gun.Projectiles)
            {
                if (projvis != this.gameObject)
                {
                    float dist = Vector3.Distance(pos, projvis.transform.position);
                    if (dist < deleteDist)
                    {
                        near.Add(projvis);
                    }
                }
            }

            while (near.Count > 0)
            {
                GameObject obj = near[0];
                this.Gun.Projectiles.Remove(obj);
                near.RemoveAt(0);
                Destroy(obj);
            }

            this.Gun.Projectiles.Remove(this.gameObject);
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Unity trigger callback; a plain contact counts as a one-off hit with the full Damage.
    /// </summary>
    public void OnTriggerEnter(Collider collider)
    {
        OnTriggerEnter(collider, Damage, false);
    }

    /// <summary>
    /// Requires hit.collider to be a MeshCollider because it is cast directly. The hit triangle's
    /// three vertex normals are found through the index buffer (three entries per triangle),
    /// blended by the hit's barycentric weights and turned into world space.
    /// </summary>
    public Vector3 GetMeshColliderNormal(RaycastHit hit)
    {
        MeshCollider meshCollider = (MeshCollider)hit.collider;
        Mesh mesh = meshCollider.sharedMesh;
        Vector3[] normals = mesh.normals;
        int[] triangles = mesh.triangles;

        // Extract local space normals of the triangle we hit
        Vector3 n0 = normals[triangles[hit.triangleIndex * 3 + 0]];
        Vector3 n1 = normals[triangles[hit.triangleIndex * 3 + 1]];
        Vector3 n2 = normals[triangles[hit.triangleIndex * 3 + 2]];

        // interpolate using the barycentric coordinate of the hitpoint
        Vector3 baryCenter = hit.barycentricCoordinate;

        // Use barycentric coordinate to interpolate normal
        Vector3 interpolatedNormal = n0 * baryCenter.x + n1 * baryCenter.y + n2 * baryCenter.z;
        // normalize the interpolated normal
        interpolatedNormal.Normalize();

        // Transform local space normals to world space
        interpolatedNormal = hit.transform.TransformDirection(interpolatedNormal);

        return interpolatedNormal;
    }

    /// <summary>
    /// Linear scan over all mesh vertices by squared distance, done in this bullet's local space
    /// and converted back to world space. With no vertices the result is this transform's origin.
    /// It also logs the vertex and normal counts.
    /// </summary>
    public Vector3 NearestVertexTo(Mesh mesh, Vector3 point)
    {
        point = transform.InverseTransformPoint(point);
        float minDistanceSqr = Mathf.Infinity;
        Vector3 nearestVertex = Vector3.zero;
        Debug.Log(mesh.vertices.Length + ", " + mesh.normals.Length);

        foreach (Vector3 vertex in mesh.vertices)
        {
            Vector3 diff = point - vertex;
            float distSqr = diff.sqrMagnitude;
            if (distSqr < minDistanceSqr)
            {
                minDistanceSqr = distSqr;
                nearestVertex = vertex;
            }
        }
        return transform.TransformPoint(nearestVertex);
    }

    /// <summary>
    /// Central hit resolver: incrementDamage true means a per-frame dose (curDamage) from a beam,
    /// false means a one-off impact. Dogs, destructibles and level targets take damage first. After
    /// that, nearby projectiles are cleared, an optional surface explosion is spawned and blast
    /// damage is spread.
    /// </summary>
    public void OnTriggerEnter(Collider collider, float curDamage, Boolean incrementDamage)
    {
        IHaveExplosion explObject = null;
        Boolean isDestroyedBeforeTime = false;

        // A shrapnel-carrying projectile never damages directly. It returns when its
        // ProjectileWithShrapnels has no bullet or that bullet belongs to the same dog as this
        // one; otherwise it only raises ObjectHit. Without that component it falls through to
        // normal handling.
        if (this.gameObject.CompareTag("ProjectileWithShrapnel"))
        {
            var projWithShrapnels = this.gameObject.GetComponent<ProjectileWithShrapnels>();
            if (projWithShrapnels != null)
            {
                if (projWithShrapnels.bullet != null)
                {
                    //unsere eigenen Shrapnel ignorieren
                    if (projWithShrapnels.bullet.Gun.Jetpack.DogController == this.Gun.Jetpack.DogController)
                        return;
                }
                else
                    return;

                RaiseObjHit(collider.gameObject);
                return;
            }
        }

        // bullet no inner bullet collision
        if (collider.CompareTag("NoBulletCollision"))
        {
            return;
        }

        if (collider.CompareTag("Dog"))
        {
            // The dog's DogController sits two levels above the hit collider.
            GameObject dogObj = collider.gameObject.transform.parent.parent.gameObject;
            DogController dogCont = dogObj.GetComponent<DogController>();

            if (dogCont.active)
            {
                // bullet no owner hit
                if (this.Gun.Jetpack.DogController == dogCont)
                {
                    return;
                }

                // Both branches deal curDamage, but only a one-off impact raises ObjectHit, so a
                // beam does not fire the event every frame.
                if (incrementDamage)
                {
                    dogCont.Hit(this, curDamage);
                }
                else
                {
                    dogCont.Hit(this, curDamage);

                    RaiseObjHit(collider.gameObject);
                }

                // A killed dog suppresses the self explosion below.
                if (dogCont.Health <= 0)
                {
                    isDestroyedBeforeTime = true;
                }
            }
        }
        else if (collider.CompareTag("Destructible"))
        {
            Destructible des = collider.GetComponent<Destructible>();

            // Beam hits subtract curDamage; impacts subtract the Damage field whatever curDamage
            // was.
            if (incrementDamage)
            {
                des.Health -= curDamage;
            }
            else
            {
                des.Health -= Damage;
            }

            Moveable move = collider.GetComponent<Moveable>();

            explObject = des;

            if (des.Health <= 0)
            {
                // In network games the destruction is announced, and movables are reported only by
                // the master. The object then leaves the level's destructible list.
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

                explObject.HasExplosion = true;
                // Destroy is deferred to the end of the frame, so collider.transform is still
                // readable for the explosion position.
                Destroy(collider.gameObject);

                DogFight.Current.CreateExplosion(0, collider.transform.position, new Vector3(3f, 3f, 3f), des.DestroyBlastRadius, des.DestroyBlastDamage);

                isDestroyedBeforeTime = true;
            }
        }
        else if (collider.CompareTag("LevelTarget"))
        {
            // The LevelTarget component is searched up the collider's parents, and damage follows
            // the same incremental/one-off rule as destructibles.
            LevelTarget target = (LevelTarget)Level.FindParentComponent(collider.transform, typeof(LevelTarget));
            if (incrementDamage)
            {
                target.health -= curDamage;
            }
            else
            {
                target.health -= Damage;
            }

            explObject = target;

            if (target.health <= 0)
            {
                Destroy(collider.gameObject);

                DogFight.Current.CreateExplosion(0, collider.transform.position, new Vector3(3f, 3f, 3f), target.DestroyBlastRadius, target.DestroyBlastDamage);

                isDestroyedBeforeTime = true;
            }
        }

        // Runs after every hit above, whatever was struck; in the level this also destroys this
        // bullet.
        DestroyNearBullets();

        if (!isDestroyedBeforeTime &&
            this.selfExplosion)
        {
            // Surface explosion: applies to colliders whose name lacks "Projectile", or to
            // Dog-tagged ones whose name has it. A ray starts 2 units behind the bullet along its
            // forward and reaches 5 units to find the hit point on the mesh collider. The
            // explosion is aligned to the interpolated normal there, and non-mesh colliders get
            // none.
            if (!collider.name.Contains("Projectile"))
            {
                //projectile structure mesh collider
                if (collider is MeshCollider)
                {
                    MeshCollider projMesh = (MeshCollider)collider;

                    Ray ray = new Ray(transform.position - transform.forward * 2f, transform.forward);
                    RaycastHit hit;
                    if (projMesh.Raycast(ray, out hit, 5.0f))
                    {
                        Vector3 normVec = this.GetMeshColliderNormal(hit);
                        DogFight.Current.CreateExplosion(0, hit.point, normVec, new Vector3(3f, 3f, 3f), this.BlastRadius, 0.0f, true);
                    }
                }
            }
            else if (collider.CompareTag("Dog"))
            {
                //projectile structure mesh collider
                if (collider is MeshCollider)
                {
                    MeshCollider projMesh = (MeshCollider)collider;

                    Ray ray = new Ray(transform.position - transform.forward * 2f, transform.forward);
                    RaycastHit hit;
                    if (projMesh.Raycast(ray, out hit, 5.0f))
                    {
                        Vector3 normVec = this.GetMeshColliderNormal(hit);
                        DogFight.Current.CreateExplosion(0, hit.point, normVec, new Vector3(3f, 3f, 3f), this.BlastRadius, 0.0f, true);
                    }
                }
            }

        }

        // Radial damage falls off linearly with distance and is rounded to whole points, halves to
        // even. With Damage 10 and BlastRadius 4, dist 1 gives 7.5 -> 8 and dist 3 gives 2.5 -> 2.
        // The owner dog is still damaged, but with a null source bullet.
        if (BlastRadius > 0)
        {
            List<Level.NearObjectStruct> near = Level.CurrentLevel.GetNearObjects(collider.transform.position, BlastRadius);
            foreach (Level.NearObjectStruct n in near)
            {
                int dmg = Mathf.RoundToInt(Damage * (1 - n.dist / BlastRadius));
                if (n.isDogCont)
                {
                    DogController cont = n.obj.GetComponent<DogController>();
                    cont.Hit(cont != ownerDogController ? this : null, dmg);
                }
                else
                {
                    Destructible des = n.obj.GetComponent<Destructible>();

                    des.Health -= dmg;
                    // Here a destructible dies only below zero; survivors have their health synced
                    // from the master in network games.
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
    /// The null check avoids invoking the event when it has no subscribers.
    /// </summary>
    private void RaiseObjHit(GameObject hitObj)
    {
        if (ObjectHit != null)
        {
            ObjectHit(this, hitObj);
        }
    }
}
