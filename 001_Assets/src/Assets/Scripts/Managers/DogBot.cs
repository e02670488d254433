/*
 * Runs a computer-controlled dog by writing steering acceleration, throttle, gun and roll commands
 * into its DogController. Each Update recomputes three reference points and then calls
 * UpdateTargetObject, which aims at the chosen enemy or a nearby pickup. UpdateObstacle runs next
 * and may replace that steering, and the result in bodyAcc is then copied to the controller.
 * Target, obstacle and closest-enemy checks each run on their own timers. Killed detaches the bot
 * from opposing bots that target it and from its team before destroying it.
 */
using System;
using UnityEngine;

public class DogBot : MonoBehaviour {

    internal DogController dogController;

    internal DogController target = null;
	
	bool hasTarget = false;
	float updateTargetTime = 0;
	float updateTargetInterval = 0.5f;

	Vector3 rbCenter = new Vector3();
	Vector3 rbCenterFront = new Vector3();
	Vector3 rbCenterTarg = new Vector3();
	
	float targetDistance = 0;
	
	Vector3 targetPos = new Vector3();
	Vector3 targetDir = new Vector3(0, 0, 1);
	
	public float RotationAcceleration = 0.7f;
	public float MinDistanceIn = 1f;
	public float MinDistanceOut = 7f;
	
	float obstacleUpdateInterval = 0.4f;
	float obstacleUpdateTime = 0;
	GameObject obstacleObject = null;
	float obstacleDistance = 10f;
	float obstacleAvoidDistance = 6f;

    Vector3 bodyAcc = new Vector3();
    bool obstacleHit = false;
    bool obstacleTargetHit = false;
	/// <summary>
	/// Dodge direction picked when an obstacle is first seen. It is kept until the forward ray
	/// reports clear.
	/// </summary>
	Vector3 obstacleAvoidAcc = new Vector3(1, 0, 0); 

	public float FireBelowAngle = 10;
	public float FireBelowDistance = 10;
	float currentTargetAngle = 0;

	DogController closestEnemy = null;
	float closestEnemyUpdateInterval = 0.5f;
	float closestEnemyUpdateTime = 0f;
	internal float ClosestEnemyMinDistance = 10f;
	internal float ClosestEnemyRollDistance = 4f;
	
	bool hasCloseEnemy = false;

    internal Path trackPath = null;

    internal bool followPath = false;

    public bool moveEnabled = true;
	void Start () {
        dogController = gameObject.GetComponent<DogController>();
        dogController.IsPlayer = false;

        dogController.playerShield.shTexRend = Level.CurrentLevel.playerShieldTextureRenderer;
        dogController.playerShield.Initialize();

        UpdateTargetObject(true);

        if (followPath)
        {
            // Path bots start at path position 0, facing the point at position 1 with world up.
            dogController.rigidbody.position = trackPath.GetValueAtPos(0.0f);
            dogController.rigidbody.rotation = Quaternion.LookRotation(trackPath.GetValueAtPos(1.0f) - dogController.rigidbody.position, new Vector3(0.0f, 1.0f, 0.0f));
        }
		
	}

    internal void Killed()
    {
        // Every bot on another team that is chasing this dog drops it, so none keeps a reference
        // to the object about to be destroyed.
        foreach (Team team in Level.CurrentLevel.Teams)
        {
            if (team != dogController.team)
            {
                foreach (DogController dg in team.ActivePlayers)
                {
                    DogBot bot = dg.GetComponent<DogBot>();
                    if (bot != null && bot.target == dogController)
                    {
                        bot.target = null;
                        bot.hasTarget = false;
                    }
                }
            }
        }

        dogController.team.ActivePlayers.Remove(dogController);
        dogController.Release();
        dogController.gameObject.SetActiveRecursively(false);

        this.gameObject.SetActiveRecursively(false);

        GameObject.Destroy(this.gameObject);
	}

	void UpdateObstacle()
    {
        if (!moveEnabled)
        {
            return;
        }

        // This override runs every frame, not only on the timed raycasts. If the way to the target
        // is blocked, bodyAcc becomes the dodge vector when the forward ray is also blocked,
        // otherwise zero, with full throttle either way. Update calls this after
        // UpdateTargetObject, so it replaces the target steering.
        if (obstacleTargetHit)
        {
            if (obstacleHit)
            {
                bodyAcc = this.obstacleAvoidAcc * this.RotationAcceleration;
                dogController.Throttle = 1f;
            }
            else
            {
                bodyAcc = new Vector3();
                dogController.Throttle = 1f;

            }
        }

		float dt = Time.time - obstacleUpdateTime;
		// Raycasts below run at most once every 0.4 seconds. The override above still uses their
		// last results.
		if(dt < obstacleUpdateInterval) {
			return;
		}
		
		obstacleUpdateTime = Time.time;

        if (obstacleHit && obstacleDistance < MinDistanceOut)
        {
            dogController.DoRoll(DogController.DogRollType.Left);
        }

        RaycastHit hit = new RaycastHit();
        if (Physics.Raycast(new Ray(rbCenterFront, dogController.rigidbody.transform.forward), out hit, obstacleDistance))
        {
            bool isPickUpItem = hit.collider.CompareTag("PickupItem");
            if (!isPickUpItem)
            {
                float obstacleDist = Vector3.Distance(rbCenter, hit.point);
                // Only hits within 6 units of the body centre count, out of the 10-unit ray.
                if (obstacleDist < obstacleAvoidDistance)
                {
                    // A direction is chosen only on the first detection: +X, -X, +Y or -Y at equal
                    // odds, scaled to length 0.7, and kept while the obstacle stays.
                    if (!obstacleHit)
                    {
                        int randDir = UnityEngine.Random.Range(0, 4);
                        switch (randDir)
                        {
                            case 0:
                                obstacleAvoidAcc = new Vector3(1, 0, 0);
                                break;
                            case 1:
                                obstacleAvoidAcc = new Vector3(-1, 0, 0);
                                break;
                            case 2:
                                obstacleAvoidAcc = new Vector3(0, 1, 0);
                                break;
                            case 3:
                                obstacleAvoidAcc = new Vector3(0, -1, 0);
                                break;
                        }

                        obstacleAvoidAcc *= 0.7f;

                        obstacleHit = true;
                    }

                }
                else
                {
                    obstacleHit = false;
                }
            }
            else
            {
                obstacleHit = false;
            }

        }
        else
        {
            obstacleHit = false;
        }

        if ((Physics.Raycast(new Ray(rbCenterTarg, this.targetDir), out hit, obstacleDistance)))
        {
            float obstacleDist = Vector3.Distance(rbCenter, hit.point);
            obstacleObject = hit.collider.gameObject;

            if (obstacleDist < obstacleAvoidDistance)
            {
                obstacleTargetHit = true;
            }
            else
            {
                obstacleTargetHit = false;
            }
        }
        else
        {
            obstacleObject = null;
            obstacleTargetHit = false;
        }
	}
	
	void UpdateTargetObject()
    {
        if (!moveEnabled)
        {
            return;
        }

        UpdateTargetObject(false);
	}

    public enum VectorAxis { X, Y, Z }
    
    /// <summary>
    /// Projects both vectors onto the plane normal to the given axis: Y uses x,z, Z uses x,y, and X
    /// (the fallback) uses y,z.
    /// </summary>
    float Vector2Angle(Vector3 from, Vector3 vec, VectorAxis axis)
    {
        switch (axis)
        {
            case VectorAxis.Y:
                return Vector2Angle(new Vector2(from.x, from.z), new Vector2(vec.x, vec.z), axis);
            case VectorAxis.Z:
                return Vector2Angle(new Vector2(from.x, from.y), new Vector2(vec.x, vec.y), axis);
        }

        return Vector2Angle(new Vector2(from.y, from.z), new Vector2(vec.y, vec.z), axis);
    }

    float Vector2Angle(Vector2 from, Vector2 vec, VectorAxis axis)
    {
        float angle = Vector2.Angle(from, vec);

        // The dot with vec turned a quarter turn is the 2D cross product and gives the sign. From
        // (1,0) to (0,1) yields +90, and from (0,1) to (1,0) yields -90.
        float cross = Vector2.Dot(new Vector2(from.x, from.y), new Vector2(vec.y, -vec.x));

        if (cross < 0)
        {
            angle = -angle;
        }

        return angle;
    }

    void UpdateTargetObject(bool now)
    {
        if (!moveEnabled)
        {
            return;
        }

		// Steering runs every frame while a target exists. The target itself is only re-chosen on
		// the interval at the end of this method.
		if(hasTarget && gameObject.active) {

			GameObject targetObj = target.gameObject;
			if(targetObj != null) {
				
                bool isPickup = false;

				targetPos = targetObj.transform.position;
				targetPos += targetObj.transform.up * 0.5f;

                // targetDistance is refreshed only for team bots not on a path. Otherwise the last
                // value, or 0 at start, is used for pickups, firing and throttle.
                if (!this.followPath && this.dogController.team != null)
                {
                    targetDistance = Vector3.Distance(rbCenter, targetPos);
                }

                // A close pickup wins when the enemy is farther away than the pickup-distance
                // setting. The bot then steers at the pickup and holds fire.
                if (dogController.hasClosePickupItem && targetDistance > dogController.closePickupItemDistance)
                {
                    targetObj = dogController.closePickupItem.gameObject;
                    isPickup = true;
                }

                targetPos = targetObj.transform.position;
                targetPos += targetObj.transform.up * 0.5f;
               
                targetDir = targetPos - rbCenter;
                targetDir.Normalize();
				
				currentTargetAngle = Vector3.Angle(targetDir, dogController.rigidbody.transform.forward);
				
				// Guns fire only when aimed at an enemy, not a pickup, within FireBelowAngle
				// degrees and closer than FireBelowDistance.
				if (!isPickup & currentTargetAngle < FireBelowAngle & targetDistance < FireBelowDistance)
                {
					dogController.SetFireGuns(true);

				}
				else
                {
					dogController.SetFireGuns(false);
				}

				Quaternion bodyRot = Quaternion.LookRotation(dogController.rigidbody.transform.forward);
				Quaternion wantedRot = Quaternion.LookRotation(targetDir);
				
				// Both Euler sets lie in 0..360, so the difference is within -360..360. The steps
				// below wrap it into -180..180: a yaw of 350 against a wanted 10 gives 340, then
				// -20.
				Vector3 vecAngle = bodyRot.eulerAngles - wantedRot.eulerAngles;
				
				vecAngle.x = vecAngle.x % 360;
				vecAngle.y = vecAngle.y % 360;
				
				float angZ = vecAngle.x;
				float angX = vecAngle.y;
				
				if (angZ < -180)
				{
					angZ = 360 + angZ;
				}
				if (angX < -180)
				{
					angX = 360 + angX;
				}
				
				if (angX > 180)
				{
					angX = angX - 360;
				}
				
				if (angZ > 180)
				{
					angZ = angZ - 360;
				}
				
				float angZA = Mathf.Abs(angZ);
				float angXA = Mathf.Abs(angX);
				
				float peakAngle = 0;
				float accAngle = 10;
				float minAngle = 3;
				// Each axis gets full rotAcc (0.175 with the default 0.7) beyond 10 degrees and is
				// scaled by angle/7 below that, so 5 degrees gives 0.175 × 5/7 = 0.125. With
				// peakAngle 0, any non-zero error steers.
				float rotAcc = RotationAcceleration * 0.25f;
				
				this.bodyAcc = new Vector3();
				
				if (angZ > peakAngle)
				{
					this.bodyAcc.x = -rotAcc;  // right
					if (angZA < accAngle)
					{
						this.bodyAcc.x = -rotAcc * angZA / (accAngle - minAngle);  // right
					}
				}
				else if (angZ < -peakAngle)
				{
					this.bodyAcc.x = rotAcc; // left
					if (angZA < accAngle)
					{
						this.bodyAcc.x = rotAcc * angZA / (accAngle - minAngle);
					}
				}
				
				if (angX > peakAngle)
				{
					this.bodyAcc.y = rotAcc; // up
					
					if (angXA < accAngle)
					{
						this.bodyAcc.y = rotAcc * angXA / (accAngle - minAngle);
					}
				}
				else if (angX < -peakAngle)
				{
					this.bodyAcc.y = -rotAcc; // down
					if (angXA < accAngle)
					{
						this.bodyAcc.y = -rotAcc * angXA / (accAngle - minAngle);
					}
				}
				
				// The right/left axis is doubled and the up/down axis tripled after the scaling
				// above.
				bodyAcc.x *= 2f;
				bodyAcc.y *= 3f;
				
				float throttle = 0;
				
				// Throttle ramps linearly from 0 at MinDistanceIn to 1 at MinDistanceOut. With 1
				// and 7, a distance of 4 gives (4 - 1)/6 = 0.5.
				if (targetDistance < MinDistanceOut)
				{
					if (targetDistance > MinDistanceIn)
					{
                        throttle = (targetDistance - MinDistanceIn) / (MinDistanceOut - MinDistanceIn);  // value between (0..1)
					}
                    else
                    {
                        throttle = 0.0f;
                    }
				}
				else
				{
					throttle = 1.0f;
				}
				
				dogController.Throttle = throttle;
			}
		}	

		float dt = Time.time - updateTargetTime;
		if(dt < updateTargetInterval && !now) {
			return;
		}
		
		updateTargetTime = Time.time;
		
        // Path followers keep their current target, and a bot with no team and no path loses its
        // target.
        if (!followPath && this.dogController.team != null)
        {

            target = this.dogController.team.GetClosestEnemyPlayer(this.dogController.rigidbody.position);
            hasTarget = (target != null);
        }
        else if (!followPath)
        {
            hasTarget = false;
        }
	}

    void OnCollisionEnter(Collision collision)
    {
        dogController.DoRoll(DogController.DogRollType.Back);
    }


	// Update is called once per frame
	void Update () {
        // Reference points for the raycasts and distances: the body centre 0.5 up, a point 0.5
        // ahead of it, and a point 0.5 along the last target direction.
        rbCenter = dogController.rigidbody.transform.position + dogController.rigidbody.transform.up * 0.5f;
        rbCenterFront = rbCenter + dogController.rigidbody.transform.forward * 0.5f;
        rbCenterTarg = rbCenter + this.targetDir * 0.5f;

		UpdateTargetObject();
		UpdateObstacle();


        // A disabled bot sends zero acceleration. Both calls above also return early in that case,
        // so bodyAcc is left unchanged.
        if (!moveEnabled)
        {
            dogController.botAcceleration = new Vector3();
            return;
        }

		dogController.botAcceleration = this.bodyAcc;

		float dt = Time.time - closestEnemyUpdateTime;
        // The closest enemy is refreshed every 0.5 seconds, independently of the steering target,
        // for the close-range roll below.
        if (dt > closestEnemyUpdateInterval)
        {
            closestEnemyUpdateTime = Time.time;

            if (this.dogController.team != null)
            {
                closestEnemy = this.dogController.team.GetClosestEnemyPlayer(this.dogController.rigidbody.position);
            }
            else
            {
                closestEnemy = null;
            }
            hasCloseEnemy = (closestEnemy != null);
        }

		if(hasCloseEnemy) {

            if (this.dogController == null)
            {
                return;
            }

            if (!this.dogController.gameObject.active)
            {
                return;
            }

            if (closestEnemy == null)
            {
                return;
            }
            
            if (!closestEnemy.gameObject.active)
            {
                return;
            }

			float distance = Vector3.Distance(this.dogController.rigidbody.position, closestEnemy.transform.position);
			Vector3 eDir = closestEnemy.transform.position - this.dogController.gameObject.transform.position;
            
			eDir.Normalize();
			
            float angle = Misc.Vector3Angle(this.dogController.transform.forward, eDir);
			
			bool slowPlayer = false;

            

			if (distance < ClosestEnemyRollDistance)
            {
				
                float rollAngle = 40f;
                // Within 4 units, an angle in the band 140..220 triggers a random left or right
                // roll, and one in -220..-140 a back roll. Clearing hasCloseEnemy stops further
                // rolls until the next refresh.
                if (angle > (180f - rollAngle) & angle < (180f + rollAngle))
                {
					hasCloseEnemy = false;
                    int randDir = UnityEngine.Random.Range(0, 2);
                    if (randDir == 0)
                    {
                        dogController.DoRoll(DogController.DogRollType.Left);
                    }
                    else
                    {
                        dogController.DoRoll(DogController.DogRollType.Right);
                    }
				} else if (angle > (-180f - rollAngle) & angle < (-180f + rollAngle)) {
					slowPlayer = true;
					hasCloseEnemy = false;
					dogController.DoRoll(DogController.DogRollType.Back);
				}
			}
			
			if (distance < ClosestEnemyMinDistance)
            {
				if (slowPlayer)
                {
					// After a back roll within ClosestEnemyMinDistance, throttle is set to full,
					// replacing the value UpdateTargetObject wrote this frame.
					dogController.Throttle = 1.0f;
				}
			}
		}
	}
}
