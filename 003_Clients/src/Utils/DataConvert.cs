/*
 * Converts vectors and quaternions to and from raw bytes, floats to and from decimal-comma
 * strings, and strings to and from bytes at one byte per char. Each byte reader takes components
 * at 4-byte offsets from startIndex, in x, y, z, w order, which is the order the writers append
 * them. StringToSingle accepts either decimal separator, while SingleToStr always writes a comma,
 * so text from one can be read by the other.
 */
using System;
using System.Globalization;
using Pixel.Server.Clients.DogFight.Data.Requests;

using System.Collections.Generic;

namespace Pixel.Server.Utils
{
	public sealed class Conv
	{
		public static char decimalComma = ',';
		public static char decimalPoint = '.';
		public static Quaternion QuaternionFromByteArray(byte[] data, int startIndex)
		{
			return new Quaternion(
				  BitConverter.ToSingle(data, startIndex)
				, BitConverter.ToSingle(data, startIndex + 4)
				, BitConverter.ToSingle(data, startIndex + 8)
				, BitConverter.ToSingle(data, startIndex + 12)
			);
		}
		
		public static Vector3 Vector3FromByteArray(byte[] data, int startIndex)
		{
			return new Vector3(
				  BitConverter.ToSingle(data, startIndex)
				, BitConverter.ToSingle(data, startIndex + 4)
				, BitConverter.ToSingle(data, startIndex + 8)
			);
		}
		
		public static byte[] QuaternionToByteArray(Quaternion vec)
		{
			List<byte> res = new List<byte>();
			
			res.AddRange(BitConverter.GetBytes(vec.x));
			res.AddRange(BitConverter.GetBytes(vec.y));
			res.AddRange(BitConverter.GetBytes(vec.z));
			res.AddRange(BitConverter.GetBytes(vec.w));
			
			return res.ToArray();
		}
		public static byte[] Vector3ToByteArray(Vector3 vec)
		{
			List<byte> res = new List<byte>();
			
			res.AddRange(BitConverter.GetBytes(vec.x));
			res.AddRange(BitConverter.GetBytes(vec.y));
			res.AddRange(BitConverter.GetBytes(vec.z));
			
			return res.ToArray();
		}
		
		/// <summary>
		/// Commas become points so that the invariant culture reads both "1,5" and "1.5" as 1.5.
		/// </summary>
		public static float StringToSingle(string valStr)
		{
			string _valStr = valStr.Replace(decimalComma, decimalPoint);
			return Convert.ToSingle(_valStr, CultureInfo.InvariantCulture);
		}
		
		public static string SingleToStr(float val)
		{
			// Always four decimals with a comma, so 1.5f gives "1,5000" and -2f gives "-2,0000".
			string res = val.ToString("f4", CultureInfo.InvariantCulture).Replace('.', ',').Replace(" ", "");
			return res;
		}
		
		/// <summary>
		/// Each char keeps only its low 8 bits, so chars above 255 lose their high byte;
		/// ByteArrayToCharArray maps each byte straight back to a char.
		/// </summary>
		public static byte[] CharArrayToByteArray(char[] data)
		{
			byte[] res = new byte[data.Length];
			for (int i = 0; i < data.Length; i++)
				res[i] = (byte) data[i];
			return res;
		}
		public static byte[] StringToByteArray(string data)
		{
			return CharArrayToByteArray(data.ToCharArray());
		}
		
		public static char[] ByteArrayToCharArray(byte[] data)
		{
			char[] res = new char[data.Length];
			for (int i = 0; i < data.Length; i++)
				res[i] = (char) data[i];
			return res;
		}
		public static string ByteArrayToString(byte[] data)
		{
			return new string(ByteArrayToCharArray(data));
		}
		
		/// <summary>
		/// Bytes below 28 appear only as their number in brackets, so 10 gives "[10] "; other bytes
		/// show the char and then the number, so 65 gives "A(65) ".
		/// </summary>
		public static string ByteArrayDebug(byte[] data)
		{
			string res = "";
			for (int i =0; i < data.Length; i++)
			{
				byte bt = data[i];
				if (bt < 28)
				{
					res += "[" + ((int)bt).ToString("0") + "] ";
					continue;
				}
				
				res += (char) bt + "(" + ((int)bt).ToString("0") + ") ";
			}
			return res;
		}
	}
}
