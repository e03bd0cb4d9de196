/*
 * Builds the test scene. It makes sure one DataBetweenScenes object exists, places one labelled
 * gate per folder under the root, and spawns a StockroomManager for the folder chosen by
 * currentStockroom. Awake creates the shared object when the scene starts without one, so Start
 * can find it by tag. Each gate's index equals its folder's position in rootSubDirectories, which
 * is how a gate's choice survives the scene reload.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class SetupScenario : MonoBehaviour 
{
	public GameObject gamesWorkshopLibrary;
	public GameObject playboyLibrary;
	public GameObject gaming00Library;
	public GameObject everythingLibrary;
	public GameObject stockroomManagerToSpawn;
	public string rootDirectory = string.Empty;
	public List<string> rootSubDirectories = new List<string>();
	public GameObject dataToSpawn;
	public DataBetweenScenes localData;
	public GameObject libraryGateToUse;

	void Awake()
	{
		GameObject tempDataHolder = GameObject.FindGameObjectWithTag("DataBetweenScenes");
		// The holder persists across loads, so a new one is spawned only if no earlier scene left
		// one.
		if(tempDataHolder == null)
			tempDataHolder = Instantiate(dataToSpawn, Vector3.zero, Quaternion.identity);
		localData = tempDataHolder.GetComponent<DataBetweenScenes>();
	}

	void Start () 
	{
		LoadRootDirectory();
		SetupPreviewsFolder();

		GameObject tempLibraryToUse = gamesWorkshopLibrary;

		// The previews folder is a subdirectory too, so it also gets a gate.
		string[] tempsubDirectories = Directory.GetDirectories(rootDirectory);
		Vector3 gateLocation = Vector3.zero;
		gateLocation.x = 10;
		gateLocation.y = 2;
		// Centres the row on z 0 using integer division; for example, 5 folders give 5/2 = 2 and
		// gates at z -20, -10, 0, 10, 20.
		gateLocation.z = -((tempsubDirectories.Length/2) * 10);
		for(int i=0; i<tempsubDirectories.Length; i++)
		{
			rootSubDirectories.Add(tempsubDirectories[i]);	
			GameObject tempGate = Instantiate(libraryGateToUse, gateLocation, Quaternion.identity);
			LibraryGateStatus tempLibraryGateStatus = tempGate.GetComponent<LibraryGateStatus>();
			// This index is what GateToNewLibrary copies into currentStockroom.
			tempLibraryGateStatus.libraryID = i;
			TextMesh tempText = tempGate.GetComponentInChildren<TextMesh>();
			// The label is the folder path with the root text removed.
			tempText.text = tempsubDirectories[i].Replace(rootDirectory, string.Empty);
			gateLocation.z += 10;

		}

		// Picks a library object by currentLibrary and keeps the first one for any other value.
		switch (localData.currentLibrary)
		{
			case Libraries.gamesWorkshop: tempLibraryToUse = gamesWorkshopLibrary; break;
			case Libraries.playboy: tempLibraryToUse = playboyLibrary; break;
			case Libraries.everything: tempLibraryToUse = everythingLibrary; break;
			case Libraries.gaming00: tempLibraryToUse = gaming00Library; break;
			default: break;
		}

		{
			GameObject tempSRM = Instantiate(stockroomManagerToSpawn, Vector3.zero, Quaternion.identity);
			StockroomManager tempStockroomManager = tempSRM.GetComponent<StockroomManager>();
			// currentStockroom indexes rootSubDirectories and must be below its count. The
			// trailing separator keeps relative paths ending in a separator.
			tempStockroomManager.pathForDynamicPaths = rootSubDirectories[localData.currentStockroom]+Path.DirectorySeparatorChar;
			tempStockroomManager.useDynamicPaths = true;
			// useDynamicPaths and the path must be set before this call, which reads them.
			tempStockroomManager.StartDatClass();
		}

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
		int present = System.Array.IndexOf(subdirectories,rootDirectory + "previews");
		if(present < 0)
			Directory.CreateDirectory(rootDirectory + "previews");
	}


}
