/*
 * Packs a networked rigid body's id, position, rotation, velocity and angular velocity into a byte
 * array, and reads such an array back into the fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class MoveableData
{
    internal int id = -1;
    internal Vector3 pos = new Vector3();
    internal Quaternion rot = new Quaternion();
    internal Vector3 vel = new Vector3();
    internal Vector3 angVel = new Vector3();

    public void SetMoveableStateData(byte[] data)
    {
        // Read offsets 0, 4, 16, 32 and 44 assume a 4-byte id, 12-byte vectors and a 16-byte
        // quaternion, in the same order GetMoveableStateData writes them.
        id = BitConverter.ToInt32(data, 0);
        pos = Misc.Vector3FromByteArray(data, 4);
        rot = Misc.QuaternionFromByteArray(data, 16);
        vel = Misc.Vector3FromByteArray(data, 32);
        angVel = Misc.Vector3FromByteArray(data, 44);
    }

    public byte[] GetMoveableStateData()
    {
        List<byte> bytes = new List<byte>();
        bytes.AddRange(BitConverter.GetBytes(id));
        bytes.AddRange(Misc.Vector3ToByteArray(pos));
        bytes.AddRange(Misc.QuaternionToByteArray(rot));
        bytes.AddRange(Misc.Vector3ToByteArray(vel));
        bytes.AddRange(Misc.Vector3ToByteArray(angVel));

        return bytes.ToArray();
    }
}
