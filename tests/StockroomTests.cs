/*
 * Runs the example's scenes against a temporary folder tree. The constructor draws PDF files with
 * SkiaSharp under ROOT, writes the ROOT path to root.txt beside it, clears the engine and
 * registers the scenes; Dispose clears the engine again and deletes the tree. Tests drive the
 * program through Program.Do and Settle as a console user would, then read Engine.objects,
 * textures and preview files on disk. Engine, Input and Application keep static state, which is
 * why parallel running is switched off for the assembly.
 */
using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the example's scenes over ROOT: A (a.pdf with pages 600x800, 800x600, 600x800, a2.pdf, and
/// Sub/sub.pdf), B (b.pdf) and Empty. Page i is filled with red 50 * i.
/// </summary>
public class StockroomTests : IDisposable
{
	readonly string dir = Directory.CreateTempSubdirectory().FullName;
	readonly string root;

	public StockroomTests()
	{
		// Ends with a separator, so that root + a folder name forms a path that matches folder
		// paths built the same way.
		root = Path.Combine(dir, "ROOT") + Path.DirectorySeparatorChar;
		Pdf("A/a.pdf", 3);
		Pdf("A/a2.pdf", 1);
		Pdf("A/Sub/sub.pdf", 1);
		Pdf("B/b.pdf", 1);
		Directory.CreateDirectory(root + "Empty");
		// root.txt in the data folder names the root folder that startup reads; the no-root test
		// rewrites it to a folder that does not exist.
		File.WriteAllText(Path.Combine(dir, "root.txt"), root);
		// Reset does not clear Engine.scenes, so Register after it only overwrites the two
		// entries.
		Engine.Reset();
		Application.dataPath = dir;
		Program.Register();
	}

	public void Dispose()
	{
		Engine.Reset();
		Directory.Delete(dir, true);
	}

	void Pdf(string name, int pages)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(root + name));
		using (FileStream stream = File.Create(root + name))
		using (SKDocument document = SKDocument.CreatePdf(stream))
		{
			for (int i = 0; i < pages; i++)
			{
				// Even pages are 600 x 800 points and odd ones 800 x 600; page i is cleared to red
				// 50 * i, so page 1 reads red 50 and page 2 red 100.
				document.BeginPage(i % 2 == 0 ? 600 : 800, i % 2 == 0 ? 800 : 600).Clear(new SKColor((byte)(50 * i), 100, 200));
				document.EndPage();
			}
		}
	}

	static void Start()
	{
		SceneManager.LoadScene("startup");
		Program.Settle();
	}

	static T[] All<T>() where T : Component
	{
		// Looks only at objects in the scene, so templates removed by Engine.Prefab are not
		// counted.
		return Engine.objects.Select(g => g.GetComponent<T>()).Where(c => c != null).ToArray();
	}

	static Texture Shown(string name)
	{
		return GameObject.Find(name).GetComponentInChildren<Renderer>().material.mainTexture;
	}

	static int Red(Texture texture)
	{
		// Goes through a PNG encode and decode to read the red channel at pixel (5, 5), for
		// example 0 for page 0 and 50 for page 1.
		using (SKBitmap bitmap = SKBitmap.Decode(((Texture2D)texture).EncodeToPNG()))
			return bitmap.GetPixel(5, 5).Red;
	}

	static int Size(string png)
	{
		using (SKBitmap bitmap = SKBitmap.Decode(png))
			return bitmap.Width;
	}

	[Fact]
	public void Startup_PreviewsEveryDepthKeepsOldOnesAndLoadsTest()
	{
		Directory.CreateDirectory(root + "previews");
		// A 16-pixel preview for b.pdf exists before startup; it must still be 16 wide afterwards,
		// while the missing previews come out 256 wide.
		using (SKBitmap old = new SKBitmap(16, 16))
			File.WriteAllBytes(root + "previews/b.pdf.png", old.Encode(SKEncodedImageFormat.Png, 100).ToArray());

		Start();

		Assert.Equal(256, Size(root + "previews/a.pdf.png"));
		Assert.Equal(256, Size(root + "previews/sub.pdf.png"));
		Assert.Equal(16, Size(root + "previews/b.pdf.png"));
		Assert.NotNull(GameObject.Find("SetupScenario"));
		Program.Do("enter B");
		// The stockroom shows the preview file from disk, so b.pdf's texture is the old 16-pixel
		// one.
		Assert.Equal(16, Shown("b.pdf").width);
	}

	[Fact]
	public void Startup_NoRootFolderSaysSo()
	{
		File.WriteAllText(Path.Combine(dir, "root.txt"), root + "missing/");
		Start();
		Assert.StartsWith("Can't find root folder: " + root + "missing/", GameObject.Find("Text").GetComponent<TextMesh>().text);
		Assert.Null(GameObject.Find("SetupScenario"));
	}

	[Fact]
	public void Startup_EscapeQuitsAndReturnSkipsToTest()
	{
		SceneManager.LoadScene("startup");
		Input.Release(KeyCode.Escape);
		// One frame both loads startup and reads the Escape release, since released keys are
		// cleared only at the end of the frame.
		Engine.Frame();
		Assert.True(Application.quitRequested);

		Engine.Reset();
		SceneManager.LoadScene("startup");
		Input.Release(KeyCode.Return);
		// The first frame loads startup and sees Return; the scene load it asks for happens on the
		// second.
		Engine.Frame();
		Engine.Frame();
		Assert.NotNull(GameObject.Find("SetupScenario"));
		Assert.Single(Directory.GetFiles(root + "previews"));

		// The stockroom renders and writes the previews that startup skipped.
		Program.Settle();
		Program.Do("enter A");
		Assert.Equal(256, Shown("a.pdf").width);
		Assert.Equal(256, Size(root + "previews/a2.pdf.png"));
		Assert.Equal(256, Size(root + "previews/sub.pdf.png"));
	}

	[Fact]
	public void Stockroom_GatesForEachFolderAndTablesForAFolderAndItsSubfolders()
	{
		Start();
		Program.Do("enter A");

		string[] folders = Directory.GetDirectories(root);
		LibraryGateStatus[] gates = All<LibraryGateStatus>();
		Assert.Equal(folders.Length, gates.Length);
		foreach (LibraryGateStatus gate in gates)
		{
			Assert.Equal(folders[gate.libraryID], root + gate.GetComponentInChildren<TextMesh>().text);
			// A gate's libraryID indexes Directory.GetDirectories(root) and sets its z: id 0
			// stands at -20 and id 2 at 0.
			Assert.Equal(-20f + 10f * gate.libraryID, gate.transform.position.z);
		}
		Assert.Equal(new[] { 1.5f, 2f }, All<LibraryProcessor>().Select(t => t.transform.localScale.z).OrderBy(z => z));
		PDFTest[] issues = All<PDFTest>();
		Assert.Equal(new[] { "a.pdf", "a2.pdf", "sub.pdf" }, issues.Select(i => i.gameObject.name).OrderBy(n => n));
		// The three issues of A and its subfolder stand 0.5 apart along z, starting from -75.
		Assert.Equal(new[] { -75f, -74.5f, -74f }, issues.Select(i => i.transform.position.z).OrderBy(z => z));
		Assert.All(issues, i => Assert.Equal(256, Shown(i.gameObject.name).width));
	}

	[Fact]
	public void Gate_LoadsItsFolderAndKeepsDataBetweenScenes()
	{
		Start();
		Program.Do("enter A");
		DataBetweenScenes data = All<DataBetweenScenes>().Single();

		Program.Do("enter B");

		Assert.Same(data, All<DataBetweenScenes>().Single());
		Assert.Equal(root + "B", Directory.GetDirectories(root)[data.currentStockroom]);
		Assert.Equal(new[] { "b.pdf" }, All<PDFTest>().Select(i => i.gameObject.name));
	}

	[Fact]
	public void Reading_GrabShowsPagesSwipesTurnWithinTheIssueReleaseMakesAThumbnail()
	{
		Start();
		Program.Do("enter A");
		Program.Do("grab a.pdf");

		PDFTest issue = GameObject.Find("a.pdf").GetComponent<PDFTest>();
		Assert.Equal(2048, Shown("a.pdf").width);
		Assert.Equal(0, Red(Shown("BigPage big")));
		Transform big = GameObject.Find("BigPage big").transform;
		Transform human = GameObject.Find("BigPage human").transform;
		Transform ground = GameObject.Find("BigPage ground").transform;
		// For the 600 x 800 first page, the big page is 65 deep and 65 * 600 / 800 = 48.75 wide;
		// human and ground keep the same 3 : 4 shape at depths 2 and 1.
		Assert.Equal(48.75f, big.localScale.x, 0.001f);
		Assert.Equal(65f, big.localScale.z, 0.001f);
		Assert.Equal(33f, big.position.y, 0.001f);
		Assert.Equal(1.5f, human.localScale.x, 0.001f);
		Assert.Equal(2f, human.localScale.z, 0.001f);
		Assert.Equal(0.75f, ground.localScale.x, 0.001f);
		Assert.Equal(1f, ground.localScale.z, 0.001f);

		// A backward swipe on page 0 stays on page 0.
		Program.Do("swipe -0.5");
		Assert.Equal(0, issue.m_Page);
		Program.Do("swipe 0.5");
		Assert.Equal(50, Red(Shown("BigPage big")));
		// Page 1 is 800 x 600, so the width becomes 65 * 800 / 600 = 86.667.
		Assert.Equal(86.667f, big.localScale.x, 0.001f);
		Program.Do("swipe 0.5");
		Program.Do("swipe 0.5");
		// Two more forward swipes stop at page 2, the last of three, and swipe 0 counts as
		// backward.
		Assert.Equal(2, issue.m_Page);
		Program.Do("swipe 0");
		Assert.Equal(1, issue.m_Page);

		Texture2D large = issue.largeTex;
		Texture2D preview = issue.tex;
		Program.Do("release a.pdf");
		Assert.Equal(256, Shown("a.pdf").width);
		Assert.Equal(50, Red(Shown("a.pdf")));
		Assert.Null(issue.largeTex);
		// Assert.False uses the implicit bool, which is false for destroyed objects: both textures
		// held while reading are destroyed on release.
		Assert.False(large);
		Assert.False(preview);

		// Released before the document has loaded.
		issue.io.Grab(null);
		// No frame runs between the two calls; Settle then lets the load finish, and the issue
		// must still end on its 256-pixel thumbnail of page 1.
		issue.io.Release(null);
		Program.Settle();
		Assert.Equal(256, Shown("a.pdf").width);
		Assert.Equal(50, Red(Shown("a.pdf")));
	}

	[Fact]
	public void Reading_CheatKeyBGrabsAndUpdatePageRendersAtOnce()
	{
		Start();
		Program.Do("enter B");
		PDFTest issue = GameObject.Find("b.pdf").GetComponent<PDFTest>();
		// cheat is set by hand, so that key B grabs the issue without a controller.
		issue.cheat = true;

		Program.Do("key B");
		Assert.True(issue.grabbed);
		Assert.Equal(2048, Shown("BigPage human").width);

		// Renders at once: no frame runs before the width is checked.
		issue.UpdatePage(64, 64);
		Assert.Equal(64, Shown("b.pdf").width);
	}

	[Fact]
	public void PDFStatus_GrabbedWhileHeld()
	{
		Start();
		Program.Do("enter B");
		PDFStatus status = GameObject.Find("b.pdf").GetComponent<PDFStatus>();
		Program.Do("grab b.pdf");
		Assert.True(status.grabbed);
		Program.Do("release b.pdf");
		Assert.False(status.grabbed);
	}

	[Fact]
	public void MovePlayer_UseMovesPlayerToTheTeleport()
	{
		Start();
		Program.Do("use Teleport 2");
		Assert.Equal(new Vector3(-5f, 0f, -10f), GameObject.Find("[CameraRig]").transform.position);
	}

	[Fact]
	public void InputManager_EscapeQuits()
	{
		Start();
		Program.Do("key Escape");
		Assert.True(Application.quitRequested);
	}

	[Fact]
	public void MemoryTest_AMakesATextureDDestroysIt()
	{
		Start();
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		Program.Do("key A");
		Program.Do("key A");
		Program.Do("key D");
		Console.SetOut(console);
		// Debug.Log writes to Console.Out, which the test swaps for a StringWriter; pressing A
		// twice logs A only once.
		Assert.Equal("A\nD\n", log.ToString());
	}
}
