/*
 * Carries a gate's index into SetupScenario's subdirectory list; SetupScenario sets it at spawn
 * and GateToNewLibrary reads it.
 */
using UnityEngine;

public class LibraryGateStatus : MonoBehaviour {

	public int libraryID;
}
