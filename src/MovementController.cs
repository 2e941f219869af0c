/*
 * Moves a rigidbody-driven character across a flat plane. It follows either keyboard axes relative
 * to the camera or a point clicked with Fire1 (nav mode), and it fires Interactable and
 * HoverMessage callbacks from a mouse ray. Update samples the Fire1 press and release edges;
 * FixedUpdate consumes them, picks a destination or a direct direction, and sends movement through
 * FixedUpdateMove, which ramps horizontal speed and applies jumps. manualMode decides which source
 * drives: axis input and dialogue switch to manual, while clicks, GotoTarget and GotoAndInteract
 * switch to nav. A queued interactable fires when the character comes within its interactionRange
 * of the nav destination.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class MovementController : MonoBehaviour
{// allows eight-way motion - relative to each other
    public bool acceptsPlayerInput;
    public bool canJump;
    public float maxSpeed = 2;
    public float turnLerpRate = 10;     // rate of lerp of rotation to destination rotation
    public float jumpSpeed;
    public float minJumpInterval = 0.2f;     // min time before jumping again
    public Transform groundCheck;
    public float groundCheckRadius = 0.1f;
    public LayerMask groundLayerMask;
    public bool grounded = true;
    /// <summary>
    /// Added to the velocity written by each FixedUpdateMove call.
    /// </summary>
    public Vector3 constantForce; // applied constantly

    public Animator animator;
    public string groundedParameter = "grounded";
    public Transform focalPoint;
    /// <summary>
    /// When true, the overlap check is skipped and grounded stays true.
    /// </summary>
    public bool forceGrounded = true;
    /// <summary>
    /// Speed change per second. Each physics step multiplies it by deltaTime.
    /// </summary>
    public float acceleration = 10;
    public float deceleration = 20;

    private int groundedHash;
    private Transform camTran;
    private Rigidbody rb;
    private float nextJumpTime;
    public bool jumpTriggered;
    /// <summary>
    /// OverlapSphereNonAlloc fills at most these 32 slots; any further overlaps are not stored.
    /// </summary>
    private Collider[] groundCheckResults = new Collider[32];
    public bool dead;
    public Transform textSpawnPoint;

    /// <summary>
    /// Click destinations have y set to 0, so nav compares flat positions.
    /// </summary>
    public Vector3 navDestination;
    public Transform navWaypoint;
    public bool useNavAI;
    public Transform destinationFootsteps;
    private Interactable queuedInteractable;
    private bool fireButtonDown;
    private bool fireButtonUp;
    public LayerMask navHitLayerMask;
    public HoverMessage lastHoverMessage;
    private float interactableStopRange = 0.1f;
    public bool checkForFalling = true;
    public float maxFallingDistanceBeforeRespawn = 50;
    public float maxNavRayDistance = 20;
    /// <summary>
    /// True lets axis input drive the character; false lets nav drive it.
    /// </summary>
    public bool manualMode = true;

    public Transform lastGround;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // Camera.main must exist when this starts, because direct input is made relative to its
        // transform.
        camTran = Camera.main.transform;
        if (groundedParameter != null && animator != null)
        {
            groundedHash = Animator.StringToHash(groundedParameter);
        }
        if (focalPoint == null)
        {
            focalPoint = transform;
        }

        // Starting the destination at the character's own position gives nav nothing to walk
        // toward.
        navDestination = transform.position;
    }

    void Update()
    {
        if(animator)
        {
            // The animator sees grounded when either the ground check or forceGrounded says so.
            animator.SetBool(groundedHash, grounded || forceGrounded);
        }

        if(dead)
        {
            return;
        }

        UpdateGrounded();

        if(acceptsPlayerInput)
        {
            // Down and up events are only seen in Update frames, so the flags are held until the
            // next FixedUpdate clears them.
            fireButtonDown |= Input.GetButtonDown("Fire1");
            fireButtonUp |= Input.GetButtonUp("Fire1");
        }
    }

    void FixedUpdate()
    {
        if (dead)
        {
            return;
        }

        // Dialogue switches to manual mode, brakes by moving in no direction, and ends any hover
        // before skipping input.
        if(Globals.inDialogue)
        {
            manualMode = true;
            FixedUpdateMove(Vector3.zero, false);
            if (lastHoverMessage)
            {
                lastHoverMessage.HoverMouseExit();
            }
            lastHoverMessage = null;
            return;
        }

        if (acceptsPlayerInput)
        {
            // Direct input runs first so that axis movement can switch to manual mode before the
            // nav step below.
            HandlePlayerDirectInput();

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            RaycastHit hitInfo;
            // The ray is limited to maxNavRayDistance and to navHitLayerMask.
            bool rayCastResult = Physics.Raycast(ray, out hitInfo, maxNavRayDistance, navHitLayerMask.value);
            HandleHoverMessages(hitInfo, rayCastResult);

            // Holding Fire1 keeps moving the nav destination to the cursor, but using an
            // interactable in range needs the press edge.
            if (Input.GetButton("Fire1"))
            {
                Vector3 dir = new Vector3();
                if (rayCastResult)
                {
                    Interactable newInteractable = hitInfo.transform.GetComponent<Interactable>();

                    float interDist = (newInteractable == null) ? 0 : Vector3.Distance(newInteractable.transform.position, transform.position);
                    // An interactable in range is used once, on the press. Out of range with nav on,
                    // the cat walks to the hit point and queues it with that interactable's own stop
                    // range.
                    if (newInteractable != null && newInteractable.enabled && interDist < newInteractable.interactionRange)
                    {
                        if (fireButtonDown)
                        {
                            manualMode = true;
                            newInteractable.Interact(transform);
                        }
                    }
                    else if (useNavAI)
                    {
                        if (newInteractable && newInteractable.enabled)
                        {
                            queuedInteractable = newInteractable;
                            interactableStopRange = newInteractable.interactionRange;
                            navDestination = hitInfo.point;
                            navDestination.y = 0;
                            navWaypoint = null;
                        }
                        else
                        {
                            queuedInteractable = null;
                            navDestination = hitInfo.point;
                            navDestination.y = 0;
                            navWaypoint = null;
                        }
                        manualMode = false;
                        if (destinationFootsteps)
                        {
                            // The footsteps marker sits 0.02 above the destination. A 90° X
                            // rotation lays it flat, and Atan2(x, z) turns it toward the travel
                            // direction; for example, a direction of (1, 0, 0) gives yaw 90.
                            destinationFootsteps.position = navDestination + Vector3.up*0.02f;
                            dir = (navDestination - transform.position);
                            destinationFootsteps.rotation = Quaternion.Euler(90, Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg, 0);
                            destinationFootsteps.gameObject.SetActive(true);
                        }
                    }
                }
                // Only a ray pointing down meets the ground plane in front of the camera.
                else if (useNavAI && ray.direction.y < 0)
                {
                    queuedInteractable = null;

                    // t solves origin.y + t·direction.y = 0. For example, origin y 10 and
                    // direction y -0.5 give t 20, a point 20 units along the ray.
                    float t = -ray.origin.y/ray.direction.y;
                    navDestination = ray.GetPoint(t);
                    navDestination.y = 0;
                    navWaypoint = null;
                    manualMode = false;
                    if (destinationFootsteps)
                    {
                        destinationFootsteps.position = navDestination + Vector3.up*0.02f;
                        dir = (navDestination - transform.position);
                        destinationFootsteps.rotation = Quaternion.Euler(90, Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg, 0);
                        destinationFootsteps.gameObject.SetActive(true);
                    }
                }
            }
        }

        // A kinematic body, as Emoter sets while seated, pauses nav movement.
        if (useNavAI && !manualMode && !rb.isKinematic)
        {
            if (navWaypoint != null)
            {
                // Following a waypoint means the destination tracks that transform every step.
                navDestination = navWaypoint.position;
            }

            Vector3 dir = (navDestination - rb.position);
            dir.y = 0;
            float distance = dir.magnitude;
            // Within 0.1 of the destination the character brakes. A player-controlled character
            // then returns to manual; otherwise it stays in nav mode and keeps checking.
            if (distance > 0.1f)
            {
                dir.Normalize();
                FixedUpdateMove(dir, true);
            }
            else
            {
                FixedUpdateMove(Vector3.zero, false);
                if (acceptsPlayerInput)
                {
                    manualMode = true;
                }
            }

            // Distance is measured to the destination, not to the interactable. This check must
            // stay ahead of the manualMode clear below, because arriving has already set
            // manualMode for player-controlled characters.
            if (acceptsPlayerInput && queuedInteractable != null && distance <= interactableStopRange)
            {
                manualMode = true;
                if (queuedInteractable.enabled)
                {
                    queuedInteractable.Interact(transform);
                }
                queuedInteractable = null;
            }
            else if (!acceptsPlayerInput && queuedInteractable != null && distance <= interactableStopRange)
            {
                if (queuedInteractable.enabled)
                {
                    queuedInteractable.Interact(transform);
                }
                queuedInteractable = null;
            }
        }
        else if (destinationFootsteps)
        {
            destinationFootsteps.gameObject.SetActive(false);
        }

        // Any switch to manual, such as axis input, cancels a queued interaction.
        if (manualMode)
        {
            queuedInteractable = null;
        }

        // Cleared even when this step turned input off, so a press is never used twice.
        fireButtonDown = false;
        fireButtonUp = false;
    }

    public void GotoTarget(Transform target)
    {
        // The character follows the transform until within 0.1 of it, and drops any queued
        // interaction.
        useNavAI = true;
        manualMode = false;
        navWaypoint = target;
        queuedInteractable = null;
    }

    public void SetAcceptsPlayerInput(bool value)
    {
        acceptsPlayerInput = value;
    }

    public void GotoAndInteract(Interactable interactableTarget)
    {
        useNavAI = true;
        manualMode = false;
        navWaypoint = interactableTarget.transform;
        queuedInteractable = interactableTarget;
        // The character walks to the interactable's transform and uses it once within its
        // interactionRange.
        interactableStopRange = interactableTarget.interactionRange;
    }

    private void HandleHoverMessages(RaycastHit hitInfo, bool rayCastResult)
    {
        if (rayCastResult)
        {
            HoverMessage newMsg = hitInfo.transform.GetComponent<HoverMessage>();
            // A disabled HoverMessage is treated as no message, so it gets Exit rather than Down
            // or Up.
            if (newMsg && !newMsg.enabled)
            {
                newMsg = null;
            }
            // On a change of target, the old message gets Exit before the new one gets Enter; an
            // unchanged target gets neither.
            if (lastHoverMessage != newMsg)
            {
                if (lastHoverMessage)
                {
                    lastHoverMessage.HoverMouseExit();
                }
                if (newMsg)
                {
                    newMsg.HoverMouseEnter();
                }
            }
            if (newMsg)
            {
                if (fireButtonDown)
                {
                    newMsg.HoverMouseDown();
                }
                if (fireButtonUp)
                {
                    newMsg.HoverMouseUp();
                }
            }
            lastHoverMessage = newMsg;
        }
        else
        {
            if (lastHoverMessage)
            {
                lastHoverMessage.HoverMouseExit();
            }
            lastHoverMessage = null;
        }
    }

    private void HandlePlayerDirectInput()
    {
        float direct_right = Input.GetAxis("Horizontal");
        float direct_forward = Input.GetAxis("Vertical");

        // Holding Jump sets the trigger; FixedUpdateMove consumes it when grounded and the jump
        // interval has passed.
        jumpTriggered = Input.GetButton("Jump") && canJump;

        // get camera relative movement direction
        Vector3 flatCamForward = camTran.forward;
        flatCamForward.y = 0;
        flatCamForward.Normalize();
        Quaternion camFlatRotation = Quaternion.LookRotation(flatCamForward);
        Vector3 dir = camFlatRotation * Vector3.forward * direct_forward + camFlatRotation * Vector3.right * direct_right;
        // Normalizing keeps diagonals from being faster, but it also drops analog magnitude: a
        // half-pushed stick moves at full speed.
        dir.Normalize();

        // Movement counts only when the summed absolute axes exceed 0.01.
        bool isMoving = (Mathf.Abs(direct_forward) + Mathf.Abs(direct_right)) > 0.01f;
        if (isMoving)
        {
            manualMode = true;
        }

        if (manualMode)
        {
            // With no input in manual mode, the direction is zero, so FixedUpdateMove brakes.
            FixedUpdateMove(dir, isMoving);
            if (isMoving)
            {
                // Keeps the nav destination on the character, so a later switch to nav does not
                // walk back to an old point.
                navDestination = transform.position;
            }
        }
    }

    private void UpdateGrounded()
    {
        if(forceGrounded)
        {
            grounded = true;
            return;
        }

        // The character is grounded when any collider on groundLayerMask overlaps the sphere at
        // groundCheck.
        int groundChecks = Physics.OverlapSphereNonAlloc(groundCheck.position, groundCheckRadius, groundCheckResults, groundLayerMask.value);

        if (groundChecks > 0)
        {
            grounded = true;
        }
        else
        {
            grounded = false;
        }
        if (animator)
        {
            animator.SetBool(groundedHash, grounded);
        }

        if (grounded)
        {
            // The first stored overlap is recorded as the current ground.
            lastGround = groundCheckResults[0].transform;
        }
    }

    public void FixedUpdateMove(Vector3 flatDirection, bool shouldRotate)
    {
        // Ground is rechecked inside the physics step, just before jump gating uses it.
        UpdateGrounded();

        if (shouldRotate)
        {
            Quaternion desiredRotation = Quaternion.LookRotation(flatDirection);
            // Each step turns a fraction deltaTime × turnLerpRate of the remaining angle; at rate
            // 10 and a 0.02 s step that is 20%.
            rb.MoveRotation(Quaternion.Slerp(rb.rotation, desiredRotation, Time.deltaTime * turnLerpRate));
        }

        Vector3 flatVelocity = rb.velocity;
        flatVelocity.y = 0;
        float flatSpeed = flatVelocity.magnitude;

        Vector3 destinationVelocity = flatDirection * maxSpeed;
        float destinationSpeed = destinationVelocity.magnitude;
        // Speed ramps toward maxSpeed whenever the wanted speed is at least the current one. With
        // maxSpeed 2, acceleration 10 and a 0.02 s step, that adds 0.2 per step and reaches full
        // speed in 10 steps; deceleration 20 stops the character from 2 in 5 steps.
        if (destinationSpeed >= flatSpeed)
        {
            flatSpeed = Mathf.MoveTowards(flatSpeed, maxSpeed, acceleration*Time.deltaTime);
        }
        else
        {
            flatSpeed = Mathf.MoveTowards(flatSpeed, 0, deceleration * Time.deltaTime);
        }

        // Direction changes instantly; only the magnitude ramps. With no direction the cat slows
        // down along its current heading.
        destinationVelocity = (destinationSpeed > 0 ? flatDirection : flatVelocity.normalized) * flatSpeed;
        // Vertical velocity is kept from physics so gravity and falls continue.
        destinationVelocity.y = rb.velocity.y;
        destinationVelocity += constantForce;

        // A jump needs ground, a held trigger and minJumpInterval since the last jump; it replaces
        // the vertical velocity with jumpSpeed.
        if (canJump && grounded && jumpTriggered && Time.time > nextJumpTime)
        {
            jumpTriggered = false;
            destinationVelocity.y = jumpSpeed;
            nextJumpTime = Time.time + minJumpInterval;
        }

        rb.velocity = destinationVelocity;
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
        if (animator)
        {
            // Leaves the animator's grounded flag true while the controller is off.
            animator.SetBool(groundedHash, true);
        }
    }

    void OnCollisionStay(Collision collision)
    {
        // A collider on layer 8 is also recorded as the current ground, in addition to the overlap
        // check.
        if (collision.gameObject.layer == 8)
        {
            lastGround = collision.transform;
        }
    }

    public void ForceJump()
    {
        // The rigidbody is fetched here in case this runs before Start has cached it.
        if(rb == null)
        {
            rb = GetComponent<Rigidbody>();
        }
        Vector3 vel = rb.velocity;
        // Unlike a normal jump, this ignores grounded and the jump interval.
        vel.y = jumpSpeed;
        rb.velocity = vel;
    }
}
