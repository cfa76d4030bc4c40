/*
 * Checks each script's behaviour in the scenes Program builds, sending messages straight to
 * objects instead of playing whole frames where it can. Landed loads a level, steps once so Start
 * runs, lands the player and steps again; Fixed sends a single FixedUpdate to the player and
 * returns its velocity, so no host physics runs between calls; Menu sets the unlock values in
 * PlayerPrefs before the menu is built. Expected times assume the 0.02 s step that Scenes sets.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each job through the scenes that the program builds, driven by SendMessage.
public class JobTests {
	/// <summary>
	/// xUnit makes a new instance for each test, so this resets the shared static time and input
	/// before every one.
	/// </summary>
	public JobTests() {
		Program.Scenes();
		Time.time = 0;
		Input.touches = new Touch[0];
		Input.axes.Clear();
		Input.buttons.Clear();
	}

	static GameObject Landed(string level = "L1") {
		Application.LoadLevel(level);
		Program.Step(1);
		Program.Land();
		Program.Step(1);
		return Program.player;
	}

	static Vector3 Fixed() {
		Program.player.SendMessage("FixedUpdate");
		return Program.player.rigidbody.velocity;
	}

	static UnityEngine.UI.Button[] Menu(int l1, int l2) {
		PlayerPrefs.SetInt("L1", l1);
		PlayerPrefs.SetInt("L2", l2);
		Application.LoadLevel("MainMenu");
		Program.Step(1);
		return Program.LevelButtons();
	}

	[Fact]
	public void LevelSelectLabelsLocksAndLoads() {
		var buttons = Menu(1, 0);
		Assert.Equal(new[] { "Level 1", "Level 2", "Level 3" }, buttons.Select(Program.Label));
		Assert.Equal(new[] { true, true, false }, buttons.Select(b => b.interactable));
		buttons[1].OnPointerClick(null);
		Assert.Equal("L2", Application.loadedLevelName);
	}

	[Fact]
	public void LockedLevelOrLevelNotInBuildLoadsNothing() {
		var buttons = Menu(0, 1);
		Assert.Equal(new[] { true, false, true }, buttons.Select(b => b.interactable));
		buttons[1].OnPointerClick(null);
		buttons[2].OnPointerClick(null);
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void SpawnerLaunchesACopyThenWaits() {
		Application.LoadLevel("MainMenu");
		var spawner = Program.Find("Spawner").GetComponent<MainMenu_CubeSpawner>();
		// Drag on the template lets the test see that the launched copy gets drag 0.
		spawner.flyingCube.rigidbody.drag = 1;
		// Both FixedUpdates come at 0.5 s: the first is expected to launch a cube and set the next
		// time to 1.5, so the second launches none.
		Time.time = 0.5f;
		spawner.gameObject.SendMessage("FixedUpdate");
		spawner.gameObject.SendMessage("FixedUpdate");
		var cube = Assert.Single(GameObject.scene.Where(g => g.name == "Cube"));
		Assert.InRange(cube.transform.position.x, -5, 5);
		Assert.Equal(-9, cube.transform.position.y);
		Assert.Equal(new Vector3(4, 4, 0), cube.rigidbody.velocity);
		Assert.NotEqual(Vector3.zero, cube.rigidbody.angularVelocity);
		Assert.Equal(0, cube.rigidbody.drag);
		Assert.Equal(1.5f, spawner.nextCreateTime);
	}

	[Fact]
	public void BoundsDestroyWhatLeavesThem() {
		Application.LoadLevel("MainMenu");
		var cube = new GameObject("Cube");
		Program.Find("Bounds").SendMessage("OnTriggerExit", cube.AddComponent<Collider>());
		Assert.DoesNotContain(cube, GameObject.scene);
	}

	[Fact]
	public void SpinnerTurns67DegreesAboutZEachFrame() {
		Application.LoadLevel("MainMenu");
		var spinner = Program.Find("Spinner");
		spinner.SendMessage("Update");
		spinner.SendMessage("Update");
		var turn = spinner.transform.rotation;
		// Two updates of 67 degrees make 134, so z = sin(134°/2) and w = cos(134°/2).
		Assert.Equal(System.Math.Sin(134 * System.Math.PI / 360), turn.z, 4);
		Assert.Equal(System.Math.Cos(134 * System.Math.PI / 360), turn.w, 4);
	}

	[Fact]
	public void RunAndJumpOnTheGroundAndTheCameraFollows() {
		var player = Landed();
		Input.axes["Horizontal"] = 1;
		Assert.Equal(5, Fixed().x);
		// Run is expected to raise 5 to 7.5; the moved position checks that the camera takes the
		// player's x and y at z -10.
		Input.buttons.Add("Run");
		player.transform.position = new Vector3(2, 3, 0);
		Assert.Equal(7.5f, Fixed().x);
		Assert.Equal(new Vector3(2, 3, -10), Program.Find("Camera").transform.position);
		Input.axes["Vertical"] = 1;
		Assert.Equal(6, Fixed().y);
	}

	[Fact]
	public void InTheAirNoSecondJumpAndXVelocityKept() {
		Landed();
		Input.axes["Horizontal"] = 1;
		Input.buttons.Add("Jump");
		Fixed();
		Input.axes["Horizontal"] = -1;
		Assert.Equal(new Vector3(5, 6, 0), Fixed());
	}

	[Fact]
	public void TouchOnScreenButtonsSteersClampedAndReTryReloads() {
		var player = Landed();
		Program.Touch("Left");
		Assert.Equal(-5, Fixed().x);
		Program.Touch("ReTry");
		Fixed();
		Assert.NotSame(player, Program.player);
	}

	[Fact]
	public void HeldUpOnOneSideIsPushedByItsOffsetAtMostMaxEdgePush() {
		var player = Landed();
		// At 10.25 the contact points are 9.75 and 10; the default factor is expected to give 1
		// and a factor of 100 to stop at 5.
		player.transform.position = new Vector3(10.25f, 0.5f, 0);
		player.SendMessage("OnCollisionStay", Program.Contact());
		Assert.Equal(1, Fixed().x);
		player.GetComponent<PlayerController>().edgePushFactor = 100;
		Assert.Equal(5, Fixed().x);
	}

	[Fact]
	public void LeavesTheGroundOnlyWhenTheLastCollisionEndsAndTheGoalIsNotCounted() {
		var player = Landed();
		var wall = new Collision { gameObject = new GameObject("Wall") };
		player.SendMessage("OnCollisionEnter", wall);
		player.SendMessage("OnCollisionEnter", new Collision { gameObject = Program.goal });
		// After the wall ends, the ground contact still holds, so input steers; once the ground's
		// contact ends too, x stays 5 despite input -1.
		player.SendMessage("OnCollisionExit", wall);
		Input.axes["Horizontal"] = 1;
		Assert.Equal(5, Fixed().x);
		player.SendMessage("OnCollisionExit", Program.Contact());
		Input.axes["Horizontal"] = -1;
		Assert.Equal(5, Fixed().x);
	}

	[Fact]
	public void KillZoneRespawnsUpsideDownWithNoMotion() {
		var player = Landed();
		player.transform.position = new Vector3(3, -10, 0);
		player.rigidbody.velocity = player.rigidbody.angularVelocity = new Vector3(1, -9, 1);
		player.SendMessage("OnTriggerEnter", Program.kill.collider);
		Assert.Equal(new Vector3(-8, 0.5f, 0), player.transform.position);
		// z = 1 is a half turn about z, as sin 90° = 1.
		Assert.Equal(1, player.transform.rotation.z, 4);
		Assert.Equal(Vector3.zero, player.rigidbody.velocity);
		Assert.Equal(Vector3.zero, player.rigidbody.angularVelocity);
	}

	[Fact]
	public void GoalSavesTheLevelAndLoadsTheNextTwoSecondsLater() {
		PlayerPrefs.SetInt("L1", 0);
		var player = Landed();
		player.SendMessage("OnTriggerEnter", Program.goal.collider);
		Assert.Equal(1, PlayerPrefs.GetInt("L1"));
		Assert.False(player.collider.enabled);
		// 95 frames are 1.9 s, still L1; 10 more make 2.1 s, past the two seconds.
		Program.Step(95);
		Assert.Equal("L1", Application.loadedLevelName);
		Assert.InRange(player.transform.localScale.x, 0.1f, 0.9f);
		Program.Step(10);
		Assert.Equal("L2", Application.loadedLevelName);
	}

	[Fact]
	public void AfterTheGoalKillZonesAreIgnoredAndTheLastLevelLeadsToTheMenu() {
		var player = Landed("L2");
		player.SendMessage("OnTriggerEnter", Program.goal.collider);
		player.SendMessage("OnTriggerEnter", Program.kill.collider);
		// w = 1 means no turn, so the kill zone after the goal did nothing.
		Assert.Equal(1, player.transform.rotation.w);
		Program.Step(105);
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}
}
