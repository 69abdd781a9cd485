/*
 * Shows the selected character's name, description and price in an animated bubble, reading one
 * row of the SQLite Characters table that matches the manager's selected name. Spawn events from
 * characterManager run Refresh, which hides the bubble, fills the fields and schedules it to
 * appear a second later, while despawn events hide it. Locked characters with a payment type get a
 * buy button and price whose click asks Store to unlock the cached character ID; other clicks
 * toggle the minimized state, which a StartLevel call also forces.
 */
using UnityEngine;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using UnityEngine.UI;


public class CharacterInfoDisplay : MonoBehaviour
{
    public MenuCharacterManager characterManager;
    public Animator anim;
    public GameObject selectedTextPanel;
    public GameObject buyCharacterButton;
    public Vector2 initSize = new Vector2(230, 140);
    public RectTransform infoWindow;
    public Text charactername;
    public Text description;
    public Text price;
    public Image priceSymbol;
    public Sprite[] symbols;
    public GameObject[] minimizeIcons;
    
    /// <summary>
    /// True while the bubble is hidden; set by the appear and disappear methods and read by
    /// ToggleMinimize and StartLevel.
    /// </summary>
    public bool minimized = false;
    
    private RectTransform priceRect;

    //tmp vars
    private bool characterActive;
    private int payType;
    private int characterID;

    private RectTransform bubbleRectTrans;
    /// <summary>
    /// Captured in Awake so each Refresh can put the bubble back to its starting anchors.
    /// </summary>
    private Vector2 initAnchorMin;
    private Vector2 initAnchorMax;

    void Awake()
    {
        if (anim == null)
            anim = GetComponent<Animator>();

        if (infoWindow == null)
            infoWindow = GetComponent<RectTransform>();

        priceRect = price.GetComponent<RectTransform>();
        
        bubbleRectTrans = anim.GetComponent<RectTransform>();
        initAnchorMin = bubbleRectTrans.anchorMin;
        initAnchorMax = bubbleRectTrans.anchorMax;

        foreach (GameObject go in minimizeIcons)
            go.SetActive(false);


        NotificationCenter.DefaultCenter.AddObserver(this, "StartLevel");
    }

    void OnEnable()
    {
        // Handlers are removed in OnDisable, so each enable adds one of each; if a Player-tagged
        // object already exists, its spawn event came earlier, so the info is refreshed at once.
        characterManager.OnSpawn += HandleOnSpawn;
        characterManager.OnDespawn += HandleOnDespawn;
        if (GameObject.FindGameObjectWithTag("Player") != null)
        {
            HandleOnSpawn();
        }
    }

    void OnDisable()
    {
        if (characterManager != null)
        {
            characterManager.OnSpawn -= HandleOnSpawn;
            characterManager.OnDespawn -= HandleOnDespawn;
        }

        if (anim != null)
        {
            anim.SetBool(HashIDs.appear, false);
        }

        // Drops any PlayAppearAnim still pending from Refresh, so the bubble cannot reappear after
        // being disabled.
        CancelInvoke();
    }

    void HandleOnSpawn()
    {
        Refresh();
    }

    public void Refresh()
    {

        if (anim.GetBool(HashIDs.appear))
            anim.SetBool(HashIDs.appear, false);

        bubbleRectTrans.anchorMin = initAnchorMin;
        bubbleRectTrans.anchorMax = initAnchorMax;

        // Other languages read suffixed columns: "pt-BR" becomes "_pt_BR", giving
        // CharacterName_pt_BR and CharacterDescription_pt_BR.
        string language = PreviewLabs.PlayerPrefs.GetString("systemLanguage", "en");
        if (language == "en")
            language = string.Empty;
        else
            language = "_" + Regex.Replace(language, "[^A-Za-z0-9]", "_");

        // Doubles apostrophes so the name stays inside the quoted SQL literal; a null name
        // concatenates as an empty string, giving ''.
        string selectedName = characterManager.selectedCharacterName == null ? null : characterManager.selectedCharacterName.Replace("'", "''");

        SQLite sql = SqlUtils.OpenDB();

        SqliteDataReader reader = sql.ExecuteQuery("SELECT CharacterID, CharacterName" + language + ", CharacterDescription" + language + ", CharacterPrice, PaymentTypeID, CharacterActive FROM Characters WHERE Character = '" + selectedName + "'");
        // With no matching row the previous texts and cached values stay as they were, yet the
        // reader is still closed and the appear animation still scheduled.
        if (reader.Read())
        {
            characterID = reader.GetInt32(0);
            charactername.text = reader.GetString(1);
            payType = reader.GetInt32(4);
            characterActive = reader.GetBoolean(5);

            Vector2 anchorMin = priceRect.anchorMin;
            Vector2 anchorMax = priceRect.anchorMax;

            string tempDesc = null;
            if (!reader.IsDBNull(2)) 
            {
                tempDesc = reader.GetString(2);
            }

            // A NULL or empty description hides the Text instead of showing a blank line.
            if (string.IsNullOrEmpty(tempDesc))
            {
                description.enabled = false;
            }
            else
            {
                description.text = tempDesc;
                description.enabled = true;
            }

            // payType also indexes symbols, so payType 2 selects symbols[1] and gets one decimal
            // place.
            if (!characterActive && payType > 0)
            {
                if (payType == 2)
                {
                    // Invariant culture fixes the separators: 1234.5 shows as "1,234.5" here and
                    // 1500 as "1,500" in the branch below.
                    price.text = string.Format(CultureInfo.InvariantCulture, "{0:0,0.0}", reader.GetFloat(3));
                }
                else
                {
                    price.text = string.Format(CultureInfo.InvariantCulture, "{0:0,0}", reader.GetFloat(3));
                }

                selectedTextPanel.SetActive(false);
                buyCharacterButton.SetActive(true);
                priceSymbol.sprite = symbols[payType - 1];
                priceSymbol.gameObject.SetActive(true);
                price.alignment = TextAnchor.MiddleLeft;
                // Anchors the price on the left edge, 47 units in, while keeping its vertical
                // anchors.
                priceRect.anchoredPosition = new Vector2(47, 0);
                priceRect.anchorMin = new Vector2(0, anchorMin.y);
                priceRect.anchorMax = new Vector2(0, anchorMax.y);

                anim.SetBool(HashIDs.appear, false);
            }
            else
            {
                selectedTextPanel.SetActive(true);
                buyCharacterButton.SetActive(false);
            }
        }

        reader.Close();
        reader = null;

        // The bubble hidden above comes back after one second; PlayAppearAnim leaves the animator
        // alone if it is inactive by then.
        Invoke("PlayAppearAnim", 1f);
    }

    public void HandleOnButtonClick()
    {
        anim.SetTrigger("resetFocus");
        Singlet<Store>.Instance.UnlockCharacter(characterID);
    }

    public void OnCharacterClick()
    {
        if (!characterActive && payType > 0)
            HandleOnButtonClick();
        else
            ToggleMinimize();
    }

    void HandleOnDespawn()
    {
        PlayDisappearAnim();
    }

    public void PlayAppearAnim()
    {
        minimized = false;

        if (anim.gameObject.activeInHierarchy)
        {
            anim.SetBool(HashIDs.appear, true);
        }
    }

    public void PlayDisappearAnim()
    {
        minimized = true;

        if (anim.gameObject.activeInHierarchy)
        {
            anim.SetBool(HashIDs.appear, false);
        }
    }

    /// <summary>
    /// The focus trigger is set only outside the nameBubbleCenter state on layer 0, since an
    /// unconsumed trigger stays set in the Animator.
    /// </summary>
    public void PlayFocusAnim()
    {
        anim.SetBool(HashIDs.appear, true);
        if (!anim.GetCurrentAnimatorStateInfo(0).IsName("nameBubbleCenter"))
        {
            anim.SetTrigger(HashIDs.focus);
        }
    }

    public void ToggleMinimize()
    {
        if (minimized)
            PlayAppearAnim();
        else
            PlayDisappearAnim();
    }

    private void ShowIcons(bool show)
    {
        if (characterActive)
            minimizeIcons[0].SetActive(show);
        else
            minimizeIcons[1].SetActive(show);
    }

    /// <summary>
    /// Minimizes only when shown, since ToggleMinimize would otherwise bring a hidden bubble back.
    /// </summary>
    private void StartLevel()
    {
        if (!minimized)
            ToggleMinimize();
    }
}
