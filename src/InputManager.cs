/*
 * Quits when Escape is released; Application.Quit has no effect in the editor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InputManager : MonoBehaviour {

	void Update () {
		if(Input.GetKeyUp(KeyCode.Escape))
			Application.Quit();
	}
}
