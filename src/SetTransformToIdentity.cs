/*
 * An empty component marked ExecuteInEditMode, with no fields or methods.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetTransformToIdentity : MonoBehaviour {

}
