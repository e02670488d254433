/*
 * Applies player state snapshots received from the network to this object's rigidbody. When
 * stateChanged is raised, Update snaps position and rotation to the snapshot, gives its angular
 * velocity to dogController and keeps its velocity. For the snapshot's UpdateTime it then moves
 * the body along that velocity each frame, so motion carries on between snapshots.
 */
using UnityEngine;
using Pixel.Server.Clients.DogFight.Data;

public class DogNetworkReceive : MonoBehaviour {
    internal DogController dogController;
    internal Player player;
    internal bool stateChanged = false;

    // Use this for initialization
    void Start () {
	    
    }

    float curUpdTime = 0;
    float curVelFac;
    Vector3 curVel = new Vector3();
    Vector3 curDir = new Vector3();

    Vector3 curPos = new Vector3();

    Quaternion curRot = new Quaternion();

    // Update is called once per frame
    void Update () {
        // The flag is cleared below, so each snapshot is applied exactly once.
        if (stateChanged) {
            Vector3 pos = Conv.Vector3ReqToVector3(player.state.Position);
            Quaternion rot = Conv.QuaternionReqToQuaternion(player.state.Rotation);
            
            curVel = Conv.Vector3ReqToVector3(player.state.Velocity);
            curDir = curVel.normalized;
            curVelFac = curVel.magnitude;

            curUpdTime = player.state.UpdateTime;

            curRot = rot;

            rigidbody.position = pos;
            rigidbody.rotation = rot;

            dogController.curRotationAcceleration = Conv.Vector3ReqToVector3(player.state.AngularVelocity);

            stateChanged = false;

            curPos = pos;
        }


            // Extrapolation window: with UpdateTime 0.1 and 0.02 s frames, the body advances by
            // velocity*deltaTime for five frames, then holds until the next snapshot.
            if (curUpdTime > 0) {

                Vector3 step =  curVel;
                step *= Time.deltaTime;
                Vector3 pos;
                rigidbody.position = pos = rigidbody.position + step;

                rigidbody.position = Vector3.Lerp(rigidbody.position, pos, Time.deltaTime);

                curUpdTime -= Time.deltaTime;
                if (curUpdTime < 0) {
                    curUpdTime = 0;
                }
            }
    }
}
