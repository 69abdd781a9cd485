/*
 * Makes the shared material show just the sprite's region of its texture.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class SpriteTexture : MonoBehaviour {

	public Sprite sprite;

	private Renderer theRenderer;

	public void Awake() {
		
		theRenderer = GetComponent<Renderer>();
		Apply();
	}

	public void Apply() {
		theRenderer.sharedMaterial.mainTexture = sprite.texture;
		// Pixel rect becomes a 0 to 1 fraction: a 128-wide rect at x 256 in a 1024 texture gives
		// scale 0.125 and offset 0.25.
		theRenderer.sharedMaterial.mainTextureScale = new Vector2( sprite.textureRect.width / sprite.texture.width, sprite.textureRect.height / sprite.texture.height );
		theRenderer.sharedMaterial.mainTextureOffset = new Vector2( sprite.textureRect.x / sprite.texture.width, sprite.textureRect.y / sprite.texture.height );
	}
}
