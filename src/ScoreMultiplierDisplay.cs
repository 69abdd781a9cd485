/*
 * Shows the score multiplier stored under the "scoreMultiplier" preference (default 1) as "x" plus
 * the number, on a Text3D, a UI Text, or both. UpdateDisplay runs on enable and after each
 * LevelUpCharacterComplete notification. That notification is only subscribed when a UI Text is
 * present.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreMultiplierDisplay : MonoBehaviour
{

    /// <summary>
    /// When set, both labels show the multiplier plus one, for example x4 while the stored value is
    /// 3.
    /// </summary>
    public bool levelingUp = false;

    public Text3D text3D;
    public Text text;

    int multiplier;
    void Awake()
    {
        if (text3D == null)
        {
            text3D = GetComponent<Text3D>();
        }

        if (text == null)
        {
            text = GetComponent<Text>();
        }

        if (text != null)
        {
            NotificationCenter.DefaultCenter.AddObserver(this, "LevelUpCharacterComplete");
        }

        multiplier = PreviewLabs.PlayerPrefs.GetInt("scoreMultiplier", 1);
    }

    void OnEnable()
    {
        UpdateDisplay();
    }

    void LevelUpCharacterComplete()
    {
        UpdateDisplay(true);
    }

    public void UpdateDisplay(bool playFX = false)
    {
        // A changed stored value is cached and forces the star splash effect, so the effect plays
        // on the first update after the preference changes.
        if (multiplier != PreviewLabs.PlayerPrefs.GetInt("scoreMultiplier", 1))
        {
            multiplier = PreviewLabs.PlayerPrefs.GetInt("scoreMultiplier", 1);
            playFX = true;
        }
        if (text3D != null)
        {
            if (levelingUp)
            {
                text3D.text = "x" + (multiplier + 1);
            }
            else
            {
                text3D.text = "x" + multiplier;
            }
        }
        if (text != null)
        {
            if (levelingUp)
            {
                text.text = "<size=45>x</size>" + (multiplier + 1);
            }
            else
            {
                text.text = "<size=45>x</size>" + multiplier;
            }
        }

        if (playFX)
        {
            GameObject thisFX = (GameObject)Instantiate(Resources.Load<GameObject>("FX/starSplashFX"), transform.position, Quaternion.identity);
            if (thisFX != null)
            {
                thisFX.layer = Layers.UI;
            }
        }
    }
}
