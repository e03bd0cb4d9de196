/*
 * Runs the program from the console: Main points Application.dataPath at the folder in args[0], or
 * src, and registers the two scene builders with Engine. It then loads startup, runs frames until
 * the world settles, and reads standard input line by line until end of input or Application.Quit.
 * Startup and Test create their objects as a scene file would. Test wires template objects that
 * Engine.Prefab takes out of the scene, so that SetupScenario can copy them later. Do maps each
 * line's first word to a call on the engine, VRTK or Input, then runs frames so the effects play
 * out before the next line.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using VRTK;

/// <summary>
/// Unity's part: builds the scenes "startup" and "test" as their scene files would, runs the frames and turns
/// each line of standard input into input for the headset, the controllers and the keyboard, or a look.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		Application.dataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "src");
		// Must come before the first frame: LoadScene only records the name, and the frame that
		// loads the scene looks the builder up in Engine.scenes.
		Register();
		SceneManager.LoadScene("startup");
		Settle();
		string line;
		while (!Application.quitRequested && (line = Console.ReadLine()) != null)
			Do(line);
	}

	public static void Register()
	{
		Engine.scenes["startup"] = Startup;
		Engine.scenes["test"] = Test;
	}

	static void Startup()
	{
		TextMesh text = new GameObject("Text").AddComponent<TextMesh>();
		new GameObject("PreProcessPDF").AddComponent<PreProcessPDF>().localText = text;
	}

	static void Test()
	{
		GameObject rig = new GameObject("[CameraRig]");
		// The rig's Collider is the argument that the enter command hands to OnTriggerEnter.
		rig.AddComponent<Collider>();
		// The left controller carries the touchpad events that swipe raises; the right one, found
		// by path in Do, is the hand passed to grab, release and use.
		new GameObject("Controller (left)", rig).AddComponent<VRTK_ControllerEvents>();
		new GameObject("Controller (right)", rig);
		new GameObject("InputManager").AddComponent<InputManager>();
		new GameObject("memorytest").AddComponent<memorytest>();
		Teleport("Teleport 1", new Vector3(0f, 0f, 10f), rig);
		Teleport("Teleport 2", new Vector3(-5f, 0f, -10f), rig);
		// One object per BigPageTypes value, named from the value, for example "BigPage big",
		// tagged BigPage, with a renderer to show a page on.
		foreach (BigPageTypes type in Enum.GetValues<BigPageTypes>())
		{
			GameObject bigPage = new GameObject("BigPage " + type) { tag = "BigPage" };
			bigPage.AddComponent<BigPageStatus>().type = type;
			bigPage.AddComponent<MeshRenderer>();
		}
		// Enum.GetNames lists the names in value order, and Libraries has the default values 0 to
		// 3, so libraries[(int)x] is the object named after x.
		GameObject[] libraries = Enum.GetNames<Libraries>().Select(name => new GameObject(name)).ToArray();

		// Prefab takes the object out of the scene before its components are added, so they
		// neither wake nor start here; "Page" under Mag and "Label" under Gate are made afterwards
		// and so stay out of the scene too.
		GameObject data = Engine.Prefab(new GameObject("DataBetweenScenes") { tag = "DataBetweenScenes" });
		data.AddComponent<DataBetweenScenes>();
		GameObject mag = Engine.Prefab(new GameObject("Mag"));
		VRTK_InteractableObject io = mag.AddComponent<VRTK_InteractableObject>();
		PDFTest pdfTest = mag.AddComponent<PDFTest>();
		// These fields point at components on the same object; Instantiate rewires such fields to
		// the copy's own components.
		pdfTest.io = io;
		pdfTest.localBoxCollider = mag.AddComponent<BoxCollider>();
		pdfTest.localRigidbody = mag.AddComponent<Rigidbody>();
		mag.AddComponent<PDFStatus>().io = io;
		new GameObject("Page", mag).AddComponent<MeshRenderer>();
		GameObject table = Engine.Prefab(new GameObject("Table"));
		LibraryProcessor libraryProcessor = table.AddComponent<LibraryProcessor>();
		libraryProcessor.genericMag = mag;
		// The table's field points at its own object, so in each copy it refers to that copy.
		libraryProcessor.table = table;
		GameObject stockroomManager = Engine.Prefab(new GameObject("StockroomManager"));
		stockroomManager.AddComponent<StockroomManager>().table = table;
		GameObject gate = Engine.Prefab(new GameObject("Gate"));
		gate.AddComponent<GateToNewLibrary>().localGateStatus = gate.AddComponent<LibraryGateStatus>();
		gate.AddComponent<Collider>();
		new GameObject("Label", gate).AddComponent<TextMesh>();

		SetupScenario setup = new GameObject("SetupScenario").AddComponent<SetupScenario>();
		setup.gamesWorkshopLibrary = libraries[(int)Libraries.gamesWorkshop];
		setup.playboyLibrary = libraries[(int)Libraries.playboy];
		setup.gaming00Library = libraries[(int)Libraries.gaming00];
		setup.everythingLibrary = libraries[(int)Libraries.everything];
		setup.dataToSpawn = data;
		setup.stockroomManagerToSpawn = stockroomManager;
		setup.libraryGateToUse = gate;
	}

	static void Teleport(string name, Vector3 position, GameObject player)
	{
		GameObject teleport = new GameObject(name);
		teleport.transform.position = position;
		teleport.AddComponent<MovePlayer>().player = player;
	}

	/// <summary>
	/// Runs frames until no coroutine, Start or scene load is left, for 120 s of real time at most.
	/// </summary>
	public static void Settle()
	{
		Stopwatch watch = Stopwatch.StartNew();
		do
			Engine.Frame();
		while (Engine.Busy && !Application.quitRequested && watch.Elapsed.TotalSeconds < 120);
	}

	/// <summary>
	/// Carries out one line in the next frame, then lets the world settle.
	/// </summary>
	public static void Do(string line)
	{
		// Splits on single spaces: the first word is the command, and rest rejoins the others, so
		// a name with spaces such as "Teleport 2" survives. An empty line gives the command "" and
		// falls to default.
		string[] words = line.Trim().Split(' ');
		string rest = string.Join(" ", words.Skip(1));
		// Resolved before the switch, so it is null while the test scene is not loaded.
		GameObject right = GameObject.Find("[CameraRig]/Controller (right)");
		try
		{
			switch (words[0])
			{
				// An unknown key name makes Enum.Parse throw, and the catch below prints its
				// message.
				case "key": Input.Release(Enum.Parse<KeyCode>(rest)); break;
				case "grab": Named(rest).GetComponent<VRTK_InteractableObject>().Grab(right); break;
				case "release": Named(rest).GetComponent<VRTK_InteractableObject>().Release(right); break;
				case "use": Named(rest).GetComponent<VRTK_InteractableObject>().StartUsing(right); break;
				// The number is read with the invariant culture, so "swipe 0.5" touches at (0.5,
				// 0) whatever the machine's locale.
				case "swipe": GameObject.Find("[CameraRig]/Controller (left)").GetComponent<VRTK_ControllerEvents>().Touch(new Vector2(float.Parse(rest, CultureInfo.InvariantCulture), 0f)); break;
				case "enter": Named(rest).SendMessage("OnTriggerEnter", GameObject.Find("[CameraRig]").GetComponent<Collider>()); break;
				// Prints every root and its subtree, then returns without running frames, as save
				// and unknown lines also do.
				case "show": Engine.objects.Where(g => g.transform.parent == null).ToList().ForEach(g => Show(g, string.Empty)); return;
				case "save":
					// All words but the first and last form the object's name, and the last is the
					// output file: "save BigPage big out.png" writes that page's texture. A
					// texture that is missing or is not a Texture2D throws, and the catch reports
					// it.
					Texture2D texture = (Texture2D)Named(string.Join(" ", words.Skip(1).SkipLast(1))).GetComponentInChildren<Renderer>().material.mainTexture;
					File.WriteAllBytes(words[words.Length - 1], texture.EncodeToPNG());
					return;
				default: Console.WriteLine("Unknown line: " + line); return;
			}
		}
		catch (Exception e)
		{
			// Only the message is printed, and the frames below still run.
			Console.WriteLine(e.Message);
		}
		// Runs after every handled or failed command, so the coroutines and Starts it set off
		// finish before the next line is read.
		Settle();
	}

	/// <summary>
	/// The first object named name, or whose TextMesh, on it or a child, reads name.
	/// </summary>
	static GameObject Named(string name)
	{
		// Searches only objects in the scene, in the order they were added, so templates taken out
		// by Engine.Prefab never match; no match throws rather than returning null.
		GameObject found = Engine.objects.FirstOrDefault(g => g.name == name || g.GetComponentInChildren<TextMesh>()?.text == name);
		if (found == null)
			throw new ArgumentException("No object named " + name);
		return found;
	}

	static void Show(GameObject g, string indent)
	{
		TextMesh text = g.GetComponent<TextMesh>();
		Renderer renderer = g.GetComponent<Renderer>();
		// The implicit bool makes a missing or destroyed renderer give no texture.
		Texture texture = renderer ? renderer.material.mainTexture : null;
		// One line per object, for example "Teleport 1 [Untagged] (0, 0, 10) (1, 1, 1)", followed
		// by the text with newlines escaped and the texture's size when present.
		Console.WriteLine(indent + g.name + " [" + g.tag + "] " + g.transform.position + " " + g.transform.localScale
			+ (text ? " \"" + text.text.Replace("\n", "\\n") + "\"" : string.Empty) + (texture ? " " + texture.width + "x" + texture.height : string.Empty));
		foreach (Transform child in g.transform)
			Show(child.gameObject, indent + "  ");
	}
}
