/*
 * Holds the root folder, the chosen library and the stockroom index. The object survives scene
 * loads, so a gate can pass a choice on to the next scene.
 */
using UnityEngine;
using System.IO;

public class DataBetweenScenes : MonoBehaviour 
{
	public string rootDirectory = @"D:\PDF\";
	public Libraries currentLibrary;
	public int currentStockroom;

	void Awake () 
	{
		DontDestroyOnLoad(gameObject);
		LoadRootDirectory();
	}

	void LoadRootDirectory()
	{
		StreamReader reader = new StreamReader(Application.dataPath + Path.DirectorySeparatorChar + "root.txt");
		string tempRead = reader.ReadLine();
		reader.Close();
		// An empty root.txt, or one whose first line is empty, keeps the default rootDirectory.
		if(!string.IsNullOrEmpty(tempRead))
			rootDirectory = tempRead;
	}
}
