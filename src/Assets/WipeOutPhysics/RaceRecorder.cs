/*
 * Declares an empty RaceRecorder class with no members.
 */
using UnityEngine;


public class RaceRecorder
{
}
