/*
 * Lays out a stockroom as a chain of tables, one per folder, each filled by a LibraryProcessor.
 * ProcessTable spawns a table and returns. When that table's LibraryProcessor finishes, it raises
 * OnTableSpawn, which calls ProcessTable again with the next free position, until currentTable
 * reaches numberOfTables. The folders come from pathsToLoad or, with useDynamicPaths, from
 * pathForDynamicPaths and all of its nested folders.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class StockroomManager : MonoBehaviour {

	public GameObject table;
	public string[] pathsToLoad;
	public List<string> dynamicPathsToLoad = new List<string>();
	public bool useDynamicPaths = false;
	Vector3 nextMagLocation = Vector3.zero;
	public int currentTable;
	public string pathForDynamicPaths = string.Empty;
	int numberOfTables = 0;
	public DataBetweenScenes localData;
	
	/// <summary>
	/// The chain only advances while this manager is enabled and subscribed.
	/// </summary>
	void OnEnable(){
		LibraryProcessor.OnTableSpawn += ProcessTable;
	}
 
	void OnDisable(){
		LibraryProcessor.OnTableSpawn -= ProcessTable;
	}

	 public void StartDatClass()
	{
		GameObject tempDataHolder = GameObject.FindGameObjectWithTag("DataBetweenScenes");
		localData = tempDataHolder.GetComponent<DataBetweenScenes>();

		// The first column starts at z -75, the same value LibraryProcessor wraps back to.
		nextMagLocation.z = -75f;
		nextMagLocation.y += 2f;

			if(useDynamicPaths)
			{
				// Strips rootDirectory minus its trailing separator, which leaves a leading
				// separator. For example, root C:\lib\ and folder C:\lib\x\ give \x\, and a nested
				// C:\lib\x\y gives \x\y\.
				dynamicPathsToLoad.Add(pathForDynamicPaths.Replace(localData.rootDirectory.Substring(0,localData.rootDirectory.Length-1), string.Empty));
				string[] smallerPaths = Directory.GetDirectories(pathForDynamicPaths, "*", SearchOption.AllDirectories);
				if(smallerPaths.Length > 0)
				{
					for(int i=0; i<smallerPaths.Length; i++)
						dynamicPathsToLoad.Add(smallerPaths[i].Replace(localData.rootDirectory.Substring(0,localData.rootDirectory.Length-1), string.Empty) + Path.DirectorySeparatorChar);
				}
				numberOfTables += dynamicPathsToLoad.Count;
			}
			else
				numberOfTables = pathsToLoad.Length;
		

		
		ProcessTable(nextMagLocation);
	}

	void ProcessTable(Vector3 newMagLocation)
	{	
		nextMagLocation = newMagLocation;
		// Once currentTable reaches numberOfTables, further events are ignored and the chain ends.
		if(currentTable < numberOfTables)
		{
			GameObject tempTable = Instantiate(table, Vector3.zero, Quaternion.identity);
			LibraryProcessor tempLibraryProcessor = tempTable.GetComponent<LibraryProcessor>();

			if(useDynamicPaths)
				tempLibraryProcessor.directoryToLoad = dynamicPathsToLoad[currentTable];
			else
				tempLibraryProcessor.directoryToLoad = pathsToLoad[currentTable];

			string[] tempFilesInFolder = Directory.GetFiles(localData.rootDirectory + tempLibraryProcessor.directoryToLoad, "*.pdf");

			// A folder with no PDFs has its table destroyed, and raising the event directly
			// re-enters ProcessTable at once for the next folder.
			if(tempFilesInFolder.Length > 0)
			{
				// currentTable advances right away; the next ProcessTable runs only when this
				// table's coroutine raises OnTableSpawn.
				tempLibraryProcessor.StartDatClass(nextMagLocation);
				currentTable++;
			}
			else
			{
				Destroy(tempTable);
				currentTable++;
				LibraryProcessor.OnTableSpawn(nextMagLocation);
			}	
		}
	}



}
