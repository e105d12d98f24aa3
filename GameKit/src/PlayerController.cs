/*
 * Controls the player character, which other controllers reach through a static Instance. Update
 * reads click input, runs a jump state machine and writes velocity and animator flags. FixedUpdate
 * turns the timed jump forces and balloon carrying into forces, counts down the grow power-up,
 * applies conveyer drift and caps horizontal speed. One contact handler serves both triggers and
 * collisions: it kills enemies or ends the game, picks up carriable objects and collects items.
 * While an object is carried, a click throws it instead of jumping.
 */
using UnityEngine;
using GameKit;

public class PlayerController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy only if it still points at this instance, so
	/// destroying an older player never unsets a newer one.
	/// </summary>
	public static PlayerController Instance { get; private set; }
	
	[SerializeField]
	private float growDurationTime;

	[SerializeField]
	private float movingForce;
	
	[SerializeField]
	private float maxVeocityX;
	
	/// <summary>
	/// Walk is on the ground. Jump lasts while holding the button still adds lift, and Air follows
	/// it. JumpSecond and AirSecond are the double jump, after which no more jumps happen until the
	/// player lands.
	/// </summary>
	public enum State
	{ 
		Walk, 
		Jump,
		Air,
		JumpSecond,
		AirSecond,
	}
	
	[SerializeField]
	private GameObject footParticlePrefab;
	
	[SerializeField]
	private GameObject jumpEffectPrefab;
    [SerializeField]
    private GameObject powerUpEffectPrefab;
	
	State mState;
	/// <summary>
	/// Jump lift comes from two timed forces, each zeroed in FixedUpdate when its timer runs out;
	/// FixedUpdate applies the larger of the two.
	/// </summary>
	float mOptionalJumpTime;
	float mOptionalJumpForce;
	float mMinJumpTime;
	float mMinJumpForce;
	GroundSensor mGroundSensor;
	Animator mAnimator;
	BlockBreakerController mBlockBreakController;
	float mGrowTime;

	GameObject mCarryingObject;
	
	/// <summary>
	/// Granted by DoubleJumpItem and never cleared.
	/// </summary>
	bool mDoubleJumper;
    /// <summary>
    /// Seconds the body has been nearly still; more than 0.1 s counts as grounded.
    /// </summary>
    float sleepTimeCount;
    /// <summary>
    /// The previous step's conveyer speed, so the conveyer sound plays only when contact with a
    /// belt begins.
    /// </summary>
    float mConbeyerVelocity;

    /// <summary>
    /// Realtime of the last landing particle, limiting them to one per 0.1 s.
    /// </summary>
    float mCreatedFootParticleAtLast;

	void Awake()
	{
		Instance = this;
		mGroundSensor = GetComponentInChildren<GroundSensor>();
		mAnimator = GetComponentInChildren<Animator>();
        mBlockBreakController = GetComponent<BlockBreakerController>();
	}

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

	void FixedUpdate()
	{
		// Each timer counts down every physics step; once it expires, its force is zeroed.
		mMinJumpTime -= Time.fixedDeltaTime;
		if (mMinJumpTime <= 0)
		{
			mMinJumpForce = 0;
		}
		mOptionalJumpTime -= Time.fixedDeltaTime;
		if (mOptionalJumpTime <= 0)
		{
			mOptionalJumpForce = 0;
		}

		float y = Mathf.Max(mOptionalJumpForce, mMinJumpForce);

		// Balloon
		if (mCarryingObject != null) {
			BalloonController balloon = mCarryingObject.GetComponent<BalloonController>();
			if (balloon != null) {
				balloon.IncreaseCarryingTimeCount(Time.fixedDeltaTime);
				// Carrying a balloon replaces the jump force with 1.1 times the body's weight, so
				// the player rises. With mass 1, gravity.y -10 and gravityScale 2, the force is 22
				// upward.
				y = -rigidbody2D.mass * Physics2D.gravity.y * rigidbody2D.gravityScale * 1.1f;
			}
		}
		
		// Constant rightward push scaled by Lerp(1, scaleY, 0.2), so a scale of 2 gives 1.2 ×
		// movingForce.
		rigidbody2D.AddForce(Vector2.right * movingForce * Mathf.Lerp(1.0f, transform.localScale.y, 0.2f) + Vector2.up * y);

        mGrowTime -= Time.fixedDeltaTime;

        bool beforeHasGrown = mBlockBreakController.isAvailable;
        // The block breaker is on only while grow time remains; GrowOut plays on the step it runs
        // out.
        mBlockBreakController.isAvailable = mGrowTime > 0;
        mAnimator.SetBool("Grow", mBlockBreakController.isAvailable);
        if (beforeHasGrown && !mBlockBreakController.isAvailable)
        {
            SoundFXManager.Play("GrowOut");
        }
        // A squared speed under 0.01 means a speed under 0.1 units per second.
        if (rigidbody2D.velocity.sqrMagnitude < 0.01f)
        {
            sleepTimeCount += Time.fixedDeltaTime;
        }
        else
        {
            sleepTimeCount = 0.0f;
        }

        var conveyerVelocity = mGroundSensor.ConveyerVelocity();
        if (conveyerVelocity != 0.0f)
        {
            // Conveyer drift moves the transform directly rather than the velocity, so the clamp
            // below does not limit it.
            transform.position = transform.position + (Vector3.right * conveyerVelocity) * Time.fixedDeltaTime;
            if (mConbeyerVelocity == 0.0f)
            {
                if (conveyerVelocity > 0)
                {
                    SoundFXManager.Play("ConveyerUp");
                }
                else
                {
                    SoundFXManager.Play("ConveyerDown");
                }
            }
        }
        mConbeyerVelocity = conveyerVelocity;

		// Horizontal speed is clamped to ±maxVeocityX; vertical speed is left alone.
		rigidbody2D.velocity = new Vector2(Mathf.Clamp(rigidbody2D.velocity.x, -maxVeocityX, maxVeocityX), rigidbody2D.velocity.y);

	}
	
	void Update() 
	{
		// Works on a copy of the velocity that is written back after the state machine, so only
		// jumps change it here.
		Vector2 velocity = rigidbody2D.velocity;
		// Cleared every frame. Jump and JumpSecond set it again only while the button is held, so
		// letting go ends the extra lift.
		mOptionalJumpForce = 0;
		
		/* update state */
		if (isGrounded())
		{
			if (mState != State.Walk)
			{
                // Landing dust appears only when arriving from a state other than Walk, at most
                // once per 0.1 s of real time.
                if (Time.realtimeSinceStartup - mCreatedFootParticleAtLast > 0.1f)
                {
                    createParticle(footParticlePrefab);
                    mCreatedFootParticleAtLast = Time.realtimeSinceStartup;
                }
			}
			mState = State.Walk;
		}
		
		// While carrying, a click throws the object and the jump state machine is skipped.
		if( mCarryingObject != null )
		{
			if (getKeyDown())
			{
				throwCarringObject();
			}
		}
		else 
		{
			/* Get input and update val of velocity.x/y */
			switch (mState)
			{
			case State.Walk: 
				if (isGrounded())
				{
					/* Get input(calc y only) */
					if (getKeyDown())
					{
                        // First jump speed is 24 × Lerp(1, scaleY, 0.2); a scale of 2 gives 28.8.
                        velocity.y = 24 * Mathf.Lerp(1.0f, transform.localScale.y, 0.2f);
						
						/* update state */
						mState = State.Jump;
						// The button can be held for up to 0.2 s to keep adding lift equal to the
						// body's weight.
						mOptionalJumpTime = 0.2f;
						mMinJumpTime = 0.0f;
						mMinJumpForce = -rigidbody2D.mass * Physics2D.gravity.y * rigidbody2D.gravityScale;
						
						SoundFXManager.Play("Jump");
                        createParticle(jumpEffectPrefab);
					}
				}
				else {
					mState = State.Air;
				}
				break;
			case State.Jump: 
				/* Get input(calc y only) */
				if (getKey() && mOptionalJumpTime > 0)
				{
					mOptionalJumpForce = -rigidbody2D.mass * Physics2D.gravity.y * rigidbody2D.gravityScale;
				}
				else
				{
					/* update state */
					mState = State.Air;
				}
				break;
			case State.Air: 
				/* update state */
				if(mDoubleJumper || BattleController.Instance.IsDebugging())
				{
					if (getKeyDown())
                    {
						
                        // The second jump uses 20 instead of 24, with the same scale factor.
                        velocity.y = 20 * Mathf.Lerp(1.0f, transform.localScale.y, 0.2f);
						
						if (BattleController.Instance.IsDebugging())
						{
							mState = State.Jump;
						}
						else
						{
							mState = State.JumpSecond;
							SoundFXManager.Play("Jump");
                            createParticle(jumpEffectPrefab);
						}
						mOptionalJumpTime = 0.2f;
						mMinJumpTime = 0.0f;
					}
				}
				break;
			case State.JumpSecond:
				/* Get input(calc y only) */
				if (getKey() && mOptionalJumpTime > 0)
				{
					mOptionalJumpForce = -rigidbody2D.mass * Physics2D.gravity.y * rigidbody2D.gravityScale;
				}
				else
				{
					/* update state */
					mState = State.AirSecond;
				}
				break;
			// No more jumps until isGrounded resets the state to Walk.
			case State.AirSecond:
				break;
			}
		}
		
		/* update velocity */
		rigidbody2D.velocity = velocity;
		
		/* update animator */
		mAnimator.SetBool("Grounded", isGrounded());
		mAnimator.SetFloat("VelocityY", rigidbody2D.velocity.y);
		mAnimator.SetBool("CarryingObject", mCarryingObject != null);

		// Falling below y = -4 requests game over on every frame the player stays there.
		if (transform.position.y < -4.0f)
		{
			BattleController.Instance.RequestGameOver();
		}
    }
    /// <summary>
    /// Grounded after 0.1 s of near stillness, or when the ground sensor touches something while
    /// the body rises no faster than 1 unit per second. The speed check ignores the sensor just
    /// after takeoff.
    /// </summary>
    bool isGrounded()
    {
        if (sleepTimeCount > 0.1f)
        {
            return true;
        }
        else if (rigidbody2D.velocity.y <= 1.0f && mGroundSensor.IsColliding())
        {
            return true;
        }
        return false;
    }
    public bool isGrowing()
    {
        return mGrowTime > 0;
    }
    void OnTriggerEnter2D(Collider2D col)
    {
        // hit to ghost and enemy
        if ((1 << col.gameObject.layer & (1 << LayerMask.NameToLayer("Enemy") | 1 << LayerMask.NameToLayer("Ghost"))) != 0)
        {
            // While grown, touching an enemy or ghost removes it instead of hurting the player.
            if (isGrowing())
            {
                DestroyAnimation destroy = col.gameObject.GetComponent<DestroyAnimation>();
                if (destroy != null)
                {
                    destroy.Destroy();
                }
                else
                {
                    Destroy(col.gameObject);
                }
            }
            else
            {
                BattleController.Instance.RequestGameOver();
                // The player freezes only if the controller actually entered GameOver.
                if (BattleController.Instance.State == BattleController.StateType.GameOver)
                {
                    enabled = false;
                    this.collider2D.enabled = false;
                    rigidbody2D.Sleep();
                    mAnimator.SetTrigger("GameOver");
                }
            }
        }
        else if (col.gameObject.layer == LayerMask.NameToLayer("CarryObject"))
        {
            // hit a carriable object
            if (isGrowing())
            {
                DestroyAnimation destroy = col.gameObject.GetComponent<DestroyAnimation>();
                if (destroy != null)
                {
                    destroy.Destroy();
                }
                else
                {
                    Destroy(col.gameObject);
                }
            }
            else if (mCarryingObject == null) {
                bool isCarryable = false;
                // Balloons can be taken only while their X velocity is below 0.1. CarryLight
                // objects can be taken when the dot product of offset and relative velocity is at
                // most 0. Other objects also must be above the player. For example, a box at
                // offset (0, 1) falling at relative velocity (0, -2) gives a dot of -2 and can be
                // carried.
                Vector3 directionToBox = col.transform.position - transform.position;
                Vector2 relativeVelocity = col.rigidbody2D.velocity - rigidbody2D.velocity;

                switch(col.tag){
                    case "Balloon":
                        isCarryable = col.rigidbody2D.velocity.x < 0.1f;
                        break;
                    case "CarryLight":
                        Debug.Log("light");
                        Debug.Log(Vector2.Dot(directionToBox, relativeVelocity));
                        isCarryable = Vector2.Dot(directionToBox, relativeVelocity) <= 0.0f;
                        break;
                    default:
                        isCarryable = directionToBox.y > 0.0f && Vector2.Dot(directionToBox, relativeVelocity) <= 0.0f;
                        break;
                }

                if (isCarryable)
                {
                    // pick up
                    GameObject carringObj = ((GameObject)Instantiate(col.gameObject.GetComponent<CarryObjectController>().CarrinyObjectPrefab, col.gameObject.transform.position, col.gameObject.transform.rotation));
                    carringObj.transform.parent = this.transform;
                    mCarryingObject = carringObj;

                    iTween.MoveTo(mCarryingObject, iTween.Hash(
                            "position", new Vector3(0, 4.5f, 0),
                            "time", 1.0f,
                            "islocal", true
                            ));
                    Destroy(col.gameObject);
                    
                    // animation
                    mAnimator.SetTrigger("Lift");

                    // stop on the balloon
                    if (mCarryingObject.GetComponent<BalloonController>() != null)
                    {
                        // Picking up a balloon zeroes vertical speed before the lift force takes
                        // over.
                        rigidbody2D.velocity = new Vector2(rigidbody2D.velocity.x, 0.0f);
                    }

                    // sound
                    SoundFXManager.Play("Carry");
                }
            }
        }
        else if (col.gameObject.layer == LayerMask.NameToLayer("Item"))
        {
            // Goal is checked first. Score and achievement items are handled and removed by
            // ScoreableItemController.Hit, so only other Item-layer tags reach the switch below.
            if (col.tag == "Goal")
            {
                BattleController.Instance.RequestClear();
            }
            else if (!ScoreableItemController.Hit(col))
            {
                /* takes common objects*/
                switch (col.tag)
                {
                    case "GrowItem":
                        mGrowTime = growDurationTime;
                        SoundFXManager.Play("GrowIn");
                        createParticle(powerUpEffectPrefab);
                        break;
                    case "DoubleJumpItem":
                        // Sound, badge and effect appear only on the first DoubleJumpItem.
                        if (!mDoubleJumper)
                        {
                            SoundFXManager.Play("DoubleJump");
                            transform.FindChild("Sprite/DoubleJump").gameObject.SetActive(true);
                            createParticle(powerUpEffectPrefab);
                        }
                        mDoubleJumper = true;
                        break;
                    case "CreateGhostItem":
                        BattleController.Instance.TryCreateGhost();
                        break;
                    case "EnableGhostItem":
                        BattleController.Instance.GhostIsAppearable = true;
                        break;
                    case "DisableGhostItem":
                        BattleController.Instance.GhostIsAppearable = false;
                        break;
                }
                // Every other item, including ones with unknown tags, is removed after pickup.
                DestroyAnimation destroy = col.gameObject.GetComponent<DestroyAnimation>();
                if (destroy != null)
                {
                    destroy.Destroy();
                }
                else
                {
                    Destroy(col.gameObject);
                }
            }
        }
	}
    /// <summary>
    /// Physical collisions reuse the trigger logic with the other collider.
    /// </summary>
    void OnCollisionEnter2D(Collision2D col)
    {
        OnTriggerEnter2D(col.collider);
    }
    void throwCarringObject()
    {
        // Throwing swaps the carried copy for a fresh CarryObjectPrefab in the stage, launched at
        // (10, 40) plus the player's own velocity.
        GameObject obj = ((GameObject)Instantiate(mCarryingObject.GetComponent<CarryingObjectController>().CarryObjectPrefab, mCarryingObject.transform.position, mCarryingObject.transform.rotation));
        obj.transform.parent = BattleController.Instance.Stage.transform;
        obj.rigidbody2D.velocity = new Vector2(10.0f, 40.0f) + rigidbody2D.velocity;
        Destroy(mCarryingObject);
        mCarryingObject = null;
        // Balloons are thrown without a sound.
        if (obj.tag != "Balloon")
        {
            SoundFXManager.Play("Drop");
        }
    }
	bool getKeyDown()
	{
		// A click counts only during Play and outside the top 20% of the screen.
		if (InputInterface.isClick () && BattleController.Instance.State == BattleController.StateType.Play) {
			return Input.mousePosition.y < Screen.height * 0.8;
		}
		else
		{
			return false;
		}
	}
	bool getKey()
	{
        // Same Play-state and top-20% rule as getKeyDown, but for a button that is held down.
        if (Input.GetMouseButton (0) && BattleController.Instance.State == BattleController.StateType.Play) {
            return Input.mousePosition.y < Screen.height * 0.8;
        }
        else
        {
            return false;
        }
	}

	void createParticle(GameObject prefab)
	{
		// Effects are created under the player's parent, so they stay where they spawn instead of
		// following the player.
		GameObject effect = GameObjectUtil.CreateGameObject(prefab, transform.parent.gameObject);
		effect.transform.position = transform.position;
	}
}
