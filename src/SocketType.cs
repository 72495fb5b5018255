/// <summary>
/// The sockets of the creature; left and right come in pairs.
/// </summary>
public enum SocketType
{
    Head,
    LeftArm,
    RightArm,
    LeftLeg,
    RightLeg
}
