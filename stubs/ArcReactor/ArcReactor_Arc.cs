// Stand-in for ArcReactor's arc effect: holds the transforms the arc runs through; nothing is drawn.
using UnityEngine;

public class ArcReactor_Arc : MonoBehaviour
{
	public Transform[] shapeTransforms = new Transform[0];
}
