/*
 * Teleports the player object to this object's position when it is used, after VRTK's own use
 * handling.
 */
using UnityEngine;
using VRTK;

public class MovePlayer : VRTK_InteractableObject 
{
	public GameObject player;

	public override void StartUsing(GameObject usingObject)
	{
		base.StartUsing(usingObject);
		player.transform.position = this.transform.position;
	}
}
