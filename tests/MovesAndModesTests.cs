/*
 * Drives gameplay components through a scripted engine instead of real physics or input. Each test
 * builds a small level with Level, adds trigger volumes or managers through Trigger and Add,
 * imitates physics contacts with Touch and input with Post, and moves time with Engine.Step, Run
 * and RunUntil. Level sets the shared gameState and motor fields, so it must run before Touch,
 * Post, Point or PushOut, which read them. Most tests end by asserting Engine.ExceptionsLogged is
 * empty; Level clears that list after GameState wakes, so messages logged while GameState started
 * are not counted.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

/// <summary>Special moves, shooting, surprise wheel, modes, struggle, tutorials, themes and music.</summary>
public class MovesAndModesTests : GameTest
{
    /// <summary>
    /// Set by Level. Post sends every notification from this object, and tests read playStats and
    /// the level flags from it.
    /// </summary>
    GameState gameState;
    /// <summary>
    /// The player's CharacterMotor, made by Level. Touch hands its controller to triggers as the
    /// colliding collider, and Point measures targets from its position.
    /// </summary>
    CharacterMotor motor;

    /// <summary>
    /// The fewest objects of a running level: the camera rig, the GameState of the level and the player
    /// (the character prefab is not shipped, so the player is built here and handed to GameState as
    /// SpawnPlayer would).
    /// </summary>
    void Level(System.Action<GameObject> prefab = null)
    {
        // Runs before any component below is added, so anything those components read from
        // GameParameters as they wake already holds the defaults.
        GameParameters.InitDefault();
        GameObject rig = new GameObject("CameraRig");
        rig.AddComponent<CameraController>();
        GameObject camGo = new GameObject("Main Camera");
        // The MainCamera tag is what Camera.main looks up; the light tunnel test asserts
        // Camera.main is still found at its end.
        camGo.tag = "MainCamera";
        camGo.transform.SetParent(rig.transform, false);
        camGo.AddComponent<Camera>();
        camGo.AddComponent<CameraShake>();
        new GameObject("UICamera", typeof(Camera)).tag = "UICamera";

        GameObject gsGo = new GameObject("GameState");
        // GameState stays inactive while activeLevel and a GameManager (on a second inactive
        // object) are set, so it wakes only after both are in place.
        gsGo.SetActive(false);
        gameState = gsGo.AddComponent<GameState>();
        gameState.activeLevel = "Level1";
        GameObject progress = new GameObject("ProgressManager");
        progress.SetActive(false);
        gameState.gameManager = progress.AddComponent<GameManager>();
        gsGo.SetActive(true);
        // Cleared here, after GameState has woken, so the final empty-log assertions count only
        // what happens from this point on.
        Engine.ExceptionsLogged.Clear();

        GameObject player = new GameObject("Player");
        player.tag = "Player";
        player.AddComponent<CharacterController>();
        player.AddComponent<Animator>();
        new GameObject("cameraTarget").transform.SetParent(player.transform, false);
        // The player stays inactive while all its components are added and set, so they all wake
        // together once it is activated after the prefab callback.
        player.SetActive(false);
        player.AddComponent<TweenManager>();
        player.AddComponent<RaycastEveryFrame>();
        // FXHandler gets four entries, each with its own empty transform as its fx.
        player.AddComponent<FXHandler>().fxList.AddRange(Enumerable.Range(0, 4).Select(i => new FXHandler.CharacterFX { fx = new GameObject("fx").transform }));
        PowerUpper powerUpper = player.AddComponent<PowerUpper>();
        PowerUpShield shield = new GameObject("shield", typeof(SphereCollider)).AddComponent<PowerUpShield>();
        shield.type = ItemType.Shield;
        // The shield is the only power-up the player can activate, which is the one the shield
        // test uses; attachTo is left empty.
        powerUpper.powerUps = new PowerUp[] { shield };
        powerUpper.attachTo = new Transform[0];
        motor = player.AddComponent<CharacterMotor>();
        motor.cameraTarget = player.transform.Find("cameraTarget");
        PlayerState moves = motor.state;
        // Only these moves are switched on; tests that need wall run, shooting or sync move enable
        // those flags themselves.
        moves.runEnabled = moves.jumpEnabled = moves.dodgeDownEnabled = moves.vaultEnabled = moves.barJumpEnabled = moves.laneChangeEnabled = true;
        // Lets a test add components to the still-inactive player, such as a ShootingManager or
        // hair and wind reaction, so they wake with everything else.
        if (prefab != null) prefab(player);
        player.SetActive(true);
        gameState.playerMotor = motor;
        // One step after wiring, so the new objects have run a frame before the test starts acting
        // on them.
        Engine.Step();
    }

    /// <summary>A trigger volume sent OnTriggerEnter/Stay by the test, as the physics engine would.</summary>
    T Trigger<T>(string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.AddComponent<BoxCollider>();
        T t = go.AddComponent<T>();
        // Stepped once after adding, so the trigger's start-up has already run. A test that needs
        // a field read at start-up re-enables the component, as the tutorial test does, or uses
        // Add instead.
        Engine.Step();
        return t;
    }

    /// <summary>
    /// Creates a TutorialManager tagged TutorialManager with the given tutorials, and registers it
    /// on GameState with tutorialActive set.
    /// </summary>
    TutorialManager Tutorials(params Tutorial[] tutorials)
    {
        GameObject go = new GameObject("TutorialManager");
        go.tag = "TutorialManager";
        TutorialManager manager = go.AddComponent<TutorialManager>();
        manager.tutorials.AddRange(tutorials);
        gameState.tutorialActive = true;
        gameState.tutorial = manager;
        return manager;
    }

    static Tutorial Tutorial(int id, TutorialType type)
    {
        // Every tutorial here has triggerAfterModule -1 and displayMessage false, so the tutorials
        // differ only in their id and the input type they wait for.
        return new Tutorial { tutorialID = id, type = type, triggerAfterModule = -1, displayMessage = false };
    }

    [Fact]
    public void ATutorialTriggerPlaysItsTutorialUntilTheAskedSwipe()
    {
        Level();
        TutorialManager manager = Tutorials(Tutorial(5, TutorialType.SwipeUp));
        TutorialTrigger trigger = Trigger<TutorialTrigger>("tutorialTrigger");
        // Disabling, setting tutorialID and enabling again makes anything the trigger does on
        // enable see id 5, not the value it had when Trigger stepped it.
        trigger.enabled = false;
        trigger.tutorialID = 5;
        trigger.enabled = true;

        // After the touch and one step, the tutorial is expected to be playing with Time.timeScale
        // slowed to 0.1.
        Touch(trigger);
        Engine.Step();
        Assert.True(manager.playing);
        Assert.Equal(0.1f, Time.timeScale, 3);

        // The swipe the tutorial asks for ends it, marks id 5 completed and brings the time scale
        // back to 1.
        Post("OnSwipeUp");

        Assert.False(manager.playing);
        Assert.True(manager.GetTutorialByID(5).completed);
        Assert.Equal(1f, Time.timeScale, 3);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void ATutorialFailsOnAnotherInputOrTimeAndACompletedOneDoesNotReplay()
    {
        Level();
        Tutorial up = Tutorial(1, TutorialType.SwipeUp), linked = Tutorial(2, TutorialType.Tap);
        // Tutorial 1 links to tutorial 2, so completing 1 is expected to mark 2 completed too.
        up.linkedTutorial = 2;
        TutorialManager manager = Tutorials(up, linked);

        manager.Play(1);
        Engine.Step();
        // A left swipe during a swipe-up tutorial fails it: it stops playing and is neither
        // completed nor reserved.
        Post("OnSwipeLeft");
        Assert.False(manager.playing);
        Assert.False(up.completed);
        Assert.False(up.reserved);

        manager.Play(1);
        // With no input, the tutorial must also end uncompleted within 4.5 seconds of engine time.
        Engine.Run(4.5f);
        Assert.False(manager.playing);
        Assert.False(up.completed);

        manager.Play(1);
        Engine.Step();
        Post("OnSwipeUp");
        Assert.True(up.completed && linked.completed);
        // Asking for an already completed tutorial leaves the manager not playing.
        manager.Play(1);
        Assert.False(manager.playing);
    }

    [Fact]
    public void AVaultTriggerTweensTheGroundedPlayerOverTheObstacleOnASwipeUp()
    {
        Level();
        motor.state.running = true;
        // Running and grounded, so the vault trigger can arm when the player stays in it.
        motor.controller.hostGrounded = true;
        VaultTrigger vault = Trigger<VaultTrigger>("vaultTrigger");
        // The target is one unit up and four ahead; the vault must leave the player at its z,
        // checked to one decimal place.
        Transform target = Point(1f, 4f);
        vault.targetPoint = new[] { target };

        Touch(vault, "OnTriggerStay");
        Assert.True(motor.state.vaultActive);
        Post("OnSwipeUp");
        Assert.True(motor.animator.GetBool(HashIDs.vault));
        // The test plays the vault state itself after the swipe sets the animator flag, then waits
        // up to 3 seconds for the tween manager to stop tweening.
        motor.animator.Play("vault");
        Engine.RunUntil(() => !motor.tweenManager.tweening, 3f);

        Assert.Equal(target.position.z, motor.transform.position.z, 1);
        Assert.False(motor.state.vaultActive);

        // While wall running the vault goes ahead of the queue; its end still stops the vertical movement.
        motor.state.wallRunActive = true;
        VaultTrigger onWall = Trigger<VaultTrigger>("vaultOnWall");
        onWall.targetPoint = new[] { Point(1f, 4f) };
        Touch(onWall, "OnTriggerStay");
        Post("OnSwipeUp");
        motor.animator.Play("vault");
        Engine.RunUntil(() => !motor.tweenManager.tweening, 3f);
        // After the wall-run vault finishes, the vertical part of directionVector must be exactly
        // 0.
        Assert.Equal(0f, motor.directionVector.y);
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void APickedSurpriseIsPlayedOnTheWheelAndItsWinCredited()
    {
        Level();
        GameObject pickup = new GameObject("surprisePickup");
        // The pickup stays inactive while the child box gets its collider, Animation and
        // SurpriseTrigger, so the trigger wakes under a PickupItem that has no items.
        pickup.SetActive(false);
        pickup.AddComponent<PickupItem>().items = new Transform[0];
        GameObject box = new GameObject("surprise");
        box.transform.SetParent(pickup.transform, false);
        box.AddComponent<BoxCollider>();
        box.AddComponent<Animation>();
        box.AddComponent<SurpriseTrigger>();
        pickup.SetActive(true);
        // The player's controller entering the box must count one surprise in playStats.
        box.SendMessage("OnTriggerEnter", motor.controller);
        Assert.Equal(1, (int)gameState.playStats.surprises);

        GameObject prize = new GameObject("prize");
        prize.AddComponent<Animator>();
        GameObject screen = new GameObject("surpriseScreen");
        // The screen stays inactive while the wheel is filled: one prize of weight 1 that credits
        // 2 to playerRevives in PlayerPrefs, and three buttons with press, transform and release
        // gestures.
        screen.SetActive(false);
        screen.AddComponent<Animator>();
        SurpriseItemManager wheel = screen.AddComponent<SurpriseItemManager>();
        wheel.instructions = new GameObject("instructions").AddComponent<TextMesh>();
        wheel.items = new[] { new SurpriseItem { item = prize, weight = 1, creditType = DataStorageType.PlayerPref, creditField = "playerRevives", creditAmount = 2 } };
        wheel.buttons = Enumerable.Range(0, 3).Select(i =>
        {
            GameObject b = new GameObject("button" + i);
            b.transform.SetParent(screen.transform, false);
            b.AddComponent<BoxCollider>();
            b.AddComponent<MeshRenderer>();
            b.AddComponent<Animation>();
            b.AddComponent<TouchScript.Gestures.PressGesture>();
            b.AddComponent<TouchScript.Gestures.TransformGesture>();
            b.AddComponent<TouchScript.Gestures.ReleaseGesture>();
            UISurpriseButton button = b.AddComponent<UISurpriseButton>();
            button.revealFX = new GameObject("fx" + i);
            return button;
        }).ToArray();
        screen.SetActive(true);
        Engine.Step();
        // Revives are read before the wheel plays, so the credit is checked as a gain of 2 over
        // whatever was already stored.
        int revives = PreviewLabs.PlayerPrefs.GetInt("playerRevives", 0);

        // PlaySurprise, then the SurpriseReady message, then a press and release on every button.
        // After 3 seconds the surprise count must fall back to 0.
        wheel.PlaySurprise();
        wheel.SendMessage("SurpriseReady");
        foreach (UISurpriseButton button in wheel.buttons)
        {
            button.GetComponent<TouchScript.Gestures.PressGesture>().PerformPress(Vector2.zero);
            button.GetComponent<TouchScript.Gestures.ReleaseGesture>().PerformRelease(Vector2.zero);
        }
        Engine.Run(3f);

        Assert.Equal(0, (int)gameState.playStats.surprises);
        Assert.Equal(revives + 2, PreviewLabs.PlayerPrefs.GetInt("playerRevives", 0));
        Assert.Empty(Engine.ExceptionsLogged);
    }
    /// <summary>The player's collider in a trigger volume, as the physics engine reports it.</summary>
    void Touch(Component trigger, string message = "OnTriggerEnter") { trigger.SendMessage(message, motor.controller); }

    /// <summary>
    /// Posts the named notification from gameState on the default center; this is how swipes, taps
    /// and game events reach the components under test.
    /// </summary>
    void Post(string name) { NotificationCenter.DefaultCenter.PostNotification(gameState, name); }

    /// <summary>
    /// Adds an empty LevelModule to the LevelBuilder singleton's active modules; obstacle, push,
    /// flyer and tunnel tests add one or more first.
    /// </summary>
    static void Module() { Singlet<LevelBuilder>.Instance.activeModules.Add(new GameObject("module").AddComponent<LevelModule>()); }

    /// <summary>
    /// The offset is taken from the player's position when called. With the player at (0,0,0),
    /// Point(1,4) lands at (0,1,4); a target made after the player moves is relative to the new
    /// place.
    /// </summary>
    Transform Point(float y, float z)
    {
        Transform t = new GameObject("target").transform;
        t.position = motor.transform.position + new Vector3(0f, y, z);
        return t;
    }

    [Fact]
    public void TheMoveTriggersDodgeFancyJumpBarJumpAndWallRunThePlayer()
    {
        Level();
        motor.state.running = true;
        motor.state.wallRunEnabled = true;
        motor.controller.hostGrounded = true;

        // Dodge down sets dodgeDownActive and turns jumping off; after 0.3 seconds both must be
        // back to normal.
        Touch(Trigger<DodgeDownTrigger>("dodge"));
        Assert.True(motor.state.dodgeDownActive && !motor.state.jumpEnabled);
        Engine.Run(0.3f);
        Assert.True(!motor.state.dodgeDownActive && motor.state.jumpEnabled);

        // A fancy jump trigger plus a swipe up must set the jumpFancy animator flag while
        // jumpFancyActive is already cleared; 0.5 seconds let the jump play out.
        Touch(Trigger<JumpFancyTrigger>("fancy"));
        Post("OnSwipeUp");
        Assert.True(motor.animator.GetBool(HashIDs.jumpFancy) && !motor.state.jumpFancyActive);
        Engine.Run(0.5f);

        BarJumpTrigger bar = Trigger<BarJumpTrigger>("barJump");
        // A bar jump aimed two up and three ahead. After the swipe and the barJump state, the
        // tween must leave the player at the bar's z.
        bar.jumpToBar = true;
        Transform barTop = Point(2f, 3f);
        bar.targetPoint = new[] { barTop };
        Touch(bar, "OnTriggerStay");
        Assert.True(motor.state.barJumpActive);
        Post("OnSwipeUp");
        Assert.True(motor.animator.GetBool(HashIDs.jumpingBig));
        motor.animator.Play("barJump");
        Engine.RunUntil(() => !motor.tweenManager.tweening, 3f);
        Assert.Equal(barTop.position.z, motor.transform.position.z, 1);
        // A second bar trigger with endBarJump set must clear barJumpActive.
        Touch(Add<BarJumpTrigger>(b => b.endBarJump = true));
        Assert.False(motor.state.barJumpActive);

        WallRunTrigger wall = Trigger<WallRunTrigger>("wallRun");
        wall.lane = Lane.Right;
        wall.wallRunModule = new GameObject("wallRunModule").AddComponent<WallRunModule>();
        wall.targetPoints = new[] { Point(1f, 3f), Point(1f, 8f) };
        // A right-lane wall run needs the player in lane 1. The wall run is ended and the tweens
        // are cleared by hand so the roll starts from a still player.
        motor.SetCurrentLane(1);
        Touch(wall, "OnTriggerStay");
        Assert.True(motor.state.wallRunActive);
        Post("OnSwipeUp");
        motor.animator.Play("wallJump");
        Engine.RunUntil(() => motor.animator.GetBool(HashIDs.wallRunRight), 3f);
        Assert.True(motor.animator.GetBool(HashIDs.wallRunRight));
        motor.EndWallRun();
        motor.tweenManager.Clear();
        Engine.Run(0.5f);

        // When the roll tween finishes, the wall collider must be disabled and the roll animator
        // flag cleared.
        RollTrigger roll = Add<RollTrigger>(r => { r.theWallCollider = new GameObject("wall").AddComponent<BoxCollider>(); r.target = new[] { Point(0f, 3f) }; });
        Touch(roll, "OnTriggerStay");
        Assert.True(motor.state.rollActive);
        Post("OnSwipeUp");
        Assert.True(motor.animator.GetBool(HashIDs.roll));
        motor.animator.Play("roll");
        Engine.RunUntil(() => !motor.tweenManager.tweening, 3f);
        Assert.False(roll.theWallCollider.enabled);
        Assert.False(motor.animator.GetBool(HashIDs.roll));
        Assert.Empty(Engine.ExceptionsLogged);
    }

    [Fact]
    public void AShieldRunningOutAfterAFinishedRollDoesNotMakeThePlayerJump()
    {
        Level();
        // Music is switched off before OnGameStart is posted.
        gameState.playMusic = false;
        Post("OnGameStart");
        motor.state.running = true;
        // Real ground, so a jump shows as height above it.
        CharacterController.GroundHeight = 0f;
        Engine.RunUntil(() => motor.controller.isGrounded, 5f);
        // Activated with 2 before the roll; once the roll and the watch of up to 3 seconds that
        // follows have run, the shield must no longer be active.
        motor.powerUpper.Activate(ItemType.Shield, 2f);

        RollTrigger roll = Add<RollTrigger>(r => { r.theWallCollider = new GameObject("wall").AddComponent<BoxCollider>(); r.target = new[] { Point(0f, 3f) }; });
        Touch(roll, "OnTriggerStay");
        Post("OnSwipeUp");
        motor.animator.Play("roll");
        Engine.RunUntil(() => !motor.tweenManager.tweening, 3f);
        Assert.False(roll.theWallCollider.enabled || motor.animator.GetBool(HashIDs.roll));

        // RunUntil returns whether its condition came true before the timeout, so false here means
        // the player never rose above ground height 0.
        Assert.False(Engine.RunUntil(() => motor.transform.position.y > 0f, 3f), "the player jumped as the shield ran out");
        Assert.False(motor.powerUpper.IsPowerActive(ItemType.Shield));
        Assert.Empty(Engine.ExceptionsLogged);
    }
    /// <summary>
    /// Makes a left-lane push-out trigger of the given type and touches it at once; Trigger has
    /// already stepped it, so the fields set here are read on contact.
    /// </summary>
    PushOutTrigger PushOut(PushOutType type, bool onlyWhenPoweredup = false)
    {
        PushOutTrigger push = Trigger<PushOutTrigger>("pushOut");
        push.pushOutType = type;
        push.onlyWhenPoweredup = onlyWhenPoweredup;
        push.lane = Lane.Left;
        Touch(push);
        return push;
    }

    [Fact]
    public void APushOutTriggerMovesThePlayerByItsTypeAndKillsAnUnpoweredPlayerAtAWall()
    {
        Level();
        Module();
        motor.state.running = true;

        PushOut(PushOutType.Slide);
        Assert.True(motor.state.dodgeDownActive);
        // SpecifiedLane moves the player to the trigger's Left lane, which reads back as
        // currentLane -1.
        PushOut(PushOutType.SpecifiedLane);
        Assert.Equal(-1, motor.currentLane);
        motor.SetCurrentLane(0);
        motor.previousLane = 1;
        // PreviousLane takes the player from lane 0 back to previousLane 1.
        PushOut(PushOutType.PreviousLane);
        Assert.Equal(1, motor.currentLane);
        // The Target type must ready a tween named pushOut.
        Touch(Add<PushOutTrigger>(t => { t.pushOutType = PushOutType.Target; t.target = new[] { Point(0f, 3f) }; }));
        Assert.True(motor.tweenManager.IsTweenReady("pushOut"));

        PushOutTrigger passed = null;
        // A door that does not act as a wall and only pushes a powered-up player must call
        // OnPassthrough with itself and leave the unpowered player alive. A Jump push with
        // onlyWhenPoweredup, with actAsWall left as is, then kills him.
        PushOutTrigger door = Add<PushOutTrigger>(d => { d.actAsWall = false; d.onlyWhenPoweredup = true; });
        door.OnPassthrough = t => passed = t;
        Touch(door);
        Assert.Same(door, passed);
        Assert.False(motor.state.dead);
        PushOut(PushOutType.Jump, true);
        Assert.True(motor.state.dead);
        Assert.Empty(Engine.ExceptionsLogged);
    }
    [Fact]
    public void AFlyerReleasedByItsTriggerIsRiddenOnItsAnimationEventUntilASwipeUp()
    {
        Level();
        motor.state.running = motor.state.syncMoveEnabled = true;
        // Sync move is enabled and 10 seconds of play time are recorded before the trigger is
        // touched.
        gameState.playStats.elapsedTime = 10f;
        Module(); Module(); Module();
        Obstacles();
        FlyerAnimator prefab = Enemy<FlyerAnimator>();
        prefab.targetMark = new GameObject("mark").transform;
        prefab.gameObject.AddComponent<SyncMove>();
        Touch(Add<FlyerSyncMoveTrigger>(t => t.flyer = prefab.GetComponent<Obstacle>()));
        // The prefab from Enemy stays inactive, so Single finds exactly one active FlyerAnimator,
        // the copy the trigger released; any other count makes Single throw.
        FlyerAnimator flyer = Object.FindObjectsOfType<FlyerAnimator>().Single(f => f.gameObject.activeInHierarchy);
        Assert.True(flyer.GetComponent<SyncMove>().syncMoveActive);
        // Sent by hand, as the flyer's animation would. After one step the player must be riding,
        // with one flyer ride counted and his position equal to the flyer's.
        flyer.SendMessage("StartSyncMove");
        Engine.Step();
        Assert.True(motor.state.syncMoveActive);
        Assert.Equal(1, (int)gameState.playStats.flyerRides);
        Assert.Equal(motor.transform.position, flyer.transform.position);

        // A swipe up must end sync move on both the player and the flyer.
        Post("OnSwipeUp");
        Assert.False(motor.state.syncMoveActive);
        Assert.False(flyer.GetComponent<SyncMove>().syncMoveActive);
        Assert.Empty(Engine.ExceptionsLogged);
    }
    [Fact]
    public void AWallRunStartsOutOfItsLaneOnlyWhenTheModuleGateIsNotLarge()
    {
        Level();
        motor.state.wallRunEnabled = true;
        // For each gate type, a fresh module with that gate gets a left-lane wall-run trigger. The
        // player is not moved to that lane, and a wall run is expected only when the gate is
        // Small.
        foreach (WallRunModule.GateType gate in new[] { WallRunModule.GateType.Large, WallRunModule.GateType.Small })
        {
            // Add steps the module after gateActive is set; the trigger goes on the same object,
            // and one more step runs its start-up before the touch.
            WallRunTrigger wall = Add<WallRunModule>(m => m.gateActive = gate).gameObject.AddComponent<WallRunTrigger>();
            wall.lane = Lane.Left;
            wall.targetPoints = new[] { Point(1f, 3f), Point(1f, 8f) };
            Engine.Step();
            Touch(wall, "OnTriggerStay");
            Assert.Equal(gate != WallRunModule.GateType.Large, motor.state.wallRunActive);
        }
    }
    /// <summary>An enemy prefab of the level, still asleep: its body, animator, distance trigger and obstacle.</summary>
    static T Enemy<T>(string tag = "Untagged") where T : BreakableObstacle
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.tag = tag;
        go.SetActive(false);
        go.AddComponent<BoxCollider>();
        go.AddComponent<Rigidbody>();
        go.AddComponent<Animator>();
        go.AddComponent<PlayerDistanceTrigger>();
        Obstacle obstacle = go.AddComponent<Obstacle>();
        obstacle.go = go;
        T enemy = go.AddComponent<T>();
        // objsToShow and objsToHide share one empty array.
        enemy.objsToShow = enemy.objsToHide = new GameObject[0];
        obstacle.breakableObstacle = enemy;
        return enemy;
    }

    static ObstacleManager Obstacles()
    {
        // An ObstacleManager tagged ObstacleManager with no milestones, built through Add so the
        // empty array is set before it wakes.
        return Add<ObstacleManager>(m => m.milestones = new ItemMilestone[0], "ObstacleManager");
    }

    [Fact]
    public void ATapShootsAStarThatBreaksTheNearestEnemyAndReturnsToItsPool()
    {
        // The star projectile is built inactive before Level, so the ShootingManager added in the
        // prefab callback can point at it while the player is still asleep.
        GameObject star = new GameObject("star");
        star.SetActive(false);
        star.AddComponent<SphereCollider>();
        Projectile projectile = star.AddComponent<Projectile>();
        projectile.go = star;
        star.AddComponent<WeaponTrigger>().weaponType = WeaponType.Star;
        Level(player =>
        {
            ShootingManager shooter = player.AddComponent<ShootingManager>();
            shooter.projectilePrefab = projectile;
            shooter.ignoreColliders = new Collider[0];
        });
        ObstacleManager manager = motor.shooter.obstacleManager = Obstacles();
        motor.state.running = motor.state.shootingEnabled = true;
        motor.controller.hostGrounded = true;
        // Three stars; a single tap must spend one, leaving 2.
        gameState.playStats.stars = 3;

        ShooterAnimator enemy = Enemy<ShooterAnimator>();
        enemy.animator = enemy.GetComponent<Animator>();
        enemy.playerDistance = enemy.GetComponent<PlayerDistanceTrigger>();
        enemy.weaponTypes = WeaponType.Star;
        // The enemy is placed through the shooter's obstacle manager, ten units ahead of the
        // player.
        manager.Add(motor.transform, enemy.GetComponent<Obstacle>(), motor.transform.position + new Vector3(0f, 0f, 10f), Quaternion.identity, false);
        Engine.Step();

        Post("OnTap");
        Assert.Equal(2, (int)gameState.playStats.stars);
        // Exactly one projectile is active after the tap; after 0.1 seconds it must be ahead of
        // the player.
        Projectile shot = Object.FindObjectsOfType<Projectile>().Single(p => p.gameObject.activeInHierarchy);
        Engine.Run(0.1f);
        Assert.True(shot.transform.position.z > motor.transform.position.z);
        // The hit is delivered by hand. The enemy must break, one guard is counted, and after 1.5
        // seconds the projectile's object must be inactive again.
        shot.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
        Assert.True(enemy.broken);
        Assert.Equal(1, (int)gameState.playStats.guards);
        Engine.Run(1.5f);
        Assert.False(shot.gameObject.activeSelf);
        Assert.Empty(Engine.ExceptionsLogged);
    }
    [Fact]
    public void ACollectorThePlayerRunsIntoDiesWithHimAndLeansTheWayHeHitIt()
    {
        Level();
        Module();
        Obstacles();
        Add<PickupItemManager>(m => m.milestones = new ItemMilestone[0], "PickupItemManager");
        motor.state.running = true;
        // Two passes, with the collector facing 180 and then 0 degrees. dead is reset each pass,
        // and the collector is tagged DeathCollider.
        foreach (float facing in new[] { 180f, 0f })
        {
            CollectorAnimator collector = Enemy<CollectorAnimator>("DeathCollider");
            collector.transform.rotation = Quaternion.Euler(0f, facing, 0f);
            collector.gameObject.SetActive(true);
            motor.state.dead = false;

            // Hitting along the player's forward must kill him and break the collector. Facing 0
            // expects bumpBack and facing 180 expects bumpFront.
            motor.controller.HostHit(collector.GetComponent<Collider>(), motor.transform.forward);
            Assert.True(motor.state.dead && collector.broken);
            Assert.True(collector.animator.GetBool(facing == 0f ? HashIDs.bumpBack : HashIDs.bumpFront));
        }
        Assert.Empty(Engine.ExceptionsLogged);
    }
    /// <summary>A scene object built inactive, its serialized fields set, then woken and started.</summary>
    static T Add<T>(System.Action<T> set, string tag = "Untagged") where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.tag = tag;
        go.SetActive(false);
        T t = go.AddComponent<T>();
        // set may be null, as for the LightRayManager in the theme test, which needs no fields.
        if (set != null) set(t);
        go.SetActive(true);
        // One step after activation, so Start has run before the caller uses the component.
        Engine.Step();
        return t;
    }

    [Fact]
    public void ALookBackStretchMirrorsTheSwipesFromItsStartToItsEndModule()
    {
        Level();
        LevelBuilder builder = Singlet<LevelBuilder>.Instance;
        builder.moduleSets.Add(new LevelModuleSet { modulesOnScreen = 3 });
        builder.modulesOnScreen = 3;
        // Three modules on screen and five loaded, with one module set giving the same count.
        builder.modulesLoaded = 5;
        new GameObject("listener").AddComponent<AudioListener>();
        Obstacles();
        Add<PickupItemManager>(m => m.milestones = new ItemMilestone[0], "PickupItemManager");
        Add<PowerUpManager>(m => m.milestones = new ItemMilestone[0], "PowerUpManager");
        // The stretch runs from module 4 to module 6.
        LookBackGameplay stretch = new LookBackGameplay { startModuleNumber = 4, endModuleNumber = 6 };
        Add<LookBackGameManager>(m => m.lookBackGameplays = new[] { stretch });
        builder.OnFirstModulesLoaded();
        Engine.Step();
        motor.state.running = true;

        // Crossing modules 2, 3 and 4 calls OnModuleCrossed each time; by 4, mirrored controls
        // must be on and the stretch started.
        for (motor.modulesCrossed = 2; motor.modulesCrossed <= 4; motor.modulesCrossed++)
            motor.OnModuleCrossed();
        Assert.True(gameState.mirrorControls && stretch.isStarted);
        // With mirroring on, a left swipe must end with the player in lane 1.
        Post("OnSwipeLeft");
        Assert.Equal(1, motor.currentLane);

        // Crossing module 6 must turn mirroring off and mark the stretch complete.
        motor.modulesCrossed = 6;
        motor.OnModuleCrossed();
        Assert.False(gameState.mirrorControls);
        Assert.True(stretch.isComplete);

        // A replay before the module past the stretch has loaded starts the stretch over.
        Post("OnReplayStart");
        // Reloads the first modules and reports one new module loaded, then crosses 2 to 4 again;
        // the stretch must start a second time.
        builder.OnFirstModulesLoaded();
        Module();
        builder.OnModuleLoaded(builder.activeModules[0]);
        for (motor.modulesCrossed = 2; motor.modulesCrossed <= 4; motor.modulesCrossed++)
            motor.OnModuleCrossed();
        Assert.True(gameState.mirrorControls && stretch.isStarted);
        Assert.Empty(Engine.ExceptionsLogged);
    }
    [Fact]
    public void TheEndlessLevelMenuCountsUpEachPlayStatInTurn()
    {
        Level();
        Assert.True(Singlet<LevelBuilder>.Instance.IsEndless);
        gameState.playStats.score = 1234;
        gameState.playStats.stars = 56;
        // Two displays, for score and stars, each with a UI Text, handed to the menu in that
        // order.
        PlayStatDisplay[] stats = new[] { "score", "stars" }.Select(n => Add<PlayStatDisplay>(d => { d.stat = n; d.text = d.gameObject.AddComponent<UnityEngine.UI.Text>(); })).ToArray();
        Add<UIEndlessLevel>(menu => { menu.stats = stats; menu.starsCollected = new GameObject("stars", typeof(Animator)); });

        // The first display must reach "1234" while the second is still an empty string; only then
        // does the second count up to "56".
        Engine.RunUntil(() => stats[0].isDone, 3f);
        Assert.Equal("1234", stats[0].text.text);
        Assert.Equal("", stats[1].text.text);
        Engine.RunUntil(() => stats[1].isDone, 3f);
        Assert.Equal("56", stats[1].text.text);
        Assert.Empty(Engine.ExceptionsLogged);
    }
    [Fact]
    public void ASinkholeStartsAStruggleThatTapsWinAndTimeLoses()
    {
        Level();
        Module();
        Obstacles();
        Add<PickupItemManager>(m => m.milestones = new ItemMilestone[0], "PickupItemManager");
        motor.state.running = true;
        // Two passes, first tapping and then idle. Each sinkhole fails after 2 and turns off
        // jumping and shooting while the struggle lasts.
        foreach (bool tapping in new[] { true, false })
        {
            SinkTrigger sink = Trigger<SinkTrigger>("sinkHole");
            sink.struggleMiniGame.failTime = 2f;
            sink.struggleMiniGame.disableJump = sink.struggleMiniGame.disableShooting = true;
            Touch(sink);
            Assert.True(motor.state.sinking && !motor.state.jumpEnabled);
            // Each step adds that frame's deltaTime to playStats.elapsedTime. The loop stops once
            // sinking ends or after 150 steps.
            for (int f = 0; f < 150 && motor.state.sinking; f++)
            {
                gameState.playStats.elapsedTime += Time.deltaTime;
                if (tapping) Post("OnTap");
                Engine.Step();
            }
            Assert.False(motor.state.sinking);
            // Only the tapping pass ends with jumping back on and the player alive, and exactly
            // one failed struggle is counted across both passes.
            Assert.Equal(tapping, motor.state.jumpEnabled && !motor.state.dead);
        }
        Assert.Equal(1, (int)gameState.playStats.struggleFailed);
        Assert.Empty(Engine.ExceptionsLogged);
    }
    [Fact]
    public void AWindSlowsTheRunnerIntoAStruggleAndBlowsHisHairUntilHeLeavesIt()
    {
        DynamicBone hair = null;
        Level(player =>
        {
            hair = player.AddComponent<DynamicBone>();
            // The hair updates at 30, and the wind reaction pushes with force 2 along -forward.
            hair.m_UpdateRate = 30f;
            WindReaction reaction = player.AddComponent<WindReaction>();
            reaction.hairDynamicBone = hair;
            reaction.minForce = reaction.maxForce = 2f;
            reaction.axis = -Vector3.forward;
        });
        Obstacles();
        gameState.playMusic = false;
        Post("OnGameStart");
        motor.state.running = true;
        motor.controller.hostGrounded = true;
        Wind wind = Add<Wind>(w => w.gameObject.AddComponent<Obstacle>());

        // After 1.2 seconds in the wind: struggling, speed multiplier 0.1, failAmount above 0.2,
        // hair update rate doubled to 60, and force (0,0,-2), which is the axis times 2.
        Touch(wind, "OnTriggerStay");
        Engine.Run(1.2f);
        Assert.True(motor.state.strugglingWind);
        Assert.Equal(0.1f, motor.speedMultiplier, 3);
        Assert.True(wind.struggleMiniGame.failAmount > 0.2f);
        Assert.Equal(60f, hair.m_UpdateRate);
        Assert.Equal(new Vector3(0f, 0f, -2f), hair.m_Force);

        // Leaving the wind must restore speed multiplier 1, update rate 30 and a zero force after
        // one step.
        Touch(wind, "OnTriggerExit");
        Engine.Step();
        Assert.False(motor.state.strugglingWind);
        Assert.Equal(1f, motor.speedMultiplier);
        Assert.Equal(30f, hair.m_UpdateRate);
        Assert.Equal(Vector3.zero, hair.m_Force);
        Assert.Empty(Engine.ExceptionsLogged);
    }
    [Fact]
    public void TheThemeAndTheBundledMusicFillThePlaylistsThatStartOnceTheLevelIsLoaded()
    {
        Level();
        string[] songs = { "SGGP1Intro", "SGGP1IntroLoop", "SGGP1v3", "SGLevelComplete2" };
        // Both playlists, music and theme, start with the same four songs loaded from the Music
        // folder in Resources.
        Add<MasterAudio>(a => a.musicPlaylists.AddRange(new[] { "music", "theme" }.Select(n => new MasterAudio.Playlist
            { playlistName = n, MusicSettings = songs.Select(c => new MusicSetting { alias = c, clip = Resources.Load<AudioClip>("Music/" + c) }).ToList() })));
        PlaylistController music = Add<PlaylistController>(c => c.name = "MusicPlaylistController");
        PlaylistController themeMusic = Add<PlaylistController>(c => c.startPlaylistName = "theme");
        // The theme leaves the sky to chance (skyIndex -1) and turns on the level's lightning.
        SkyAndFogManager sky = Add<SkyAndFogManager>(s => s.skyAndFog.Add(new SkyAndFog { skyBox = new GameObject("sky").transform }));
        LightRayManager rays = Add<LightRayManager>(null);
        LightningAnimator lightning = new GameObject("lightning").AddComponent<LightningAnimator>();
        // Lightning starts disabled; a theme with lightningEnabled must enable it and set it
        // active.
        lightning.enabled = false;
        Add<ThemeManager>(t => { t.themeIndex = 0; t.musicController = themeMusic; t.skyAndFogManager = sky; t.lightRayManager = rays; t.lightningManager = lightning; t.themes = new[] { new Theme
            { music = new[] { new MusicClipInfo { clipName = "SGGP1v3" } }, ambient = new MusicClipInfo(), allowedPropItems = new WorldItem[0], lightningEnabled = true, frequencyMinMax = new Vector2(5f, 10f) } }; });
        Assert.True(lightning.enabled && lightning.lightningActive);
        Add<BundledMusicManager>(b => b.audioClips = new[] { new MusicClipInfo { clipName = "SGGP1IntroLoop" } });
        Engine.Step();
        // The theme playlist goes from Intro, IntroLoop, v3, LevelComplete2 to v3, IntroLoop, v3,
        // LevelComplete2, so only the first slot changes.
        Assert.Equal(new[] { "SGGP1v3", "SGGP1IntroLoop", "SGGP1v3", "SGLevelComplete2" }, MasterAudio.GrabPlaylist("theme").MusicSettings.Select(m => m.alias));

        Post("PreloadComplete");
        Engine.Step();
        // PreloadComplete alone must not start the music; it plays only once levelLoaded is also
        // set and the engine steps.
        Assert.NotEqual(PlaylistController.PlaylistStates.Playing, music.PlaylistState);
        gameState.levelLoaded = true;
        Engine.Step();
        Assert.Equal(PlaylistController.PlaylistStates.Playing, music.PlaylistState);
        // The music playlist must then start with the bundled clip SGGP1IntroLoop.
        Assert.Equal("SGGP1IntroLoop", music.CurrentPlaylist.MusicSettings[0].alias);
    }
    /// <summary>
    /// Each row gives the stored toMenuFrom value, the introPlayed flag and the second at which the
    /// menu music is expected to start.
    /// </summary>
    [Theory]
    [InlineData(0, false, 0f)]
    [InlineData(0, true, 18f)]
    [InlineData((int)LoadMenuFrom.ExitLevel, false, 18f)]
    [InlineData((int)LoadMenuFrom.Level, false, 52.753f)]
    public void TheMenuMusicStartsWithTheMenuMasksWipeAtTheTimeTheWayToTheMenuGives(int from, bool introPlayed, float at)
    {
        MenuScene scene = new MenuScene();
        PreviewLabs.PlayerPrefs.SetInt("toMenuFrom", from);
        PreviewLabs.PlayerPrefs.SetBool("introPlayed", introPlayed);
        PlaylistController music = null;
        // Build's callback sets the mask to trigger on enable after 2 seconds, and adds a menu
        // playlist holding SGMainMenu and a MenuMusicManager.
        scene.Build(() =>
        {
            UICameraMask mask = GameObject.Find("CameraMask").GetComponent<UICameraMask>();
            mask.triggerOnEnable = true;
            mask.delay = 2f;
            new GameObject("MasterAudio").AddComponent<MasterAudio>().musicPlaylists.Add(new MasterAudio.Playlist
                { playlistName = "menu", MusicSettings = { new MusicSetting { alias = "SGMainMenu", clip = Resources.Load<AudioClip>("Music/SGMainMenu") } } });
            music = new GameObject("PlaylistController").AddComponent<PlaylistController>();
            music.startPlaylistName = "menu";
            new GameObject("MenuMusic").AddComponent<MenuMusicManager>();
        });
        Assert.NotEqual(PlaylistController.PlaylistStates.Playing, music.PlaylistState);
        // The music must not play right after the build, but must start within 2 seconds.
        Assert.True(Engine.RunUntil(() => music.PlaylistState == PlaylistController.PlaylistStates.Playing, 2f));
        Assert.Equal("SGMainMenu", music.CurrentPlaylistClip.name);
        // The start position is checked in samples as (int)(frequency * at); for a 44100 Hz clip
        // and 18 seconds that is 793800.
        Assert.Equal((int)(music.CurrentPlaylistClip.frequency * at), music.ActiveAudioSource.timeSamples);
        Assert.Empty(Engine.ExceptionsLogged);
    }
    [Fact]
    public void ALightTunnelTriggerHoversThePlayerInTheTunnelUntilTheMiniGameEnds()
    {
        Level();
        GameObject panel = new GameObject("panel");
        // The tunnel's start point is 50 units above the player.
        Transform start = Point(50f, 0f);
        // Every GameUIManager panel field points at the same empty object, tagged UIManager.
        Add<GameUIManager>(u => u.replayMenu = u.reviveMenu = u.freeReviveMenu = u.pauseMenu = u.gameMenu = u.speedMeter = u.powerUps = u.cameraTransition = u.eventSystem = panel, "UIManager");
        LightTunnel prefab = Add<LightTunnel>(t => { t.playerStartPoint = start; t.camController = new GameObject("tunnelCam").AddComponent<CameraController>(); });
        LightTunnelTrigger trigger = Add<LightTunnelTrigger>(t => { t.lightTunnel = prefab.gameObject; t.replacementItem = t.gameObject.AddComponent<WorldItem>(); });
        motor.state.running = true;

        // After 0.2 seconds the player must be running in place in a mini game at the start point,
        // hovering, with one portal counted.
        Touch(trigger);
        Engine.Run(0.2f);
        Assert.True(motor.state.runningInPlace && motor.state.miniGameActive);
        Assert.Equal(start.position, motor.transform.position);
        Assert.True(motor.animator.GetBool(HashIDs.hover));
        Assert.Equal(1, (int)gameState.playStats.portal);

        GameObject rig = GameObject.Find("CameraRig");
        // The rig is deactivated while a SkyAndFogManager (cam set to the rig) and a module are
        // added, and activated again before OnMinigameEnd.
        rig.SetActive(false);
        SkyAndFogManager sky = rig.AddComponent<SkyAndFogManager>();
        sky.skyAndFog.Add(new SkyAndFog { skyBox = new GameObject("sky").transform });
        sky.cam = rig.transform;
        Module();
        rig.SetActive(true);
        Post("OnMinigameEnd");
        Engine.Run(1f);
        // One second after the mini game ends, both states must be cleared and Camera.main must
        // still be found.
        Assert.False(motor.state.runningInPlace || motor.state.miniGameActive);
        Assert.NotNull(Camera.main);
        Assert.Empty(Engine.ExceptionsLogged);
    }
}
