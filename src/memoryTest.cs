/*
 * Releasing A allocates one 2048x2048 ARGB32 texture, 16 MiB of pixels, if none exists, and
 * releasing D destroys it.
 */
using UnityEngine;

public class memorytest : MonoBehaviour 
{

	Texture2D largeTex;

	void Update () 
	{
		if(Input.GetKeyUp(KeyCode.A))
		{
			if(largeTex == null)
			{
				largeTex = new Texture2D(2048, 2048, TextureFormat.ARGB32, false);
				Debug.Log("A");
			}
		}
		else if(Input.GetKeyUp(KeyCode.D))
		{
			if(largeTex != null)
			{
				Destroy(largeTex);
				largeTex = null;
				Debug.Log("D");
			}
		}
	}
}
