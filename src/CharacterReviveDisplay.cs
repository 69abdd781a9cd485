/*
 * Shows the player's revive count in a Text and remembers the shown number in currentValue.
 * Purchase and unlock handlers compare the game state against it and, when it is stale, call
 * UpdateWithFx half a second later, which spawns a splash effect, plays a fanfare on a gain and
 * writes the new number 0.2 s after that. UpdatePlayerRevives first opens a dialog naming the gain
 * while the main menu is active.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class CharacterReviveDisplay : MonoBehaviour 
{
	public Text text;
    private GameObject fxGo;
    /// <summary>
    /// Last value written to the text, starting at 0; with 0 revives at enable nothing is written,
    /// so the text keeps its scene value.
    /// </summary>
    private int currentValue;

    void Awake()
    {

        if (text == null)
            text = GetComponent<Text>();

        NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnRevivesPurchaseComplete");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnStarsPurchaseComplete");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnBundlePurchaseComplete");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnUnlockCharacterComplete");
        NotificationCenter.DefaultCenter.AddObserver(this, "UpdatePlayerRevives");
    }

    void OnEnable()
    {
        UpdateDisplay();
    }

    void OnDisable()
    {
        if (fxGo != null)
            Destroy(fxGo);
    }

    void OnRevivesPurchaseComplete()
    {
        // Each purchase handler schedules the effect only when the shown count is stale.
        if (currentValue != (int)Singlet<GameState>.Instance.playerRevives)
        {
            Invoke("UpdateWithFx", .5f);
        }
    }

    void OnBundlePurchaseComplete()
    {
        if (currentValue != (int)Singlet<GameState>.Instance.playerRevives)
        {
            Invoke("UpdateWithFx", .5f);
        }
    }

    void OnStarsPurchaseComplete()
    {
        if (currentValue != (int)Singlet<GameState>.Instance.playerRevives)
        {
            Invoke("UpdateWithFx", .5f);
        }
    }

    void OnRespawn()
    {
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        int revives = (int)Singlet<GameState>.Instance.playerRevives;

        if (text != null && revives != currentValue)
        {
            currentValue = revives;
            text.text = currentValue.ToString();
        }

    }

    void OnUnlockCharacterComplete()
    {
        if (currentValue != (int)Singlet<GameState>.Instance.playerRevives)
        {
            Invoke("UpdateWithFx", .5f);
        }

    }

    void UpdatePlayerRevives()
    {
        ConfirmReviveChange();
    }

    private void ConfirmReviveChange()
    {
        // Shown 3, now 5 gives 2, which fills the YOUGOTREVIVES message; a result of zero or less,
        // or being outside the main menu, shows nothing and leaves the display as is.
        int extraRevives = (int)Singlet<GameState>.Instance.playerRevives - currentValue;
        if (extraRevives > 0 && Singlet<GameState>.Instance.mainMenuActive)
        {
            DialogWindowManager.Open(string.Format(GameStrings.Get("YOUGOTREVIVES"), extraRevives), (DialogWindowResult[])null, null, true, (result) =>
            {
                Invoke("UpdateWithFx", .5f);
            });
        }
    }

    public void UpdateWithFx()
    {
        Transform tf = transform;
        // Only the latest effect is kept in fxGo, and OnDisable destroys just that one.
        fxGo = (GameObject)Instantiate(Resources.Load("FX/starSplashFX"), tf.position, tf.rotation);
        if (fxGo != null)
        {
            fxGo.layer = Layers.UI;
        }

        if (Debug.isDebugBuild)
            Debug.Log("current revive display value: " + currentValue + " new value: " + Singlet<GameState>.Instance.playerRevives);

        // The fanfare plays only for a gain; the number itself changes 0.2 s later via
        // UpdateDisplay.
        if (currentValue < (int)Singlet<GameState>.Instance.playerRevives)
        {
            MasterAudio.PlaySoundAndForget("fanFare", 1, null, 0.0f, "fanFare1");
        }

        Invoke("UpdateDisplay", .2f);
    }

}
