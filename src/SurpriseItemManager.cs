using UnityEngine;
using System.Collections;
using System.Collections.Generic;
#if dm_masteraudio
using DarkTonic.MasterAudio;
#endif

public class SurpriseItemManager : MonoBehaviour
{
    public bool inTestMode = false;
    public int characterLevel = 0;
    public UISurpriseButton[] buttons = null;
    public SurpriseItem[] items;
    public GameObject fullScreenFlash;
    public GameObject winScreen;
    public TextMesh winDescription;
    public CanvasGroup continueButtonCanvasGroup = null;
    public TextMesh instructions = null;
    public float instructionsToggleTime = 3.0f;

    public Camera cam = null;
    /// <summary>
    /// The chance for winning at least one item.
    /// </summary>
    public int chance = 1;
    private Camera uiCam = null;
    private Camera mainCam = null;
    private ParticleSystem flashParticleSystem = null;
    private int winningIndex = -1;
    private GameObject remainingObj = null;
    public Animator anim = null;
    public string animSoundName = null;
    public string winSoundName = null;
    public float winSoundDelay = 0.0f;
    private int tries;
    private int wins;
    private bool instructionsVisible = false;
    private IEnumerator toggleInstructionsCoroutine;
    private List<int> itemIndexes = new List<int>();

    void OnEnable()
    {
        mainCam = Camera.main;
        mainCam.enabled = false;
        GameObject uiCamObj = GameObject.FindGameObjectWithTag("UICamera");
        if (uiCamObj != null)
        {
            uiCam = uiCamObj.GetComponent<Camera>();
        }

        if (uiCam != null && uiCam != cam)
        {
            uiCam.enabled = false;
        }
        anim = GetComponent<Animator>();

        if (instructions != null)
        {
            toggleInstructionsCoroutine = ToggleInstuctions();
            StartCoroutine(toggleInstructionsCoroutine);
        }

        if (inTestMode)
        {
            PlaySurprise();

        }
    }

    private Color ResetInstructions()
    {
        Color col = instructions.color;
        col.a = 0;
        instructions.color = col;
        instructionsVisible = false;
        return col;
    }
    private IEnumerator ToggleInstuctions()
    {
        Color col = ResetInstructions();
        yield return Yielders.Get(instructionsToggleTime + 2);
        while (true)
        {

            if (!instructionsVisible)
            {
                //fade in
                if (col.a < 1)
                {
                    col.a += Time.deltaTime;
                    yield return null;
                }
                else
                {
                    col.a = 1;
                    instructionsVisible = true;
                    yield return Yielders.Get(instructionsToggleTime);
                }
            }
            else
            {

                //fade out
                if (col.a > 0)
                {
                    col.a -= Time.deltaTime;
                    yield return null;
                }
                else
                {
                    col.a = 0;
                    instructionsVisible = false;
                    yield return Yielders.Get(instructionsToggleTime);
                }

            }
            instructions.color = col;

        }

    }

    void OnDisable()
    {
        if (mainCam != null)
        {
            mainCam.enabled = true;
        }
        if (uiCam != null)
        {
            uiCam.enabled = true;
        }

        if (remainingObj != null)
        {
            remainingObj.SetActive(false);
        }

        if (flashParticleSystem != null)
        {
            fullScreenFlash.GetComponent<ScreenPlacement>().renderingCamera = cam;
            flashParticleSystem.Stop();
            flashParticleSystem.Play();
            Destroy(fullScreenFlash, 2.0f);
        }

        if (toggleInstructionsCoroutine != null)
        {
            StopCoroutine(toggleInstructionsCoroutine);
        }
    }

    public void PlaySurprise()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Playing Surprise");
        }
        winningIndex = -1;

        if (fullScreenFlash != null)
        {
            if (flashParticleSystem == null)
            {
                fullScreenFlash.transform.SetParent(null, true);
                flashParticleSystem = fullScreenFlash.GetComponent<ParticleSystem>();
            }
            if (flashParticleSystem != null)
            {
                flashParticleSystem.Stop();
                flashParticleSystem.Play();
            }
        }

        anim.Play(HashIDs.enter, 0, 0f);

        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].transform.localScale = Vector3.one;
            buttons[i].GetComponent<Renderer>().enabled = true;
        }

        if (winScreen != null)
        {
            winScreen.SetActive(false);
        }

        if (continueButtonCanvasGroup != null)
        {
            continueButtonCanvasGroup.alpha = 0;
            continueButtonCanvasGroup.gameObject.SetActive(false);
        }

        if (remainingObj != null)
        {
            remainingObj.SetActive(false);
        }

        items.Shuffle();
        itemIndexes.Clear();
        for (int i = 0; i < items.Length; i++)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("activeLevel: " + items[i].activeLevel + " characterLevel: " + characterLevel);
            }
            if (items[i].activeLevel <= characterLevel)
            {
                for (int j = 0; j < items[i].weight; j++)
                {
                    itemIndexes.Add(i);

                }
            }
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("itemIndexes.Count: " + itemIndexes.Count);
        }
        if ((tries >= chance && wins == 0) || Random.Range(0, chance) == 0)
        {
            int rand = Random.Range(0, itemIndexes.Count);
            winningIndex = itemIndexes[rand];
            if (Debug.isDebugBuild)
            {
                Debug.Log("RANDOM INDEX: " + rand + " WINNING INDEX: " + winningIndex);
            }
        }

        int itemLength = items.Length;
        int nextIndex = 0;
        int totalWin = 0;
        for (int i = 0; i < buttons.Length; i++)
        {
            //check and make sure active
            while (items[nextIndex].activeLevel > characterLevel || items[nextIndex].weight == 0)
            {
                if (nextIndex >= itemLength - 1)
                {
                    nextIndex = 0;
                }
                else
                {

                    nextIndex++;
                }
            }

            if (nextIndex == winningIndex)
            {
                totalWin++;
            }


            if (buttons[i].buttonItem != null)
            {
                Destroy(buttons[i].buttonItem);
            }
            buttons[i].buttonItem = items[nextIndex].item;
            buttons[i].itemIndex = nextIndex;


            if (nextIndex >= itemLength - 1)
            {
                nextIndex = 0;
            }
            else
            {

                nextIndex++;
            }
        }

        if (winningIndex != -1)  //there is a winning item
        {
            while (totalWin < 3)
            {
                int rand = Random.Range(0, buttons.Length);
                if (buttons[rand].itemIndex != winningIndex)
                {

                    buttons[rand].buttonItem = items[winningIndex].item;
                    buttons[rand].itemIndex = winningIndex;
                    totalWin++;

                }

            }
        }
        if (!inTestMode)
        {
            Singlet<GameState>.Instance.playStats.surprises--;
            tries++;
            if (winningIndex >= 0)
            {
                wins++;
            }
        }
        if (!string.IsNullOrEmpty(animSoundName))
        {
#if dm_masteraudio
            MasterAudio.PlaySoundAndForget(animSoundName);
#endif
        }

        NotificationCenter.DefaultCenter.AddObserver(this, "OnSurpriseItemRevealed");

    }

    public void SurpriseReady()
    {
        NotificationCenter.DefaultCenter.PostNotification(this, "OnSurpriseReady");
    }

    void OnSurpriseItemRevealed()
    {
        bool gameFinished = true;
        for (int i = 0; i < buttons.Length; i++)
        {
            if (buttons[i].GetComponent<Collider>().enabled)
            {
                gameFinished = false;
                break;
            }
        }

        if (toggleInstructionsCoroutine != null)
        {
            StopCoroutine(toggleInstructionsCoroutine);
        }

        toggleInstructionsCoroutine = ToggleInstuctions();
        StartCoroutine(toggleInstructionsCoroutine);


        if (gameFinished)
        {
            //go through and animate out
            StartCoroutine(PlayObjectWon());
        }

    }

    IEnumerator PlayObjectWon()
    {
        if (toggleInstructionsCoroutine != null)
        {
            StopCoroutine(toggleInstructionsCoroutine);
        }

        ResetInstructions();
        yield return Yielders.Get(0.5f);
        remainingObj = null;
        for (int i = 0; i < buttons.Length; i++)
        {
            if (buttons[i].itemIndex == winningIndex)
            {
                LTDescr ltDesc = LeanTween.move(buttons[i].buttonItem, new Vector3(0, 0, 3), 1).setEase(LeanTweenType.easeInQuart).setDelay(0.5f);

                if (remainingObj == null)
                {
                    remainingObj = buttons[i].buttonItem;
                }
                else
                {
                    ltDesc.setOnComplete(HideItem, buttons[i].buttonItem);
                }
            }
            else
            {
                LeanTween.scale(buttons[i].buttonItem, new Vector3(0.001f, 0.001f, 0.001f), 0.5f).setEase(LeanTweenType.easeInCubic).setOnComplete(HideItem, buttons[i].buttonItem);
            }
        }

        if (winningIndex != -1 && !string.IsNullOrEmpty(winSoundName))
        {
            if (winSoundDelay > 0)
            {
                Invoke("PlayWinSound", winSoundDelay);
            }
            else
            {
                PlayWinSound();
            }
        }

        yield return Yielders.Get(1.5f);
        if (winningIndex != -1)
        {

            if (winDescription != null)
            {
                winDescription.text = GameStrings.Get(items[winningIndex].description);
            }
            if (winScreen != null)
            {
                winScreen.SetActive(true);
            }

            Animator anim = remainingObj.GetComponentInChildren<Animator>();
            if (anim != null)
            {
                anim.SetTrigger("surpriseShowcase");
            }
            //Reward item
            if (!inTestMode)
            {
                if (items[winningIndex].creditType == DataStorageType.PlayStat)
                {

                    Singlet<GameState>.Instance.playStats.CreditStat(items[winningIndex].creditField, (uint)items[winningIndex].creditAmount);
                }
                else if (items[winningIndex].creditType == DataStorageType.PlayerPref)
                {
                    PreviewLabs.PlayerPrefs.SetInt(items[winningIndex].creditField, PreviewLabs.PlayerPrefs.GetInt(items[winningIndex].creditField, 0) + (int)items[winningIndex].creditAmount);
                }
            }
            yield return Yielders.Get(2);
        }


        if (continueButtonCanvasGroup != null)
        {
            continueButtonCanvasGroup.gameObject.SetActive(true);
            while (continueButtonCanvasGroup.alpha < 1)
            {
                continueButtonCanvasGroup.alpha += Time.unscaledDeltaTime;
                yield return null;
            }
            continueButtonCanvasGroup.alpha = 1;
        }


    }

    void PlayWinSound()
    {
#if dm_masteraudio
        MasterAudio.PlaySoundAndForget(winSoundName);
#endif
    }

    void HideItem(object go)
    {
        ((GameObject)go).SetActive(false);
    }


}
