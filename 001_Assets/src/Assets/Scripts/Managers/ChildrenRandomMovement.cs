/*
 * At start, gives each direct child that has a Rigidbody a ConstantForce with a random relative
 * force and torque. Each axis is drawn between the matching From and To vectors, and the child's
 * mass is set from its local scale.
 */
using UnityEngine;

public class ChildrenRandomMovement : MonoBehaviour {

    public Vector3 forceFrom = new Vector3(0, 0, 0);
    public Vector3 forceTo = new Vector3(1, 1, 1);

    public Vector3 torqueFrom = new Vector3(0, 0, 0);
    public Vector3 torqueTo = new Vector3(1, 1, 1);

    public float massMin = 30;
    public float massVolumeFactor = 10;

    void AddMotion (GameObject go) {

        Rigidbody goRb = go.rigidbody;
        if (goRb != null)
        {
            ConstantForce cf = go.AddComponent<ConstantForce>();
            Vector3 scale = go.transform.localScale;
            float volume = scale.x * scale.y * scale.z;
            
            Vector3 rel = new Vector3(Random.Range(torqueFrom.x, torqueTo.x), Random.Range(torqueFrom.y, torqueTo.y), Random.Range(torqueFrom.z, torqueTo.z));
            
            cf.relativeTorque = rel;
            
            Vector3 f = new Vector3(Random.Range(forceFrom.x, forceTo.x), Random.Range(forceFrom.y, forceTo.y), Random.Range(forceFrom.z, forceTo.z));
            
            cf.relativeForce = f;
            // Mass grows with scale volume: a child scaled (2,1,1) with the defaults gets 30 + 2 ×
            // 10 = 50.
            goRb.mass = massMin + volume * massVolumeFactor;
        }
    }

	// Use this for initialization
	void Start () {

        foreach (Transform child in this.transform)
        {
            if (child.gameObject.rigidbody != null)
            {
                AddMotion(child.gameObject);
            }
        }
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
