/*
 * Rebuilds the saved character when the battle scene starts. It reads the build stored in the
 * shared assembled-body data and looks up each id in the library. It spawns each prefab under the
 * socket of the matching type, replaces the config's base stats with the saved stats, and
 * registers the part with the stats aggregator. The head goes first, through its own lookup and
 * its own aggregator call.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleCharacterBuilder : MonoBehaviour
{
    [SerializeField] private AssembledBodyData assembledBodyData;
    [SerializeField] private BodyPartLibrary library;
    [SerializeField] private BodyStatsAggregator statsAggregator;

    [System.Serializable]
    public class BattleSocket
    {
        public SocketType socketType;
        public Transform attachPoint;
        public bool mirrorX;
        public float scaleMultiplier = 1f;
    }

    [SerializeField] private List<BattleSocket> sockets;

    private void Start()
    {
        BuildCharacter(assembledBodyData.currentBuild);
    }

    private void BuildCharacter(AssembledBodySaveData build)
    {
        if (build == null)
        {
            Debug.LogError("BattleCharacterBuilder: нет данных для сборки!");
            return;
        }

        // Голова
        var headConfig = library.GetHead(build.headId);
        var headSocket = GetSocket(SocketType.Head);
        if (headConfig != null && headSocket != null)
        {
            var head = SpawnPart(headConfig.prefab, headSocket)
                .GetComponent<BodyPart>();
            head.OverrideStats(build.headStats);
            statsAggregator.SetHead(head);
        }

        // Остальные части
        foreach (var partData in build.parts)
        {
            var config = library.GetPart(partData.partId);
            var socket = GetSocket(partData.socketType);
            // A part whose id or socket cannot be found is skipped and the rest still spawn. If
            // two parts are saved with the same socket type, both spawn, but the aggregator keeps
            // only the later one.
            if (config == null || socket == null) continue;

            var part = SpawnPart(config.prefab, socket).GetComponent<BodyPart>();
            part.OverrideStats(partData.stats);
            statsAggregator.AddPart(part, partData.socketType);
        }
    }

    private GameObject SpawnPart(GameObject prefab, BattleSocket socket)
    {
        var obj = Instantiate(prefab, socket.attachPoint);

        // Обнуляем позицию и вращение относительно сокета
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localRotation = Quaternion.identity;

        // Применяем scaleMultiplier
        if (socket.scaleMultiplier != 1f)
        {
            // The multiplier stacks on the prefab's own scale before mirroring. For example, scale
            // (1, 1, 1) with multiplier 1.5 and mirrorX gives (-1.5, 1.5, 1.5).
            obj.transform.localScale *= socket.scaleMultiplier;
        }

        // Отзеркаливаем если нужно
        if (socket.mirrorX)
        {
            var scale = obj.transform.localScale;
            obj.transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
        }

        return obj;
    }

    private BattleSocket GetSocket(SocketType socketType)
    {
        var socket = sockets.Find(s => s.socketType == socketType);
        if (socket == null)
            Debug.LogWarning($"BattleCharacterBuilder: сокет {socketType} не найден!");
        return socket;
    }
}
