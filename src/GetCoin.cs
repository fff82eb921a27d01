using UnityEngine;

/// <summary>
/// Spins at 90 degrees per second and adds one point on player contact.
/// </summary>
public class GetCoin : MonoBehaviour {
    // Update is called once per frame
    void Update () {
      transform.RotateAround (transform.position, Vector3.up, 90 * Time.deltaTime);
    }
  
    void OnTriggerEnter(Collider other) {
      if (other.tag == "Player") {
        // If picking up coin, update score
        GameObject.Find("Build Manager").GetComponent<ScoreTracker>().AddScore(1);

        Destroy(gameObject);
      }
    }
}
