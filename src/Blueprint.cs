/*
 * Tracks whether a placement blueprint overlaps anything and tints all its child meshes to match.
 * Trigger callbacks clear a per-step flag that FixedUpdate reads and then resets, so overlap must
 * be reported again on each physics step.
 */
using UnityEngine;

public class Blueprint: MonoBehaviour {
  public Material mat_blueprint_ok;
  public Material mat_blueprint_not_ok;
  private float last_ok_time = 0;
  public Vector3 desired_position = new Vector3();
  public bool is_placeable = true;
  public bool is_a_room = true;
  private float ok_interval = 0.1f;
  private bool ok_this_frame = true;

  void OnTriggerEnter(Collider other) {
    ok_this_frame = false;
    last_ok_time = Time.time;
  }

  void OnTriggerStay(Collider other) {
    ok_this_frame = false;
    last_ok_time = Time.time;
  }

  /// <summary>
  /// Turning green again waits until ok_interval (0.1 s) has passed since the last trigger contact,
  /// so brief gaps between contacts do not flicker the tint.
  /// </summary>
  void FixedUpdate() {
    if (ok_this_frame) {
      // OK to place
      if (!is_placeable && Time.time > last_ok_time + ok_interval) {
        // Mark blueprint as placeable again
        is_placeable = true;

        foreach (MeshRenderer render in this.gameObject.GetComponentsInChildren<MeshRenderer>()) {
          render.material = mat_blueprint_ok;
        }
      }
    } else {
      // Not OK to place
      if (is_placeable) {
        // Mark blueprint as not placeable
        is_placeable = false;

        foreach (MeshRenderer render in this.gameObject.GetComponentsInChildren<MeshRenderer>()) {
          render.material = mat_blueprint_not_ok;
        }
      }
    }

    // A move always starts out unplaceable and only turns placeable on a later step without recent
    // contacts.
    if (desired_position != transform.position) {
      is_placeable = false;
      foreach (MeshRenderer render in this.gameObject.GetComponentsInChildren<MeshRenderer>()) {
        render.material = mat_blueprint_not_ok;
      }
      transform.position = desired_position;
    }

    ok_this_frame = true;
  }
}
