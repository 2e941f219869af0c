/// <summary>
/// Game-wide state. inDialogue is set by whatever runs a dialogue; movement and standing wait while
/// it is on.
/// </summary>
public static class Globals
{
    public static bool inDialogue;
}
