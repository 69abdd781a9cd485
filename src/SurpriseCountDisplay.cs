/*
 * Shows GameState's surprise count on either a TextMesh or a UI Text and hides the listed
 * renderers when the count is zero. It refreshes when enabled and on each "OnPlaySurprise"
 * notification.
 */
using UnityEngine;

public class SurpriseCountDisplay : MonoBehaviour {
    public TextMesh uiTextObject;
    public UnityEngine.UI.Text uiText;
    public Renderer[] objectsToHide;

	// Use this for initialization
	void Awake() {
        // Falls back to this object's own components only when neither target is assigned. If both
        // are set, the TextMesh takes precedence.
        if (uiTextObject == null && uiText == null) {
            uiTextObject = GetComponent<TextMesh>();
            uiText = GetComponent<UnityEngine.UI.Text>();
        }

        NotificationCenter.DefaultCenter.AddObserver (this, "OnPlaySurprise");
	}

    void OnEnable() {
        OnPlaySurprise();
    }

	void OnPlaySurprise()
    {
        // Nothing updates until GameState is ready, so an early OnEnable leaves the text
        // unchanged.
        if (Singlet<GameState>.IsReady())
        {
            if (uiTextObject != null)
            {
                uiTextObject.text = Singlet<GameState>.Instance.playStats.surprises.ToString();
            }
            else if (uiText != null){
                uiText.text = Singlet<GameState>.Instance.playStats.surprises.ToString();
            }
			
            if ((ushort)Singlet<GameState>.Instance.playStats.surprises == 0)
            {
                 foreach (Renderer obj in objectsToHide)
				{
					obj.enabled = false;
				}            
            }
        }
    }
}
