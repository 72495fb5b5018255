using UnityEngine;

/// <summary>
/// A spawned body part whose stats come from its config until OverrideStats is called.
/// </summary>
public class BodyPart : MonoBehaviour
{
    [SerializeField] public BodyPartConfig config;

    // Runtime stats — независимая копия от SO
    private StatsBlock _runtimeStats;

    /// <summary>
    /// Falls back to the config asset's shared baseStats until an override is set.
    /// </summary>
    public StatsBlock Stats => _runtimeStats ?? config.baseStats;

    // Вызывается при загрузке сборки из save
    public void OverrideStats(StatsBlock stats)
    {
        _runtimeStats = stats;
    }
}
