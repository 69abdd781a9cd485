/*
 * Holds per-level tuning values and one flat set of boolean flags on the player: ability flags
 * saying which moves are allowed, and status flags saying what the player is doing. CopyValues
 * overwrites this instance's 43 flags from another instance, and Clone builds a new instance with
 * the same 43 flags. Both list the fields by hand, so a new flag must be added to both or it will
 * not be carried over. Being serializable lets Unity show and save both classes in the inspector.
 */
using System;
using UnityEngine;

/// <summary>
/// Only the default values are set here; nothing in this class links them to the flags in
/// PlayerState.
/// </summary>
[Serializable]
public class PlayerLevelSpecifics
{
	public float maxCeilingHeight = 20;
	public float leapHeight = 10;
	public float flyerJumpHeightMultiplier = 2f;
}


[Serializable]
public class PlayerState : ICloneable
{
	// this determines what the player is allowed to do while running or jumping
	public bool runEnabled;
	/// <summary>
	/// Each Enabled flag stands apart from its matching Active flag; this class keeps no rule tying
	/// them together.
	/// </summary>
	public bool jumpEnabled;
	public bool dodgeDownEnabled;
	public bool vaultEnabled;
	public bool attackEnabled;
	public bool wallRunEnabled;
	public bool grappleEnabled;
	public bool dodgeSideEnabled;
	public bool barJumpEnabled;
	public bool laneChangeEnabled;
	public bool quickVaultEnabled;	
	public bool inAirMovesEnabled;
	public bool shootingEnabled;
	public bool syncMoveEnabled;
	public bool dropEnabled;
	public bool stompEnabled;
	public bool doubleJumpEnabled;
	
   	// this determines what the player 'knows' internally.
   	public bool running; 			// running OR sprinting, or even running in place! (not hanging)
	public bool runningInPlace; 	// for standing pickups etc
	public bool runningOnPath; 		// running on some sort of path based controller
	public bool standingUp; 		// standing up after for example: right after quickvault		
	public bool jump;    			// is the player in the air, before flo is actually above the ground
	public bool jumping; 			// can only jump one time?
	public bool inAir;				// flo is in the air.
	public bool sinking;			// for sinking
	public bool strugglingWind;
    public bool sliding;
    public bool hanging;       
    public bool dead;
   	public bool doubleJumping; 	// can only jump one time?   
	public bool syncMoveActive;	
	public bool barJumpActive;	
	public bool wallRunActive;	
	public bool vaultActive;		
	public bool rollActive;
	public bool bigVaultActive;
	public bool jumpFancyActive;
	public bool laneChangeActive;
	public bool dodgeDownActive;
	public bool inAirMovesActive;
	public bool miniGameActive; 	// for the mini game!
	public bool invulnerable; 		// for the mini game
	public bool syncMoveJustEnded;
	
	/// <summary>
	/// Copies in place, so every holder of a reference to this instance sees the new values; a null
	/// state throws a NullReferenceException on the first read.
	/// </summary>
	public void CopyValues(PlayerState state)
	{
		runEnabled = state.runEnabled;
		jumpEnabled = state.jumpEnabled;
		dodgeDownEnabled = state.dodgeDownEnabled;
		vaultEnabled = state.vaultEnabled;
		attackEnabled = state.attackEnabled;
		wallRunEnabled = state.wallRunEnabled;
		grappleEnabled = state.grappleEnabled;
		dodgeSideEnabled = state.dodgeSideEnabled;
		barJumpEnabled = state.barJumpEnabled;
		laneChangeEnabled = state.laneChangeEnabled;
		quickVaultEnabled = state.quickVaultEnabled;		
		inAirMovesEnabled = state.inAirMovesEnabled;
		shootingEnabled = state.shootingEnabled;
		syncMoveEnabled = state.syncMoveEnabled;
		dropEnabled = state.dropEnabled;
		stompEnabled = state.stompEnabled;
		doubleJumpEnabled = state.doubleJumpEnabled;
		
		// Status flags are copied along with the abilities, so this restores a full snapshot
		// rather than only permissions.
		running = state.running;
		runningInPlace = state.runningInPlace;
		runningOnPath = state.runningOnPath;
		standingUp = state.standingUp;	
		jump = state.jump;
		jumping = state.jumping;
		inAir = state.inAir;
		sinking = state.sinking;
		strugglingWind = state.strugglingWind;
        sliding = state.sliding;
        hanging = state.hanging;        
        dead = state.dead;       
        doubleJumping = state.doubleJumping;
		syncMoveActive = state.syncMoveActive;
		barJumpActive = state.barJumpActive;
		wallRunActive = state.wallRunActive;
		vaultActive = state.vaultActive;
		rollActive = state.rollActive;
		bigVaultActive = state.bigVaultActive;
		jumpFancyActive = state.jumpFancyActive;
		laneChangeActive = state.laneChangeActive;
		dodgeDownActive = state.dodgeDownActive;		
		inAirMovesActive = state.inAirMovesActive;		
		miniGameActive = state.miniGameActive;
		invulnerable = state.invulnerable;
		syncMoveJustEnded = state.syncMoveJustEnded;
	}
	
	/// <summary>
	/// Returns object as ICloneable requires, so callers cast back to PlayerState; because every
	/// field is a bool, the copy shares nothing with the source.
	/// </summary>
	public object Clone()
	{
		// The object initializer assigns the same 17 ability and 26 status flags as CopyValues.
		return new PlayerState() {
			runEnabled = this.runEnabled,
			jumpEnabled = this.jumpEnabled,
			dodgeDownEnabled = this.dodgeDownEnabled,
			vaultEnabled = this.vaultEnabled,
			attackEnabled = this.attackEnabled,
			wallRunEnabled = this.wallRunEnabled,
			grappleEnabled = this.grappleEnabled,
			dodgeSideEnabled = this.dodgeSideEnabled,
			barJumpEnabled = this.barJumpEnabled,
			laneChangeEnabled = this.laneChangeEnabled,
			quickVaultEnabled = this.quickVaultEnabled,			
			inAirMovesEnabled = this.inAirMovesEnabled,
			shootingEnabled = this.shootingEnabled,
			syncMoveEnabled = this.syncMoveEnabled,
			dropEnabled = this.dropEnabled,
			stompEnabled = this.stompEnabled,
			doubleJumpEnabled = this.doubleJumpEnabled,
			
			running = this.running,
			runningInPlace = this.runningInPlace,
			runningOnPath = this.runningOnPath,
			standingUp = this.standingUp,
			jump = this.jump,
			jumping = this.jumping,
			inAir = this.inAir,
			sinking = this.sinking,
			strugglingWind = this.strugglingWind,
			sliding = this.sliding,
			hanging = this.hanging,			
			dead = this.dead,			
			doubleJumping = this.doubleJumping,
			syncMoveActive = this.syncMoveActive,
			barJumpActive = this.barJumpActive,
			wallRunActive = this.wallRunActive,
			vaultActive = this.vaultActive,
			rollActive = this.rollActive,
			bigVaultActive = this.bigVaultActive,
			jumpFancyActive = this.jumpFancyActive,
			laneChangeActive = this.laneChangeActive,
			dodgeDownActive = this.dodgeDownActive,
			inAirMovesActive = this.inAirMovesActive,
			miniGameActive = this.miniGameActive,
			invulnerable = this.invulnerable,
			syncMoveJustEnded = this.syncMoveJustEnded
		};
	}
}
