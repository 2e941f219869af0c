using UnityEngine;

/// <summary>
/// A place to sit. Emoter moves the sitter onto sittingWP and off to standingWP, and holds the seat
/// through sitter.
/// </summary>
public class Seat : Interactable
{
    public Transform sittingWP;
    public Transform standingWP;
    public Transform sitter;

    // Seats the user when the seat is free and the user can sit.
    public override void Interact(Transform user)
    {
        Emoter emoter = user.GetComponent<Emoter>();
        if (sitter == null && emoter != null)
        {
            emoter.SetTarget(transform);
            emoter.Sit();
        }
    }
}
