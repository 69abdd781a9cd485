/*
 * Raises the render queue of the material at materialIndex by queueOffset once, in Awake; a queue
 * of 3000 with offset 1 becomes 3001. An index past the material count changes nothing.
 */
using UnityEngine;

public class RenderQueueModifier : MonoBehaviour
{

    public int materialIndex;
    public int queueOffset = 1;

	// Use this for initialization
	void Awake ()
	{
        Renderer renderer = GetComponent<Renderer>();
        if (renderer.materials.Length > materialIndex)
            renderer.materials[materialIndex].renderQueue = renderer.materials[materialIndex].renderQueue + queueOffset;
	}

}
