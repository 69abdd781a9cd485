/*
 * Shows GameState.characterLevel in every listed TextMesh and UI Text, once on Start and again on
 * each LevelUpCharacterComplete call, which also spawns the fx prefabs here and plays a fanfare.
 */
using UnityEngine;
using DarkTonic.MasterAudio;


public class CharacterLevelDisplay : MonoBehaviour
{
    public GameObject[] fx;
    public TextMesh[] levelText;
    public UnityEngine.UI.Text[] uiText;

	
	void Start ()
    {
        UpdateDisplay();
        NotificationCenter.DefaultCenter.AddObserver(this, "LevelUpCharacterComplete");
	}

    void LevelUpCharacterComplete()
    {
        UpdateDisplay(true);
    }

    /// <summary>
    /// playFX defaults to false so the Start refresh stays silent; null fx slots are skipped.
    /// </summary>
    public void UpdateDisplay(bool playFX = false)
    {
        if (playFX)
        {
            for (int i = 0; i < fx.Length; i++)
            {
                if (fx[i] != null)
                {
                    // Each level-up spawns a new instance from the original prefab.
                    Instantiate(fx[i], transform.position, Quaternion.identity);
                }
            }
            MasterAudio.PlaySoundAndForget("fanFare", 1);
        }

        for (int i = 0; i < levelText.Length; i++)
        {
            levelText[i].text = Singlet<GameState>.Instance.characterLevel.ToString();
        }

        for (int i = 0; i < uiText.Length; i++)
        {
            uiText[i].text = Singlet<GameState>.Instance.characterLevel.ToString();
        }
    }
}
