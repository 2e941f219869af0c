using UnityEngine;

/// <summary>
/// Something MovementController uses at once when in interactionRange, or walks to and then uses.
/// </summary>
public abstract class Interactable : MonoBehaviour
{
    public float interactionRange = 1;

    public abstract void Interact(Transform user);
}
