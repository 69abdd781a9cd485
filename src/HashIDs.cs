/*
 * Hashes animator parameter and state names once, so callers pass ints to Animator calls such as
 * SetTrigger, SetBool, GetFloat and Play. Every field is static readonly and assigned only in the
 * static constructor, which runs before any field is first read.
 */
using UnityEngine;

//When a lookup is performed for a Hash ID,
//it saves time to use the values stored in memory instead of having it perform a string lookup every LateUpdate
public static class HashIDs {

	/// <summary>
	/// The trailing note gives the kind of entry the controller has under that name; use the
	/// matching setter or getter.
	/// </summary>
	public static readonly int jumping; //bool
	public static readonly int inAir; //bool
	public static readonly int isGrounded; //bool
	public static readonly int isFalling; //bool
	public static readonly int dodgeDown; //bool
	public static readonly int navDodgeDown; //bool
	public static readonly int running; //bool
	public static readonly int hanging; //bool
	public static readonly int sliding; //bool
	public static readonly int fail; //trigger
	public static readonly int jumpingBig; //trigger
	public static readonly int vault; //trigger
	public static readonly int quickVault; //trigger
	public static readonly int wallRunLeft; //float
	public static readonly int wallRunRight; //float
	public static readonly int transLeft; //trigger
	public static readonly int transRight; //trigger
	public static readonly int turnLeft; //trigger
	public static readonly int turnRight; //trigger
	public static readonly int spawn; //bool
	public static readonly int laneChange; //trigger
	public static readonly int landFromBar; //trigger
	public static readonly int hover; //trigger
	public static readonly int exit; //trigger
	public static readonly int footstep; //float
	public static readonly int jumpType; //int
	public static readonly int hoverTurnRight; //bool
	public static readonly int hoverTurnLeft; //bool
	public static readonly int preTurnRight; //trigger
	public static readonly int preTurnLeft; //trigger
	public static readonly int jumpDir; //float
	public static readonly int jumpOffWall; //trigger
	public static readonly int landFromBarType; //int
	public static readonly int jumpFancy; //bool
	/// <summary>
	/// Entries marked state hold state-name hashes for Play or state comparisons, not parameter
	/// hashes.
	/// </summary>
	public static readonly int rideFlyer; //state
	public static readonly int enterFlierRide; //state
	public static readonly int hitSpike; //trigger
	public static readonly int spinLeft; //trigger
	public static readonly int spinRight; //trigger
	public static readonly int inAirMoveType; //float
	public static readonly int inAirMoves; //trigger
	public static readonly int shootStar; //bool
	public static readonly int enter; //trigger
	public static readonly int struggle; //trigger
	/// <summary>
	/// Int parameter, set with SetInteger.
	/// </summary>
	public static readonly int variation; //int
	public static readonly int stomp; //trigger
	public static readonly int quickerVault; //trigger
	public static readonly int roll; //trigger
	public static readonly int breakThrough; //trigger
	public static readonly int navHover; //bool
	public static readonly int navJump; //trigger
	public static readonly int lookback; //trigger
	public static readonly int lookbackLeft; //trigger
	public static readonly int lookbackRight; //trigger
	public static readonly int reset; // bool
	public static readonly int duck; //bool
	public static readonly int navGuard; // state
	public static readonly int hitLeft; // trigger
	public static readonly int hitRight; // trigger
	public static readonly int attEnterLeft; // trigger
	public static readonly int attEnterRight; // trigger
	public static readonly int attSwing; // trigger
	public static readonly int hitBack; // trigger
	public static readonly int navRun; // state
	public static readonly int pullStar; // trigger
	public static readonly int bumpFront; // trigger
	public static readonly int bumpBack; // trigger
	public static readonly int hitFront; // bool
	public static readonly int fly; // bool
	public static readonly int syncMoveActive; // bool
	public static readonly int exitSyncMove; // bool
	public static readonly int peck; // bool
	public static readonly int navWalk; // state
	public static readonly int navPeck; // state
	public static readonly int pop; // trigger
	public static readonly int onPress; // bool
	public static readonly int focus; // bool
	public static readonly int appear; // trigger
	public static readonly int succeed; // trigger
	public static readonly int disappear; // trigger
	public static readonly int done; // trigger

	/// <summary>
	/// These two are state-name hashes, not parameters.
	/// </summary>
	public static readonly int starCoinFloat; // state
	public static readonly int starCoinFall; // state

	/// <summary>
	/// Assignment order need not follow declaration order (quickVault is set later). A field left
	/// unassigned here would stay 0.
	/// </summary>
	static HashIDs()
	{
		// StringToHash depends only on the exact, case-sensitive string, so one hash serves every
		// controller with that name. Renaming on either side silently breaks the match.
		jumping = Animator.StringToHash("jumping");
		inAir = Animator.StringToHash("inAir");
		isGrounded = Animator.StringToHash("isGrounded");
		isFalling = Animator.StringToHash("isFalling");
		dodgeDown = Animator.StringToHash("dodgeDown");
		navDodgeDown = Animator.StringToHash("navDodgeDown");
		running = Animator.StringToHash("running");
		hanging = Animator.StringToHash("hanging");
		sliding = Animator.StringToHash("sliding");
		fail = Animator.StringToHash("fail");
		jumpingBig = Animator.StringToHash("jumpingBig");
		vault = Animator.StringToHash("vault");
		wallRunLeft = Animator.StringToHash("wallRunLeft");
		wallRunRight = Animator.StringToHash("wallRunRight");
		transLeft = Animator.StringToHash("transLeft");
		transRight = Animator.StringToHash("transRight");
		turnLeft = Animator.StringToHash("turnLeft");
		turnRight = Animator.StringToHash("turnRight");
		spawn = Animator.StringToHash("spawn");
		laneChange = Animator.StringToHash("laneChange");
		landFromBar = Animator.StringToHash("landFromBar");
        hover = Animator.StringToHash("hover");
        // exit and enter are the triggers the menu character sets on start and enable.
        exit = Animator.StringToHash("exit");
        // FootStepsHandler reads it as a float.
        footstep = Animator.StringToHash("footstep");
        jumpType = Animator.StringToHash("jumpType");
        hoverTurnRight = Animator.StringToHash("hoverTurnRight");
        hoverTurnLeft = Animator.StringToHash("hoverTurnLeft");
        preTurnRight = Animator.StringToHash("preTurnRight");
        preTurnLeft = Animator.StringToHash("preTurnLeft");
        jumpDir = Animator.StringToHash("jumpDir");
		jumpOffWall = Animator.StringToHash ("jumpOffWall");
		landFromBarType =  Animator.StringToHash ("landFromBarType");
		jumpFancy = Animator.StringToHash ("jumpFancy");
		// The dotted prefix hashes a qualified path, which differs from the bare state name's hash
		// and must be compared with full-path state hashes.
		rideFlyer = Animator.StringToHash ("FlyerSyncRide.syncFlyerRide");
		enterFlierRide = Animator.StringToHash ("FlyerSyncRide.syncFlyerEnterBack");
		hitSpike = Animator.StringToHash ("hitSpike");
		spinLeft = Animator.StringToHash ("spinLeft");
		spinRight = Animator.StringToHash ("spinRight");
		quickVault = Animator.StringToHash ("quickVault");
		inAirMoveType = Animator.StringToHash ("inAirMoveType");
		inAirMoves = Animator.StringToHash ("inAirMoves");
		shootStar = Animator.StringToHash ("shootStar");
		enter =	Animator.StringToHash ("enter");
		struggle = Animator.StringToHash ("struggle");
		variation = Animator.StringToHash ("variation");
		stomp = Animator.StringToHash ("stomp");
		quickerVault = Animator.StringToHash ("quickerVault");
		roll = Animator.StringToHash ("roll");
		breakThrough = Animator.StringToHash ("breakThrough");
		navHover = Animator.StringToHash ("navHover");
		navJump = Animator.StringToHash ("navJump");
		lookback = Animator.StringToHash ("lookback");
		lookbackLeft = Animator.StringToHash ("lookbackLeft");
		lookbackRight = Animator.StringToHash ("lookbackRight");
		reset =	Animator.StringToHash ("reset");
		duck = Animator.StringToHash ("duck");
		// Qualified with the layer name, like the flyer states above.
		navGuard = Animator.StringToHash ("Base Layer.navGuard");
		hitLeft = Animator.StringToHash ("hitLeft");
		hitRight = Animator.StringToHash ("hitRight");
		attEnterLeft = Animator.StringToHash ("attEnterLeft");
		attEnterRight = Animator.StringToHash ("attEnterRight");
		attSwing = Animator.StringToHash ("attSwing");
		hitBack = Animator.StringToHash ("hitBack");
		navRun = Animator.StringToHash ("Base Layer.navRun");
		pullStar = Animator.StringToHash ("pullStar");
		bumpFront = Animator.StringToHash ("bumpFront");
		bumpBack = Animator.StringToHash ("bumpBack");
		hitFront = Animator.StringToHash ("hitFront");
		// Bool the pigeon flock sets to launch each bird.
		fly = Animator.StringToHash ("fly");
		syncMoveActive = Animator.StringToHash ("syncMoveActive");
		exitSyncMove = Animator.StringToHash ("exitSyncMove");
		peck = Animator.StringToHash ("peck");
		// Bare-name hashes that the pigeons pass to Play on layer 0.
		navWalk = Animator.StringToHash ("navWalk");
		navPeck = Animator.StringToHash ("navPeck");
		pop = Animator.StringToHash ("pop");
		onPress = Animator.StringToHash ("onPress");
		focus = Animator.StringToHash ("focus");
		appear = Animator.StringToHash ("appear");
		succeed = Animator.StringToHash ("succeed");
		disappear = Animator.StringToHash ("disappear");
		done = Animator.StringToHash ("done");

		starCoinFloat = Animator.StringToHash ("starCoinFloat");
		starCoinFall = Animator.StringToHash ("starCoinFall");
	}


}
