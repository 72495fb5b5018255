// The start's scenes: built in code, as Unity would read them, with serialized fields set by reflection.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>The shared assets and the two scenes; public so the tests load the same scenes.</summary>
public static class Game
{
    /// <summary>
    /// Layer numbers are bit positions: the masks below are 1 &lt;&lt; 8 = 256 for the body and the
    /// parts, and 1 &lt;&lt; 9 = 512 for the keeper sockets. Physics.Raycast tests each object with
    /// (mask &amp; (1 &lt;&lt; layer)).
    /// </summary>
    public const int PartsLayer = 8, KeepersLayer = 9;

    /// <summary>
    /// Built once in Setup and handed to both scenes. The build that the button saves in
    /// ConstructorScene is therefore the one that BattleCharacterBuilder and PostBattleManager
    /// read.
    /// </summary>
    public static AssembledBodyData BuildData;
    public static BodyPartLibrary Library;
    public static BodyPartConfig HeadConfig, ArmConfig, LegConfig;

    // What the last built scenes hold, for the host to point at.
    public static DragManager DragManager;
    /// <summary>
    /// Each Build method overwrites these. After a scene load, references from the previous scene
    /// point at destroyed objects until that scene is built again.
    /// </summary>
    public static BodyStatsAggregator Stats, BattleStats;
    public static BodyPart Head;
    public static DraggableObject Body;
    /// <summary>
    /// Static, so it outlives scene loads; BuildConstructorScene clears and refills it with the
    /// current scene's keepers.
    /// </summary>
    public static readonly Dictionary<SocketType, PartsKeeper> Keepers = new();
    public static readonly List<DraggableObject> Arms = new(), Legs = new();
    public static GoToBattleButton BattleButton;
    public static List<BattleCharacterBuilder.BattleSocket> BattleSockets;
    public static PostBattleManager PostBattle;

    // Makes the assets once and hands the scene builders to the engine.
    public static void Setup()
    {
        // The configs must exist before the Library lists are filled with them.
        BuildData = ScriptableObject.CreateInstance<AssembledBodyData>();
        HeadConfig = Config("head", BodyPartType.Head, new StatsBlock { hp = 10, attack = 1, defense = 2, speed = 1 });
        ArmConfig = Config("arm", BodyPartType.Arm, new StatsBlock { hp = 2, attack = 3 });
        LegConfig = Config("leg", BodyPartType.Leg, new StatsBlock { hp = 3, defense = 1, speed = 2 });
        Library = ScriptableObject.CreateInstance<BodyPartLibrary>();
        Set(Library, "allParts", new List<BodyPartConfig> { ArmConfig, LegConfig });
        Set(Library, "allHeads", new List<BodyPartConfig> { HeadConfig });
        // Only registers the builders; Engine.Load calls them by name when a pending scene is
        // stepped. Setup must therefore run before the first such step, or the lookup finds no
        // key.
        Engine.Scenes["ConstructorScene"] = BuildConstructorScene;
        Engine.Scenes["BattleScene"] = BuildBattleScene;
    }

    /// <summary>
    /// Runs from Engine.Load while its loading flag is set. Any Wake during the build is queued and
    /// runs only after every Set below is done.
    /// </summary>
    public static void BuildConstructorScene()
    {
        // Pitched 45 degrees down from (0, 8, -8), the view axis runs along (0, -1, 1) and meets
        // the ground at the origin, where the body sits. Camera.main finds this camera, and Player
        // aims through it.
        var camera = Make("Main Camera", new Vector3(0, 8, -8));
        camera.transform.localRotation = Quaternion.Euler(45, 0, 0);
        camera.AddComponent<Camera>();

        DragManager = Make("DragManager", Vector3.zero).AddComponent<DragManager>();
        Set(DragManager, "PointA", Make("PointA", Vector3.zero).transform);
        Set(DragManager, "PointB", Make("PointB", Vector3.forward).transform);
        Set(DragManager, "PointC", Make("PointC", Vector3.right).transform);
        Set(DragManager, "PointZ", Make("PointZ", new Vector3(0, 0, 4)).transform);
        // The cast matters: FieldInfo.SetValue applies no implicit conversion, so a boxed int
        // would not go into a LayerMask field. This mask is 512, the keeper sockets only.
        Set(DragManager, "layerMask", (LayerMask)(1 << KeepersLayer));

        Head = Make("Head", new Vector3(0, 0, 1)).AddComponent<BodyPart>();
        Head.config = HeadConfig;
        // Must come before the Keeper calls, which hand Stats to each PartsKeeper.
        Stats = Make("Stats", Vector3.zero).AddComponent<BodyStatsAggregator>();
        Set(Stats, "headPart", Head);

        // On the parts layer with a unit collider, so presses on the body hit it like a part.
        var body = Make("Body", Vector3.zero, PartsLayer);
        body.AddComponent<Collider>();
        Body = Draggable(body, DraggableType.Body);
        body.AddComponent<MotionSwitcher>();
        // Keeper writes by key, so the dictionary ends with exactly these four sockets.
        Keepers.Clear();
        // Positions are local to the body because each socket is parented to it. Only the right
        // arm socket mirrors along X.
        Keeper(body, SocketType.LeftArm, new Vector3(-0.7f, 0, 0), DraggableType.Arm, false);
        Keeper(body, SocketType.RightArm, new Vector3(0.7f, 0, 0), DraggableType.Arm, true);
        Keeper(body, SocketType.LeftLeg, new Vector3(-0.3f, 0, -0.7f), DraggableType.Leg, false);
        Keeper(body, SocketType.RightLeg, new Vector3(0.7f, 0, -0.7f), DraggableType.Leg, false);
        // Must follow all four Keeper calls, because the list copies the dictionary's values at
        // this point.
        Set(body.AddComponent<KeepersChecker>(), "partsKeeperList", new List<PartsKeeper>(Keepers.Values));

        Arms.Clear();
        Legs.Clear();
        // Loose parts start at x = ±3, away from the body and its sockets: the arms at z = -2, the
        // legs at z = 2.
        Arms.Add(Part(ArmConfig, DraggableType.Arm, new Vector3(-3, 0, -2)));
        Arms.Add(Part(ArmConfig, DraggableType.Arm, new Vector3(3, 0, -2)));
        Legs.Add(Part(LegConfig, DraggableType.Leg, new Vector3(-3, 0, 2)));
        Legs.Add(Part(LegConfig, DraggableType.Leg, new Vector3(3, 0, 2)));

        // On layer 0 with a collider. Engine.Step raycasts presses with mask ~0, so any collider
        // can take OnMouseDown.
        var button = Make("BattleButton", new Vector3(4, 0, -4));
        button.AddComponent<Collider>();
        BattleButton = button.AddComponent<GoToBattleButton>();
        Set(BattleButton, "bodyStatsAggregator", Stats);
        Set(BattleButton, "assembledBodyData", BuildData);
    }

    /// <summary>
    /// No camera is built here, so Camera.main is null in this scene and Step sends no OnMouseDown.
    /// </summary>
    public static void BuildBattleScene()
    {
        BattleStats = Make("Stats", Vector3.zero).AddComponent<BodyStatsAggregator>();
        // Each attach point is a root object named after its socket. The left leg alone gets a
        // scale multiplier of 1.5.
        BattleSockets = new List<BattleCharacterBuilder.BattleSocket>
        {
            Socket(SocketType.Head, new Vector3(0, 1, 0), false, 1),
            Socket(SocketType.LeftArm, new Vector3(-1, 0.5f, 0), false, 1),
            Socket(SocketType.RightArm, new Vector3(1, 0.5f, 0), true, 1),
            Socket(SocketType.LeftLeg, new Vector3(-0.4f, -0.5f, 0), false, 1.5f),
            Socket(SocketType.RightLeg, new Vector3(0.4f, -0.5f, 0), false, 1)
        };
        var builder = Make("Builder", Vector3.zero).AddComponent<BattleCharacterBuilder>();
        Set(builder, "assembledBodyData", BuildData);
        Set(builder, "library", Library);
        Set(builder, "statsAggregator", BattleStats);
        Set(builder, "sockets", BattleSockets);
        PostBattle = Make("PostBattle", Vector3.zero).AddComponent<PostBattleManager>();
        Set(PostBattle, "statsAggregator", BattleStats);
        Set(PostBattle, "assembledBodyData", BuildData);
    }

    // Sets a serialized field, private ones too, as Unity's loader does.
    public static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// The prefab comes from Engine.Prefab, so it stays out of the scenes: it is never updated and
    /// never killed by a load. Its BodyPart points back at this config.
    /// </summary>
    private static BodyPartConfig Config(string id, BodyPartType type, StatsBlock stats)
    {
        var config = ScriptableObject.CreateInstance<BodyPartConfig>();
        config.partId = id;
        config.partType = type;
        config.baseStats = stats;
        config.prefab = Engine.Prefab(id);
        config.prefab.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        config.prefab.AddComponent<BodyPart>().config = config;
        return config;
    }

    /// <summary>
    /// Without a parent the object is a root, and localPosition is its world position.
    /// </summary>
    private static GameObject Make(string name, Vector3 position, int layer = 0, Transform parent = null)
    {
        var gameObject = new GameObject(name) { layer = layer };
        gameObject.transform.SetParent(parent);
        gameObject.transform.localPosition = position;
        return gameObject;
    }

    private static DraggableObject Draggable(GameObject gameObject, DraggableType type)
    {
        var draggable = gameObject.AddComponent<DraggableObject>();
        Set(draggable, "draggableType", type);
        // Draggables use mask 256, the parts layer, where the body and the loose parts live.
        Set(draggable, "layerMask", (LayerMask)(1 << PartsLayer));
        Set(draggable, "isCanStartDrag", true);
        Set(draggable, "isDefaultColliderStatus", true);
        return draggable;
    }

    /// <summary>
    /// Reads Stats, so it must run after Stats is made in BuildConstructorScene.
    /// </summary>
    private static void Keeper(GameObject body, SocketType socketType, Vector3 position, DraggableType accepted, bool mirrorX)
    {
        var socket = Make(socketType.ToString(), position, KeepersLayer, body.transform);
        socket.AddComponent<Collider>().size = new Vector3(0.4f, 0.4f, 0.4f);
        var keeper = socket.AddComponent<PartsKeeper>();
        Set(keeper, "bodyStatsAggregator", Stats);
        // SocketPoint sits at the socket's own origin as its child.
        Set(keeper, "socketPoint", Make("SocketPoint", Vector3.zero, 0, socket.transform).transform);
        Set(keeper, "acceptedDraggableType", accepted);
        keeper.socketType = socketType;
        Set(keeper, "mirrorX", mirrorX);
        Keepers[socketType] = keeper;
    }

    /// <summary>
    /// Scaled by 0.9, the 0.8-long collider spans 0.72 in the world. The attach point at local x =
    /// 0.4 lies at the collider's end along X.
    /// </summary>
    private static DraggableObject Part(BodyPartConfig config, DraggableType type, Vector3 position)
    {
        var part = Make(config.partId, position, PartsLayer);
        part.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
        part.AddComponent<Collider>().size = new Vector3(0.8f, 0.3f, 0.3f);
        part.AddComponent<BodyPart>().config = config;
        var draggable = Draggable(part, type);
        Set(draggable, "attachPoint", Make("AttachPoint", new Vector3(0.4f, 0, 0), 0, part.transform).transform);
        Set(draggable, "trailParticles", part.AddComponent<ParticleSystem>());
        part.AddComponent<MotionSwitcher>();
        // Seated parts turn about their long axis, which runs through the attach point.
        var rotating = part.AddComponent<RotatingObject>();
        Set(rotating, "axis", Vector3.right);
        // Disabled, so Step neither starts nor updates it, and a loose part does not turn.
        rotating.enabled = false;
        return draggable;
    }

    /// <summary>
    /// A root object at the given position in the battle scene.
    /// </summary>
    private static BattleCharacterBuilder.BattleSocket Socket(SocketType type, Vector3 position, bool mirrorX, float scaleMultiplier) => new()
    {
        socketType = type,
        attachPoint = Make(type.ToString(), position).transform,
        mirrorX = mirrorX,
        scaleMultiplier = scaleMultiplier
    };
}
