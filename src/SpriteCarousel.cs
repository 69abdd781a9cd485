/*
 * Steps through the sprites at frameRate frames per second of unscaled time, so it keeps animating
 * while the time scale is zero.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class SpriteCarousel : MonoBehaviour {

	public Sprite[] sprites;
	public AnimationCurve timing = AnimationCurve.Linear(0, 0, 1.0f, 1.0f);
	public float frameRate = 8;
	public WrapMode wrapMode;

	private UnityEngine.UI.Image image;
	private float previousTime;
	private float currentTime;
	private int currentSpriteIndex;
	private bool reverse = false;

	void Start(){
		image = GetComponent<UnityEngine.UI.Image> ();
	}

	void Update() {
		int spriteCount = sprites.Length;
		if (spriteCount == 0)
			return;
		
		if(reverse){
			currentSpriteIndex = (int) Mathf.Floor(Mathf.Clamp(spriteCount - currentTime, 0, spriteCount));
		}else{
			currentSpriteIndex = (int) Mathf.Floor(Mathf.Clamp(currentTime, 0, spriteCount));
		}

		image.sprite = sprites[currentSpriteIndex];

		previousTime = currentTime;
		currentTime = (currentTime + Time.unscaledDeltaTime * frameRate) % spriteCount;
		
		// A wrap shows as the time going down. With 4 sprites and frameRate 8, 3.9 + 0.128 becomes
		// 0.028 after the modulo. PingPong then flips direction, Loop carries on, and any other
		// mode restores the previous time to hold the last frame.
		if(previousTime > currentTime){
			switch(wrapMode){
			case WrapMode.PingPong:
				reverse = !reverse;
				break;
			case WrapMode.Loop:
				break;
			default:
				currentTime = previousTime;
				break;
			}
		}
	}
}
