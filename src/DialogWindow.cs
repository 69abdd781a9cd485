/*
 * Runs one modal message box. Init fills in the text, an optional image and buttons cloned from a
 * hidden template, and a button click or an Escape release calls Close with a result. Close hides
 * the canvas, has DialogWindowManager restore other screens, runs OnDialogClose, then lets the
 * manager destroy the box and open any queued one. Static state shared by all boxes lets only the
 * newest box respond to Escape, at most once per frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogWindow : MonoBehaviour
{
    public Image image;
    public Text text;
    public GameObject button;
    /// <summary>
    /// Set by the manager when this box hid the other canvases; ShowOtherCanvases reads it to keep
    /// them hidden while such a box is still open.
    /// </summary>
    public bool otherCavasesHidden = false;
    public Action<DialogWindowResult> OnDialogClose;

    private Transform[] buttonList;
    private Canvas _canvas;

    public Canvas canvas
    {
        get { return _canvas; }
    }

    private bool escapeKeyWasDownAtStart = false;

    /// <summary>
    /// Open boxes in the order they appeared; only the last one reacts to Escape.
    /// </summary>
    private static List<DialogWindow> openWindows = new List<DialogWindow>();
    /// <summary>
    /// Shared frame stamp of the last Escape release acted on. When the top box closes, the box
    /// below becomes last in the same frame, and this stamp stops that box from also closing on the
    /// same release.
    /// </summary>
    private static int escapeHandledFrame = -1;

    void Awake()
    {
        GameObject canvasCam = GameObject.FindGameObjectWithTag("UICamera");
        _canvas = GetComponent<Canvas>();
        openWindows.Add(this);

        if (canvasCam != null)
        {
            _canvas.worldCamera = canvasCam.GetComponent<Camera>();
        }
    }

    void Start()
    {
        // An Escape press in the frame the box starts is remembered, so its release is swallowed
        // once instead of closing the box.
        if (Input.GetKeyDown(KeyCode.Escape))
            escapeKeyWasDownAtStart = true;
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (openWindows.Count == 0 || openWindows[openWindows.Count - 1] != this || escapeHandledFrame == Time.frameCount)
                return;
            escapeHandledFrame = Time.frameCount;

            if (escapeKeyWasDownAtStart)
            {
                escapeKeyWasDownAtStart = false;
                return;
            }

            Close(DialogWindowResult.CANCEL);
        }
    }

    public void Init(string message, DialogWindowResult[] buttons = null, Sprite imageSprite = null)
    {
        if (imageSprite == null)
            image.transform.parent.gameObject.SetActive(false);
        else
            image.sprite = imageSprite;

        if (buttons == null || buttons.Length == 0)
            buttons = new DialogWindowResult[] { DialogWindowResult.OK };

        text.text = message;

        int numButtons = buttons.Length;
        Transform tempBtn = button.transform;
        buttonList = new Transform[numButtons];

        // The template is activated so the clones come out active, and it is deactivated again at
        // the end so only the clones show.
        button.SetActive(true);

        for (int i = 0; i < numButtons; ++i)
        {
            buttonList[i] = Instantiate(tempBtn);
            buttonList[i].SetParent(tempBtn.parent, false);
            buttonList[i].GetComponentInChildren<Text>().text = GameStrings.Get(buttons[i].ToString());

            DialogWindowResult result = buttons[i];
            buttonList[i].GetComponent<Button>().onClick.AddListener(() => Close(result));

            // The first button keeps the template colour and later ones shade toward red. For
            // example, i=1 gives green 0.75, i=2 gives 0.5, and i=4 or more clamps to 0.
            if (i != 0)
                buttonList[i].GetComponent<Image>().color = new Color(1, Mathf.Clamp01(1 - i * 0.25f), 0);
        }

        button.SetActive(false);
    }

    /// <summary>
    /// Works like the array version, but labels come straight from the dictionary values and button
    /// order follows its enumeration; an empty dictionary gives no buttons.
    /// </summary>
    public void Init(string message, Dictionary<DialogWindowResult, string> buttonsAndLabels, Sprite imageSprite = null)
    {
        if (imageSprite == null)
            image.transform.parent.gameObject.SetActive(false);
        else
            image.sprite = imageSprite;

        text.text = message;

        int numButtons = buttonsAndLabels.Count;
        Transform tempBtn = button.transform;
        buttonList = new Transform[numButtons];

        button.SetActive(true);

        int iter = 0;
        foreach (KeyValuePair<DialogWindowResult, string> button in buttonsAndLabels)
        {
            buttonList[iter] = Instantiate(tempBtn);
            buttonList[iter].SetParent(tempBtn.parent, false);
            buttonList[iter].GetComponentInChildren<Text>().text = button.Value;

            DialogWindowResult winResult = button.Key;
            buttonList[iter].GetComponent<Button>().onClick.AddListener(() => Close(winResult));

            if (iter != 0)
                buttonList[iter].GetComponent<Image>().color = new Color(1, Mathf.Clamp01(1 - iter * 0.25f), 0);

            iter++;
        }

        button.SetActive(false);
    }

    public void Close(DialogWindowResult result)
    {
        _canvas.enabled = false;
        // Runs while this box is still in the manager's list, which is why ShowOtherCanvases skips
        // the closing box.
        DialogWindowManager.ShowOtherCanvases(this);

        if (OnDialogClose != null) OnDialogClose(result);
        if(Debug.isDebugBuild) Debug.Log("Dialogbox closed");
        openWindows.Remove(this);
        DialogWindowManager.Close(this);
    }

    void OnDestroy()
    {
        openWindows.Remove(this);
    }
}
