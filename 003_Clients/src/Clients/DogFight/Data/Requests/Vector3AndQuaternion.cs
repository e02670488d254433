/*
 * Defines a float vector with three components and a quaternion with four. Each can write itself
 * as XML attributes ending in a self-closing tag, as a bracketed debug string, and as raw bytes,
 * four per float in BitConverter's machine byte order, and each can read those bytes back.
 */
using System;
using System.Text;
using System.Globalization;
using Pixel.Server.Utils;

namespace Pixel.Server.Clients.DogFight.Data.Requests
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;
        public Vector3(float xv, float yv, float zv)
        {
            x = xv; y = yv; z = zv;
        }

        /// <summary>
        /// Declared without override, so it hides object.ToString and applies only when called
        /// through a Vector3. It gives attributes plus " /&gt;" for PlayerStateReq to append after
        /// a tag name, using three decimals in invariant culture, so 1.23456 becomes x="1.235".
        /// </summary>
        public string ToString()
        {
            return " x=\"" + x.ToString("f3", CultureInfo.InvariantCulture) + "\" y=\"" + y.ToString("f3", CultureInfo.InvariantCulture) + "\" z=\"" + z.ToString("f3", CultureInfo.InvariantCulture) + "\" />";
        }
        /// <summary>
        /// Uses the current culture, unlike the parameterless form, so the decimal separator can
        /// differ between machines.
        /// </summary>
        public string ToString(string format)
        {
            return "[" + x.ToString(format) + ", " + y.ToString(format) + ", " + z.ToString(format) + "]";
        }

        public byte[] GetData()
        {
            byte[] res = new byte[3 * 4];

            Array.Copy(BitConverter.GetBytes(x), 0, res, 0, 4);
            Array.Copy(BitConverter.GetBytes(y), 0, res, 4, 4);
            Array.Copy(BitConverter.GetBytes(z), 0, res, 8, 4);

            return res;
        }
        /// <summary>
        /// Any array that is not exactly 12 bytes is ignored and leaves the vector unchanged.
        /// </summary>
        public void SetData(byte[] data)
        {
            if (data.Length == 3 * 4)
            {
                x = BitConverter.ToSingle(data, 0);
                y = BitConverter.ToSingle(data, 4);
                z = BitConverter.ToSingle(data, 8);
            }

        }
    }
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;
        public Quaternion(float xv, float yv, float zv, float wv)
        {
            x = xv; y = yv; z = zv; w = wv;
        }
        /// <summary>
        /// Same attribute form as Vector3, with w added last; it also hides object.ToString rather
        /// than overriding it.
        /// </summary>
        public string ToString()
        {
            return " x=\"" + x.ToString("f3", CultureInfo.InvariantCulture) + "\" y=\"" + y.ToString("f3", CultureInfo.InvariantCulture) + "\" z=\"" + z.ToString("f3", CultureInfo.InvariantCulture) + "\" w=\"" + w.ToString("f3", CultureInfo.InvariantCulture) + "\" />";
        }
        public string ToString(string format)
        {
            return "[" + x.ToString(format) + ", " + y.ToString(format) + ", " + z.ToString(format) + ", w: " + w.ToString(format) + "]";
        }

        public byte[] GetData()
        {
            byte[] res = new byte[4 * 4];

            Array.Copy(BitConverter.GetBytes(x), 0, res, 0, 4);
            Array.Copy(BitConverter.GetBytes(y), 0, res, 4, 4);
            Array.Copy(BitConverter.GetBytes(z), 0, res, 8, 4);
            Array.Copy(BitConverter.GetBytes(w), 0, res, 12, 4);

            return res;
        }
        /// <summary>
        /// Only an array of exactly 16 bytes is read, in x, y, z, w order; other lengths change
        /// nothing.
        /// </summary>
        public void SetData(byte[] data)
        {
            if (data.Length == 4 * 4)
            {
                x = BitConverter.ToSingle(data, 0);
                y = BitConverter.ToSingle(data, 4);
                z = BitConverter.ToSingle(data, 8);
                w = BitConverter.ToSingle(data, 12);
            }
        }
    }
}
