/*
 * Reloads the first scene whenever a collider tagged Player enters this trigger.
 */
using UnityEngine;

public class RestartWhenTouched : MonoBehaviour {
	void OnTriggerEnter(Collider c) {
		if (c.tag == "Player") {
			Application.LoadLevel(0);
		}
	}
}
