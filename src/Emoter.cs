/*
 * Animates a cat's mouth while it talks and moves it onto and off a seat. Sit and StandFromSitting
 * record start and end poses from the target's Seat waypoints and a time window. Update then
 * interpolates the rigidbody between them each frame; for standing, it calls FinishStanding when
 * the window ends, which restores physics and player input. Sitting blocks the
 * MovementController's player input and reserves the seat through its sitter field, and standing
 * clears both. Sit, StandFromSitting and FinishStanding call target.GetComponent, so target must
 * be set first.
 */
using UnityEngine;

public class Emoter : MonoBehaviour
{
    public Animator animator;
    /// <summary>
    /// Length of the sit and stand moves, in seconds.
    /// </summary>
    public float transitionDuration = 1;
    public Rigidbody rb;
    public bool sitting;
    public Transform target;

    /// <summary>
    /// One time window is shared by the sit and stand moves; starting either overwrites it.
    /// </summary>
    private float startTime;
    private float endTime;

    private Vector3 startPosition;
    private Vector3 endPosition;

    private Quaternion startRotation;
    private Quaternion endRotation;

    public bool transitioningToStanding;

    public bool playerControlled;

    [Range(0, 1)]
    public float sadHappy;

    public bool talking;
    private float talkPositionStartTime;
    private float talkPositionEndTime;

    public SkinnedMeshRenderer catRenderer;     // for mouth
    /// <summary>
    /// 1 is fully closed, which becomes blend weight 100.
    /// </summary>
    private float mouthClosed = 1;

    private float startMouthClosed;
    private float endMouthClosed;

    void Start()
    {
        if(sitting)
        {
            InstaSit();
        }
    }

    void Update()
    {
        if(talking)
        {
            // Every 0.1–0.2 s a new random mouth target is picked. The segment starts from the
            // current value, so the mouth moves without jumps.
            if(Time.time > talkPositionEndTime)
            {
                talkPositionStartTime = Time.time;
                talkPositionEndTime = talkPositionStartTime + Random.Range(0.1f, 0.2f);

                startMouthClosed = mouthClosed;
                endMouthClosed = Random.value;
            }

            // InverseLerp clamps to 0..1, so the mouth holds its target if a frame overshoots the
            // segment end.
            float positionAlpha = Mathf.InverseLerp(talkPositionStartTime, talkPositionEndTime, Time.time);
            mouthClosed = Mathf.Lerp(startMouthClosed, endMouthClosed, positionAlpha);
        }
        else
        {
            mouthClosed = 1;
        }
        // Rewritten every frame, replacing the customiser's mouthClose weight.
        catRenderer.SetBlendShapeWeight(CatCustomizer.BODY_MOUTH_CLOSE, mouthClosed*100);

        if (sitting)
        {
            // The pose interpolation needs a target; without one the cat stays where it is during
            // the window.
            if(Time.time < endTime)
            {
                if (target != null)
                {
                    UpdateSitting();
                }
            }
            else
            {
                // The transition's last frame can fall short of the seat pose, so the frame after
                // it sets the end pose.
                if (startTime < endTime && Time.time - Time.deltaTime < endTime)
                {
                    UpdateSitting();
                }
                // Standing is only possible after the sit move ends, outside dialogue, and for
                // player-controlled cats pressing Jump or Fire1.
                if(!Globals.inDialogue)
                {
                    if(playerControlled && (Input.GetButtonDown("Jump") || Input.GetButtonDown("Fire1")))
                    {
                        StandFromSitting();
                    }
                }
            }
        }

        // FinishStanding clears transitioningToStanding, so it runs once, on the first frame past
        // endTime.
        if (transitioningToStanding)
        {
            if (Time.time < endTime)
            {
                UpdateStanding();
            }
            else
            {
                FinishStanding();
            }
        }
    }

    /// <summary>
    /// Unity applies SetLookAtPosition and SetLookAtWeight only when they are called during the
    /// animator's IK pass. The weights give head-only look-at with body, eyes and clamp at 0.
    /// </summary>
    public void SetAnimatorLookAt(Vector3 lookPosition)
    {
        animator.SetLookAtPosition(lookPosition);
        animator.SetLookAtWeight(1.0f, 0.0f, 1.0f, 0.0f, 0.0f);
        animator.SetLayerWeight(2, 0);      // full body animation weight 0
    }

    public void ClearAnimatorLookAt()
    {
        animator.SetLookAtWeight(0);        // fully go back to animator control
        // Layer 1 is zeroed here even though SetAnimatorLookAt does not change it.
        animator.SetLayerWeight(1, 0);      // 0% head animation layer
        animator.SetLayerWeight(2, 1);      // full body animation weight back to 1
    }

    [ContextMenu("Sit")]
    public void Sit()
    {
        sitting = true;
        // Kinematic keeps physics from moving the body while Update sets rb.position directly.
        rb.isKinematic = true;
        startTime = Time.time;
        endTime = startTime + transitionDuration;
        animator.SetBool("sitting", sitting);
        transitioningToStanding = false;

        startRotation = rb.rotation;
        startPosition = rb.position;

        BlockPlayerMovementController();

        // Without a Seat the end pose is not updated, so the move heads to whatever pose was
        // stored last.
        Seat seat = target.GetComponent<Seat>();
        if(seat != null)
        {
            endPosition = seat.sittingWP.position;
            // The raise depends on scale. A cat with lossy scale 0.8 sits 0.05 higher, and one at
            // 1.2 sits 0.05 lower.
            endPosition.y += (1 - transform.lossyScale.y) * 0.25f;

            endRotation = seat.sittingWP.rotation;

            // reserve seat
            seat.sitter = transform;
        }
    }

    public void SetTarget(Transform value)
    {
        target = value;
    }

    private void BlockPlayerMovementController()
    {
        MovementController mc = GetComponent<MovementController>();
        if (mc != null)
        {
            mc.acceptsPlayerInput = false;
        }
    }

    private void UnblockPlayerMovementController()
    {
        MovementController mc = GetComponent<MovementController>();
        if (mc != null)
        {
            mc.acceptsPlayerInput = playerControlled;
        }
    }

    [ContextMenu("Stand")]
    public void StandFromSitting()
    {
        // Ignored unless seated, which also blocks a second stand while one is already running.
        if (!sitting)
        {
            return;
        }

        sitting = false;
        transitioningToStanding = true;
        rb.isKinematic = true;
        startTime = Time.time;
        endTime = startTime + transitionDuration;
        animator.SetBool("sitting", false);

        // Without a Seat the start and end poses keep their previous values.
        Seat seat = target.GetComponent<Seat>();
        if(seat)
        {
            startPosition = rb.position;
            startRotation = rb.rotation;
            endPosition = seat.standingWP.position;
            endRotation = seat.standingWP.rotation;
        }
    }

    public void FinishStanding()
    {
        sitting = false;
        transitioningToStanding = false;
        rb.isKinematic = false;
        animator.SetBool("sitting", false);

        // The end pose is reread from the seat so the final snap lands on its standing waypoint,
        // and the seat is freed.
        Seat seat = target.GetComponent<Seat>();
        if(seat)
        {
            endPosition = seat.standingWP.position;
            endRotation = seat.standingWP.rotation;

            seat.sitter = null;
        }

        // Snaps any interpolation shortfall to the exact end pose.
        rb.MovePosition(endPosition);
        rb.MoveRotation(endRotation);

        // Input comes back only if playerControlled is set.
        UnblockPlayerMovementController();
    }

    [ContextMenu("Instant Sit")]
    public void InstaSit()
    {
        // Unlike Sit, this returns quietly when there is no target, which lets Start call it
        // unconditionally.
        if(target == null)
        {
            return;
        }

        rb.isKinematic = true;
        sitting = true;
        animator.SetBool("sitting", sitting);
        transitioningToStanding = false;

        BlockPlayerMovementController();

        Seat seat = target.GetComponent<Seat>();
        if(seat)
        {
            endPosition = seat.sittingWP.position;
            // The same raise as Sit, so both paths seat a cat at one height.
            endPosition.y += (1 - transform.lossyScale.y) * 0.25f;

            endRotation = seat.sittingWP.rotation;

            // Writing both the rigidbody and its transform places the cat at once, rather than
            // waiting for physics to sync the transform.
            rb.position = endPosition;
            rb.rotation = endRotation;
            rb.transform.position = endPosition;
            rb.transform.rotation = endRotation;

            seat.sitter = transform;
        }
    }

    public void UpdateStanding()
    {
        // InverseLerp maps the window to 0..1 and clamps; with a 1 s duration, 0.25 s in gives a
        // quarter of the way.
        float normalizedTime = Mathf.InverseLerp(startTime, endTime, Time.time);
        rb.position = Vector3.Lerp(startPosition, endPosition, normalizedTime);
        rb.rotation = Quaternion.Slerp(startRotation, endRotation, normalizedTime);
    }

    public void UpdateSitting()
    {
        // Same clamped interpolation as UpdateStanding, using the sit poses recorded by Sit.
        float normalizedTime = Mathf.InverseLerp(startTime, endTime, Time.time);
        rb.position = Vector3.Lerp(startPosition, endPosition, normalizedTime);
        rb.rotation = Quaternion.Slerp(startRotation, endRotation, normalizedTime);
    }
}
