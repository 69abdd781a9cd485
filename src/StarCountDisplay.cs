/*
 * Shows the star total, taken from gameStats while the main menu is active and from playStats
 * otherwise, checked every frame. Unoptimized mode assigns a fresh string on each change.
 * Optimized mode writes digits into a fixed-capacity StringBuilder whose internal string, read by
 * reflection, was handed to the Text when the buffer was made, and then only flips the color.
 * Purchase notifications spawn a splash effect half a second later, and OnStartRunning restarts
 * from a one-digit buffer.
 */
using UnityEngine;
using System.Text;
using UnityEngine.UI;
using System.Reflection;

public class StarCountDisplay : MonoBehaviour {
	[Tooltip("When checked will use fixed size and prevent frequent memory allocation.")]
	public bool optimized = true;
	public Text uiTextObject;

	private GameObject fxGo;
	private GameState gameState;
	private StringBuilder sb;
	private FieldInfo sbField;
	private int percision;
	private bool toggle;
	private Color origColor;
	private Color altColor;
	private bool offsetApplied;
	private int lastIntLength;
	
	private int oldStarCount = -1;
	private Vector3 offset = Vector3.zero;

	void Awake () {
		if (uiTextObject == null)
			uiTextObject = GetComponent<Text> ();

		if (uiTextObject == null)
			enabled = false;

		gameState = GameState.Instance;
		sbField = typeof(StringBuilder).GetField ("_str", BindingFlags.Instance | BindingFlags.NonPublic);
	}

	void OnEnable () {
		oldStarCount = -1;
	}

	void Start () {
		origColor = uiTextObject.color;
		altColor = origColor;
		// A red channel 0.001 lower can't be seen, so alternating the two colors gives the Text a
		// change on each update without assigning a new string.
		altColor.r -= 0.001f;

		NotificationCenter.DefaultCenter.AddObserver (this, "OnStarsPurchaseComplete");
		NotificationCenter.DefaultCenter.AddObserver (this, "OnBundlePurchaseComplete");

		NotificationCenter.DefaultCenter.AddObserver (this, "OnStartRunning");
	}

	void Update () {
		if (optimized) RefreshStringBuilder ();
		else Refresh ();
	}

	public void Refresh () {
		if (gameState.mainMenuActive) {
			if (oldStarCount != gameState.gameStats.stars) {
				uiTextObject.text = gameState.gameStats.stars.ToString ();
				oldStarCount = gameState.gameStats.stars;
			}
		} else {
			if (oldStarCount != gameState.playStats.stars) {
				uiTextObject.text = gameState.playStats.stars.ToString ();
				oldStarCount = gameState.playStats.stars;
			}
		}
	}

	void OnDisable () {
		if (fxGo != null) Destroy (fxGo);
		CancelInvoke ();
	}

	void OnStarsPurchaseComplete () {
		Invoke ("UpdateWithFx", 0.5f);
	}

	void OnBundlePurchaseComplete () {
		Invoke ("UpdateWithFx", 0.5f);
	}

	void UpdateWithFx () {
		var t = transform;
		fxGo = Instantiate (Resources.Load ("FX/starSplashFX"), t.position, t.rotation) as GameObject;

		if (fxGo != null)
			fxGo.layer = Layers.UI;
	}

	public void RefreshStringBuilder () {
		int num = 0;

		if (gameState.mainMenuActive) {
			num = gameState.gameStats.stars;
		} else {
			num = gameState.playStats.stars;
		}

		if (oldStarCount != num) {
			int intLength = Utils.GetIntLength (num);

			if (lastIntLength != intLength || sb == null) {
				// The buffer is recreated only when there is none or it has fewer slots than
				// digits, so going from 4 to 3 digits reuses it and the spare slot gets the
				// filler.
				if (percision < intLength || sb == null)
					ResetStringBuilder (intLength);
			}

			oldStarCount = num;

			// Fills digits right to left; leftover slots are set to the filler character.
			for (int i = 1; i <= intLength; i++) {
				// For 507, index 2 gets 7, index 1 gets 0 and index 0 gets 5.
				sb [intLength - i] = Utils.numberChars [num % 10];
				num = num / 10;
			}

			for (int i = intLength; i < sb.Length; i++)
				sb [i] = Utils.numberChars [10];
			
			UpdateUIText ();
		}
	}

	public void UpdateUIText () {
		
		if (toggle)
			uiTextObject.color = altColor;
		else
			uiTextObject.color = origColor;
		
		toggle = !toggle;
	}

	void OnStartRunning () {
		if (optimized) {
			ResetStringBuilder (1);
			oldStarCount = -1;
		}
	}
	
	void ResetStringBuilder (int digitCount) {
		// Capacity is rounded up to a power of two, so 3 digits get 4 slots, each starting as the
		// filler character.
		percision = ClosestPowerOfTwo (digitCount);
		sb = null;

		sb = new StringBuilder (percision, percision);

		for (int i = 0; i < percision; i++)
			sb.Append (Utils.numberChars [10]);

		// When slots outnumber digits, any earlier shift is undone and the text moves along x by
		// half the filler's advance. When they match, an earlier shift is only undone.
		if (digitCount < percision) {
			if (offsetApplied) transform.localPosition -= offset;
			
			int dif = percision - digitCount;

			if (dif != 0) {
				offset = new Vector3 (CalculateOffset (dif), 0, 0);
				transform.localPosition += offset;
				offsetApplied = true;
			} else {
				offsetApplied = false;
			}
		} else if (offsetApplied) {
			transform.localPosition -= offset;
			offsetApplied = false;
		}

		uiTextObject.text = GetString ();
	}

	string GetString () {
		return sbField.GetValue (sb) as string;
	}

	/// <summary>
	/// Smallest power of two not below num: 5 gives 8, while 0 or 1 give 1.
	/// </summary>
	int ClosestPowerOfTwo (int num) {
		int powerOfTwo = 1;

		while (powerOfTwo < num) {
			powerOfTwo = powerOfTwo << 1; 
		}

		return powerOfTwo;
	}

	float CalculateOffset (int count = 1) {
		uiTextObject.font.RequestCharactersInTexture (Utils.numberChars [10].ToString (), uiTextObject.fontSize, uiTextObject.fontStyle);
		CharacterInfo info;
		uiTextObject.font.GetCharacterInfo (Utils.numberChars[10], out info, uiTextObject.fontSize, uiTextObject.fontStyle);
		Debug.Log ("ADVANCE: " + info.advance + " size: " + uiTextObject.fontSize + " style: " + uiTextObject.fontStyle);

		return info.advance * 0.5f;
	}
}
