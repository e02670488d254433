using UnityEngine;

public class PickTest : MonoBehaviour {
	
	public GameObject pickObject;
	
	private PickupItem piItem;
	
	bool to = true;
	
	// Use this for initialization
	void Start () {
		piItem = pickObject.GetComponent<PickupItem>();
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetMouseButtonDown(0))
		{
			// Clicks alternate between DoOut and DoIn, starting with DoOut.
			if(to)
			{
				to = false;
				piItem.DoOut();
			}
			else
			{
				to = true;
				piItem.DoIn();
			}
		}
	}
}
