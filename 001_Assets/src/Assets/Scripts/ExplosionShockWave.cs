using UnityEngine;

namespace GT.Unity
{
	// The shock wave of an Explosion: a particle burst on this object.
	public class ExplosionShockWave : MonoBehaviour
	{
		public void Go()
		{
			particleSystem.Play();
		}
	}
}
