/*
 * Compares two byte arrays by length and then element by element, returning false at the first
 * difference.
 */
namespace Pixel.Server.Utils
{
    public sealed class Misc
    {
        public static bool CompareByteArrays(byte[] d1, byte [] d2)
        {
            if (d1.Length != d2.Length) return false;

            for (int i = 0; i < d1.Length; i++)
            {
                if (d1[i] != d2[i]) return false;
            }

            return true;
        }
    }
}
