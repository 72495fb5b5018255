using UnityEngine;

/// <summary>
/// A shared asset that carries the assembled build from the constructor to the battle.
/// </summary>
[CreateAssetMenu(menuName = "Body Constructor/Assembled Body Data")]
public class AssembledBodyData : ScriptableObject
{
    public AssembledBodySaveData currentBuild;
}
