/*
 * Disposes any object that implements IDisposable, and does nothing for null or for objects that
 * do not.
 */
using System;


namespace PxAnim.Utils
{
    public sealed class Misc
    {
        public static void DisposeObject(object obj)
        {
            if (obj != null && obj is IDisposable)
            {
                ((IDisposable)obj).Dispose();
            }
        }
    }
}
