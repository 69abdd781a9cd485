/*
 * Draws a horizontal progress bar from up to six sprites (left cap, stretched middle and right
 * cap, for both background and fill) and animates the fill over time. Awake builds one child
 * SpriteRenderer per piece and lays them out through SetSize, and SetProgress scales the fill
 * middle and moves the fill's right cap to its end. StartProgress runs the Progress coroutine,
 * which advances the value each frame, waits while the shared ready flag is false and calls
 * EndProgress on reaching the target.
 */
using UnityEngine;
using System.Collections;

public class UIMyProgressBar : MonoBehaviour {

	public Texture2D spriteTexture;
	public Sprite bgLeft, bgMiddle, bgRight, barLeft, barMiddle, barRight;
	public Vector2 leftOffset, rightOffset;
	/// <summary>
	/// Bar width: values from 0 to 3 are taken as multiples of ScreenSpace.width, larger ones as
	/// pixels; see SetSize.
	/// </summary>
	public float length = 1.0f;
	public Animation anim;
	public float endEventDelay;

	private float progressEnd = 1.0f;
	private float progressDuration = 1.0f;

	private SpriteRenderer bgLeftRenderer;
	private SpriteRenderer bgMiddleRenderer;
	private SpriteRenderer bgRightRenderer;
	private SpriteRenderer barLeftRenderer;
	private SpriteRenderer barMiddleRenderer;
	private SpriteRenderer barRightRenderer;

	private float middleLength;
	private float maxScale;
	protected Transform transform;
	private Camera uiCam;

	private float progressStart;
	/// <summary>
	/// Cleared by PauseProgress; while false the coroutine keeps yielding frames without moving the
	/// bar.
	/// </summary>
	private bool ready = false;

	private float progress;
	public Transform barMiddleTransform;
	public Transform barRightTransform;

	private bool visible;
	private bool isInProgress;

	private IEnumerator progressCoroutine;

	public delegate void ProgressEvent ();
	public event ProgressEvent OnStart;
	public event ProgressEvent OnProgress;
	public event ProgressEvent OnEnd;

	void Awake() {
		transform = gameObject.transform;

		// Uses the camera tagged UICamera, or one built by Utils when none exists; SetSize needs
		// it for the screen-to-world ratio.
		if (uiCam == null) {
			GameObject uiCamGo = GameObject.FindGameObjectWithTag("UICamera");
			if (uiCamGo == null) {
				uiCam = Utils.CreateUICamera();
			} else {
				uiCam = uiCamGo.GetComponent<Camera>();
			}
		}

		Transform t = null;

		// Sorting orders stack the pieces: background middle lowest at -4, background caps -3,
		// fill middle and right cap -2, fill left cap -1.
		if (bgLeft != null) {
			GameObject go = new GameObject();
			t = go.transform;
			t.parent = transform;
			t.localScale = Vector3.one;
			go.layer = gameObject.layer;
			bgLeftRenderer = go.AddComponent<SpriteRenderer>();
			bgLeftRenderer.sprite = bgLeft;
			bgLeftRenderer.sortingOrder = -3;
		}

		if (bgMiddle != null) {
			GameObject go = new GameObject();
			t = go.transform;
			t.parent = transform;
			t.localScale = Vector3.one;
			go.layer = gameObject.layer;
			bgMiddleRenderer = go.AddComponent<SpriteRenderer>();
			bgMiddleRenderer.sprite = bgMiddle;
			bgMiddleRenderer.sortingOrder = -4;
		}

		if (bgRight != null) {
			GameObject go = new GameObject();
			t = go.transform;
			t.parent = transform;
			t.localScale = Vector3.one;
			go.layer = gameObject.layer;
			bgRightRenderer = go.AddComponent<SpriteRenderer>();
			bgRightRenderer.sprite = bgRight;
			bgRightRenderer.sortingOrder = -3;
		}

		if (barLeft != null) {
			GameObject go = new GameObject();
			t = go.transform;
			t.parent = transform;
			t.localScale = Vector3.one;
			go.layer = gameObject.layer;
			barLeftRenderer = go.AddComponent<SpriteRenderer>();
			barLeftRenderer.sprite = barLeft;
			barLeftRenderer.sortingOrder = -1;
		}
		
		// we force barMiddle to always be created
		{
			GameObject go = new GameObject();
			barMiddleTransform = go.transform;
			barMiddleTransform.parent = transform;
			barMiddleTransform.localScale = Vector3.one;
			go.layer = gameObject.layer;
			barMiddleRenderer = go.AddComponent<SpriteRenderer>();
			barMiddleRenderer.sprite = barMiddle;
			barMiddleRenderer.sortingOrder = -2;
		}

		if (barRight != null) {
			GameObject go = new GameObject();
			barRightTransform = go.transform;
			barRightTransform.parent = transform;
			barRightTransform.localScale = Vector3.one;
			go.layer = gameObject.layer;
			barRightRenderer = go.AddComponent<SpriteRenderer>();
			barRightRenderer.sprite = barRight;
			barRightRenderer.sortingOrder = -2;
		}

		if (anim == null) {
			anim = GetComponent<Animation>();
		}

		// SetSize reads the sprites bgLeft, bgMiddle and bgRight and the renderers for barLeft and
		// barRight, so all of these are expected to be assigned.
		SetSize(length);

		ready = true;
	}


	/// <summary>
	/// Pixel sizes become world units by dividing by ScreenSpace.pixelsToUnits and multiplying by
	/// the camera ratio. With pixelsToUnits 100 and ratio 1, size 500 gives 5 units, caps of 20 px
	/// each take 0.4, so with zero offsets middleLength is 4.6, and a 10 px middle sprite gives
	/// maxScale 46.
	/// </summary>
	public void SetSize(float size) {
		float ratio = ScreenSpace.GetScreenToWorldRatio(uiCam);

		float useSize = (size / ScreenSpace.pixelsToUnits) * ratio;

		if (size >= 0.0f && size <= 3.0f) {
			useSize = size * ScreenSpace.width;
		}

		middleLength = useSize - ((bgLeft.rect.width + bgRight.rect.width) / ScreenSpace.pixelsToUnits) * ratio + (leftOffset.x - rightOffset.x) * ratio;

		maxScale = middleLength / ((bgMiddle.rect.width / ScreenSpace.pixelsToUnits) * ratio);

		barLeftRenderer.transform.localPosition = bgLeftRenderer.transform.localPosition = Vector3.zero;
		// The middle pieces start at the left cap's right edge, pulled back by leftOffset.x and
		// down by leftOffset.y; the right caps follow the full scaled middle plus rightOffset.
		barMiddleTransform.localPosition = bgMiddleRenderer.transform.localPosition = new Vector3(bgLeft.bounds.max.x - leftOffset.x, -leftOffset.y);
		barMiddleTransform.localScale = bgMiddleRenderer.transform.localScale = new Vector3(maxScale, 1, 1);

		barRightRenderer.transform.localPosition = bgRightRenderer.transform.localPosition = bgMiddleRenderer.transform.localPosition + new Vector3(((bgMiddle.bounds.max.x - bgMiddle.bounds.min.x)) * maxScale + rightOffset.x, 0 + rightOffset.y);
	}

	/// <summary>
	/// Values outside 0 to 1 are ignored with no event. With maxScale 46, progress 0.5 scales the
	/// fill middle to 23, and the fill's right cap moves to the end of that width.
	/// </summary>
	public void SetProgress(float progressAmount = 0.0f) {
		if (progressAmount < 0.0f || progressAmount > 1.0f) {
			return;
		}

		progress = progressAmount;
		
		float scale = progress * maxScale;

		barMiddleTransform.localScale = new Vector3(scale, 1, 1);

		barRightTransform.localPosition = new Vector3(barMiddleTransform.localPosition.x + ((barMiddle.bounds.max.x - barMiddle.bounds.min.x)) * scale + rightOffset.x, barMiddleTransform.localPosition.y + rightOffset.y);

		FireProgressEvent();
	}

	/// <summary>
	/// Turns elapsed time into a fraction, e.g. 2 of 4 seconds gives 0.5.
	/// </summary>
	public void SetProgress(float timePast, float duration) {
		SetProgress((1.0f / duration) * timePast);
	}

	public float GetProgress() {
		return progress;
	}

	public void IncreaseProgress(float progressAmount = 0.0f) {
		progress += progressAmount;
	}

	/// <summary>
	/// Plays the appear animation only if the bar is hidden, then replaces any running coroutine.
	/// The pause flag is left as it is, so after PauseProgress the new run waits for
	/// ResumeProgress.
	/// </summary>
	public void StartProgress(float start = 0.0f, float end = 1.0f, float duration = 1.0f) {
		if (anim != null && visible == false) {
			anim.Play("progressBarAppear", PlayMode.StopAll);
			visible = true;
		}

		progressStart = start;
		progressEnd = end;
		progressDuration = duration;

		if (progressCoroutine != null) {
			StopCoroutine(progressCoroutine);
		}

		progressCoroutine = Progress();
		StartCoroutine(progressCoroutine);
	}

	public void RestartProgress() {
		ready = true;

		if (progressCoroutine != null) {
			StopCoroutine(progressCoroutine);
		}

		progressCoroutine = Progress();
		StartCoroutine(progressCoroutine);
	}

	IEnumerator Progress() {
		// Rate per second, e.g. 0 to 1 over 2 seconds gives 0.5, scaled each frame by
		// Time.deltaTime. The loop runs while the value is short of the end in the step's
		// direction, so a zero step ends at once; a last step past 0 or 1 is stored but not drawn
		// by SetProgress.
		float step = (progressEnd - progressStart) / progressDuration;

		progress = progressStart;

		FireStartEvent();

		isInProgress = true;

		while (true) {
			if (ready == false) {
				yield return null;
				continue;
			}

			if ((step < 0.0f && progress > progressEnd) || (step > 0.0f && progress < progressEnd)) {

				progress += step * Time.deltaTime;

				SetProgress(progress);

				yield return null;
				continue;
			} else {
				EndProgress(endEventDelay);
				yield break;
			}
		}
	}

	/// <summary>
	/// Stops the coroutine without the disappear animation or OnEnd.
	/// </summary>
	public void StopProgress() {
		isInProgress = false;

		if (progressCoroutine != null) {
			StopCoroutine(progressCoroutine);
		}
	}

	void FireStartEvent() {
		if (OnStart != null) {
			OnStart();
		}
	}
	
	void FireProgressEvent() {
		if (OnProgress != null) {
			OnProgress();
		}
	}

	void FireEndEvent() {
		if (OnEnd != null) {
			OnEnd();
		}
	}

	public void EndProgress(float delayEvent = 0.0f) {
		isInProgress = false;

		if (anim != null && visible == true) {
			anim.Play("progressBarDisappear", PlayMode.StopAll);
			visible = false;
		}

		// OnEnd is raised through Invoke after the delay; OnDisable cancels pending invokes, so
		// disabling the bar in between drops the event.
		Invoke("FireEndEvent", delayEvent);
	}

	public void PauseProgress() {
		ready = false;
	}

	public void ResumeProgress() {
		ready = true;
	}

	public bool IsInProgress {
		get {
			return isInProgress && ready;
		}
	}

	void OnDisable() {
		CancelInvoke();
	}
}
