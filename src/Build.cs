/*
 * Runs build mode. B toggles a blueprint that follows a grid-snapped point ahead of the camera,
 * and number keys swap which blueprint is shown. A left click places the matching prefab if the
 * blueprint reports no overlap. Placed rooms go into modules, and each addition or removal makes
 * every room recompute its doors. E turns a door in view into a hidden exterior hatch, and Delete
 * destroys the room in view.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Build : MonoBehaviour {
  public Material mat_blueprint_ok;
  public Material mat_blueprint_not_ok;
  public Material mat_module_placed;
  public GameObject player; // Module player starts inside
  public Camera player_camera;

  public Text ui_selected_blueprint;

  /// <summary>
  /// Index selected_blueprint_number - 1 picks from both arrays, so entry n of blueprints must pair
  /// with entry n of module_prefabs.
  /// </summary>
  public GameObject[] blueprints = new GameObject[6]; // Blueprint game objects
  public GameObject[] module_prefabs = new GameObject[6]; // Placed room game objects
  private GameObject object_being_placed; // Current neighborhood module blueprint
  private Quaternion object_rotation;
  private bool player_in_placement_mode = false;
  private CursorMode cursor_mode = CursorMode.Auto;
  private int selected_blueprint_number = 1;
  private Blueprint current_blueprint_script;
  private float placement_distance_multiple = 2f;
  private bool current_blueprint_is_room = true;
  public List<GameObject> modules = new List<GameObject>();
  const float GRID_SCALE = 10.0f;
  const float GRID_SCALE_VERTICAL = 5.0f;

  void Start() {
    Screen.lockCursor = true;
    Screen.showCursor = false;
  }

  void HandlePlaceMode() {
    // Ray is a half-line starting from an origin and going in a direction, in this case the player's camera
    Ray ray = player_camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
    // The aim point lies 10 to 50 units ahead, since Update clamps the multiple to 1..5.
    Vector3 desired_position = ray.GetPoint(GRID_SCALE * placement_distance_multiple);

    // Fit to grid
    desired_position = new Vector3(
      Mathf.Floor(desired_position[0] / GRID_SCALE) * GRID_SCALE,
      Mathf.Floor(desired_position[1] / GRID_SCALE_VERTICAL) * GRID_SCALE_VERTICAL + GRID_SCALE_VERTICAL / 2f,
      Mathf.Floor(desired_position[2] / GRID_SCALE) * GRID_SCALE
    );
    // Horizontal axes snap down to multiples of 10, and height snaps to the middle of a 5-unit
    // band, so (23, 7, -4) becomes (20, 7.5, -10). Blueprint moves itself there in its next
    // FixedUpdate.
    current_blueprint_script.desired_position = desired_position;

    if (Input.GetKeyDown(KeyCode.RightArrow)) {
      object_being_placed.transform.Rotate(new Vector3(0, 90, 0));
    }

    if (Input.GetKeyDown(KeyCode.LeftArrow)) {
      object_being_placed.transform.Rotate(new Vector3(0, -90, 0));
    }

    if (Input.GetKeyDown(KeyCode.Mouse0)) {
      // is_placeable reflects the last FixedUpdate, so a blueprint that has just moved is refused
      // until it settles without contacts.
      if (object_being_placed.GetComponent<Blueprint>().is_placeable) {
        Debug.Log("Placing blueprint.");
        
        GameObject module_to_place = module_prefabs[selected_blueprint_number - 1];

        GameObject newly_placed_module = (GameObject) Instantiate(module_to_place, object_being_placed.transform.position, object_being_placed.transform.rotation);

        if (current_blueprint_is_room) {
          modules.Add(newly_placed_module);
          // The suffix is the list count after adding, so the third room becomes "name #3".
          newly_placed_module.name = module_prefabs[selected_blueprint_number - 1].name + " #" + modules.Count;

          HandleDoors();
        } else {
          // Attach to nearest module
          int n_modules = modules.Count;
          // Only the first room within 5 units of the new piece is used, because the return leaves
          // the method at once.
          for (int i = 0; i < n_modules; i++) {
            float dist = Vector3.Distance(newly_placed_module.transform.position,  modules[i].transform.position);
            if (dist < GRID_SCALE_VERTICAL) {
              newly_placed_module.transform.SetParent(modules[i].transform);
              return;
            }
          }
        }
      } else {
        Debug.Log("Invalid placement location.");
      }
    }

    
  }
  

  /// <summary>
  /// Every module in the list must carry a Doors component; each one reopens its doors and rechecks
  /// them after a short random delay.
  /// </summary>
  void HandleDoors() {
    // Let each room handle its own doors
    foreach (GameObject module in modules) {
      module.GetComponent<Doors>().PrepareToHandleDoors();
    }
  }

  void MarkDoorAsHatch() {
    Ray ray = player_camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
    RaycastHit hit;

    // Reaches only 5 units. The new tag makes Doors keep the hatch hidden on later rechecks and
    // count it as an opening.
    if (Physics.Raycast(ray, out hit, GRID_SCALE / 2)) {
      Collider other = hit.collider;

      if (other.tag == "Door") {
        other.transform.tag = "Exterior Hatch";
        other.gameObject.SetActive(false);
      }
    }
  }

  void SpawnBlueprint() {
    GameObject blueprint_to_place = blueprints[selected_blueprint_number - 1];
    // Spawns at the player; Blueprint moves it to the grid point on its next FixedUpdate.
    object_being_placed = (GameObject) Instantiate(blueprint_to_place, player.transform.position, Quaternion.identity);
    current_blueprint_script = object_being_placed.GetComponent<Blueprint>();

    Debug.Log("Selected module type: " + blueprint_to_place.name);

    foreach (MeshRenderer render in object_being_placed.GetComponentsInChildren<MeshRenderer>()) {
      render.material = mat_blueprint_ok;
    }

    ui_selected_blueprint.text = "Selected Blueprint: " + blueprint_to_place.name;
  }

  void DestroyRoom() {
    Debug.Log("Destroying room.");
    Ray ray = player_camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
    RaycastHit hit;

    if (Physics.Raycast(ray, out hit, GRID_SCALE)) {
      Debug.Log("Found one");
      Collider other = hit.collider;
      // The root is taken, so hitting a child collider or an attached piece still selects the
      // whole room, and its children are destroyed with it.
      Transform room = other.transform.root;

      if (room.tag == "Room") {
        modules.Remove(room.gameObject);
        Destroy(room.gameObject);
        HandleDoors();
      }
    }
  }

  /// <summary>
  /// The B toggle runs first, so a newly spawned blueprint is positioned by HandlePlaceMode in the
  /// same frame.
  /// </summary>
  void Update() {
    if (Input.GetKeyDown(KeyCode.B)) {
      if (player_in_placement_mode) {
        Debug.Log("Build mode: OFF");
        player_in_placement_mode = false;

        Destroy(object_being_placed);
        ui_selected_blueprint.text = "Build Mode Off";
      } else {
        Debug.Log("Build Mode: ON");
        player_in_placement_mode = true;

        SpawnBlueprint();
      }
    }

    if (Input.GetKeyDown(KeyCode.E)) {
      MarkDoorAsHatch();
    }

    if (Input.GetKeyDown(KeyCode.Delete)) {
      DestroyRoom();
    }

    if (player_in_placement_mode) {
      if (Input.GetKeyDown(KeyCode.UpArrow)) {
        placement_distance_multiple = Mathf.Min(placement_distance_multiple + 1, 5);
      }

      if (Input.GetKeyDown(KeyCode.DownArrow)) {
        placement_distance_multiple = Mathf.Max(placement_distance_multiple - 1, 1);
      }

      // Keys 1 to 4 pick rooms, and 5 and 6 pick attachments. A respawn happens only when the
      // number actually changes, so pressing the current key does nothing.
      int cached_selected_blueprint_number = selected_blueprint_number;
      
      if (Input.GetKeyDown(KeyCode.Alpha1)) {
        selected_blueprint_number = 1;
        current_blueprint_is_room = true;
      }

      if (Input.GetKeyDown(KeyCode.Alpha2)) {
        selected_blueprint_number = 2;
        current_blueprint_is_room = true;
      }

      if (Input.GetKeyDown(KeyCode.Alpha3)) {
        selected_blueprint_number = 3;
        current_blueprint_is_room = true;
      }

      if (Input.GetKeyDown(KeyCode.Alpha4)) {
        selected_blueprint_number = 4;
        current_blueprint_is_room = true;
      }

      if (Input.GetKeyDown(KeyCode.Alpha5)) {
        selected_blueprint_number = 5;
        current_blueprint_is_room = false;
      }

      if (Input.GetKeyDown(KeyCode.Alpha6)) {
        selected_blueprint_number = 6;
        current_blueprint_is_room = false;
      }

      if (selected_blueprint_number != cached_selected_blueprint_number) {
        Destroy(object_being_placed);
        SpawnBlueprint();
      }

      HandlePlaceMode();
    }
  }
}
