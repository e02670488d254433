/*
 * Drives an older bot dog toward the nearest enemy. Update finds a target and then calls
 * CalculateWantedDir, which rotates the body toward a point ahead of the target, or along an avoid
 * direction, and sets throttle from distance. Every few frames a ray toward the target checks for
 * blocking colliders and sets objectHit, maxSpeed and avoidDirection. Guns fire only when the
 * target is close and roughly ahead and no avoidance is active. The target is re-picked from the
 * team at a fixed frame interval.
 */
using UnityEngine;


public class DogBot_Old : MonoBehaviour
{
    private GameObject targetObject;
	
    private DogController dogController;

    private float distanceToTarget;
    public float AngleFactor = 270;
    public float FireBelowDistance = 20.0f;
    public float FireBelowAngle = 10.0f;
    public float RotationSpeed = 10.0f;

    internal TextMesh healthText;

    bool objectHit;
    public bool BotEnabled = true;

    private Vector3 avoidDirection = new Vector3();
    public float avoidDistance = 8.0f;
    public float avoidPlayerDistance = 6.0f;

    public float AvoidTargetDistance = 3;


    private Vector3 wantedDirection = new Vector3();
    private Vector3 targetDirection = new Vector3();
    private Vector3 currentDirection = new Vector3();

    private Vector3 targetPos = new Vector3();
    public float minDistance = 2.0f;
    public float maxDistance = 20.0f;
    public float minThrottle = 0.2f;

    /// <summary>
    /// Forces full throttle while set; it is set when the bot is too close to its own target, so
    /// the bot flies past.
    /// </summary>
    bool maxSpeed = false;
    bool nearObjectHit = false;

    bool teamTarget = false;
    int targUpdFrameCount = 0;
    /// <summary>
    /// The target is re-picked once every 100 qualifying frames, and raycasts run on every 5th
    /// frame.
    /// </summary>
    int targUpdFrameRate = 100;
    int rayUpdFrameCount = 0;
    int rayUpdFrameRate = 5;

    public float RayCastStartDistance = 1.0f;

    /// <summary>
    /// With a team the bot is removed from play and destroyed; without one it is reset. In both
    /// cases the scene object named Explosion is moved here and played.
    /// </summary>
    internal void Killed()
    {
        if (dogController.team != null)
        {
            dogController.team.ResetRespawnTime();
            dogController.team.ActivePlayers.Remove(dogController);

            GameObject.Destroy(this.gameObject);
        }else if (dogController != null)
        {
            dogController.Reset();
        }
        
        GameObject explosion = GameObject.Find("Explosion");
        Explosion_Plane explosionPlane;
        explosionPlane = (Explosion_Plane)explosion.GetComponent("Explosion_Plane");
        explosionPlane.transform.position = rigidbody.transform.position;
        explosionPlane.Play();
    }

    void CalculateWantedDir()
    {
        if (!BotEnabled)
        {
            return;
        }
        Vector3 right = rigidbody.transform.right;
        Vector3 up = rigidbody.transform.up;

        currentDirection = this.rigidbody.transform.forward;
      
        Vector3 fromCenter;

        float ahead = 0.5f;

        // The aim point is lowered slightly and led along the target's forward by half its speed.
        // Example: at speed 10 the lead is 5 units.
        targetPos = targetObject.transform.position - targetObject.rigidbody.transform.up*0.1f;
        targetPos += targetObject.rigidbody.transform.forward * ahead * targetObject.rigidbody.velocity.magnitude;
        fromCenter = targetPos - rigidbody.transform.position;

        fromCenter.Normalize();

        targetDirection = fromCenter;
        
        if(objectHit)
        {
            fromCenter = avoidDirection;
        }
        wantedDirection = fromCenter;
        
        float slerpSpeed0 = RotationSpeed;
        float localSlerpSpeed = 1.0f;

        localSlerpSpeed = 1.0f;

        Quaternion wantedQuat = Quaternion.LookRotation(wantedDirection, targetObject.rigidbody.transform.up);
        // Dividing by the angle plus 10 slows the slerp fraction as the turn grows. Example:
        // RotationSpeed 10, a frame of 0.02 s and 30 degrees give 10*0.02/40*100 = 0.5.
        float divAngle = Vector3.Angle(currentDirection, wantedDirection) +10;
        Quaternion lookQuat = Quaternion.Slerp(rigidbody.transform.rotation, wantedQuat, slerpSpeed0 * localSlerpSpeed * Time.deltaTime/divAngle*100);

        rigidbody.transform.rotation = lookQuat;


        distanceToTarget = Vector3.Distance(targetPos, transform.position);
        float vel = 1.0f - minThrottle;
        // Throttle runs linearly from minThrottle at minDistance up to 1 at maxDistance. Example:
        // 2, 20 and 0.2 with a distance of 11 give 9/18*0.8+0.2 = 0.6.
        if (distanceToTarget < maxDistance && distanceToTarget >= minDistance)
        {
            dogController.Throttle = (distanceToTarget - minDistance) / (maxDistance - minDistance) * vel + minThrottle;
        } else
        {
            if (distanceToTarget < minDistance)
            {
                dogController.Throttle = minThrottle;
            } else
            {
                dogController.Throttle = 1.0f;
            }
        }

        if (maxSpeed)
        {
            dogController.Throttle = 1.0f;
        }
    }

    void Start()
    {
        dogController = this.GetComponent<DogController>();
        dogController.Throttle = 0.2f;

        Transform textTransform = transform.FindChild("HealthText");
        if (textTransform != null)
        {
            healthText = textTransform.gameObject.GetComponent<TextMesh>();
        }

        targetDirection = rigidbody.transform.forward;
        wantedDirection = rigidbody.transform.forward;
    }

    private void UpdateAvoidDirection()
    {
        // The integer range excludes 3, so results are 0, 1 or 2, and up is chosen for 0.
        int rand = Random.Range(0, 3);

        switch (rand)
        {
        case 1:
            avoidDirection = rigidbody.transform.right;
            break;
        case 2:
            avoidDirection = rigidbody.transform.right*-1;
            break;
        default:
            avoidDirection = rigidbody.transform.up;
            break;
        }
    }

    void Update()
    {
        
        // While the level is disabled, motion is zeroed and no steering, firing or targeting runs.
        if (!Level.CurrentLevel.isEnabled)
        {
            rigidbody.velocity = new Vector3();
            rigidbody.angularVelocity = new Vector3();
            return;
        }
        if (targetObject == null)
        {


            if (dogController != null && dogController.team != null)
            {
                DogController targetDogController;

                targetDogController = dogController.team.GetClosestEnemyPlayer(rigidbody.position);
                if (targetDogController != null)
                {
                    targetObject = targetDogController.gameObject;  
                    teamTarget = true;
                }else
                {
                    teamTarget = false;
                }
            }
            
            if (targetObject == null)
            {
                return;
            }
        }
        
        bool castFrame = false;
        rayUpdFrameCount++;
        if (rayUpdFrameCount >= rayUpdFrameRate)
        {
            rayUpdFrameCount = 0;
            castFrame = true;
        }


        CalculateWantedDir();

        if (maxSpeed)
        {
            if (distanceToTarget > avoidPlayerDistance)
            {

                
                maxSpeed = false;
                objectHit = false;
            }
        }

        if (castFrame)
        {
            bool skipRay = false;

            // While avoiding and already within avoidDistance of the target, the ray is skipped
            // and nearObjectHit is cleared, so the current avoidDirection is kept.
            if (objectHit || nearObjectHit)
            {
                if (distanceToTarget < avoidDistance)
                {
                    nearObjectHit = false;
                    skipRay = true;
                }
            }

            if (!skipRay)
            {
                RaycastHit hit;

                // The ray starts RayCastStartDistance along the target direction and half a unit
                // up.
                Vector3 startPoint = transform.position + RayCastStartDistance*targetDirection + 0.5f*transform.up;

                if (Physics.Raycast(new Ray(startPoint, targetDirection), out hit, avoidDistance))
                {
                    // Once objectHit is set, later hits do not change the avoid direction; only a
                    // clear ray or the maxSpeed reset clears it.
                    if (!objectHit)
                    {
                        if (hit.collider.CompareTag("Dog"))
                        {
                            // A dog's collider has its grandparent compared with the target
                            // object. Other dogs are avoided, and the target is avoided only
                            // inside AvoidTargetDistance.
                            if (hit.collider.transform.parent.parent.gameObject != targetObject)
                            {
                                UpdateAvoidDirection();
                                objectHit = true;
                            }
                            else
                            {
                                if (distanceToTarget < AvoidTargetDistance)
                                {
                                    UpdateAvoidDirection();
                                    objectHit = true;
                                    maxSpeed = true;
                                }
                            }
                        }else
                        {
                            UpdateAvoidDirection();
                            objectHit = true;
                            // A non-dog obstacle closer than AvoidTargetDistance makes the bot
                            // head straight backward instead of sideways.
                            if (hit.distance < AvoidTargetDistance)
                            {
                                nearObjectHit = true;
                                avoidDirection = -this.rigidbody.transform.forward;
                            }
                        }
                    }
                }
                else
                {
                    maxSpeed = false;
                    objectHit = false;
                    wantedDirection = targetDirection;
                }
            }
        }

        // currentDirection was read before this frame's rotation, so the firing check uses the
        // previous facing.
        float gunAngle = Vector3.Angle(currentDirection, wantedDirection);

        if (distanceToTarget < FireBelowDistance & gunAngle < FireBelowAngle)
        {
            if (!objectHit)
            {

                dogController.SetFireGuns(true);
            }else
            {
                dogController.SetFireGuns(false);
            }

        }else
        {
            dogController.SetFireGuns(false);
        }

        // This reads as (not avoiding and farther than avoidDistance) or no team target; the
        // counter advances only on such frames.
        if (!objectHit && distanceToTarget > avoidDistance || !teamTarget)
        {
            if (dogController.team != null)
            {
                targUpdFrameCount++;
                if (targUpdFrameCount == targUpdFrameRate)
                {

                    targUpdFrameCount = 0;
                    DogController targetDogController;

                    targetDogController = dogController.team.GetClosestEnemyPlayer(rigidbody.position);
                    if (targetDogController != null)
                    {
                        targetObject = targetDogController.gameObject;  
                        teamTarget = true;
                    }else
                    {
                        teamTarget = false;
                    }
                }


            }
        }

    }
}
