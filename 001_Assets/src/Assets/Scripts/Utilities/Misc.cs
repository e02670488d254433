/*
 * Stateless static helpers: wrapping values into a range, searching up the transform hierarchy for
 * a component, and linear and clamped range mapping. Others pack vectors and quaternions to and
 * from raw float bytes, format them as bracketed strings, and ease values toward a target each
 * frame.
 */
using UnityEngine;
using System;
using System.Text;

public sealed class Misc
{
	/// <summary>
	/// Sign follows val: PhaseValue(7, 5) is 2 but PhaseValue(-3, 5) is -3; len 0 throws
	/// DivideByZeroException.
	/// </summary>
	public static int PhaseValue(int val, int len)
	{
		return val % len;
	}
	
	/// <summary>
	/// Checks obj itself first, then each parent in turn; returns null after the root.
	/// </summary>
	public static GameObject FindParentWithComponent(GameObject obj, System.Type compoType)
	{
		Component compo = obj.GetComponent(compoType);
		if (compo != null)
		{
			return obj;
		}
	
		if (obj.transform.parent != null)
		{
			return FindParentWithComponent(obj.transform.parent.gameObject, compoType);
		}
		
		return null;
	}
	
	/// <summary>
	/// Wraps into [0, interval]: with 360, 370 gives 10 and -30 gives 330; exactly 360 is returned
	/// as is, and -360 gives 360.
	/// </summary>
	public static float PhaseValue(float val, float interval)
	{
		float newVal = val;
		if (newVal > interval)
		{
			newVal = val % interval;
		}
		else if (newVal < 0)
		{
			newVal = interval + (val % interval);
		}
		
		return newVal;
	}
	
	/// <summary>
	/// No clamping: pos 0.5 between black and white gives grey 0.5, and pos outside 0..1
	/// extrapolates.
	/// </summary>
	public static Color InterpolateColor(float pos, Color c1, Color c2)
	{
		float r = MapValuePos(pos, c1.r, c2.r);
		float g = MapValuePos(pos, c1.g, c2.g);
		float b = MapValuePos(pos, c1.b, c2.b);
		float a = MapValuePos(pos, c1.a, c2.a);
		
		return new Color(r, g, b, a);
	}
	
	/// <summary>
	/// val is a fraction of the output span: 0.25 from 10 to 20 gives 12.5.
	/// </summary>
	public static float MapValuePos(float val, float outMin, float outMax)
	{
		float outDen = outMax - outMin;
		float outVal = outMin + (outDen * val);
		
		return outVal;
	}
	
	/// <summary>
	/// Clamps first, then maps: 5 in 0..10 to 100..200 gives 150, and 15 gives 200.
	/// </summary>
	public static float MapValue(float val, float inMin, float inMax, float outMin, float outMax)
	{
		float iv = val;
		if (iv < inMin) { iv = inMin; }
		if (iv > inMax) { iv = inMax; }
		
		float inDen = inMax - inMin;
		float pos = ((iv - inMin) / inDen);
		float outDen = outMax - outMin;
		float outVal = outMin + (outDen * pos);
		
		return (outVal);
	}
	
	/// <summary>
	/// Reads four 4-byte floats as x, y, z, w, the layout QuaternionToByteArray writes; needs 16
	/// bytes from startIndex.
	/// </summary>
	public static Quaternion QuaternionFromByteArray(byte[] data, int startIndex)
	{
		return new Quaternion(
			BitConverter.ToSingle(data, startIndex), 
			BitConverter.ToSingle(data, startIndex + 4),
			BitConverter.ToSingle(data, startIndex + 8),
			BitConverter.ToSingle(data, startIndex + 12));
	}

	public static Vector3 Vector3FromByteArray(byte[] data, int startIndex)
	{
		return new Vector3(
					BitConverter.ToSingle(data, startIndex), 
					BitConverter.ToSingle(data, startIndex + 4),
					BitConverter.ToSingle(data, startIndex + 8));
	}
	
	/// <summary>
	/// Produces 16 bytes, in BitConverter's platform byte order.
	/// </summary>
	public static byte[] QuaternionToByteArray(Quaternion vec)
	{
		System.Collections.Generic.List<Byte> data = new System.Collections.Generic.List<Byte>();
		data.AddRange(BitConverter.GetBytes(vec.x));
		data.AddRange(BitConverter.GetBytes(vec.y));
		data.AddRange(BitConverter.GetBytes(vec.z));
		data.AddRange(BitConverter.GetBytes(vec.w));
	
		return data.ToArray();
	}
	
	public static byte[] Vector3ToByteArray(Vector3 vec)
	{
		System.Collections.Generic.List<Byte> data = new System.Collections.Generic.List<Byte>();
		data.AddRange(BitConverter.GetBytes(vec.x));
		data.AddRange(BitConverter.GetBytes(vec.y));
		data.AddRange(BitConverter.GetBytes(vec.z));
		
		return data.ToArray();
	}
	
	/// <summary>
	/// Vector3.Angle is 0 to 180; a negative dot means more than 90 degrees apart, so 120 comes
	/// back as -120.
	/// </summary>
	public static float Vector3Angle(Vector3 from, Vector3 to)
	{
		float angle = Vector3.Angle(from, to);
		float dot = Vector3.Dot(from, to);
		
		if (dot < 0)
		{
			angle = -angle;
		}
		
		return angle;
	}
	
	/// <summary>
	/// The "n" format makes precision the number of decimal places and adds culture group
	/// separators.
	/// </summary>
	public static string QuaternionToString(Quaternion vec, int precision)
	{
		string strFormat = "n" + precision.ToString();
		
		return "["+vec.x.ToString(strFormat)+", "+vec.y.ToString(strFormat)+", "+vec.z.ToString(strFormat)+", "+vec.w.ToString(strFormat)+"]";
	}
	
	public static string QuaternionToString(Quaternion vec)
	{
		return QuaternionToString(vec, 2);
	}
	
	public static string Vector3ToString(Vector3 vec, int precision)
	{
		string strFormat = "n" + precision.ToString();
		
		return "["+vec.x.ToString(strFormat)+", "+vec.y.ToString(strFormat)+", "+vec.z.ToString(strFormat)+"]";
	}
	
	public static string Vector3ToString(Vector3 vec)
	{
		return Vector3ToString(vec, 2);
	}
	
	public static string Vector2ToString(Vector2 vec, int precision)
	{
		string strFormat = "n" + precision.ToString();
		return "[" + vec.x.ToString(strFormat) + ", " + vec.y.ToString(strFormat) + "]";
	}

	public static string Vector2ToString(Vector2 vec)
	{
		return Vector2ToString(vec, 2);
	}
	
	public static Vector3 TensionValue(Vector3 curVal, Vector3 wantedVal, float min, float max, float sens, float deltaTime)
	{
		return new Vector3(
			TensionValue(curVal.x, wantedVal.x, min, max, sens, deltaTime),
			TensionValue(curVal.y, wantedVal.y, min, max, sens, deltaTime),
			TensionValue(curVal.z, wantedVal.z, min, max, sens, deltaTime));
	}
	
	public static Vector2 TensionValue(Vector2 curVal, Vector2 wantedVal, float min, float max, float sens, float deltaTime)
	{
		return new Vector2(
			TensionValue(curVal.x, wantedVal.x, min, max, sens, deltaTime),
			TensionValue(curVal.y, wantedVal.y, min, max, sens, deltaTime));
	}
	
	/// <summary>
	/// Closes sens*deltaTime of the gap, then clamps: cur 0, wanted 10, sens 2, dt 0.1 gives 2.
	/// </summary>
	public static float TensionValue(float curVal, float wantedVal, float min, float max, float sens, float deltaTime)
	{
		if (curVal == wantedVal)
		{
			return curVal;
		}
		
		float src = curVal;
		float diff = wantedVal - curVal;
		src += (diff * sens * deltaTime);
		
		if (src < min)
		{
			src = min;
		}
		if (src > max)
		{
			src = max;
		}
		
		return src;
	}
	
	public static float ClampValue(float curVal, float wantedVal, float min, float max, float rangeMin, float rangeMax)
	{
		return curVal;
	}
	
	public static float LimitValue(float val, float min, float max)
	{
		if (val < min)
		{
			return min;
		}
		else if (val > max)
		{
			return max;
		}
		else
		{
			return val;
		}
	}
}
