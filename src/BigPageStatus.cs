/*
 * Marks a big-page surface with the kind that sets its display height in PDFTest.
 */
using UnityEngine;

public enum BigPageTypes {big, human, ground};

public class BigPageStatus : MonoBehaviour {

	public BigPageTypes type;
	public Texture2D tex;


}
