/*
 * Holds one player's physical state (position, rotation, velocity, angular velocity and a time
 * stamp). It converts that state to and from two forms: a small XML element, and a fixed 56-byte
 * block of floats that may be followed by extra bytes.
 */
using System;
using System.Net.Sockets;
using System.Xml;
using Pixel.Server.Utils;

namespace Pixel.Server.Clients.DogFight.Data.Requests
{
	public class PlayerStateReq
	{
		[XmlDataSerialize] public Vector3 Position;
		[XmlDataSerialize] public Quaternion Rotation;
		[XmlDataSerialize] public Vector3 Velocity;
		[XmlDataSerialize] public Vector3 AngularVelocity;
		
		[XmlDataSerialize] public float UpdateTime;
		
		
		public PlayerStateReq()
		{
			Position = new Vector3(0, 0, 0);
			Rotation = new Quaternion(0, 0, 0, 0);
			Velocity = new Vector3(0, 0, 0);
			AngularVelocity = new Vector3(0, 0, 0);
			UpdateTime = 0;
		}
		public PlayerStateReq(Vector3 pos, Quaternion rot, Vector3 vel, Vector3 angularVel, float updateTime)
		{
			Position = pos;
			Rotation = rot;
			Velocity = vel;
			AngularVelocity = angularVel;
			UpdateTime = updateTime;
		}
		

		public string GetDataString()
		{
			string res = "";
			return res;
		}
		public string GetXml()
		{
			return GetXml("");
		}
		/// <summary>
		/// args goes unescaped straight after the tag name, so it can carry extra attributes; with
		/// empty args the tag starts "&lt;ps  t=" with two spaces. The p, r, v and a elements are
		/// each closed by their struct's ToString.
		/// </summary>
		public string GetXml(string args)
		{
			string t = " " + args;
			string res = "<ps" + t + " t=\"" + Conv.SingleToStr(UpdateTime) + "\">";
			res += "<p" + this.Position.ToString();
			res += "<r" + this.Rotation.ToString();
			res += "<v" + this.Velocity.ToString();
			res += "<a" + this.AngularVelocity.ToString();

			res += "</ps>";
			return res;
		}
		/// <summary>
		/// The four parts are read by child position, not by name, so they must come in p, r, v, a
		/// order under the document's first node, and the t attribute must be present.
		/// </summary>
		public static PlayerStateReq FromXml(string psXml)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(psXml);
			
			PlayerStateReq res = new PlayerStateReq
			(
				  XmlData.XmlNodeToVector3(doc.FirstChild.ChildNodes[0])
				, XmlData.XmlNodeToQuaternion(doc.FirstChild.ChildNodes[1])
				, XmlData.XmlNodeToVector3(doc.FirstChild.ChildNodes[2])
				, XmlData.XmlNodeToVector3(doc.FirstChild.ChildNodes[3])
				, Conv.StringToSingle(doc.FirstChild.Attributes["t"].Value)
			);
			
			return res;
		}
		
		public byte[] GetData()
		{
			return GetData(new byte[0]);
		}
		/// <summary>
		/// Byte layout: 0-3 time, 4-15 position, 16-31 rotation, 32-43 velocity, 44-55 angular
		/// velocity, then appendBytes; the trailing comments give the running totals.
		/// </summary>
		public byte[] GetData(byte[] appendBytes)
		{
			System.Collections.Generic.List<byte> res = new System.Collections.Generic.List<byte>(54);
			res.AddRange(BitConverter.GetBytes(UpdateTime)); // 4
			res.AddRange(Position.GetData()); // 16
			res.AddRange(Rotation.GetData()); // 32
			res.AddRange(Velocity.GetData()); // 44
			res.AddRange(AngularVelocity.GetData()); // 56
			res.AddRange(appendBytes);
			return res.ToArray();
		}
		public void SetData(byte[] data)
		{
			// Data shorter than 56 bytes leaves the state unchanged, and any bytes after 56 are
			// ignored.
			if (data.Length < 4 + 12 + 16 + 12 + 12)
				return;
			
			UpdateTime = BitConverter.ToSingle(data, 0);
			
			byte[] buf1 = new byte[12]; // 3 floats
			byte[] buf2 = new byte[16]; // 4 floats
			Array.Copy(data, 4, buf1, 0, 12);
			// These members are fields of struct type, so SetData changes them in place; buf1 can
			// be reused because each call copies its floats out.
			Position.SetData(buf1);
			Array.Copy(data, 16, buf2, 0, 16);
			Rotation.SetData(buf2);
			Array.Copy(data, 32, buf1, 0, 12);
			Velocity.SetData(buf1);
			Array.Copy(data, 44, buf1, 0, 12);
			AngularVelocity.SetData(buf1);
		}
	}
}
