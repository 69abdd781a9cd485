/*
 * An empty MonoBehaviour; attaching it to an object changes nothing.
 */
using UnityEngine;

public class AdjustObjectToWorldCurve : MonoBehaviour 
{
	
}
