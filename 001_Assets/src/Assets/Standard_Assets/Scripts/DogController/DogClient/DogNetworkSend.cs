/*
 * Sends this player's state at most once per SendRateSeconds, and skips a send while the client is
 * still busy with the last one.
 */
using UnityEngine;
using Pixel.Server.Clients.DogFight.Data;

public class DogNetworkSend:MonoBehaviour {
    internal DogController dogController;
    internal Player player;

    private float sendTime;
    public float SendRateSeconds = 0.1f;

	void Update () {
		if (Time.time - sendTime >= SendRateSeconds) {
			SendState();
		}
	}

    public void SendState()
    {
        // Returning before sendTime is set makes the next frame retry at once instead of waiting a
        // full interval.
        if (DogFight.netClient.client.SendingData) {
            return;
        }
        sendTime = Time.time;
        dogController.UpdateVelocity();
        DogFight.netClient.SendPlayerState(dogController);
    }

	void Start () {
	
	}
}
