/*
 * Keeps head configs apart from other part configs. Each lookup returns the first config whose
 * partId equals the id, or null when none matches.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Body Constructor/Library/Body Part Library")]
public class BodyPartLibrary : ScriptableObject
{
    [SerializeField] private List<BodyPartConfig> allParts;
    [SerializeField] private List<BodyPartConfig> allHeads;

    public BodyPartConfig GetPart(string partId)
        => allParts.Find(p => p.partId == partId);

    public BodyPartConfig GetHead(string headId)
        => allHeads.Find(h => h.partId == headId);
}
