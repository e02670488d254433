/*
 * Only holds a reference to a Bot GameObject and has no behaviour of its own.
 */
using UnityEngine;

public class BotFireTarget : MonoBehaviour {
    public GameObject Bot;
}
