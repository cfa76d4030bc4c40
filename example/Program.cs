// Plays the engine's part: builds each scene's objects in code (there are no scene files), runs
// frames, sends the messages that physics would, and plays the game through, printing what happens.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

static class Program {
	/// <summary>
	/// Step sends Start to each object the first time it sees it, and Send skips any object not yet
	/// here, so an object made mid-step gets Start at the next step before its first FixedUpdate.
	/// </summary>
	static readonly HashSet<GameObject> started = new();
	internal static GameObject player, ground, kill, goal;
	/// <summary>
	/// Land sets it, Physics clears it once the player moves upward, and BuildLevel clears it for
	/// each level.
	/// </summary>
	static bool grounded;
	/// <summary>
	/// Main adds it to the Cube objects still in the scene to total the cubes spawned.
	/// </summary>
	static int destroyed;

	static void Main() {
		Scenes();
		Application.LoadLevel("MainMenu");
		Step(400);
		Console.WriteLine($"Menu, 8 s: {GameObject.scene.Count(g => g.name == "Cube") + destroyed} cubes spawned, {destroyed} destroyed on leaving the bounds");
		Console.WriteLine($"Spinner after 400 frames: {Degrees(Find("Spinner"))} degrees about z");
		var buttons = LevelButtons();
		foreach (var button in buttons) Console.WriteLine($"{Label(button)}: {(button.interactable ? "open" : "locked")}");
		// Level 2 is clicked only while locked, and level 3 has no entry in Application.levels;
		// the printed scene shows whether either click loaded anything before level 1 loads L1.
		if (!buttons[1].interactable) Click(buttons[1]);
		Click(buttons[2]);
		Click(buttons[0]);

		Step(1);
		Land();
		Show("Landed", 2);
		Input.axes["Horizontal"] = 1;
		Show("Horizontal 1 for 1 s", 50);
		Input.buttons.Add("Run");
		Show("Run held for 1 s", 50);
		Input.axes.Clear();
		Input.buttons.Clear();
		Input.buttons.Add("Jump");
		Show("Jump", 1);
		// If the first jump frame's FixedUpdate leaves an upward velocity, Physics in that step
		// clears grounded and sends OnCollisionExit, so this second frame runs in the air.
		Show("Jump again in the air", 1);
		Input.buttons.Clear();
		Land();
		Touch("Left");
		Show("Touch on Left", 2);
		Touch(null);
		// The ground spans x from -10 to 10 and the player is 1 wide, so at 10.25 its base reaches
		// from 9.75 to 10.75 and Contact gives points at 9.75 and 10.
		player.transform.position = new Vector3(10.25f, 0.5f, 0);
		Show("A quarter past the ground's right edge", 2);
		// With no gravity here, the fall is staged by hand: the contact ends, the player moves
		// into the kill zone and the trigger message is sent.
		grounded = false;
		player.SendMessage("OnCollisionExit", Contact());
		player.transform.position = kill.transform.position;
		player.SendMessage("OnTriggerEnter", kill.collider);
		Console.WriteLine($"Fell into the kill zone: at {player.transform.position}, turned {Degrees(player)} degrees about z, velocity {player.rigidbody.velocity}");
		Land();
		Step(2);
		player.SendMessage("OnTriggerEnter", goal.collider);
		Console.WriteLine($"Goal: collider on: {player.collider.enabled}, saved L1 = {PlayerPrefs.GetInt("L1")}");
		Step(60);
		Console.WriteLine($"1.2 s later: scene {Application.loadedLevelName}, player scale {player.transform.localScale.x:0.##}");
		Step(50);
		Console.WriteLine($"2.2 s later: scene {Application.loadedLevelName}");
		// BuildLevel reassigns player when a level loads, so a differing player after the ReTry
		// touch shows that the scene was built again.
		var before = player;
		Step(1);
		Touch("ReTry");
		Step(1);
		Console.WriteLine($"Touch on ReTry: {Application.loadedLevelName} built anew: {player != before}");
	}

	/// <summary>
	/// L1 and L2 share one builder and so one layout. A deltaTime of 0.02 s makes 50 steps a
	/// second, which the frame counts here and in the tests assume.
	/// </summary>
	internal static void Scenes() {
		Application.levels["MainMenu"] = BuildMenu;
		Application.levels["L1"] = Application.levels["L2"] = BuildLevel;
		Time.deltaTime = 0.02f;
	}

	internal static GameObject Find(string name) => GameObject.scene.First(g => g.name == name);
	internal static Button[] LevelButtons() => Find("Menu").transform.Find("LevelButtons/Panel").children.Select(t => t.GetComponent<Button>()).ToArray();
	internal static string Label(Button button) => button.transform.Find("Text").GetComponent<Text>().text;
	/// <summary>
	/// For a turn only about z the rotation is (0, 0, sin θ/2, cos θ/2), so twice atan2(z, w) gives
	/// θ; 67 degrees gives atan2 33.5, printed 67.
	/// </summary>
	static string Degrees(GameObject turned) => $"{2 * Math.Atan2(turned.transform.rotation.z, turned.transform.rotation.w) * 180 / Math.PI:0}";

	static void Click(Button button) {
		button.OnPointerClick(null);
		Console.WriteLine($"Click on {Label(button)}: scene {Application.loadedLevelName}");
	}

	static void Show(string what, int frames) {
		Step(frames);
		Console.WriteLine($"{what}: velocity {player.rigidbody.velocity}, camera at {Find("Camera").transform.position}");
	}

	// A finger on the on-screen button of that name; none for null.
	internal static void Touch(string button) {
		var at = button == null ? default : Find(button).transform.position;
		Input.touches = button == null ? new Touch[0] : new[] { new Touch { position = new Vector2(at.x, at.y) } };
	}

	static GameObject Make(string name, Vector3 position = default, Vector3? scale = null, Transform parent = null) {
		var made = new GameObject(name);
		made.transform.SetParent(parent);
		made.transform.position = position;
		made.transform.localScale = scale ?? new Vector3(1, 1, 1);
		return made;
	}

	static GameObject Solid(string name, Vector3 position, Vector3? scale = null, string tag = "Untagged") {
		var made = Make(name, position, scale);
		made.tag = tag;
		made.AddComponent<Collider>();
		return made;
	}

	static void BuildMenu() {
		var cube = Solid("Cube", default);
		cube.AddComponent<Rigidbody>();
		var spawner = Make("Spawner", new Vector3(0, -9, 0), new Vector3(10, 1, 1)).AddComponent<MainMenu_CubeSpawner>();
		spawner.flyingCube = cube.transform;
		spawner.speed = 4;
		Solid("Bounds", default, new Vector3(20, 20, 20)).AddComponent<DestroyOnLeave>();
		Make("Spinner").AddComponent<rotate>();
		var menu = Make("Menu");
		Make("Panel", default, null, Make("LevelButtons", default, null, menu.transform).transform);
		var levelButton = Make("LevelButton");
		levelButton.AddComponent<Button>();
		Make("Text", default, null, levelButton.transform).AddComponent<Text>();
		var controller = menu.AddComponent<MenuController>();
		controller.levelCount = 3;
		controller.levelButtonPrefab = levelButton.transform;
		// The prefabs are templates, not objects of the scene.
		Object.Destroy(cube);
		Object.Destroy(levelButton);
	}

	/// <summary>
	/// The ground is 1 high with its centre at -0.5, so its top is y = 0 and a unit player centred
	/// at 0.5 rests on it.
	/// </summary>
	static void BuildLevel() {
		grounded = false;
		ground = Solid("Ground", new Vector3(0, -0.5f, 0), new Vector3(20, 1, 1));
		kill = Solid("Kill", new Vector3(0, -10, 0), new Vector3(100, 1, 1), "Kill");
		goal = Solid("Goal", new Vector3(9, 1, 0), null, "Goal");
		player = Solid("Player", new Vector3(-8, 0.5f, 0));
		player.AddComponent<Rigidbody>();
		var controller = player.AddComponent<PlayerController>();
		controller.mainCamera = Make("Camera", new Vector3(0, 0, -10)).AddComponent<Camera>();
		controller.respawn = Make("Respawn", new Vector3(-8, 0.5f, 0)).transform;
		controller.jumpValue = 6;
		var canvas = Make("Canvas");
		canvas.AddComponent<GraphicRaycaster>();
		foreach (var (name, x, y) in new[] { ("Left", 50, 50), ("Right", 150, 50), ("Jump", 650, 50), ("ReTry", 700, 550) })
			Make(name, new Vector3(x, y, 0), new Vector3(80, 80, 1), canvas.transform).tag = "Buttons";
	}

	// Start once for each object, then FixedUpdate, physics and Update each step.
	internal static void Step(int frames) {
		for (int i = 0; i < frames; i++) {
			foreach (var g in GameObject.scene.ToArray()) if (started.Add(g)) g.SendMessage("Start");
			Send("FixedUpdate");
			Physics();
			Send("Update");
			Time.time += Time.deltaTime;
		}
	}

	static void Send(string message) {
		// Send checks the scene again for each object because an earlier handler in the same pass
		// may have destroyed it or loaded another scene.
		foreach (var g in GameObject.scene.ToArray())
			if (started.Contains(g) && GameObject.scene.Contains(g)) g.SendMessage(message);
	}

	// Bodies move by their velocity; the bounds hear of what left them, and the player of the ground.
	static void Physics() {
		var bodies = GameObject.scene.Select(g => g.rigidbody).Where(b => b != null).ToArray();
		foreach (var body in bodies) body.transform.position += body.velocity * Time.deltaTime;
		foreach (var bounds in GameObject.scene.Where(g => g.GetComponent<DestroyOnLeave>() != null).ToArray()) {
			foreach (var body in bodies) {
				var p = body.transform.position - bounds.transform.position;
				// Only x and y are checked against half the bounds' scale; a body outside is
				// reported on each step it stays there.
				if (Math.Abs(p.x) > bounds.transform.localScale.x / 2 || Math.Abs(p.y) > bounds.transform.localScale.y / 2) {
					bounds.SendMessage("OnTriggerExit", body.collider);
					destroyed++;
				}
			}
		}
		// Messages go only while grounded with the collider on; upward velocity ends the contact
		// with OnCollisionExit, else OnCollisionStay carries fresh contact points.
		if (!grounded || !player.collider.enabled) return;
		grounded = player.rigidbody.velocity.y <= 0;
		player.SendMessage(grounded ? "OnCollisionStay" : "OnCollisionExit", Contact());
	}

	internal static void Land() {
		player.rigidbody.velocity = new Vector3(player.rigidbody.velocity.x, 0, 0);
		player.transform.position = new Vector3(player.transform.position.x, 0.5f, 0);
		grounded = true;
		player.SendMessage("OnCollisionEnter", Contact());
	}

	// The ground's touch: contacts at both ends of where the player's base overlaps its top.
	internal static Collision Contact() {
		// The player's half width comes from lossyScale, so a shrinking player touches less: at x
		// = -8 the points are (-8.5, 0) and (-7.5, 0).
		Vector3 p = player.transform.position, g = ground.transform.position, size = ground.transform.localScale;
		float half = player.transform.lossyScale.x / 2, top = g.y + size.y / 2;
		ContactPoint At(float x) => new ContactPoint { point = new Vector3(x, top, 0) };
		return new Collision { gameObject = ground, contacts = new[] { At(Math.Max(p.x - half, g.x - size.x / 2)), At(Math.Min(p.x + half, g.x + size.x / 2)) } };
	}
}
