/*
 * Builds the Menu scene's objects for tests, through a scene builder that the engine runs when
 * "Menu" loads. The constructor puts the game offline, loads default parameters and refreshes the
 * strings. Build registers the builder, loads the scene and advances the engine, after which
 * state, map, menu and objectives refer to the objects made. Make and Template are the shared
 * factories: Make gives a parented component and Template gives a bare transform for the map's
 * templates. AddDialogTemplate registers the dialog window prefab, and ClickDialog presses one of
 * its buttons by label on the newest open window.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>The Menu scene as it would hold its objects: the menu GameState, the level map with its templates, the
/// menu manager and its windows; built when "Menu" loads, offline unless a test says otherwise.</summary>
internal class MenuScene
{
    internal GameState state;
    internal LevelMap map;
    internal MenuUIManager menu;
    internal ObjectivesWindow objectives;

    internal MenuScene()
    {
        Application.internetReachability = NetworkReachability.NotReachable;
        GameParameters.InitDefault();
        GameStrings.Refresh();
    }

    /// <summary>
    /// When a parent is given, the new object is parented without keeping its world position. A
    /// component the object already has, such as its Transform, is returned instead of being added
    /// a second time.
    /// </summary>
    internal static T Make<T>(string name, Transform parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    internal static Transform Template(string name, params Type[] components)
    {
        // The object stays unparented. The map and the zoom window get these transforms as
        // templates, except ping, which Build moves under the map.
        return new GameObject(name, components).transform;
    }

    /// <summary>The dialog window the build holds at Resources/UI/DialogWindow.</summary>
    internal static void AddDialogTemplate()
    {
        // The Canvas is at the root with the DialogWindow on it. The image sits one level down,
        // under ImageFrame.
        DialogWindow win = Make<Canvas>("DialogWindow").gameObject.AddComponent<DialogWindow>();
        win.text = Make<Text>("Text", win.transform);
        win.image = Make<Image>("Image", Make<Transform>("ImageFrame", win.transform));
        win.button = Make<Button>("Button", win.transform).gameObject;
        win.button.AddComponent<Image>();
        // The button's Label text is what ClickDialog compares the requested label against.
        Make<Text>("Label", win.button.transform);
        Resources.AddPrefab(DialogWindowManager.windowResource, win.gameObject);
    }

    internal static void ClickDialog(string label)
    {
        // This is the last window in DialogWindowManager.windows. With none open, the index is -1
        // and the List indexer throws.
        DialogWindow win = DialogWindowManager.windows[DialogWindowManager.windows.Count - 1];
        foreach (Button b in win.GetComponentsInChildren<Button>())
        {
            // Invokes the first button whose first Text in its children equals label, then
            // returns; no other button is tried.
            if (b.GetComponentInChildren<Text>().text == label) { b.onClick.Invoke(); return; }
        }
        throw new InvalidOperationException("no button " + label);
    }

    /// <summary>The Menu scene: the menu GameState, the level map with its templates, the menu manager and its windows.</summary>
    internal void Build(Action more = null)
    {
        // Replaces any earlier Menu builder. The fields state, map, menu and objectives are set
        // only when this runs, as the scene loads.
        Engine.SceneBuilders["Menu"] = () =>
        {
            Camera cam = Make<Camera>("MapCamera");
            cam.gameObject.tag = "MainCamera";
            cam.gameObject.AddComponent<UISwipe>();
            state = Make<GameState>("GameState");
            state.mainMenuActive = true;

            map = Make<LevelMap>("LevelMap");
            map.constellations = new[] {
                new LevelMap.Constellation { Id = "aries", obj = new GameObject("Aries"), unlockLevel = 0, requiredObjectives = 2 },
                new LevelMap.Constellation { Id = "taurus", obj = new GameObject("Taurus"), unlockLevel = 2, requiredObjectives = 0 } };
            // Each constellation object gets a SpriteRenderer and starts inactive.
            foreach (LevelMap.Constellation c in map.constellations) { c.obj.AddComponent<SpriteRenderer>(); c.obj.SetActive(false); }
            map.point = Template("point", typeof(SpriteRenderer));
            map.levelNumber = Template("number", typeof(MeshRenderer), typeof(TextMesh));
            map.line = Template("line");
            map.completedLine = Template("completedLine");
            map.ping = Template("ping");
            // Of all the templates, only ping is moved under the map.
            map.ping.SetParent(map.transform);
            map.mapScale = Vector3.one;
            map.emptyStar = Template("emptyStar");
            map.fullStar = Template("fullStar");
            map.animatedStar = Template("animatedStar");
            map.constellationLock = Template("lock");
            // The lock template carries a count child with its own TextMesh.
            Template("count", typeof(MeshRenderer), typeof(TextMesh)).SetParent(map.constellationLock);
            map.starScale = 1f;
            map.constellationRevealFx = new GameObject("RevealFx");
            map.mapCamera = cam;
            UIZoomWindow zoom = Make<UIZoomWindow>("Zoom");
            zoom.levelMap = map;
            zoom.levelMapCamera = cam;
            zoom.fallingStars = Template("fallingStars");
            map.zoomController = zoom;

            menu = Make<MenuUIManager>("MenuUI");
            menu.mainMenu = new GameObject("MainMenu");
            menu.eventSystem = Make<UnityEngine.EventSystems.EventSystem>("EventSystem").gameObject;
            menu.hideOnShopOpen = new GameObject[0];
            menu.buyButtons = new GameObject[0];
            UICameraMask mask = Make<UICameraMask>("CameraMask");
            mask.uiCam = cam;
            mask.triggerOnEnable = false;
            mask.cover = new GameObject("cover");
            mask.mask = new GameObject("mask");
            menu.cameraMask = mask;

            GameObject window = new GameObject("Objectives");
            window.SetActive(false);
            objectives = window.AddComponent<ObjectivesWindow>();
            objectives.windowType = ObjectiveWindowType.StartWindow;
            // The objective item is nested as Objectives > List > Item, and the window is inactive
            // from the start. The item's RectTransform serves as the objectiveItem template.
            GameObject itemObject = new GameObject("Item", typeof(RectTransform), typeof(UIObjectiveItem));
            itemObject.transform.SetParent(new GameObject("List").transform);
            itemObject.transform.parent.SetParent(window.transform);
            UIObjectiveItem item = itemObject.GetComponent<UIObjectiveItem>();
            objectives.objectiveItem = item.GetComponent<RectTransform>();
            item.label = Make<Text>("Label", item.transform);
            item.objectiveIcon = Make<Image>("Icon", item.transform);
            item.emptyIcon = Make<Image>("Empty", item.transform);
            item.completeIcon = Make<Image>("Complete", item.transform);
            menu.objectivesWindow = window;
            // A test's extra objects are made last, within the same scene load.
            if (more != null) more();
        };
        GameParameters.InitDefault();
        SceneManager.LoadScene("Menu");
        // Advances the engine one second, which covers the load and the builder run.
        Engine.Run(1f);
    }
}
