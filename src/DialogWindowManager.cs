/*
 * Creates, stacks, queues and destroys DialogWindow boxes from a Resources prefab. Open
 * instantiates a box, puts a screen capture behind it, gives it the next sorting order and can
 * hide every other canvas; Queue defers an Open until no box is open. Close destroys a box,
 * restores the capture's depth after the last one, then opens the next queued box, first waiting
 * for the loading screen to hide if it is showing. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

public class DialogWindowManager
{
    public static string windowResource = "UI/DialogWindow";

    public static List<DialogWindow> windows = new List<DialogWindow>();
    private static GameObject windowTemplate = null;

    public static bool isDialogWindowOpen
    {
        get { return (windows.Count > 0) ? true : false; }
    }

    public static int openDialogCount
    {
        get { return windows.Count; }
    }

    public static bool otherCavasesHidden = false;
    /// <summary>
    /// Canvas objects hidden by HideOtherCanvases, keyed by object together with their active state
    /// at the moment they were collected.
    /// </summary>
    private static Dictionary<GameObject, bool> otherCanvases = new Dictionary<GameObject, bool>();

    /// <summary>
    /// Recorded when the first box opens, so the capture's depth can be restored once the last box
    /// closes.
    /// </summary>
    private static bool screenShotWasActive = false;
    private static float screenShotZPlane = 0;

    static DialogWindowManager()
    {
        windowTemplate = (GameObject)Resources.Load(windowResource);
    }

    public static DialogWindow Open(string message, DialogWindowResult[] buttons = null, Sprite imageSprite = null, bool hideOtherCanvases = true, Action<DialogWindowResult> OnCloseCallback = null)
    {
        if (windowTemplate == null)
            windowTemplate = (GameObject)Resources.Load(windowResource);

        GameObject window = Object.Instantiate(windowTemplate);
        DialogWindow winComponent = window.GetComponent<DialogWindow>();

        // Called before the box is added to windows, so for the first box ShowScreenCover sees a
        // count of 0 and saves the earlier capture state.
        ShowScreenCover(winComponent.canvas);

        windows.Add(winComponent);
        // Sorting order equals stack depth, for example 1 for the first box and 2 for a box opened
        // over it, so newer boxes draw on top.
        winComponent.canvas.sortingOrder = windows.Count;
        winComponent.Init(message, buttons, imageSprite);

        window.transform.SetAsLastSibling();

        winComponent.OnDialogClose += OnCloseCallback;

        Singlet<LoadingScreen>.Instance.HideLoadingScreen();

        // Runs after the box is in windows, so GetOtherCanvases leaves the new box's own canvas
        // visible.
        if (hideOtherCanvases) HideOtherCanvases();
        winComponent.otherCavasesHidden = hideOtherCanvases;

        return winComponent;
    }

    public static DialogWindow Open(string message, Dictionary<DialogWindowResult, string> buttonsAndLabels, Sprite imageSprite = null, bool hideOtherCanvases = true, Action<DialogWindowResult> OnCloseCallback = null)
    {
        if (windowTemplate == null)
            windowTemplate = (GameObject)Resources.Load(windowResource);

        GameObject window = Object.Instantiate(windowTemplate);
        DialogWindow winComponent = window.GetComponent<DialogWindow>();

        ShowScreenCover(winComponent.canvas);

        windows.Add(winComponent);
        winComponent.canvas.sortingOrder = windows.Count;
        winComponent.Init(message, buttonsAndLabels, imageSprite);

        window.transform.SetAsLastSibling();

        winComponent.OnDialogClose += OnCloseCallback;

        Singlet<LoadingScreen>.Instance.HideLoadingScreen();

        if (hideOtherCanvases) HideOtherCanvases();

        return winComponent;
    }

    public static void Queue(string message, DialogWindowResult[] buttons = null, Sprite imageSprite = null, bool hideOtherCanvases = true, Action<DialogWindowResult> OnCloseCallback = null)
    {
        // With no box open the dialog opens at once; otherwise the call is wrapped in a lambda
        // that OpenQueued runs later.
        if (windows.Count == 0)
            Open(message, buttons, imageSprite, hideOtherCanvases, OnCloseCallback);
        else
            queuedWindows.Enqueue(() => Open(message, buttons, imageSprite, hideOtherCanvases, OnCloseCallback));
    }

    public static void Queue(string message, Dictionary<DialogWindowResult, string> buttonsAndLabels, Sprite imageSprite = null, bool hideOtherCanvases = true, Action<DialogWindowResult> OnCloseCallback = null)
    {
        // This overload also waits while other dialogs are queued, so a new dialog cannot jump
        // ahead of them.
        if (windows.Count == 0 && queuedWindows.Count == 0)
            Open(message, buttonsAndLabels, imageSprite, hideOtherCanvases, OnCloseCallback);
        else
            queuedWindows.Enqueue(() => Open(message, buttonsAndLabels, imageSprite, hideOtherCanvases, OnCloseCallback));
    }

    public static void Close(int index)
    {
        if (index >= 0 && index < windows.Count)
        {
            GameObject win = windows[index].gameObject;

            windows.RemoveAt(index);
            Singlet<ScreenCapture>.Instance.HideCapture(win);

            Object.Destroy(win);

            if (screenShotWasActive && windows.Count == 0)
                Singlet<ScreenCapture>.Instance.SetZPlane(screenShotZPlane);
        }

        // If the loading screen is up, the next queued box waits for its OnHide event;
        // HandleOnHide then unsubscribes itself so it runs once.
        if (Singlet<LoadingScreen>.Instance.showingLoadingScreen)
            Singlet<LoadingScreen>.Instance.OnHide += HandleOnHide;
        else
            OpenQueued();
    }

    /// <summary>
    /// Reached from DialogWindow.Close after its callback has run. A dialog queued inside that
    /// callback sees this box still open, is enqueued, and is opened by OpenQueued here once this
    /// box is removed.
    /// </summary>
    public static void Close(DialogWindow win)
    {
        if (windows.Contains(win))
        {
            windows.Remove(win);
            Singlet<ScreenCapture>.Instance.HideCapture(win.gameObject);

            Object.Destroy(win.gameObject);

            if (screenShotWasActive && windows.Count == 0)
                Singlet<ScreenCapture>.Instance.SetZPlane(screenShotZPlane);
        }

        if (Singlet<LoadingScreen>.Instance.showingLoadingScreen)
            Singlet<LoadingScreen>.Instance.OnHide += HandleOnHide;
        else
            OpenQueued();
    }

    public static Action OnAllWindowsClosed;

    public static Queue<Action> queuedWindows = new Queue<Action>();

    /// <summary>
    /// Acts only when no box is left: it opens one queued box, or raises OnAllWindowsClosed if
    /// nothing is queued. Because Open adds to windows, a box opened from the queue blocks further
    /// dequeuing until it closes.
    /// </summary>
    private static void OpenQueued()
    {
        if (windows.Count == 0)
        {
            if (queuedWindows.Count > 0)
                queuedWindows.Dequeue()();
            else if (OnAllWindowsClosed != null)
                OnAllWindowsClosed();
        }
    }

    private static void HandleOnHide()
    {
        Singlet<LoadingScreen>.Instance.OnHide -= HandleOnHide;
        OpenQueued();
    }

    public static void HideOtherCanvases()
    {
        // A second box opened while canvases are already hidden does not rescan, so the first
        // box's canvas stays visible beneath the new one.
        if (otherCavasesHidden) return;

        GetOtherCanvases();

        foreach (KeyValuePair<GameObject, bool> pair in otherCanvases)
            pair.Key.SetActive(false);

        otherCavasesHidden = true;
    }

    public static void ShowOtherCanvases(DialogWindow closing)
    {
        if (!otherCavasesHidden) return;

        bool showCanvases = true;

        // The closing box is still in the list and is skipped; any other open box that hid the
        // screens keeps them hidden.
        for (int i = 0; i < windows.Count; ++i)
        {
            if (windows[i] != closing && windows[i].otherCavasesHidden)
            {
                showCanvases = false;
                break;
            }
        }

        if (showCanvases)
        {
            foreach (KeyValuePair<GameObject, bool> pair in otherCanvases)
            {
                // Objects destroyed while hidden compare equal to null and are skipped.
                if (pair.Key != null) pair.Key.SetActive(true);
            }

            otherCavasesHidden = false;
        }
    }

    private static void GetOtherCanvases()
    {
        otherCanvases.Clear();

        Canvas[] canvases = GameObject.FindObjectsOfType<Canvas>();

        foreach (Canvas canvas in canvases)
        {
            // A canvas is collected only if it belongs to no open dialog box.
            bool isOtherCanvas = true;

            foreach (DialogWindow win in windows)
            {
                Canvas winCanvas = win.GetComponent<Canvas>();

                if (winCanvas != null && canvas == winCanvas)
                    isOtherCanvas = false;
            }

            if (isOtherCanvas)
            {
                GameObject go = canvas.gameObject;
                otherCanvases.Add(go, go.activeSelf);
            }
        }
    }

    private static void ShowScreenCover(Canvas canvas)
    {
        if (windows.Count == 0)
        {
            screenShotWasActive = Singlet<ScreenCapture>.Instance.isShowing;
            screenShotZPlane = Singlet<ScreenCapture>.Instance.GetZPlane();
        }

        Singlet<ScreenCapture>.Instance.ShowCapture(canvas.gameObject);
        // The capture is placed one unit beyond the box canvas's plane distance, so it sits behind
        // that box.
        Singlet<ScreenCapture>.Instance.SetZPlane(canvas.planeDistance + 1);
    }
}
