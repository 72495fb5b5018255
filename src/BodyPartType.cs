/// <summary>
/// The kind of part a config describes.
/// </summary>
public enum BodyPartType
{
    Head,
    Arm,
    Leg
}
