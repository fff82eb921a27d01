/*
 * Builds level 0 in code and runs it frame by frame from typed lines, both from the console and
 * for the tests. Start registers Level as level 0 and has Frames.Load run it. Load clears every
 * object, so Level rebuilds the manager, player, inactive prefabs, start room, coin and restart
 * box from nothing. Do turns each line into frames of Frames.Step or into direct moves of the
 * player, which it finds by name, so Start must run before any Do. Level fills the Build
 * component's fields with the prefab arrays, materials, player and camera.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// The host's part: builds level 0 in code, as Unity's scene would, and runs its frames from typed lines.
public static class Host {
  /// <summary>
  /// Shared by every door and by both touchable boxes; the blueprint and module materials are made
  /// inside Level.
  /// </summary>
  static Material plain = new Material { name = "mat_plain" };

  public static void Main() {
    Start();
    // Each line is handled as soon as it is read, until input ends.
    for (string line; (line = Console.ReadLine()) != null;) Do(line);
  }

  public static void Start() {
    Application.levels[0] = Level;
    Frames.Load(0);
  }

  // Key names for one frame, or: wait SECONDS, look YAW PITCH, walk X Y Z, show
  public static void Do(string line) {
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Every word after the first is read as a number, and ToArray forces this at once; a key line
    // such as "Mouse0" has no such words, so f stays empty.
    float[] f = words.Skip(1).Select(float.Parse).ToArray();
    Transform player = GameObject.Find("Player").transform;
    switch (words.FirstOrDefault()) {
      case "wait":
        // Seconds become whole frames with no keys pressed: wait 0.2 gives 0.2 / 0.02 = 10 steps,
        // and wait 1.5 gives 75; rounding absorbs float error such as 9.9999.
        for (int i = (int) Math.Round(f[0] / Frames.step); i > 0; i--) Frames.Step();
        break;
      case "look":
        // Yaw turns the whole player about y, and pitch goes on its first child, the camera made
        // in Level; so look 0 -30 tilts only the view, by 30 degrees upward.
        player.rotation = Quaternion.Euler(0, f[0], 0);
        player.GetChild(0).localRotation = Quaternion.Euler(f[1], 0, 0);
        break;
      case "walk":
        // Moves the player without running a frame, so any trigger contact is only seen on the
        // next step.
        player.position = new Vector3(f[0], f[1], f[2]);
        break;
      case "show":
        Console.WriteLine("cursor locked: " + Screen.lockCursor + ", shown: " + Screen.showCursor);
        foreach (GameObject g in GameObject.all.Where(g => g.activeInHierarchy)) {
          Console.WriteLine(g.name + " [" + g.tag + "] " + g.transform.position + " facing " + g.transform.forward + " " + g.GetComponent<MeshRenderer>()?.material.name);
        }
        break;
      default:
        // Any other line is one frame with those keys as pressed; an empty line has no words, so
        // it gives a frame with no keys, and a name outside KeyCode throws.
        Frames.Step(words.Select(Enum.Parse<KeyCode>).ToArray());
        break;
    }
  }

  /// <summary>
  /// SetParent keeps the world place, but localPosition is then overwritten, so position is always
  /// taken relative to the parent.
  /// </summary>
  static GameObject Make(string name, Vector3 position = default, Transform parent = null, string tag = "Untagged") {
    GameObject g = new GameObject(name) { tag = tag };
    g.transform.SetParent(parent);
    g.transform.localPosition = position;
    return g;
  }

  static void Box(GameObject g, float x, float y, float z, bool trigger = false) {
    BoxCollider box = g.AddComponent<BoxCollider>();
    box.size = new Vector3(x, y, z);
    box.isTrigger = trigger;
  }

  static void Mesh(GameObject g, Material material) => g.AddComponent<MeshRenderer>().material = material;

  static Text Label(string name, string text) {
    Text label = Make(name).AddComponent<Text>();
    label.text = text;
    return label;
  }

  static void Touchable<T>(string name, Vector3 position, float size) where T : Component, new() {
    GameObject g = Make(name, position);
    Box(g, size, size, size, true);
    g.AddComponent<T>();
    Mesh(g, plain);
  }

  // Rooms span the cell around their pivot; each of their four doors stands just inside one side, facing out.
  static void Level() {
    Material ok = new Material { name = "mat_blueprint_ok" }, not_ok = new Material { name = "mat_blueprint_not_ok" };
    GameObject manager = Make("Build Manager");
    Build build = manager.AddComponent<Build>();
    manager.AddComponent<ScoreTracker>().ui_score = Label("Score Text", "Score: 0");
    build.ui_selected_blueprint = Label("Blueprint Text", "Build Mode Off");
    build.mat_blueprint_ok = ok;
    build.mat_blueprint_not_ok = not_ok;
    build.mat_module_placed = new Material { name = "mat_module_placed" };
    build.player = Make("Player", new Vector3(1, 1, 1), null, "Player");
    Box(build.player, 0.8f, 1.8f, 0.8f);
    build.player_camera = Make("Camera", new Vector3(0, 0.6f, 0), build.player.transform).AddComponent<Camera>();

    // Prefabs is inactive, so its children are skipped by Find, InPlay and every frame; copies
    // made by Instantiate have no parent and are active.
    Transform prefabs = Make("Prefabs").transform;
    prefabs.gameObject.SetActive(false);
    string[] names = { "Hub", "Lab", "Dorm", "Store", "Lamp", "Crate" }, sides = { "N", "E", "S", "W" };
    // Indices 0 to 3 are rooms and 4 to 5 are fixtures; the tests pick Hub with Alpha1, Lab with
    // Alpha2 and Lamp with Alpha5.
    for (int i = 0; i < 6; i++) {
      bool room = i < 4;
      GameObject blueprint = build.blueprints[i] = Make(names[i], default, prefabs);
      Blueprint script = blueprint.AddComponent<Blueprint>();
      script.mat_blueprint_ok = ok;
      script.mat_blueprint_not_ok = not_ok;
      // Room blueprints are just under a 10 by 5 by 10 cell, and Overlaps needs strict overlap on
      // each axis, so a blueprint in the next cell does not touch the room beside it.
      Box(blueprint, room ? 9.8f : 1, room ? 4.8f : 1, room ? 9.8f : 1, true);
      Mesh(Make("Mesh", default, blueprint.transform), ok);

      // Only rooms get the Room tag; fixtures stay Untagged and get a solid unit box, while a room
      // module has no box of its own, only those of its doors.
      GameObject module = build.module_prefabs[i] = Make(names[i], default, prefabs, room ? "Room" : "Untagged");
      Mesh(Make("Mesh", default, module.transform), build.mat_module_placed);
      if (!room) {
        Box(module, 1, 1, 1);
        continue;
      }
      module.AddComponent<Doors>();
      Transform doors = Make("Doors", default, module.transform).transform;
      for (int d = 0; d < 4; d++) {
        // d = 0 to 3 turns by 0, 90, 180 and 270 degrees, so (0, 0, 4.5) becomes N (0, 0, 4.5), E
        // (4.5, 0, 0), S (0, 0, -4.5) and W (-4.5, 0, 0).
        Quaternion facing = Quaternion.Euler(0, 90 * d, 0);
        GameObject door = Make("Door " + sides[d], facing * new Vector3(0, 0, 4.5f), doors, "Door");
        door.transform.localRotation = facing;
        // Solid 4 by 4 panels 0.2 thick, so rays stop at doors.
        Box(door, 4, 4, 0.2f);
        Mesh(door, plain);
      }
    }

    // The start room is a Hub clone at y 2.5 and comes first in build.modules, ahead of any room
    // that is placed later.
    GameObject start = (GameObject) UnityEngine.Object.Instantiate(build.module_prefabs[0], new Vector3(0, 2.5f, 0), Quaternion.identity);
    start.name = "Start Room";
    build.modules.Add(start);
    // The coin stands 8 units south of the origin and the restart box 25 units south, both beyond
    // the start room's south door at z -4.5.
    Touchable<GetCoin>("Coin", new Vector3(1, 1, -8), 0.5f);
    Touchable<RestartWhenTouched>("Restart", new Vector3(1, 1, -25), 2);
  }
}
