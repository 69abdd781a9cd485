/*
 * Tests the shop, buying with stars and with real money, upgrades, character unlocks, the daily
 * prize, stamina and promo codes, checking the results in PlayerPrefs, the game state and database
 * rows. Most tests first call Menu, which registers the item and dialog prefabs and then builds
 * the menu scene with a closed shop window and its opening button, storing both in fields the
 * tests read afterwards. The tests then click items, answer the newest dialog through its own
 * button, and step or run the engine so that coroutines and animations finish.
 * StandardPurchasingModule.TestPaysNextPurchase is shared static state that decides whether a
 * real-money purchase succeeds.
 */
using System;
using System.Linq;
using System.Reflection;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Prefs = PreviewLabs.PlayerPrefs;

/// <summary>The shop, buying, upgrades, unlocks, real money, the daily prize, stamina, promo codes.</summary>
public class StoreTests : GameTest
{
    /// <summary>
    /// Assigned inside Menu's build callback, so it stays null until Menu has run.
    /// </summary>
    StoreMenu shop;
    UIShopButton shopButton;

    public StoreTests()
    {
        // Reset for every test so a flag set by an earlier test cannot carry over; real-money buys
        // then fail unless a test sets it.
        StandardPurchasingModule.TestPaysNextPurchase = false;
    }

    // ---- the scene and prefabs the tests build ----

    static Component Ui(Transform parent, string name, Type type)
    {
        // Every child gets a RectTransform and is parented with worldPositionStays false; a Button
        // also gets an Image first, and asking for RectTransform returns the transform already
        // added rather than adding a second one.
        GameObject go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        if (type == typeof(Button)) go.AddComponent<Image>();
        return type == typeof(RectTransform) ? go.transform : go.AddComponent(type);
    }

    // A prefab as the editor would save it: the component with each UI field pointing at a child of its own.
    static GameObject Prefab<T>(string path) where T : MonoBehaviour
    {
        GameObject root = new GameObject(path);
        // Kept inactive so the added component does not wake up while it is only a template.
        root.SetActive(false);
        root.AddComponent<RectTransform>();
        T item = root.AddComponent<T>();
        // Only public instance fields are filled. Sprite[] gets ten loaded sprites, Image[] two
        // child Images, GameObject and Transform fields a child carrying an Image, and any other
        // concrete Component type a child of that type; all other fields keep their defaults.
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            if (t == typeof(Sprite[])) f.SetValue(item, Enumerable.Range(0, 10).Select(i => Resources.Load<Sprite>("sprite" + i)).ToArray());
            else if (t == typeof(Image[])) f.SetValue(item, new[] { Ui(root.transform, "m0", typeof(Image)), Ui(root.transform, "m1", typeof(Image)) }.Cast<Image>().ToArray());
            else if (t == typeof(GameObject)) f.SetValue(item, Ui(root.transform, f.Name, typeof(Image)).gameObject);
            else if (t == typeof(Transform) || t == typeof(RectTransform)) f.SetValue(item, Ui(root.transform, f.Name, typeof(Image)).transform);
            else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) f.SetValue(item, Ui(root.transform, f.Name, t));
        }
        // Registered under its path so that code loading that path finds this object.
        Resources.AddPrefab(path, root);
        return root;
    }

    // The dialog window prefab: its canvas, the text, an image in its frame and the template button with its label.
    static void DialogPrefab()
    {
        GameObject root = new GameObject("DialogWindow");
        root.SetActive(false);
        root.AddComponent<Canvas>();
        DialogWindow window = root.AddComponent<DialogWindow>();
        window.text = (Text)Ui(root.transform, "text", typeof(Text));
        window.image = (Image)Ui(Ui(root.transform, "frame", typeof(Image)).transform, "image", typeof(Image));
        // The template button sits under its own "buttons" container, and Answer searches that
        // container for every active button.
        window.button = Ui((Transform)Ui(root.transform, "buttons", typeof(RectTransform)), "button", typeof(Button)).gameObject;
        // Answer matches buttons by the text of this child label.
        Ui(window.button.transform, "label", typeof(Text));
        Resources.AddPrefab("UI/DialogWindow", root);
    }

    /// <summary>The menu scene with the UI camera and the shop window (closed) beside the map, its shop button opening
    /// the window, as the scene holds them.</summary>
    GameState Menu(Action<GameState> build = null)
    {
        MenuScene scene = new MenuScene();
        // The prefabs are registered before scene.Build so anything created during the build can
        // already load them.
        DialogPrefab();
        Prefab<UIBuyItem>("UI/StarItem");
        Prefab<UIBuyItem>("UI/ReviveItem");
        Prefab<UIBundleItem>("UI/BundleItem");
        Prefab<UIOtherItem>("UI/OtherItem");
        Prefab<UIPowerupItem>("UI/PowerupItem");
        Prefab<UIUpgradeItem>("UI/UpgradeItem");
        scene.Build(() =>
        {
            GameObject ui = new GameObject("UICamera", typeof(Camera));
            ui.tag = "UICamera";
            ScreenCapture capture = new GameObject("ScreenCapture").AddComponent<ScreenCapture>();
            capture.uiCam = ui.GetComponent<Camera>();
            capture.material = Resources.Load<Material>("captureMaterial");
            GameObject window = new GameObject("ShopWindow");
            // Inactive means the shop is closed until its button or a test opens it.
            window.SetActive(false);
            shop = window.AddComponent<StoreMenu>();
            shop.content = (RectTransform)Ui(window.transform, "content", typeof(RectTransform));
            shop.shopMessage = Ui(shop.content, "message", typeof(Text)).GetComponent<RectTransform>();
            shop.titleStringKey = (LocalizedString)Ui(window.transform, "title", typeof(LocalizedString));
            // Makes the first listing show upgrades, which is why opening the shop lists a
            // UIUpgradeItem.
            shop.listItemType = StoreProductType.Upgrade;
            scene.menu.shopWindow = window;
            shopButton = RunTests.GestureButton<UIShopButton>(scene.menu.mainMenu, "ShopButton");
            scene.menu.shopButton = shopButton.gameObject;
            // Runs last, after the shop and button exist, so a test can add its own objects to the
            // same scene.
            if (build != null) build(scene.state);
        });
        return GameState.Instance;
    }

    T Listed<T>(string productId = null) where T : UIStoreItem
    {
        // With no id this returns the first listed item of type T; with an id, T must have a
        // public productID field that is read by reflection. Returns null when nothing matches.
        return shop.itemList.OfType<T>().FirstOrDefault(i => productId == null || (string)typeof(T).GetField("productID").GetValue(i) == productId);
    }

    static string[] ListedIds(StoreMenu menu)
    {
        // Items without a productID field fall back to UIStoreItem's itemId, and ToString turns
        // numeric ids into strings; the order follows itemList.
        return menu.itemList.Select(i => (string)(i.GetType().GetField("productID") ?? typeof(UIStoreItem).GetField("itemId")).GetValue(i).ToString()).ToArray();
    }

    // The Button's onClick as the prefab wires it: the item's OnClick.
    static void Click(UIStoreItem item)
    {
        // Wires the button the way the prefab would, so the click goes through the Button's own
        // onClick and reaches the item's public OnClick.
        item.button.onClick.AddListener(() => item.GetType().GetMethod("OnClick").Invoke(item, null));
        item.button.onClick.Invoke();
    }

    // Chooses a result through the open dialog's own button.
    static void Answer(string label)
    {
        // Only the most recently opened dialog is searched; First throws, failing the test, when
        // no active button carries the label.
        DialogWindow window = DialogWindowManager.windows.Last();
        Button button = window.button.transform.parent.GetComponentsInChildren<Button>().First(b => b.gameObject.activeSelf && b.GetComponentInChildren<Text>().text == label);
        button.onClick.Invoke();
    }

    static string DialogText { get { return DialogWindowManager.windows.Last().text.text; } }

    // The shield power-up as the player prefab holds it (its scripts not running).
    static float ShieldDuration()
    {
        // Inactive so the power-up's scripts never run; the upgrade test expects 5 before the
        // upgrade and 8 after it.
        GameObject go = new GameObject("shield");
        go.SetActive(false);
        PowerUp shield = go.AddComponent<PowerUp>();
        shield.type = ItemType.Shield;
        return shield.GetDuration();
    }

    // ---- tests ----

    [Fact]
    public void ShopOpensFromTheMenuButtonAndListsUpgradesProductsAndPowerups()
    {
        // Completes level 1, after which the test expects the shop button to be shown.
        Exec("UPDATE Levels SET LevelCompleted = @p0 WHERE LevelID = @p1", 1, 1);
        Menu();
        Assert.True(shopButton.gameObject.activeSelf);   // shown once the level the settings name is completed
        RunTests.Press(shopButton);
        // One step lets the opened window run its startup and build its list.
        Engine.Step();

        Assert.True(Singlet<Store>.Instance.isInited);
        Assert.Equal(1, Listed<UIUpgradeItem>().itemId);
        Assert.Equal("500", Listed<UIUpgradeItem>().priceText.text);

        shop.ShowItems("Product");
        // Expected listing order of the products.
        Assert.Equal(new[] { "stars_1000", "revive_5", "bundle_starter", "removeads", "player01" }, ListedIds(shop));
        Assert.Equal("Five revives", Listed<UIBuyItem>("revive_5").title.text);

        shop.ShowItems("Powerup");
        Assert.Equal(new[] { "shield_3" }, ListedIds(shop));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void BuyingWithStarsConfirmsPaysAndGrants()
    {
        // 600 stars against the 500-star price shown in the dialog leaves 600 - 500 = 100.
        Prefs.SetInt("stars", 600);
        GameState state = Menu();
        shop.gameObject.SetActive(true);
        Engine.Step();
        shop.ShowItems("Product");
        int revives = state.playerRevives;

        Click(Listed<UIBuyItem>("revive_5"));
        Assert.Equal("Buy Five revives for 500 stars?", DialogText);
        Answer("Yes");

        Assert.Equal(100, Prefs.GetInt("stars"));
        Assert.Equal(revives + 5, (int)state.playerRevives);
        // Answering closes the dialog.
        Assert.Empty(DialogWindowManager.windows);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void NotEnoughStarsSaysHowManyMoreTakesNothingAndOffersTheStars()
    {
        // 100 stars against a 500-star price gives the "400 more" in the message, and nothing may
        // be taken.
        Prefs.SetInt("stars", 100);
        Prefs.SetInt("playerRevives", 1);
        Exec("UPDATE Levels SET LevelCompleted = @p0 WHERE LevelID = @p1", 1, 1);
        GameState state = Menu();

        Singlet<Store>.Instance.BuyItem("revive_5");
        Assert.Equal("You need 400 more stars to buy Five revives.", DialogText);
        // This answer opens the shop on the star products, which the following assertions check.
        Answer("Buy stars");

        Assert.True(shop.gameObject.activeSelf);
        Assert.Contains("stars_1000", ListedIds(shop));
        Assert.Equal(100, (int)state.gameStats.stars);
        Assert.Equal(1, (int)state.playerRevives);
        Assert.Equal(100, Prefs.GetInt("stars"));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void EachKindOfProductIsGrantedByItsKind()
    {
        // The four purchases below cost 2000, 3000, 300 and 200 stars in that order, and the last
        // is the refill's listed 200; 10000 minus all four leaves 4500.
        Prefs.SetInt("stars", 10000);
        Prefs.SetInt("playerRevives", 5);
        Prefs.SetInt("playerStamina", 1);
        GameState state = Menu();
        Store store = Singlet<Store>.Instance;
        shop.gameObject.SetActive(true);
        Engine.Step();
        shop.ShowItems("Product");
        Assert.Equal("200", Listed<UIOtherItem>("stamina_refill").priceText.text);

        foreach (string product in new[] { "removeads", "player01", "shield_3", "stamina_refill" })
        {
            store.BuyItem(product);
            Answer("Yes");
        }

        // With stamina full after the refill, the list built again no longer offers the refill.
        Assert.DoesNotContain("stamina_refill", ListedIds(shop));   // listed anew on a full stamina

        Assert.False(Prefs.GetBool("showAds", true));
        Assert.Equal(1, Scalar("SELECT CharacterActive FROM Characters WHERE Character = @p0", "player01"));
        Assert.Equal(3, Prefs.GetInt("Shield"));
        // Stamina goes from 1 to 5, and revives stay at 5.
        Assert.Equal(5, Prefs.GetInt("playerStamina"));
        Assert.Equal(5, (int)state.playerRevives);
        Assert.Equal(10000 - 2000 - 3000 - 300 - 200, Prefs.GetInt("stars"));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void UpgradingMarksTheUpgradeAndLengthensThePowerUpUntilMaxed()
    {
        // 600 stars less the 500 upgrade price shown in the first test leaves 100.
        Prefs.SetInt("stars", 600);
        Menu();
        Assert.Equal(5f, ShieldDuration());
        shop.gameObject.SetActive(true);
        Engine.Step();

        UIUpgradeItem item = Listed<UIUpgradeItem>();
        Click(item);
        Answer("Yes");

        Assert.Equal(1, Scalar("SELECT Upgraded FROM Upgrades WHERE UpgradeID = @p0", 1));
        Assert.Equal(100, Prefs.GetInt("stars"));
        Assert.Equal(8f, ShieldDuration());
        // the row shows its maxed end at once: no price, no button, no second charge
        item = Listed<UIUpgradeItem>();
        Assert.Equal(2, item.itemId);
        Assert.Equal("MAX", item.priceText.text);
        Assert.False(item.button.interactable);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void UnlockingACharacterPaysAndMarksItActive()
    {
        Prefs.SetInt("stars", 3500);
        CharacterInfoDisplay info = null;
        MenuCharacterManager characters = null;
        // The character manager is disabled so that only the explicit OnSpawn calls refresh the
        // bubble.
        Menu(state =>
        {
            characters = new GameObject("Characters").AddComponent<MenuCharacterManager>();
            characters.enabled = false;
            characters.selectedCharacterName = "player01";
            GameObject bubble = new GameObject("Bubble", typeof(RectTransform), typeof(Animator));
            info = bubble.AddComponent<CharacterInfoDisplay>();
            info.characterManager = characters;
            info.price = (Text)Ui(bubble.transform, "price", typeof(Text));
            info.charactername = (Text)Ui(bubble.transform, "name", typeof(Text));
            info.description = (Text)Ui(bubble.transform, "description", typeof(Text));
            info.priceSymbol = (Image)Ui(bubble.transform, "symbol", typeof(Image));
            info.symbols = new[] { Resources.Load<Sprite>("star"), Resources.Load<Sprite>("money"), Resources.Load<Sprite>("revive") };
            info.selectedTextPanel = Ui(bubble.transform, "selected", typeof(Image)).gameObject;
            info.buyCharacterButton = Ui(bubble.transform, "buy", typeof(Button)).gameObject;
            info.minimizeIcons = new GameObject[0];
        });
        characters.OnSpawn();
        Assert.True(info.buyCharacterButton.activeSelf);
        // The price is shown with a group separator.
        Assert.Equal("3,000", info.price.text);

        Button buy = info.buyCharacterButton.GetComponent<Button>();
        buy.onClick.AddListener(info.HandleOnButtonClick);
        buy.onClick.Invoke();
        Answer("Yes");

        Assert.Equal(1, Scalar("SELECT CharacterActive FROM Characters WHERE CharacterID = @p0", 2));
        // 3500 - 3000 = 500.
        Assert.Equal(500, Prefs.GetInt("stars"));
        // Refreshing again after the unlock hides the buy button.
        characters.OnSpawn();
        Assert.False(info.buyCharacterButton.activeSelf);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void RealMoneyFailsUnpaidAndGrantsOnlyWhenTheTestPays()
    {
        GameState state = Menu();
        shop.gameObject.SetActive(true);
        Engine.Step();
        shop.ShowItems("Product");

        // Unpaid by default, so this click credits nothing and writes no transaction row.
        Click(Listed<UIBuyItem>("stars_1000"));
        Assert.Equal(0, (int)state.gameStats.stars);
        Assert.Equal(0, Scalar("SELECT COUNT(*) FROM Transactions"));

        // Only the next purchase is paid; the test expects exactly one stored transaction
        // afterwards.
        StandardPurchasingModule.TestPaysNextPurchase = true;
        Click(Listed<UIBuyItem>("stars_1000"));

        Assert.Equal(1000, Prefs.GetInt("stars"));
        Assert.Equal(1, Scalar("SELECT COUNT(*) FROM Transactions WHERE ItemTypeID = @p0 AND ItemID = @p1 AND PaymentTypeID = @p2 AND Receipt = @p3", 1, 1, 2, "test-transaction-1"));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void ALimitedBundleGrantsItsContentsAndLeavesTheShopOnceBought()
    {
        GameState state = Menu();
        shop.gameObject.SetActive(true);
        Engine.Step();
        shop.ShowItems("Product");

        StandardPurchasingModule.TestPaysNextPurchase = true;
        // One paid click grants all of the bundle's contents: stars, shields and no ads.
        Click(Listed<UIBundleItem>("bundle_starter"));

        Assert.Equal(500, (int)state.gameStats.stars);
        Assert.Equal(2, Prefs.GetInt("Shield"));
        Assert.False(Prefs.GetBool("showAds", true));
        // The bundle leaves the list once bought, while the star product stays.
        Assert.DoesNotContain("bundle_starter", ListedIds(shop));
        Assert.Contains("stars_1000", ListedIds(shop));
    }

    // The menu with the daily prize button offering the items, each flying in as the same animated model.
    UIDailyButton DailyPrize(params SurpriseItem[] items)
    {
        UIDailyButton daily = null;
        Menu(s =>
        {
            // Every offered item shares this one animated object as its model.
            GameObject prize = new GameObject("Prize");
            prize.AddComponent<Animator>();
            daily = new GameObject("DailyPrize", typeof(Animator), typeof(ParticleSystem)).AddComponent<UIDailyButton>();
            daily.itemRenderer = daily.gameObject.AddComponent<MeshRenderer>();
            daily.itemCollider = daily.gameObject.AddComponent<BoxCollider>();
            foreach (SurpriseItem item in items) item.item = prize;
            daily.items = items;
        });
        return daily;
    }

    [Fact]
    public void TheDailyPrizeIsOfferedOnceADayAndCreditsAWeightedPick()
    {
        // A pickup dated yesterday makes the prize available today.
        Prefs.SetString("dailyPrizeLastPickupDate", DateTime.Now.AddDays(-1).ToShortDateString());
        // Only the first item can be picked here: the test expects its 12 stars and no shield, so
        // neither the zero-weight item nor the one with activeLevel 99 is chosen.
        UIDailyButton daily = DailyPrize(
            new SurpriseItem { weight = 1, creditType = DataStorageType.GameStat, creditField = "stars", creditAmount = 12 },
            new SurpriseItem { weight = 0, creditType = DataStorageType.PlayerPref, creditField = "Shield", creditAmount = 1 },
            new SurpriseItem { weight = 5, activeLevel = 99, creditType = DataStorageType.PlayerPref, creditField = "Shield", creditAmount = 1 });
        GameState state = GameState.Instance;
        MenuUIManager menu = Singlet<MenuUIManager>.Instance;
        Assert.False(menu.IsDailyPrizePickedUp());

        daily.tapGesture.PerformTap(Vector2.zero);
        // Five seconds lets the prize fly in and finish crediting.
        Engine.Run(5f);

        // The credit is saved to PlayerPrefs and also reaches the in-game stats.
        Assert.Equal(12, Prefs.GetInt("stars"));
        Assert.Equal(12, (int)state.gameStats.stars);
        Assert.Equal(0, Prefs.GetInt("Shield"));
        Assert.True(menu.IsDailyPrizePickedUp());
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void OpeningTheShopWhileTheDailyPrizeCountsUpStillSavesTheWholePrize()
    {
        Exec("UPDATE Levels SET LevelCompleted = @p0 WHERE LevelID = @p1", 1, 1);
        UIDailyButton daily = DailyPrize(new SurpriseItem { weight = 1, creditType = DataStorageType.GameStat, creditField = "stars", creditAmount = 12 });
        daily.tapGesture.PerformTap(Vector2.zero);
        // Waits up to five seconds for the count-up to start, so the shop opens while it is still
        // running.
        Assert.True(Engine.RunUntil(() => daily.crediting, 5f));

        // The count-up stops for the window, and the rest of the prize is added at once.
        RunTests.Press(shopButton);   // the count-up stops for the window, the rest is added at once
        Engine.Run(1f);

        Assert.False(daily.crediting);
        // The whole 12 stars are saved even though the count-up was cut short.
        Assert.Equal(12, Prefs.GetInt("stars"));
        Assert.Equal(12, (int)GameState.Instance.gameStats.stars);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void TheDailyDateCheckCountsANewPlayerAsServedToday()
    {
        // With no saved date, the check reports the prize as already picked up and stores today's
        // date.
        MenuUIManager menu = new GameObject("MenuUIManager").AddComponent<MenuUIManager>();
        Assert.True(menu.IsDailyPrizePickedUp());
        Assert.Equal(DateTime.Now.ToShortDateString(), Prefs.GetString("dailyPrizeLastPickupDate"));
        // A date three days old makes the prize available again.
        Prefs.SetString("dailyPrizeLastPickupDate", DateTime.Now.AddDays(-3).ToShortDateString());
        Assert.False(menu.IsDailyPrizePickedUp());
    }

    // The stamina meter (hearts and timer) and the start and stamina buttons of the level window.
    StaminaMeter meter;
    /// <summary>
    /// Both fields are assigned in StaminaMenu's build callback.
    /// </summary>
    StaminaButtonController buttons;

    GameState StaminaMenu()
    {
        return Menu(s =>
        {
            GameObject hearts = new GameObject("StaminaMeter");
            // Both objects start inactive so the meter and the buttons only start when a test
            // activates them.
            hearts.SetActive(false);
            meter = hearts.AddComponent<StaminaMeter>();
            meter.timerText = (Text)Ui(hearts.transform, "timer", typeof(Text));
            meter.fullHeart = Ui(hearts.transform, "full", typeof(Image)).gameObject;
            meter.emptyHeart = Ui(hearts.transform, "empty", typeof(Image)).gameObject;
            GameObject window = new GameObject("LevelWindow");
            window.SetActive(false);
            buttons = window.AddComponent<StaminaButtonController>();
            buttons.startButton = Ui(window.transform, "start", typeof(Button)).gameObject;
            buttons.staminaButton = Ui(window.transform, "stamina", typeof(Button)).gameObject;
        });
    }

    static int Hearts(string name)
    {
        // Counts only heart images cloned from the templates, not the "full" and "empty" templates
        // themselves; the tests see five hearts in total.
        return UnityEngine.Object.FindObjectsOfType<Image>().Count(i => i.name == name + "(Clone)");
    }

    [Fact]
    public void StaminaIsSpentByAPlayedLevelAndShownByTheMeterAndButtons()
    {
        Prefs.SetInt("playerStamina", 1);
        GameState state = StaminaMenu();
        meter.gameObject.SetActive(true);
        Assert.Equal(1, Hearts("full"));
        Assert.Equal(4, Hearts("empty"));

        // Quitting during a started level spends one stamina point, taking it from 1 to 0.
        state.SetLevel("Level1");
        state.gameStarted = true;
        Engine.ApplicationQuit();
        buttons.gameObject.SetActive(true);
        // With no stamina left, the stamina button replaces the start button.
        Engine.Run(1.5f);

        Assert.Equal(0, Prefs.GetInt("playerStamina"));
        Assert.True(buttons.staminaButton.activeSelf);
        Assert.False(buttons.startButton.activeSelf);
        // The timer must read between 0:00:00 and 0:08:59, within one eight-minute recharge.
        Assert.Matches("^0:(0[0-7]|08):[0-5][0-9]$", meter.timerText.text);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void StaminaRefillsAPointPerRechargeTimeWhileTheGameIsClosed()
    {
        GameParameters.InitDefault();
        long interval = TimeSpan.FromSeconds(GameParameters.Instance.staminaRechargeTime).Ticks;   // 8 minutes
        Prefs.SetInt("playerStamina", 1);
        // The last recharge was two intervals plus 60 seconds ago, so two points are added (1 + 2
        // = 3), and the next point is due in 8:00 - 1:00 = 7:00.
        Prefs.SetLong("lastStaminaRechargeTime", DateTime.UtcNow.Ticks - 2 * interval - TimeSpan.FromSeconds(60).Ticks);
        StaminaMenu();
        meter.gameObject.SetActive(true);
        Engine.Run(1.5f);

        Assert.Equal(3, Hearts("full"));
        Assert.Equal(2, Hearts("empty"));
        // After about 1.5 seconds of running, the timer shows 0:07:00 or just under it.
        Assert.Matches("^0:0(6:5[0-9]|7:00)$", meter.timerText.text);
        Assert.Equal(3, Prefs.GetInt("playerStamina"));
    }

    [Fact]
    public void APromoCodeStopsAtTheCipherThatIsNotWritten()
    {
        Prefs.SetInt("stars", 5);
        Menu();
        PromoManager promo = Singlet<PromoManager>.Instance;

        // Opens the keyboard; the text is then typed and confirmed on the last keyboard opened.
        promo.OnClick();
        TouchScreenKeyboard.Last.text = "free stars";
        TouchScreenKeyboard.Last.done = true;
        Engine.Step();

        // Entering the code logs exactly one NotSupportedException, opens no dialog and leaves the
        // 5 stars untouched.
        Assert.IsType<NotSupportedException>(Assert.Single(Engine.ExceptionsLogged));
        Assert.Empty(DialogWindowManager.windows);
        Assert.Equal(5, Prefs.GetInt("stars"));
    }
}
