namespace PxAnim
{
    /// <summary>
    /// Interface that provides the logic for calculating the interpolated value of an animation 'key' (ValueKey) relative to the Time.
    /// The output is always float.
    /// </summary>
    /// <remarks>This interface must be implemtned in a class that is registered (see IAnimationController.RegisterInterpolationMethod/>  an instance of this class to the animation controller /> in order to enable its functionality./></remarks>
    public interface IInterpolateValue
	{
        /// <summary>
        /// This method is implemtned to provide the logic for calculating the interpolated value of an animation 'key' (ValueKey) relative to the time. 
        /// The output is always float.
        /// </summary>
        /// <param name="key">Animation's key to calculate the value from: i.e. Start or End values of the animation's range of time</param>
        /// <param name="time">Current Time</param>
        /// <returns>Valeu  of float</returns>
		float GetValue(ValueKey key , float time) ;
	} 
}
