/*
 * A startup scene that reads the root folder from root.txt, makes sure a previews folder exists,
 * and then loads the test scene. Before that, it renders a 256x256 page 0 cover for every PDF
 * under the root that has no preview yet, one file per frame, with a progress message. If the root
 * folder does not exist it only shows instructions. Escape quits and Enter jumps to the test scene
 * at any time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System.IO;

public class PreProcessPDF : MonoBehaviour 
{

	public TextMesh localText;
	string rootDirectory = string.Empty;

	void Start () {
		LoadRootDirectory();

		// If root.txt's first line is empty, rootDirectory stays empty, and Directory.Exists
		// reports that as absent.
		if(Directory.Exists(rootDirectory))
		{
		 	SetupPreviewsFolder();
			StartCoroutine(StartDatClass());
		}
		else
		{
			localText.text = "Can't find root folder: " + rootDirectory + "\n\n\n\nEnsure the root.txt file contains the correct path\n\n\n\nPress ESCAPE To Quit";
		}
	}

	 IEnumerator StartDatClass () 
	{
         // Searches all nested folders, so every folder that a table may later show is covered.
         string[] files = Directory.GetFiles(rootDirectory, "*.pdf", SearchOption.AllDirectories);
		// Paths are built by plain concatenation, so rootDirectory must end with a separator.
		string[] thumbs = Directory.GetFiles(rootDirectory + "previews" + Path.DirectorySeparatorChar, "*.png");

		Paroxe.PdfRenderer.PDFRenderer pdfRenderer = new Paroxe.PdfRenderer.PDFRenderer();

		for(int i=0; i<files.Length; i++)
		{
			//Check we don't already have a thumb
			int present = System.Array.IndexOf(thumbs, rootDirectory + "previews" + Path.DirectorySeparatorChar + Path.GetFileName(files[i])+ ".png");

			if(present > -1)
			{
			}
			else
			{
				Paroxe.PdfRenderer.PDFDocument pdfDocument = new Paroxe.PdfRenderer.PDFDocument(files[i]);
				Texture2D tempTex = pdfRenderer.RenderPageToTexture( pdfDocument.GetPage(0), 256, 256);
				var bytes = tempTex.EncodeToPNG();
		       	File.WriteAllBytes(rootDirectory + "previews" + Path.DirectorySeparatorChar + Path.GetFileName(files[i] + ".png"), bytes);
				// Destroyed right after encoding, so only one cover texture exists at a time.
				Destroy(tempTex);
				pdfDocument = null;
			}
			// i is zero-based, so the last file shows one less than the total.
			localText.text = "StockroomVR Processing PDFs - Please Wait\n\n" + i + " / " + files.Length + "\n\n" + files[i] + "\n\n\n\nPress ESCAPE To Quit\n\nPress ENTER to Skip PreProcessing (might chug)";

			yield return null;
		}

 		SceneManager.LoadScene("test");
     }

	/// <summary>
	/// Checked every frame, even while the coroutine runs, so Enter can cut preprocessing short.
	/// </summary>
	void Update()
	{
		if(Input.GetKeyUp(KeyCode.Escape))
			Application.Quit();
		else if(Input.GetKeyUp(KeyCode.Return))
			SceneManager.LoadScene("test");
	}

	void LoadRootDirectory()
	{
		StreamReader reader = new StreamReader(Application.dataPath + Path.DirectorySeparatorChar + "root.txt");
		string tempRead = reader.ReadLine();
		reader.Close();
		if(!string.IsNullOrEmpty(tempRead))
			rootDirectory = tempRead;
	}

	void SetupPreviewsFolder()
	{
		string[] subdirectories = Directory.GetDirectories(rootDirectory);
		// GetDirectories returns rootDirectory joined with each name, so this match works only
		// when the root ends with a separator.
		int present = System.Array.IndexOf(subdirectories, rootDirectory + "previews");
		if(present < 0)
			Directory.CreateDirectory(rootDirectory + "previews");
	}
}
