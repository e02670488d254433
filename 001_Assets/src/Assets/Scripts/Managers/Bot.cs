/*
 * Steers this object toward the current level's player, leading the player's position by 0.1
 * seconds of velocity, while moving it forward at a fixed speed. Every Gun under its _Guns child
 * is switched on or off together. Firing is on only while the aim is within 10 degrees and the
 * predicted target is closer than 80 units.
 */
using UnityEngine;
using System.Collections.Generic;

public class Bot : MonoBehaviour {

    public Material BodyMaterial;

    GameObject targetObject = null;

    Vector3 wantedDirection = new Vector3();
    Vector3 currentDirection = new Vector3();
    Vector3 targetPos = new Vector3();

    public float AngleSpeed = 3.0f;
    List<Gun> guns = new List<Gun>();
    bool doFire;
    float distanceToTarget;

	void CalculateWantedDir() {
        float targetTime = 0.1f;
        // Aims at where the target will be 0.1 seconds from now. This method also refreshes
        // currentDirection and distanceToTarget, which the fire check in Update reads.
        targetPos = targetObject.transform.position + (targetObject.rigidbody.velocity * targetTime);
        Vector3 wantedDir = targetPos - (transform.rigidbody.transform.position);
        wantedDir.Normalize();
        wantedDirection = wantedDir;
        currentDirection = transform.rigidbody.transform.forward;

        distanceToTarget = Vector3.Distance(targetPos, transform.rigidbody.transform.position);
    }

	void Start () {
        GameObject gunObjs = transform.FindChild("_Guns").gameObject;

        int childCount = gunObjs.transform.childCount;
        for (int i = 0; i < childCount; i++) {

            GameObject gunObj = gunObjs.transform.GetChild(i).gameObject;
            Gun gun = gunObj.GetComponent<Gun>();
            guns.Add(gun);
        }
	}
	
	// Update is called once per frame
	void Update () {

        if (targetObject == null)
        {
            targetObject = Level.CurrentLevel.player.gameObject;
        }

        CalculateWantedDir();

        float tensionZ = 4.0f;
        float velZ = 10.0f;

        Vector3 directionV = currentDirection;
        directionV.x = Misc.TensionValue(currentDirection.x, wantedDirection.x, -10000, 10000, 1.0f, Time.deltaTime * tensionZ);
        directionV.y = Misc.TensionValue(currentDirection.y, wantedDirection.y, -10000, 10000, 1.0f, Time.deltaTime * tensionZ);
        directionV.z = Misc.TensionValue(currentDirection.z, wantedDirection.z, -10000, 10000, 1.0f, Time.deltaTime * tensionZ);

        // Turns the blended direction into a world point for LookAt, offset from the rigidbody
        // position.
        directionV = (rigidbody.position + directionV);

        transform.position = transform.position + ((transform.rigidbody.transform.forward) * (Time.deltaTime * velZ));
        transform.LookAt(directionV);

        // currentDirection was captured before LookAt, so this compares against the forward vector
        // from before this frame's turn.
        float angle = Vector3.Angle(wantedDirection, currentDirection);
        float accuracy = 10.0f;
        float dist = 80.0f;

		if (angle < accuracy && distanceToTarget < dist)
        {
            // Gun flags are written only when the firing state changes, not every frame.
            if (!doFire)
            {
                doFire = true;
                foreach (Gun gn in guns)
                {
                    gn.Fire = true;
                }
            }
        }
        else if (doFire)
        {
            doFire = false;
            foreach (Gun gn in guns)
            {
                gn.Fire = false;
            }
        }
	}
}
