namespace PxAnim
{
    /// <summary>
    /// Class that implements IInterpolateValeu interface. 
    /// It provides the logic for calculating the interpolated value of an animation 'key' relative to the Time using Linear mathematic calculations.
    /// E.g. Animation that goes from one point to another in a straight line.
    /// .
    /// </summary>
    /// <remarks>One must register (see IAnimationController.RegisterInterpolationMethod)/>  an instance of this class to the animation controller /> in order to enable its functionality./></remarks>
    public class ValueLinearInterpolation : IInterpolateValue
    {
        /// <summary>
        /// Outside the key's range the value is clamped: pValue before pTime, pValueEnd after
        /// pTimeEnd.
        /// </summary>
        public float GetValue( ValueKey key , float time)
        {
            /// whether the requested time forward or backward of the
            /// range spesified by this animation 'key'
            /// if so them set your target not reaching the requested time
            /// but to one of the limits.

            if (time < key.pTime)                    
            { 
                return key.pValue; 
            }

            else if (time > key.pTimeEnd)
            { 
                return key.pValueEnd; 
            }

            ///y = k * x + b
            ///k = (y2 - y1) / (x2 - x1)
            ///
            ///y = ((y2 - y1) /(x2 - x1)) * (x - x1) + y1
            ///
            ///y = pValueFactor * (time - pTime) + pValue
            return (time - key.pTime) * key.pValueFactor + key.pValue;
        }
    }
}
