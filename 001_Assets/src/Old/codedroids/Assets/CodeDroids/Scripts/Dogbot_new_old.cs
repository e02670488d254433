/*
 * Steers a bot dog toward the nearest enemy. Each frame Update computes a point half a unit above
 * the body and a ray origin ahead of it. It then runs target steering followed by obstacle
 * handling and passes the resulting bodyAcc to the DogController as botAcceleration. Steering
 * turns the angle error to the target into a clamped acceleration and the distance into throttle,
 * and it picks a new target once per interval. Obstacle handling runs after steering, so while an
 * obstacle is flagged its result replaces the steering acceleration.
 */
using UnityEngine;

public class DogBot_New : MonoBehaviour
{
    internal DogController dogController;

    private float updateTargetInterval = 1.0f; // update target dog every second
    private DogController target;
    private Vector3 rbCenter = new Vector3();
    private Vector3 rbCenterFront = new Vector3();
    private Vector3 targetPos = new Vector3();
    private Vector3 targetDir = new Vector3(0, 0, 1);

    private bool hasTarget;

    public float RotationAcceleration = 0.2f;

    private float updateTargetTime;

    private float targetDistance;
    public float MinDistanceIn = 3.0f;
    public float MinDistanceOut = 10.0f;

    //obstacle
    private float obstacleUpdateTime;
    private float obstacleUpdateInterval = 0.2f;
    private float obstacleDistance = 10;
    private float obstacleAvoidDistance = 3;
    private Vector3 bodyAcc = new Vector3();
    private GameObject obstacleObject;
    private bool obstacleHit;
    private bool obstacleWantedHit;
    private Vector3 obstacleAvoidDir = new Vector3();

    /// <summary>
    /// The previous avoid decision is applied every frame, while the raycasts refresh that decision
    /// only every obstacleUpdateInterval seconds.
    /// </summary>
    void UpdateObstacle()
    {
        if(obstacleHit)
        {
            if(obstacleWantedHit)
            {
                bodyAcc = obstacleAvoidDir;
                dogController.Throttle = 1.0f;
            }else
            {
                // Blocked toward the target but clear straight ahead: steering is cancelled and
                // the bot goes straight at full throttle.
                bodyAcc = new Vector3(0, 0, 0);
                dogController.Throttle = 1.0f;
            }
        }

        float passedTime = Time.time - obstacleUpdateTime;
        if (passedTime < obstacleUpdateInterval)
        {
            return;
        }
        obstacleUpdateTime = Time.time;     
        RaycastHit hit = new RaycastHit();
        // The forward ray picks a random avoid direction only on the frame it first comes within
        // obstacleAvoidDistance. That direction stays until the forward ray hits nothing within
        // obstacleDistance.
        if (Physics.Raycast(new Ray(rbCenterFront, this.rigidbody.transform.forward), out hit, obstacleDistance)) // front free ray
        {
            float dist = Vector3.Distance(rbCenter, hit.point);
            if (!obstacleWantedHit && dist < obstacleAvoidDistance)
            {
                obstacleWantedHit = true;
                // Random.Range with integer arguments excludes the upper bound, so 0 to 3 selects
                // one of the four axis directions.
                int randInt = Random.Range(0, 4);
                switch (randInt)
                {
                case 0:
                    obstacleAvoidDir = new Vector3(1, 0, 0);
                    break;
                case 1:
                    obstacleAvoidDir = new Vector3(-1, 0, 0);
                    break;
                case 2:
                    obstacleAvoidDir = new Vector3(0, 1, 0);
                    break;
                case 3:
                    obstacleAvoidDir = new Vector3(0, -1, 0);
                    break;
                }
            }
        }else
        {
            obstacleWantedHit = false;
        }
  
        // The second ray looks toward the target. A hit closer than obstacleAvoidDistance sets
        // obstacleHit, which is cleared only when this ray hits nothing at all.
        if (Physics.Raycast(new Ray(rbCenterFront, targetDir), out hit, obstacleDistance)) // wanted ray
        {
            obstacleObject = hit.collider.gameObject;
            bool isDogObstacle = obstacleObject.CompareTag("Dog");
            float dist = Vector3.Distance(rbCenter, hit.point);
            if (!isDogObstacle)
            {
                if (dist < obstacleAvoidDistance)
                {
                    obstacleHit = true;
                }
            }else
            {

                // A hit on a collider tagged Dog is traced to its grandparent to find that dog's
                // DogController.
                DogController dog = obstacleObject.transform.parent.parent.gameObject.GetComponent<DogController>();
                if(dog != target)
                {
                    if (dist < obstacleAvoidDistance)
                    {
                        obstacleHit = true;
                    }
                }else
                {
                    if (dist < obstacleAvoidDistance)
                    {
                        obstacleHit = true;                                           
                    }
                }
            }
        }else
        {
            obstacleObject = null;
            obstacleHit = false;
        }
    }

    void UpdateTargetObject()
    {
        UpdateTargetObject(false);
    }

    public enum VectorAxis
    {
        X,
        Y,
        Z,
    }

    /// <summary>
    /// Projects both vectors onto the plane perpendicular to the chosen axis and returns a signed
    /// angle in that plane.
    /// </summary>
    private float Vector2Angle(Vector3 from, Vector3 vec, VectorAxis axis)
    {
        switch (axis)
        {
        case VectorAxis.Y:
            return Vector2Angle(new Vector2(from.x, from.z), new Vector2(vec.x, vec.z), axis);
        case VectorAxis.Z:
            return Vector2Angle(new Vector2(from.x, from.y), new Vector2(vec.x, vec.y), axis);
        default:
            return Vector2Angle(new Vector2(from.y, from.z), new Vector2(vec.y, vec.z), axis);
        }
    }
    private float Vector2Angle(Vector2 from, Vector2 vec, VectorAxis axis)
    {
        float angle = Vector2.Angle(from, vec);
        // The sign comes from the dot product with vec rotated a quarter turn. Example: from (1,0)
        // and vec (0,1) give 90 degrees and a dot of 1, so the result stays +90.
        float sign = Vector2.Dot(new Vector2(from.x, from.y), new Vector2(vec.y, -vec.x));
        
        if (sign < 0)
        {
            angle = -angle;
        }
        return angle;
    }


    /// <summary>
    /// When now is false, target reselection waits for updateTargetInterval seconds, but steering
    /// toward the current target still runs every call.
    /// </summary>
    void UpdateTargetObject(bool now)
    {
        if (hasTarget)
        {
            targetPos = target.rigidbody.position;
            // The aim point is raised half a unit along the target's up, matching the raise
            // applied to this bot's own rbCenter.
            targetPos += target.rigidbody.transform.up*0.5f;
            targetDir = targetPos - rbCenter;
            targetDir.Normalize();

            Quaternion curQuat = Quaternion.LookRotation(this.rigidbody.transform.forward);
            Quaternion tarQuat = Quaternion.LookRotation(targetDir);
            // Euler differences are wrapped into -180 to 180. Example: a current yaw of 350 and a
            // target yaw of 10 give 340, which becomes -20.
            Vector3 delAngles = curQuat.eulerAngles - tarQuat.eulerAngles;
            delAngles.x %= 360;
            delAngles.y %= 360;

            float angleY = delAngles.x;
            float angleX = delAngles.y;

            if(angleY < -180)
            {
                angleY = 360 + angleY;
            }
            if(angleX < -180)
            {
                angleX = 360 + angleX;
            }

            if(angleX > 180)
            {
                angleX = angleX - 360;
            }
            if(angleY >180)
            {
                angleY = angleY - 360;
            }

            float angleYAbs = Mathf.Abs(angleY);
            float angleXAbs = Mathf.Abs(angleX);

            float defAngle = 2;
            float actingAngle = 10;
            float acc = RotationAcceleration;

            bodyAcc = new Vector3();

            // The response has three zones: no acceleration within 2 degrees, full
            // RotationAcceleration beyond 10 degrees, and a proportional value in between.
            // Example: 5 degrees with acc 0.2 gives 0.1.
            if(angleY > defAngle)
            {
                if (angleYAbs > actingAngle)
                {
                    bodyAcc.x = -acc;
                   
                }else
                {
                    bodyAcc.x = -acc * angleYAbs / actingAngle;
                }
            }else if(angleY < -defAngle)
            {
                if (angleYAbs > actingAngle)
                {
                    bodyAcc.x = acc;
                   
                }
                else
                {
                    bodyAcc.x = acc * angleYAbs / actingAngle;
                }
            }

            if(angleX > defAngle)
            {
                if (angleXAbs > actingAngle)
                {
                    bodyAcc.y = acc;
                   
                }
                else
                {
                    bodyAcc.y = acc * angleXAbs / actingAngle;
                }
            }else if(angleX < -defAngle)
            {
                if (angleXAbs > actingAngle)
                {
                    bodyAcc.y = -acc;
                   
                }
                else
                {
                    bodyAcc.y = -acc * angleXAbs / actingAngle;
                }
            }


            float throttle = 0;
            // Throttle is 0 at or inside MinDistanceIn, 1 beyond MinDistanceOut, and linear in
            // between. Example: 3 and 10 with a distance of 6.5 give 0.5.
            if (targetDistance < MinDistanceOut)
            {
                if (targetDistance > MinDistanceIn)
                {
                    throttle = (targetDistance - MinDistanceIn) / (MinDistanceOut - MinDistanceIn);
                }else
                {
                    throttle = 0;
                }
            }else
            {
                throttle = 1;
            }
            dogController.Throttle = throttle;
        }

        float passedTime = Time.time - updateTargetTime;
        if (passedTime < updateTargetInterval && !now)
        {
            return;
        }
        updateTargetTime = Time.time;
        target = dogController.team.GetClosestEnemyPlayer(dogController.rigidbody.position);
        // Uses targetPos as last computed above for the target held before this call.
        targetDistance = Vector3.Distance(rbCenter, targetPos);
        hasTarget = target != null;
    }

    void OnGUI()
    {
        // Debug lines last 0.01 s, so they show only while they are redrawn.
        Debug.DrawLine(rbCenter, targetPos, Color.yellow, 0.01f, false);
        Debug.DrawRay(rbCenterFront, targetDir, Color.red, 0.01f, false);
        Debug.DrawRay(rbCenterFront, this.rigidbody.transform.forward, Color.green, 0.01f, false);
    }

    void Start()
    {
        dogController = gameObject.GetComponent<DogController>();
        dogController.IsPlayer = false;
        // hasTarget is still false here, so only the immediate target search runs.
        UpdateTargetObject(true);
    }
	
    void Update()
    {
        rbCenter = rigidbody.transform.position + rigidbody.transform.up * 0.5f;
        // Rays start half a unit from rbCenter toward the last target direction.
        rbCenterFront = rbCenter + targetDir*0.5f;

        UpdateTargetObject();
        UpdateObstacle();

        dogController.botAcceleration = bodyAcc;
    }
}
