/*
 * Resizes its SpriteRenderer every frame, in edit mode too, to the combined bounds of the
 * renderers beneath it plus padding.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[ExecuteInEditMode]
public class SpriteFitter : MonoBehaviour 
{
	public Vector2 padding;
	
	Renderer[] renderers;
	SpriteRenderer sprite;
	Transform trans;
	
	// Use this for initialization
	void Start () 
	{
		Init();
	}
	
	void Update()
	{
		Vector3 objectSize = Utils.GetRendererBounds( renderers, trans.position).size;
		sprite.size = new Vector3( objectSize.x + padding.x, objectSize.y + padding.y);
	}
	
	void Init()
	{
		sprite = GetComponent<SpriteRenderer>();
		trans = transform;
		Renderer localRender = GetComponent<Renderer>();
		renderers = GetComponentsInChildren<Renderer>();
		for( int i = 0; i < renderers.Length; i++)
		{
			// Its own renderer is nulled out so the sprite's size never feeds back into its own
			// measurement.
			if( renderers[ i] == localRender)
			{
				renderers[ i] = null;
				break;
			}
		}
	}
}
