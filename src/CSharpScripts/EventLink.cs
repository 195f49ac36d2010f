/*
 * Empty marker component; RebuildLinks finds link quads by it and destroys them.
 */
using UnityEngine;

public class EventLink : MonoBehaviour
{
}
