/*
 * Packs a movable object's id, position, rotation, velocity and angular velocity into one byte
 * array for sending, using the Conv helpers for the vector and quaternion parts.
 */
using System;
using System.Collections.Generic;
using Pixel.Server.Clients.DogFight.Data.Requests;
using Pixel.Server.Utils;

namespace Pixel.Server.Clients.DogFight.Data
{
	class Movable
	{
		public int id;
		public Vector3 pos;
		public Quaternion rot;
		public Vector3 vel;
		public Vector3 angvel;
		
		public Movable()
		{
			id = 0;
			pos = new Vector3();
			rot = new Quaternion();
			vel = new Vector3();
			angvel = new Vector3();
		}
		public Movable(int ID, Vector3 Pos, Quaternion Rot, Vector3 Vel, Vector3 AngVel)
		{
			id = ID;
			pos = Pos;
			rot = Rot;
			vel = Vel;
			angvel = AngVel;
		}
		
		/// <summary>
		/// The layout is a 4-byte id, then pos, rot, vel and angvel in that order; Conv's readers
		/// take their components at 4-byte steps, in the same order.
		/// </summary>
		public byte[] GetMoveableStateData()
		{
			List<byte> res = new List<byte>();
			res.AddRange(BitConverter.GetBytes(id));
			res.AddRange(Conv.Vector3ToByteArray(pos));
			res.AddRange(Conv.QuaternionToByteArray(rot));
			res.AddRange(Conv.Vector3ToByteArray(vel));
			res.AddRange(Conv.Vector3ToByteArray(angvel));
			return res.ToArray();
		}
	}
}
