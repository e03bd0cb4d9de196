/*
 * Lays out one folder's PDFs as magazine objects, spawning one per interval. Each gets a 256x256
 * cover, taken from the previews folder or, when none exists, rendered from page 0 and saved as a
 * new preview. The spawn position moves through a grid. When the folder is done, the position is
 * handed on through the static OnTableSpawn event, so StockroomManager can start the next table
 * where this one stopped. StartDatClass must be called first, because it fetches the shared
 * DataBetweenScenes that supplies rootDirectory.
 */
using UnityEngine;
	using System.Collections;
	using System.IO;
	using VRTK;

public class LibraryProcessor : MonoBehaviour 
{
		public GameObject genericMag;
		public Vector3 startLocation = Vector3.zero;
		public Vector3 startRotation = Vector3.zero;
		public string directoryToLoad = string.Empty;
		public float durationBetweenSpawns = 0.01f;

		public Texture2D largeTex;
		public VRTK_InteractableObject io;
		Texture2D tex;

		PDFTest tempPDFTest;
		Paroxe.PdfRenderer.PDFRenderer pdfRenderer = new Paroxe.PdfRenderer.PDFRenderer();
		GameObject tempObject;
		public GameObject table;
		/// <summary>
		/// Static, so every LibraryProcessor raises the same event that StockroomManager listens
		/// to.
		/// </summary>
		public static System.Action<Vector3> OnTableSpawn;
		public DataBetweenScenes localData;

		public void StartDatClass(Vector3 nextMagLocation)
		{
			GameObject tempDataHolder = GameObject.FindGameObjectWithTag("DataBetweenScenes");
			localData = tempDataHolder.GetComponent<DataBetweenScenes>();
			StartCoroutine(DaRealClass(nextMagLocation));
		}

		IEnumerator DaRealClass (Vector3 nextMagLocation) 
		{
			string[] files = Directory.GetFiles(localData.rootDirectory + directoryToLoad, "*.pdf");
			string[] thumbs = Directory.GetFiles(localData.rootDirectory + "previews" + Path.DirectorySeparatorChar, "*.png");

			//Stretch table to cover mags
			Vector3 tempScale = table.transform.localScale;
			// Half a unit per file plus one, matching the 0.5 z spacing of mags; for example, 10
			// files give a z scale of 6.
			tempScale.z = (files.Length / 2f) + 1f;
			table.transform.localScale = tempScale;


			for(int i=0; i<files.Length; i++)
			{
				tempObject = Instantiate(genericMag, nextMagLocation, Quaternion.Euler(-90f, 90f, 0f));
				// The yield comes before naming and texturing, so each mag stays untextured for
				// one interval.
				yield return new WaitForSeconds(durationBetweenSpawns);
				tempObject.name = Path.GetFileName(files[i]);
				// Previews are matched by file name only, as name.pdf.png, so same-named PDFs in
				// different folders share one preview.
				int present = System.Array.IndexOf(thumbs, localData.rootDirectory + @"previews" + Path.DirectorySeparatorChar + Path.GetFileName(files[i])+ ".png");
				tempPDFTest = tempObject.GetComponentInChildren<PDFTest>();
				// Stored relative to rootDirectory, and PDFTest prefixes rootDirectory when it
				// loads the file, so directoryToLoad must end with a separator.
				tempPDFTest.pdfToLoad = directoryToLoad + Path.GetFileName(files[i]);

				if(present > -1)
				{
					tempPDFTest.tex = new Texture2D(256, 256, TextureFormat.ARGB32, false);
					var fileData = System.IO.File.ReadAllBytes(localData.rootDirectory + @"previews" + Path.DirectorySeparatorChar + Path.GetFileName(files[i]) + ".png");
					tempPDFTest.tex.LoadImage(fileData);
					tempPDFTest.GetComponentInChildren<MeshRenderer>().material.mainTexture = tempPDFTest.tex;
				}
				else
				{
					// Renders the cover and writes it to previews, so the next visit takes the
					// branch above instead.
					Paroxe.PdfRenderer.PDFDocument pdfDocument = new Paroxe.PdfRenderer.PDFDocument(localData.rootDirectory +tempPDFTest.pdfToLoad);
					tempPDFTest.tex = pdfRenderer.RenderPageToTexture( pdfDocument.GetPage(0), 256, 256);
					tempPDFTest.GetComponentInChildren<MeshRenderer>().material.mainTexture = tempPDFTest.tex;

					var bytes = tempPDFTest.tex.EncodeToPNG();
		       		File.WriteAllBytes(localData.rootDirectory + "previews" + Path.DirectorySeparatorChar + Path.GetFileName(files[i] + ".png"), bytes);
					pdfDocument = null;
				}
				 // Mags run from z -75 to 75 in 0.5 steps, 301 per column, then wrap to a new
				 // column 5 units lower in x.
				 if(nextMagLocation.z >= 75f)
       			 {
					nextMagLocation.z = -75f;
        			nextMagLocation.x -= 5f;
       			 }
        		else
       			 {
        			nextMagLocation.z += 0.5f;
        		}
			}

			// Hands the next free position on, so the next folder's table continues the same grid.
			OnTableSpawn(nextMagLocation);
		}

}
