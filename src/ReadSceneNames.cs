/*
 * A component that holds a public string array named scenes and has no behaviour.
 */
using UnityEngine;

public class ReadSceneNames : MonoBehaviour {
	public string[] scenes;
}
