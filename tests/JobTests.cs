/*
 * Checks level 0's building, door, coin and restart behaviour end to end. Each test feeds typed
 * lines to Host.Do, where each key line is one frame, then reads the resulting objects, UI text
 * and console output. Every test instance first sends console output into its own log and then
 * calls Host.Start, whose Frames.Load clears all objects and builds the level afresh. Screen's
 * cursor flags are static and Load leaves them alone, so the test that checks them sets them
 * first.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Each test drives level 0 as example/ builds it, with typed lines, through the Unity stand-in.
public class JobTests {
  readonly StringWriter log = new StringWriter();

  public JobTests() {
    // Assertions on console text read this log, so it must be in place before Start sets, and so
    // prints, the first UI labels.
    Console.SetOut(log);
    Host.Start();
  }

  static void Do(params string[] lines) {
    foreach (string line in lines) Host.Do(line);
  }

  /// <summary>
  /// Finds only active objects, so a destroyed or deactivated object gives null.
  /// </summary>
  static GameObject Find(string name) => GameObject.Find(name);
  static Build Manager => Find("Build Manager").GetComponent<Build>();
  /// <summary>
  /// Blueprints have no renderer of their own, so this reads the material of their Mesh child, the
  /// first active renderer in the tree.
  /// </summary>
  static string Tint(GameObject g) => g.GetComponentsInChildren<MeshRenderer>()[0].material.name;
  /// <summary>
  /// Goes by child names: the room, then its Doors holder, then Door N, E, S or W as Level names
  /// them.
  /// </summary>
  static GameObject Door(string room, string side) => Find(room).transform.Find("Doors").Find("Door " + side).gameObject;

  [Fact]
  public void StartLocksAndHidesTheCursor() {
    Screen.lockCursor = false;
    Screen.showCursor = true;
    // An empty line is one frame with no keys, and in it each behaviour's Start runs.
    Do("");
    Assert.True(Screen.lockCursor);
    Assert.False(Screen.showCursor);
  }

  [Fact]
  public void BuildModeShowsAndRemovesTheBlueprint() {
    Do("B");
    Assert.NotNull(Find("Hub(Clone)"));
    Assert.Equal("Selected Blueprint: Hub", Manager.ui_selected_blueprint.text);
    Assert.Contains("Build Mode: ON\nSelected module type: Hub", log.ToString());
    Do("B", "");
    Assert.Null(Find("Hub(Clone)"));
    Assert.Equal("Build Mode Off", Manager.ui_selected_blueprint.text);
  }

  [Fact]
  public void BlueprintFollowsTheAimOnTheGrid() {
    Do("B", "");
    Transform blueprint = Find("Hub(Clone)").transform;
    Assert.Equal(new Vector3(0, 2.5f, 20), blueprint.position);
    Do("UpArrow", "UpArrow", "UpArrow", "UpArrow", "");
    Assert.Equal(new Vector3(0, 2.5f, 50), blueprint.position);
    // look 0 -30 tilts the camera 30 degrees up, and the blueprint then sits at y 7.5, 5 units
    // above the start room's 2.5.
    Do("look 0 -30", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "");
    Assert.Equal(new Vector3(0, 7.5f, 0), blueprint.position);
    Do("RightArrow");
    Assert.Equal(new Vector3(1, 0, 0), blueprint.forward);
    Do("LeftArrow");
    Assert.Equal(Vector3.forward, blueprint.forward);
  }

  [Fact]
  public void SelectReplacesTheBlueprintOnlyWhenItChanges() {
    Do("B");
    GameObject hub = Find("Hub(Clone)");
    Do("Alpha1", "");
    Assert.Same(hub, Find("Hub(Clone)"));
    Do("Alpha2", "");
    Assert.Null(Find("Hub(Clone)"));
    Assert.NotNull(Find("Lab(Clone)"));
    Assert.Equal("Selected Blueprint: Lab", Manager.ui_selected_blueprint.text);
  }

  [Fact]
  public void PlaceRoomCopiesTheModuleAtTheBlueprint() {
    // wait 0.2 is ten empty frames; a blueprint only becomes placeable after such a wait, as the
    // contact test below shows.
    Do("B", "RightArrow", "wait 0.2", "Mouse0");
    GameObject room = Find("Hub #2");
    Assert.Equal(new Vector3(0, 2.5f, 20), room.transform.position);
    Assert.Equal(new Vector3(1, 0, 0), room.transform.forward);
    Assert.Same(room, Manager.modules[1]);
  }

  [Fact]
  public void FixtureJoinsTheRoomWithinFiveUnits() {
    // Places a lamp, then a hub, then a second lamp; the filter drops the lamp blueprint, which
    // has the same clone name but carries a Blueprint component.
    Do("B", "Alpha5", "UpArrow", "wait 0.2", "Mouse0", "DownArrow", "Alpha1", "wait 0.2", "Mouse0", "Alpha5", "wait 0.2", "Mouse0");
    var lamps = GameObject.all.Where(g => g.name == "Lamp(Clone)" && g.GetComponent<Blueprint>() == null).ToList();
    Assert.Null(lamps[0].transform.parent);
    Assert.Same(Find("Hub #2").transform, lamps[1].transform.parent);
    Assert.Equal(2, Manager.modules.Count);
  }

  [Fact]
  public void CoinSpinsAQuarterTurnASecond() {
    // wait 1 is 50 frames; a quarter turn about y takes forward from (0, 0, 1) to (1, 0, 0).
    Do("wait 1");
    Assert.Equal(new Vector3(1, 0, 0), Find("Coin").transform.forward);
  }

  [Fact]
  public void BlueprintTurnsPlaceableOnlyAfterAWaitWithoutContact() {
    Do("B", "wait 0.2", "UpArrow", "");
    GameObject blueprint = Find("Hub(Clone)");
    Assert.Equal("mat_blueprint_not_ok", Tint(blueprint));
    Do("DownArrow", "wait 0.2");
    Assert.Equal("mat_blueprint_ok", Tint(blueprint));
    // The second click aims at the spot the first click has just filled with a room, so it is
    // refused and modules stays at two.
    Do("Mouse0", "wait 0.2", "Mouse0");
    Assert.Equal("mat_blueprint_not_ok", Tint(blueprint));
    Assert.Contains("Invalid placement location.", log.ToString());
    Assert.Equal(2, Manager.modules.Count);
    // Two frames after a move are too few for the blueprint to show the placeable tint again.
    Do("UpArrow", "", "");
    Assert.Equal("mat_blueprint_not_ok", Tint(blueprint));
  }

  [Fact]
  public void NeighboursHideTheirFacingDoors() {
    // wait 1.5 is 75 frames; after it only the facing pair of doors, start room N and Hub #2 S, is
    // hidden.
    Do("B", "DownArrow", "wait 0.2", "Mouse0", "wait 1.5");
    Assert.False(Door("Start Room", "N").activeSelf);
    Assert.False(Door("Hub #2", "S").activeSelf);
    Assert.True(Door("Start Room", "E").activeSelf);
    Assert.True(Door("Hub #2", "N").activeSelf);
  }

  [Fact]
  public void HatchStaysHiddenThroughDoorRebuilds() {
    // With nothing built, E aims at the start room's north door, and the door's tag shows it has
    // become a hatch.
    Do("E");
    GameObject hatch = Door("Start Room", "N");
    Assert.Equal("Exterior Hatch", hatch.tag);
    Do("B", "wait 0.2", "Mouse0", "wait 1.5");
    Assert.False(hatch.activeSelf);
  }

  [Fact]
  public void RemoveTakesTheAimedRoomAway() {
    Do("B", "DownArrow", "wait 0.2", "Mouse0", "wait 1.5", "walk 1 1 11", "Delete", "wait 1.5");
    Assert.Null(Find("Hub #2"));
    Assert.Single(Manager.modules);
    Assert.True(Door("Start Room", "N").activeSelf);
    // Removed before the last rebuild hid the door: its rays' delays are random, so thrice
    for (int i = 0; i < 3; i++) {
      // wait 0.94 is 47 frames, so Delete comes before the door of the new room's neighbour has
      // been hidden.
      Do("walk 1 1 1", "wait 0.2", "Mouse0", "wait 0.94", "walk 1 1 11", "Delete", "wait 1.5");
      Assert.True(Door("Start Room", "N").activeSelf);
    }
  }

  [Fact]
  public void HatchAndRemoveLeaveAllButDoorsAndRooms() {
    // look 0 -90 points the camera straight up; after both E and Delete pairs, the two lamps and
    // the start room's four doors are still in play.
    Do("B", "Alpha5", "wait 0.2", "Mouse0", "look 0 -90", "E", "Delete", "walk 0 1 17", "look 0 -16.7", "E", "Delete", "");
    Assert.Equal(2, GameObject.all.Count(g => g.name == "Lamp(Clone)" && g.activeInHierarchy));
    Assert.Equal(4, GameObject.all.Count(g => g.tag == "Door" && g.activeInHierarchy));
    Assert.Single(Manager.modules);
  }

  [Fact]
  public void OnlyThePlayerTakesTheCoin() {
    // Turned south with the blueprint out, the coin is still there after ten frames; only the
    // player's later walk onto it takes it away.
    Do("B", "DownArrow", "look 180 0", "wait 0.2");
    Assert.Equal("mat_blueprint_not_ok", Tint(Find("Hub(Clone)")));
    Assert.NotNull(Find("Coin"));
    // walk moves the player without a frame, so the blank line is the frame whose trigger check
    // takes the coin.
    Do("walk 1 1 -8", "");
    Assert.Null(Find("Coin"));
    Assert.Equal("Score: 1", Find("Build Manager").GetComponent<ScoreTracker>().ui_score.text);
  }

  [Fact]
  public void RestartLoadsLevelZeroAnew() {
    // Each walk is followed by a blank frame so the touch is seen; touching the restart box loads
    // level 0 at the end of that frame, which drops Hub #2 and resets the score.
    Do("B", "wait 0.2", "Mouse0", "walk 1 1 -8", "", "walk 1 1 -25", "");
    Assert.Null(Find("Hub #2"));
    Assert.Equal(0, Find("Build Manager").GetComponent<ScoreTracker>().score);
  }
}
