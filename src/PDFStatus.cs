/*
 * Keeps a grabbed flag in step with the VRTK grab and release events of io.
 */
using UnityEngine;
using VRTK;

public class PDFStatus : MonoBehaviour 
{
	public bool grabbed;
	public GameObject leftController;
	public GameObject rightController;

	public VRTK_InteractableObject io;
		
	void Start()
	{
		RegisterForTouchpad("Controller (right)");
	}
	
	void RegisterForTouchpad (string name) 
	{
                // The handlers are added only if the left controller exists at Start; otherwise
                // grabbed stays false.
                rightController = GameObject.Find("[CameraRig]/Controller (right)");
		leftController = GameObject.Find("[CameraRig]/Controller (left)");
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
	
	void Grab(object o, InteractableObjectEventArgs e)
	{
		grabbed = true;
	}
	
	void UnGrab(object o, InteractableObjectEventArgs e)
	{
		grabbed = false;
	}
}
