/*
 * Marker component holding one DestroyOnImpact setting for target objects.
 */
using UnityEngine;

public class Target : MonoBehaviour {

    public bool DestroyOnImpact = true;
}
