using UnityEngine;

public class ShooterAnimator : BreakableObstacle {
	public Animator animator;
	
	public PlayerDistanceTrigger	playerDistance;
	
	public	ShootingManager		shootingManager;
	public	Transform			playerTrans;
	
	private bool facingRight = false;
	
	//copied from nav guard
	private float travelSpeed = 6.31f;
	
	
	void Start(){
		if(animator == null){
			animator = GetComponent<Animator>();
		}
		
		playerTrans = Singlet<GameState>.Instance.playerMotor.transform;
		
		playerDistance.Triggered += () => 
		{
			this.ReactToPlayer();
	    };
	}
	
	protected override void OnEnable(){
		base.OnEnable();
		
		// This runs on every enable, so the rotation is applied again each time the object is
		// re-enabled.
		transform.Rotate(0,90,0);
		facingRight = true;
		
		//randomize the animation playhead a little
		float t = Random.Range(0f, 0.7f);
		if(animator == null){
			animator = GetComponent<Animator>();
		}
		animator.Play(HashIDs.navGuard, 0, t);
		
		//since we changed the playhead, also change the position, as if it had played the animation normally to this point
		transform.localPosition += transform.forward*t*travelSpeed;
		
	}
	
	public override void TakeDamage(WeaponTrigger wt = null){
		
		base.TakeDamage(wt);
		
		// Hit animation and stats apply only once the damage actually broke it.
		if(broken)
		{
			if(facingRight)
				animator.SetTrigger(HashIDs.hitRight);
			else
				animator.SetTrigger(HashIDs.hitLeft);

			Singlet<GameState>.Instance.playStats.guards++;
			
			if(golden)
			{
				Singlet<GameState>.Instance.playStats.goldenEnemies++; //count as one golden enemy
			}
			
			if(player.state.syncMoveActive)
			{
				Singlet<GameState>.Instance.playStats.syncedTakeDowns++;
			}


		}
		
	}
	
	public void ChangeDirection(){
		if(facingRight){
			facingRight=false;
		}else{
			facingRight=true;
		}
	}
	
	public void ReactToPlayer(){
		if(shootingManager!=null){
			//launch projectiles
			shootingManager.Shoot(playerTrans, Vector3.up );
		}
	}
}
