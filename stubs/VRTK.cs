// Stand-in for the VRTK toolkit, not VRTK itself: the interactable's grab, release and use, and the controller's
// touchpad events, each raised by a call that the host makes in place of the headset and its controllers.
using UnityEngine;

namespace VRTK
{
	public struct InteractableObjectEventArgs
	{
		public GameObject interactingObject;
	}

	public delegate void InteractableObjectEventHandler(object sender, InteractableObjectEventArgs e);

	public class VRTK_InteractableObject : MonoBehaviour
	{
		public event InteractableObjectEventHandler InteractableObjectGrabbed;
		public event InteractableObjectEventHandler InteractableObjectUngrabbed;
		public GameObject usingObject;

		public virtual void StartUsing(GameObject usingObject)
		{
			this.usingObject = usingObject;
		}

		/// <summary>
		/// For the host: controller takes hold of this object.
		/// </summary>
		public void Grab(GameObject controller)
		{
			InteractableObjectGrabbed?.Invoke(this, new InteractableObjectEventArgs { interactingObject = controller });
		}

		/// <summary>
		/// For the host: controller lets go of this object.
		/// </summary>
		public void Release(GameObject controller)
		{
			InteractableObjectUngrabbed?.Invoke(this, new InteractableObjectEventArgs { interactingObject = controller });
		}
	}

	public struct ControllerInteractionEventArgs
	{
		public Vector2 touchpadAxis;
	}

	public delegate void ControllerInteractionEventHandler(object sender, ControllerInteractionEventArgs e);

	public class VRTK_ControllerEvents : MonoBehaviour
	{
		public event ControllerInteractionEventHandler TouchpadTouchStart;
		public event ControllerInteractionEventHandler TouchpadAxisChanged;
		public event ControllerInteractionEventHandler TouchpadTouchEnd;

		/// <summary>
		/// For the host: the touchpad is touched at point, then lifted.
		/// </summary>
		public void Touch(Vector2 point)
		{
			ControllerInteractionEventArgs e = new ControllerInteractionEventArgs { touchpadAxis = point };
			TouchpadTouchStart?.Invoke(this, e);
			TouchpadAxisChanged?.Invoke(this, e);
			TouchpadTouchEnd?.Invoke(this, e);
		}
	}
}
