using UnityEngine;
 
 public class Doors : MonoBehaviour {
  private Transform doors_transform;
  public int n_doors;
  public bool[] doors_open;

  // Use this for initialization
  void Start() {
  	// Expects a child named "Doors" whose children are the individual doors.
  	doors_transform = transform.Find("Doors");
  	n_doors = doors_transform.childCount;

  	// Doors list starts out as false all the way through
  	doors_open = new bool[n_doors];
	for (int i = 0; i < n_doors; i ++) {
  		doors_open[i] = false;
  	}
  }

  // Called from Build when new module added
  public void PrepareToHandleDoors() {
  	// All doors start out as present so prefs are easier to draw
  	for (int i = 0; i < n_doors; i ++) {
  		doors_transform.GetChild(i).gameObject.SetActive(true);
  		// Closed too, so a DisableOpenDoors still pending hides none of them on old flags
  		doors_open[i] = false;
  	}

  	// The random delay gives a new room time to be in place before rays are cast.
  	Invoke("HandleDoors", UnityEngine.Random.Range(0.2f, 0.5f));
  }

  // Helper
  public void HandleDoors() {
  	// Find all doors
    for (int i = 0; i < n_doors; i ++) {
    	// Doors are switched back on first, so facing doors can be hit by the rays.
    	GameObject door_object = doors_transform.GetChild(i).gameObject;
    	RaycastHit hit;
    	Vector3 ray_direction = door_object.transform.forward;
    	doors_open[i] = false;

    	// If another door or hatch is right in front, this door is open
    	if (Physics.Raycast(door_object.transform.position, ray_direction, out hit, 2f)) {
    		if (hit.collider.tag == "Door" || hit.collider.tag == "Exterior Hatch") {
    			doors_open[i] = true;
    		}
    	}
    }

    // Waits so neighbouring rooms finish their own rays before doors they need to hit vanish.
    Invoke("DisableOpenDoors", 0.75f);
  }

  void DisableOpenDoors() {
  	// Disable doors that are open or marked as hatches
    for (int i = 0; i < n_doors; i ++) {
    	Transform door_transform = doors_transform.GetChild(i);
    	if (doors_open[i] || door_transform.tag == "Exterior Hatch") {
    		door_transform.gameObject.SetActive(false);
    	}
    }
  }
}
