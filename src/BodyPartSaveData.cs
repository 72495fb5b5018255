using System;

/// <summary>
/// One saved part: its id, the socket it sat in and its stats.
/// </summary>
[Serializable]
public class BodyPartSaveData
{
    public string partId;
    public SocketType socketType;
    public StatsBlock stats;
}
