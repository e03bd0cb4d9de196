/*
 * A trigger gate that writes its target library and stockroom index into the persistent
 * DataBetweenScenes object and reloads the test scene, where SetupScenario reads them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GateToNewLibrary : MonoBehaviour {

	public Libraries targetLibrary;
	public DataBetweenScenes localData;
	public LibraryGateStatus localGateStatus;

	void Start()
	{
		GameObject tempDataHolder = GameObject.FindGameObjectWithTag("DataBetweenScenes");
		localData = tempDataHolder.GetComponent<DataBetweenScenes>();
	}

	/// <summary>
	/// Fires for any collider that enters. The data must be written before LoadScene so that the
	/// next scene sees it.
	/// </summary>
	void OnTriggerEnter(Collider collider)
	{
		Debug.Log(collider.gameObject.name);
		localData.currentLibrary = targetLibrary;
		localData.currentStockroom = localGateStatus.libraryID;
		SceneManager.LoadScene("test");
	}

}
