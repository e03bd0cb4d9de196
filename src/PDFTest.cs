/*
 * Turns a magazine object into a readable PDF. Grabbing it loads the document, renders the current
 * page into a 2048x2048 texture and mirrors that onto every BigPage-tagged surface, and
 * left-touchpad swipes turn pages. Releasing it renders a 256x256 cover of the current page, drops
 * the document and frees the large texture. Pages are rendered on a worker thread and uploaded on
 * the main thread, and each render waits until the grab coroutine has set the shared pdfDocument.
 * Grab and release are hooked only after a one-second delay that lets the controllers be found.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using VRTK;

public class PDFTest : MonoBehaviour 
{
	public VRTK_InteractableObject io;
	/// <summary>
	/// A path relative to rootDirectory; LibraryProcessor overwrites it with the folder path and
	/// file name.
	/// </summary>
	public string pdfToLoad = "Space gamer 50.pdf";

	Paroxe.PdfRenderer.PDFRenderer pdfRenderer = new Paroxe.PdfRenderer.PDFRenderer();
	/// <summary>
	/// Kept between 0 and pageCount - 1 by swipes, and also the page used for the cover after
	/// release.
	/// </summary>
	public int m_Page;
	Paroxe.PdfRenderer.PDFDocument pdfDocument;
	public Texture2D tex;
	public GameObject leftController;
	public GameObject rightController;
	public bool grabbed;
	int pageCount;
	public Vector2  touchStart = Vector2.zero;
	public Vector2 touchEnd = Vector2.zero;
	public Vector2 touchPadAxis = Vector2.zero;
	public Texture2D largeTex;
	public GameObject[] bigPage;

	public BoxCollider localBoxCollider;
	public Rigidbody localRigidbody;
	public DataBetweenScenes localData;
	public bool cheat = false;

	void Update()
	{
		// When cheat is set, releasing B toggles grab and release from the keyboard, without
		// controllers.
		if(cheat)
		{
			if(Input.GetKeyUp(KeyCode.B) && !grabbed)
				Grab(null, new InteractableObjectEventArgs());
			else if(Input.GetKeyUp(KeyCode.B))
				UnGrab(null, new InteractableObjectEventArgs());
		}
	}

	public void Start()
	{
		GameObject tempDataHolder = GameObject.FindGameObjectWithTag("DataBetweenScenes");
		localData = tempDataHolder.GetComponent<DataBetweenScenes>();

		// Collected once at Start, so BigPage objects created later are not updated.
		bigPage = GameObject.FindGameObjectsWithTag("BigPage");
		StartCoroutine(DelayBeforeStart());
	}

	IEnumerator DelayBeforeStart()
	{
		// The one-second wait gives the camera rig time to exist before its controllers are looked
		// up by path.
		yield return new WaitForSeconds(1f);
		rightController = GameObject.Find("[CameraRig]/Controller (right)");
		leftController = GameObject.Find("[CameraRig]/Controller (left)");
		RegisterForTouchpad("Controller (right)");
	}
		
	void RegisterForTouchpad (string name) 
	{
		// Only the left controller is required, because its touchpad turns the pages.
		if (leftController)
		{
			io.InteractableObjectGrabbed += new InteractableObjectEventHandler(Grab);
			io.InteractableObjectUngrabbed += new InteractableObjectEventHandler(UnGrab);
		} 
		else 
		{
			Debug.Log("failed to find left controller");
		}
	}
	
	/// <summary>
	/// Hooks the left touchpad and disables the box collider. Physics resumes later, in
	/// GrabCoroutine.
	/// </summary>
	void Grab(object o, InteractableObjectEventArgs e)
	{
		if (leftController)
		{
			VRTK_ControllerEvents controllerToWatch = leftController.GetComponent<VRTK_ControllerEvents>();
			controllerToWatch.TouchpadTouchStart += new ControllerInteractionEventHandler(DoTouchpadTouchStart);
			controllerToWatch.TouchpadAxisChanged += new ControllerInteractionEventHandler(DoTouchpadAxisChanged);
			controllerToWatch.TouchpadTouchEnd += new ControllerInteractionEventHandler(DoTouchpadTouchEnd);
		}
		// A new 2048x2048 ARGB32 texture, 16 MiB of pixels, is made on every grab; the release
		// render destroys it through nukePDF.
		largeTex = new Texture2D(2048, 2048, TextureFormat.ARGB32, false);
		grabbed = true;

		localBoxCollider.enabled = false;
		StartCoroutine(GrabCoroutine());
	}

	IEnumerator GrabCoroutine()
	{
		// The document is reloaded from disk on every grab, polled once per frame until it
		// finishes.
		var tempPromise = Paroxe.PdfRenderer.PDFDocument.LoadDocumentFromUrlAsync(localData.rootDirectory + pdfToLoad);
		while(!tempPromise.HasFinished)
			yield return null;
		pdfDocument = tempPromise.Result;

		// pageCount feeds the modulo in every page lookup and sets the upper bound for page turns.
		pageCount = pdfDocument.GetPageCount();
		// A release during the load has already asked for the thumbnail.
		if(grabbed)
			StartCoroutine(UpdatePageAsync(2048, 2048, largeTex));

		// Physics resumes only after the document has loaded and, while held, the first large
		// render has started.
		localRigidbody.isKinematic = false;
	}
	
	void UnGrab(object o, InteractableObjectEventArgs e)
	{
		// Removing a new delegate with the same method and target detaches the handler that Grab
		// added.
		VRTK_ControllerEvents controllerToWatch = leftController.GetComponent<VRTK_ControllerEvents>();
		controllerToWatch.TouchpadTouchStart -= new ControllerInteractionEventHandler(DoTouchpadTouchStart);
		controllerToWatch.TouchpadAxisChanged -= new ControllerInteractionEventHandler(DoTouchpadAxisChanged);
		controllerToWatch.TouchpadTouchEnd -= new ControllerInteractionEventHandler(DoTouchpadTouchEnd);
		grabbed = false;

		localBoxCollider.enabled = true;

		// The previous cover texture is destroyed before a fresh 256x256 one is made for the cover
		// render.
		Destroy(tex);
		tex = null;
		tex = new Texture2D(256, 256, TextureFormat.ARGB32, false);
		// This render also clears pdfDocument and destroys largeTex once it has uploaded, so the
		// next grab starts from a fresh load.
		StartCoroutine(UpdatePageAsync(256, 256, tex, true, true, false));
	}

	void DoTouchpadTouchStart (object sender, ControllerInteractionEventArgs e)
	{ 
		// Only the touch's starting point sets the direction; for example, a touch starting at x
		// 0.4 turns forward however the finger then moves.
		touchStart.x = e.touchpadAxis.x;
		touchStart.y = e.touchpadAxis.y;
	}
    
	void DoTouchpadAxisChanged (object sender, ControllerInteractionEventArgs e)
	{ 
		//how far have we moved?
		touchPadAxis = e.touchpadAxis;
	}

	void DoTouchpadTouchEnd (object sender, ControllerInteractionEventArgs e)
	{ 
		// Swipes are ignored while the object is not held, and turns past the first or last page
		// do nothing.
		if(grabbed)
		{
			if(touchStart.x > 0)
			{
				if (m_Page < pageCount - 1)
				{
					++m_Page;
					// Each turn starts a new render coroutine for the page index taken at this
					// moment.
					StartCoroutine(UpdatePageAsync(2048, 2048, largeTex));
				}
			}
			else if(touchStart.x <= 0)
			{
				if(m_Page > 0)
				{
					--m_Page;
					StartCoroutine(UpdatePageAsync(2048, 2048, largeTex));
				}
			}			
		}
	}	

	/// <summary>
	/// Renders the current page synchronously on the main thread into a new texture and puts it on
	/// every child mesh renderer.
	/// </summary>
	public void UpdatePage(int x, int y)
	{
		if (pdfDocument.IsValid)
		{
			tex = pdfRenderer.RenderPageToTexture( pdfDocument.GetPage(m_Page % pageCount), x, y);
			MeshRenderer[] tempMesh = GetComponentsInChildren<MeshRenderer>();
			for(int i=0; i<tempMesh.Length; i++)
			{
				tempMesh[i].material.mainTexture = tex;
			}
		}
	}

		/// <summary>
		/// Shorthand for a large-page render: current page, all child renderers, BigPage surfaces
		/// updated, document kept.
		/// </summary>
		IEnumerator UpdatePageAsync(int x, int y, Texture2D texToUse)
		{
			StartCoroutine(UpdatePageAsync(x, y, texToUse, null, m_Page, false, false, true));
			yield return null;
		}

		/// <summary>
		/// Same as the full overload, using every child renderer and the current page.
		/// </summary>
		IEnumerator UpdatePageAsync(int x, int y, Texture2D texToUse, bool nukePDF, bool nukeLargeTex, bool useBigPage)
		{
			StartCoroutine(UpdatePageAsync(x, y, texToUse, null, m_Page, nukePDF, nukeLargeTex, useBigPage));
			yield return null;
		}

		/// <summary>
		/// Page bytes are rendered on a worker thread. They are uploaded into texToUse on the main
		/// thread, because Unity textures may only be touched there.
		/// </summary>
		IEnumerator UpdatePageAsync(int x, int y, Texture2D texToUse, MeshRenderer meshRendererToUse, int pageToUse, bool nukePDF, bool nukeLargeTex, bool useBigPage)
		{
			// A release before GrabCoroutine has loaded the document waits for it.
			while (pdfDocument == null)
				yield return null;

			if (pdfDocument.IsValid)
			{
				// pageToUse was fixed when the render was requested, so a later page turn does not
				// change the page this render produces.
				Future<byte[]> asyncRendering = new Future<byte[]>();
				Paroxe.PdfRenderer.PDFRenderer.RenderSettings renderSettings = new Paroxe.PdfRenderer.PDFRenderer.RenderSettings();
				System.Threading.Thread renderThread = new System.Threading.Thread(() => 
				{
					asyncRendering.SetResult (pdfRenderer.RenderPageToByteArray( pdfDocument.GetPage(pageToUse % pageCount), x, y, null,renderSettings));
					asyncRendering.SetDone();
				});
				
				renderThread.Start();
				// Polled once per frame, so GetResult below returns without sleeping.
				while (!asyncRendering.IsDone)
				{
					yield return null;
				}
				pdfRenderer.RenderPageToExistingTexture(pdfDocument.GetPage(pageToUse % pageCount), texToUse, null, renderSettings, asyncRendering.GetResult());

				if(meshRendererToUse == null)
				{
					MeshRenderer[] tempMesh = GetComponentsInChildren<MeshRenderer>();
					for(int i=0; i<tempMesh.Length; i++)
					{
						// GetComponentsInChildren lists this object first, so tempT[1] is the
						// first transform below it. It is resized to height 0.5 while keeping the
						// page ratio.
						Transform[] tempT = GetComponentsInChildren<Transform>();
						Vector3 tempV3 = tempT[1].localScale;

						tempT[1].transform.localScale = HandleAspectRatio(0.5f, 64f, tempV3);
						tempMesh[i].material.mainTexture = null;
						tempMesh[i].material.mainTexture = texToUse;
					}
				} 
				else 
				{
					Transform[] tempT = GetComponentsInChildren<Transform>();
					Vector3 tempV3 = tempT[1].localScale;
					tempT[1].transform.localScale = HandleAspectRatio(0.5f, 64f, tempV3);
					meshRendererToUse.material.mainTexture = null;
					meshRendererToUse.material.mainTexture = texToUse;
				}

				if(useBigPage)
				{
					for(int i=0; i<bigPage.Length; i++)
					{
						Vector3 tempV3 = bigPage[i].transform.localScale;
						BigPageStatus tempBigPageStatus = bigPage[i].GetComponent<BigPageStatus>();
						int newUnitsReduction = 0;
						float bigPageMax = 0;
						// All three kinds use a reduction of 12, which cancels out. A big surface
						// becomes 65 units tall and a human one 2.
						switch (tempBigPageStatus.type)
						{
							case BigPageTypes.big: 
							{
								newUnitsReduction = 12;
								bigPageMax = 65f;
								break;
							}
							case BigPageTypes.human: 
							{
								newUnitsReduction = 12;
								bigPageMax = 2f;
								break;
							}
							case BigPageTypes.ground: 
							{
								// ground keeps the height it was given.
								newUnitsReduction = 12;
								bigPageMax = tempV3.z;
								break;
							}
						}
                        bigPage[i].transform.localScale = HandleAspectRatio(bigPageMax, newUnitsReduction, tempV3);
						 Vector3 tempPosition = bigPage[i].transform.position;
            			// Lifts each surface by half its new height plus 0.5; for example, a human
            			// surface of height 2 gets its centre at y 1.5.
            			tempPosition.y = bigPage[i].transform.localScale.z / 2f + 0.5f;
            			bigPage[i].transform.position = tempPosition;
						// Set on the shared texture, so the held page gets the same bilinear,
						// anisotropy 8 filtering.
						texToUse.filterMode = FilterMode.Bilinear;
						texToUse.anisoLevel = 8;

						bigPage[i].GetComponent<MeshRenderer>().material.mainTexture = texToUse;
					}
				}
			}
			
			// Runs after the upload, so the cover is rendered before the document is dropped.
			if(nukePDF)
			{
				pdfDocument = null;
				Destroy(largeTex);
				largeTex = null;
			}
		}

		/// <summary>
		/// The z scale becomes targetHeight while width keeps the page ratio, and
		/// unitsReduction cancels out. For example, a 600x800 page with target 2 gives x 1.5 and z 2.
		/// </summary>
		Vector3 HandleAspectRatio(float targetHeight, float unitsReduction, Vector3 startingScale)
		{
			// With unitsReduction 64 and target 0.5, a 600x800 page gives 9.375x12.5, which is
			// scaled by 0.04 to 0.375x0.5.
			startingScale.x = (pdfDocument.GetPageWidth( m_Page % pageCount)) / unitsReduction;
            		startingScale.z = (pdfDocument.GetPageHeight( m_Page % pageCount)) / unitsReduction;

			float scaleFactor = targetHeight / startingScale.z;
			startingScale.x *= scaleFactor;
			startingScale.z *= scaleFactor;
			return startingScale;
		}

	}
