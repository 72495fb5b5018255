/*
 * Keeps the head and at most one part per socket type. After every change it rebuilds TotalStats
 * and raises OnStatsChanged. It also packs the current head and parts, with their present stats,
 * into save data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BodyStatsAggregator : MonoBehaviour
{
    [SerializeField] private BodyPart headPart;

    private Dictionary<SocketType, BodyPart> parts = new();

    public StatsBlock TotalStats { get; private set; }

    public event Action OnStatsChanged;

    private void Recalculate()
    {
        // The head's stats seed the sum, or an empty block when there is no head. Parts that are
        // null or destroyed are skipped.
        StatsBlock total = headPart != null ? headPart.Stats : new StatsBlock();

        foreach (var part in parts.Values)
            if (part != null)
                total += part.Stats;

        TotalStats = total;
        OnStatsChanged?.Invoke();
    }

    public void SetHead(BodyPart head)
    {
        headPart = head;
        Recalculate();
    }

    public void AddPart(BodyPart part, SocketType socket)
    {
        // Adding to an occupied socket replaces the part already held there.
        parts[socket] = part;
        Recalculate();
    }

    public void RemovePart(SocketType socket)
    {
        // Removing an empty socket leaves the total as it was and raises no event.
        if (parts.Remove(socket))
            Recalculate();
    }

    public IReadOnlyDictionary<SocketType, BodyPart> CurrentParts => parts;

    public AssembledBodySaveData PackSaveData()
    {
        var save = new AssembledBodySaveData
        {
            headId = headPart != null ? headPart.config.partId : "",
            headStats = headPart != null ? headPart.Stats : new StatsBlock(),
            parts = new List<BodyPartSaveData>()
        };

        foreach (var kvp in parts)
        {
            save.parts.Add(new BodyPartSaveData
            {
                partId = kvp.Value.config.partId,
                socketType = kvp.Key,
                stats = kvp.Value.Stats  // текущие статы с учётом бонусов
            });
        }

        return save;
    }
}
