using UnityEngine;

using SplineModel;

public class RaceRecorder
{
}
