/*
 * MonoFlop is a one-shot timer whose owner calls Update each frame; Tick fires once after Interval
 * seconds from Begin. Moveable syncs a rigidbody over the network through one shared MoveableData.
 * On the master it samples the body and sends the serialized bytes at most four times a second
 * while the body is awake, plus once when it falls asleep. On other clients it applies the stored
 * data to the body, easing pose when no velocities are received. stateChanged gates applying data
 * when velocities are received and is cleared after each non-master frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class MonoFlop
{

   float startTime;
   public float Interval;

   bool isRunning = false;

   public MonoFlop()
   {
   }
   public MonoFlop(float interval)
   {
       Interval = interval;
   }

   public event EventHandler Tick;
   private void RaiseDone()
   {
       if (Tick != null)
           Tick(this, EventArgs.Empty);
   }

   public void Begin()
   {
       startTime = Time.time;
       isRunning = true;
   }

   /// <summary>
   /// After Interval seconds it stops and raises Tick once; it stays idle until Begin is called
   /// again.
   /// </summary>
   public void Update()
   {
       if (isRunning)
       {
           float time = Time.time - startTime;
           if (time >= Interval)
           {
               isRunning = false;
               startTime = Time.time;
               RaiseDone();
           }
       }
   }



}

public class Moveable : MonoBehaviour
{
    private bool pEnabled = true;
    private float updateTime = 0.0f;
    /// <summary>
    /// 0.25 s, so the master sends at most four updates a second while the body is awake.
    /// </summary>
    private float updateInterval = 1.0f / 4.0f;

    /// <summary>
    /// Shared by both directions: the master fills it from the rigidbody and other clients apply
    /// it.
    /// </summary>
    internal MoveableData data = new MoveableData();

    internal bool stateChanged = false;

    private bool isSleeping = true;


    public bool receivePosition = true;
    public bool receiveRotation = true;
    public bool receiveVelocity = true;
    public bool receiveAngularVelocity = true;

    private bool receiveAnyVelocity = false;

    private float prevSetDataTime = -1.0f;



    public void UpdateRigidBody()
    {
        float sinceLast = 0.0f;
        // -1 marks the first call, which leaves sinceLast at 0 so the lerps below don't move the
        // body yet.
        if (prevSetDataTime == -1.0f)
        {
            prevSetDataTime = Time.time;
        }
        else
        {
            sinceLast = Time.time - prevSetDataTime;
            prevSetDataTime = Time.time;
        }

        receiveAnyVelocity = receiveVelocity || receiveAngularVelocity;

        if (receivePosition)
        {
            // When velocities are received, the pose snaps to the data and physics carries it on.
            // Otherwise it eases by the elapsed time: 0.25 s since the last call covers a quarter
            // of the remaining gap, and one second or more reaches the data.
            if (receiveAnyVelocity)
            {
                rigidbody.position = data.pos;
            }
            else
            {
                rigidbody.position = Vector3.Lerp(rigidbody.position, data.pos, sinceLast);
            }
        }

        if (receiveRotation)
        {
            if (receiveAnyVelocity)
            {
                rigidbody.rotation = data.rot;
            }
            else
            {
                rigidbody.rotation = Quaternion.Lerp(rigidbody.rotation, data.rot, sinceLast);
            }
        }

        if (receiveVelocity)
        {
            rigidbody.velocity = data.vel;
        }

        if (receiveAngularVelocity)
        {
            rigidbody.angularVelocity = data.angVel;
        }

        
    }

    public void UpdateCurrentData()
    {
        data.pos = rigidbody.position;
        data.rot = rigidbody.rotation;
        data.vel = rigidbody.velocity;
        data.angVel = rigidbody.angularVelocity;
    }

    /// <summary>
    /// Same byte layout as MoveableData, written straight into data.
    /// </summary>
    public void SetMoveableStateData(byte[] bdata)
    {
        data.id = BitConverter.ToInt32(bdata, 0);
        data.pos = Misc.Vector3FromByteArray(bdata, 4);
        data.rot = Misc.QuaternionFromByteArray(bdata, 16);
        data.vel = Misc.Vector3FromByteArray(bdata, 32);
        data.angVel = Misc.Vector3FromByteArray(bdata, 44);
    }

    public byte[] GetMoveableStateData()
    {
        List<byte> bytes = new List<byte>();
        bytes.AddRange(BitConverter.GetBytes( data.id ));
        bytes.AddRange(Misc.Vector3ToByteArray( data.pos ));
        bytes.AddRange(Misc.QuaternionToByteArray( data.rot ));
        bytes.AddRange(Misc.Vector3ToByteArray( data.vel ));
        bytes.AddRange(Misc.Vector3ToByteArray( data.angVel ));

        return bytes.ToArray();
    }

    // Use this for initialization
    void Start()
    {
        // Without a rigidbody the component does nothing each frame.
        pEnabled = rigidbody != null;
        if (rigidbody != null)
        {
            rigidbody.sleepVelocity = 0.01f;
        }

        receiveAnyVelocity = receiveVelocity || receiveAngularVelocity;
    }


	// Update is called once per frame
	void Update ()
    {
        if (!pEnabled) return;
        bool doUpdate = false;
        if (Time.time - updateTime > updateInterval)
        {
            updateTime = Time.time;
            doUpdate = true;
        }

        bool isMaster = DogFight.Current.IsMaster;

        // While the body is awake the master sends on the timer; when it falls asleep the master
        // sends once more so clients get the resting pose.
        if (!rigidbody.IsSleeping())
        {
            if (isMaster && doUpdate)
            {
                UpdateCurrentData();
                DogFight.netClient.SendMoveableState( GetMoveableStateData() );
            }

            if (isSleeping)
            {
                isSleeping = false;
            }
        }
        else
        {
            if (!isSleeping)
            {
                isSleeping = true;

                if (isMaster)
                {
                    UpdateCurrentData();
                    DogFight.netClient.SendMoveableState( GetMoveableStateData() );
                }
            }
        }

        // Non-masters apply the data every frame when easing, but only after stateChanged when
        // velocities are received.
        if (!isMaster)
        {
            if (!receiveAnyVelocity || stateChanged)
            {
                UpdateRigidBody();
            }

            stateChanged = false;
        }

	}
}
