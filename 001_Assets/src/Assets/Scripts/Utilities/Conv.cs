/*
 * Static helpers that copy Vector3 and Quaternion components, in x, y, z, w order, between
 * UnityEngine types and the Pixel server request types.
 */
using UnityEngine;
using Pixel.Server.Clients.DogFight.Data.Requests;


public sealed class Conv
{
	public static Pixel.Server.Clients.DogFight.Data.Requests.Vector3 Vector3ToReqVector3(UnityEngine.Vector3 vec)
	{
		return new Pixel.Server.Clients.DogFight.Data.Requests.Vector3(vec.x, vec.y, vec.z);
	}

	public static UnityEngine.Vector3 Vector3ReqToVector3(Pixel.Server.Clients.DogFight.Data.Requests.Vector3 vec)
	{
		return new UnityEngine.Vector3(vec.x, vec.y, vec.z);
	}

	/// <summary>
	/// Components are copied as they are, without normalizing, in the same x, y, z, w order in both
	/// directions, so the two quaternion methods mirror each other.
	/// </summary>
	public static Pixel.Server.Clients.DogFight.Data.Requests.Quaternion QuaternionToReqQuaternion(UnityEngine.Quaternion vec)
	{
		return new Pixel.Server.Clients.DogFight.Data.Requests.Quaternion(vec.x, vec.y, vec.z, vec.w);
	}

	public static UnityEngine.Quaternion QuaternionReqToQuaternion(Pixel.Server.Clients.DogFight.Data.Requests.Quaternion vec)
	{
		return new UnityEngine.Quaternion(vec.x, vec.y, vec.z, vec.w);
	}
}
