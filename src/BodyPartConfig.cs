/*
 * Holds the data for one body part asset, found by its partId string and spawned from its prefab.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Body Constructor/Body Part Config")]
public class BodyPartConfig : ScriptableObject
{
    public string partId;
    public BodyPartType partType;
    public GameObject prefab;
    public StatsBlock baseStats;
    public Sprite previewIcon; // для будущего UI
}
