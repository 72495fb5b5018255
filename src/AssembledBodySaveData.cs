using System;
using System.Collections.Generic;

/// <summary>
/// A saved build: the head and one entry per seated part.
/// </summary>
[Serializable]
public class AssembledBodySaveData
{
    public string headId;
    public StatsBlock headStats;
    public List<BodyPartSaveData> parts;
}
