using UnityEngine;

/// <summary>
/// Shows message while the mouse is over this object, and hides it while the button is held.
/// </summary>
public class HoverMessage : MonoBehaviour
{
    public GameObject message;

    public void HoverMouseEnter()
    {
        message.SetActive(true);
    }

    public void HoverMouseExit()
    {
        message.SetActive(false);
    }

    public void HoverMouseDown()
    {
        message.SetActive(false);
    }

    public void HoverMouseUp()
    {
        message.SetActive(true);
    }
}
