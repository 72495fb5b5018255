/*
 * Runs xUnit facts against the constructor and battle scenes. Before each fact the test class
 * calls Game.Setup, clears the held mouse flag, loads ConstructorScene and steps one frame, so
 * each fact starts from a freshly loaded constructor. Facts drive input through Player (press,
 * point, release, drag, click), advance time in frames, and then check poses, parents, components,
 * stats and the saved build. ToBattle chains drags, a click on the battle button and one more
 * frame, so the battle scene is loaded when it returns.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in keeps static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test a job of JOBS.md, then the rules they rest on, through the start's scenes.</summary>
public class JobTests
{
    /// <summary>
    /// xUnit builds a new instance for each fact, so this runs before every test; mouseHeld is
    /// cleared because the engine state is static and would otherwise carry a held button over from
    /// the previous fact.
    /// </summary>
    public JobTests()
    {
        Game.Setup();
        Input.mouseHeld = false;
        SceneManager.LoadScene("ConstructorScene");
        Player.Frames(1);
    }

    /// <summary>
    /// World position of the keeper for a socket, used as the drop target in drags.
    /// </summary>
    private static Vector3 At(SocketType socket) => Game.Keepers[socket].transform.position;

    /// <summary>
    /// Compares by distance rather than per component, so the default tolerance of 0.001 bounds the
    /// whole offset.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.001f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

    /// <summary>
    /// Fixed order hp, attack, defense, speed; every expected array below reads in this order.
    /// </summary>
    private static int[] Values(StatsBlock s) => new[] { s.hp, s.attack, s.defense, s.speed };

    /// <summary>
    /// Each seat is a full drag from the part to its socket; after the click, one frame lets the
    /// scene change take effect.
    /// </summary>
    private static void ToBattle(params (DraggableObject part, SocketType socket)[] seats)
    {
        foreach (var (part, socket) in seats)
            Player.Drag(part.transform.position, At(socket));
        Player.Click(Game.BattleButton.transform.position);
        Player.Frames(1);
    }

    [Fact]
    public void Job1_PartFollowsThePointerOnTheTableSpinningWithItsTrail()
    {
        var part = Game.Arms[0];
        Quaternion start = part.transform.rotation;
        Player.Press(part.transform.position);
        Player.Point(new Vector3(-1, 0, 1));
        Player.Frames(3);
        Assert.Same(part, Game.DragManager.CurrentDrag);
        var trail = part.GetComponent<ParticleSystem>();
        Assert.True(trail.isPlaying);
        Assert.True(trail.emission.rateOverTime > 0);
        // 120 more frames give the smoothing time to bring the part within 0.01 of the pointer.
        Player.Frames(120);
        Near(new Vector3(-1, 0, 1), part.transform.position, 0.01f);
        Assert.NotEqual(start, part.transform.rotation);
    }

    [Fact]
    public void Drag_StopsAtTheNearerPlane()
    {
        // Past PointZ's depth the ray meets the plane at z = 4 before the table.
        Player.Press(Game.Arms[0].transform.position);
        Player.Point(new Vector3(0, 0, 12));
        Player.Frames(200);
        Vector3 position = Game.Arms[0].transform.position;
        Assert.Equal(4, position.z, 2);
        Assert.True(position.y > 0.5f);
    }

    [Fact]
    public void Drag_FacesTheCameraWhenSetTo()
    {
        var part = Game.Arms[0];
        // Spinning is switched off so the rotation checked after five frames comes only from
        // facing the camera.
        Game.Set(part, "isRotaiting", false);
        Game.Set(part, "isLookAtCamera", true);
        Player.Press(part.transform.position);
        Player.Frames(5);
        Vector3 toCamera = (Camera.main.transform.position - part.transform.position).normalized;
        // A dot product of 1 to three decimals means the part's local right axis points straight
        // at the camera.
        Assert.Equal(1, Vector3.Dot(part.transform.rotation * Vector3.right, toCamera), 3);
    }

    [Fact]
    public void Job2_PartDroppedInAFreeSocketIsSeatedMirrored()
    {
        var part = Game.Arms[1];
        var keeper = Game.Keepers[SocketType.RightArm];
        int attached = 0;
        keeper.OnPartAttached += () => attached++;
        Player.Drag(part.transform.position, At(SocketType.RightArm));
        // The part's attach point, not its origin, lands on the socket point; the negative x scale
        // below shows it is mirrored.
        Near(keeper.SocketPoint.position, part.AttachPoint.position);
        Assert.Same(keeper.SocketPoint, part.transform.parent);
        Assert.True(part.transform.lossyScale.x < 0);
        Assert.Same(part.GetComponent<BodyPart>(), Game.Stats.CurrentParts[SocketType.RightArm]);
        Assert.False(keeper.IsFree);
        Assert.False(keeper.GetComponent<Collider>().enabled);
        Assert.Equal(1, attached);
        Assert.True(part.GetComponent<RotatingObject>().enabled);
    }

    [Fact]
    public void Job3_RefusedDropsFlyBackToTheLastPlacement()
    {
        // The left arm socket is filled first so that the second case meets a taken socket.
        Player.Drag(Game.Arms[0].transform.position, At(SocketType.LeftArm));
        var cases = new[]
        {
            (Game.Legs[0], At(SocketType.RightArm)), // wrong type
            (Game.Arms[1], At(SocketType.LeftArm)), // taken socket
            (Game.Legs[1], new Vector3(-2, 0, 3)) // no keeper
        };
        foreach (var (part, target) in cases)
        {
            Vector3 start = part.transform.position;
            Player.Press(start);
            Player.Point(target);
            Player.Frames(30);
            Player.Release();
            Player.Frames(10);
            // Ten frames after release the part is above where it started, which shows it is
            // flying back on an arc rather than sliding.
            Assert.True(part.transform.position.y > start.y, "flies along an arc");
            Player.Frames(120);
            Near(start, part.transform.position);
            Assert.Null(part.transform.parent);
        }
        // Only the arm seated first is counted; none of the refused parts reached the stats.
        Assert.Single(Game.Stats.CurrentParts);
    }

    [Fact]
    public void Job4_PartPulledOutLeavesTheSocket()
    {
        var part = Game.Arms[1];
        var keeper = Game.Keepers[SocketType.RightArm];
        Player.Drag(part.transform.position, At(SocketType.RightArm));
        int detached = 0;
        keeper.OnPartDisattached += () => detached++;
        // A keeper switched off and on again still lets its part go.
        keeper.enabled = false;
        keeper.enabled = true;
        Player.Press(part.transform.position);
        // No frames pass after the press, so detaching happens at once, when the drag starts.
        Assert.Empty(Game.Stats.CurrentParts);
        Assert.Null(part.transform.parent);
        Assert.True(part.transform.localScale.x > 0);
        Assert.True(keeper.IsFree);
        Assert.True(keeper.GetComponent<Collider>().enabled);
        Assert.Equal(1, detached);
        Assert.False(part.GetComponent<RotatingObject>().enabled);
        // The freed socket takes a part again.
        Player.Point(At(SocketType.RightArm));
        Player.Frames(30);
        Player.Release();
        Player.Frames(60);
        Assert.Same(keeper.SocketPoint, part.transform.parent);
    }

    [Fact]
    public void Job5_CreatureIsLockedWhileItHoldsParts()
    {
        Player.Drag(Game.Legs[0].transform.position, At(SocketType.LeftLeg));
        Player.Press(Game.Body.transform.position);
        // The body cannot be picked up while a leg is seated; it can once the leg is dropped where
        // there is no keeper and has flown back.
        Assert.Null(Game.DragManager.CurrentDrag);
        Player.Release();
        Player.Press(Game.Legs[0].transform.position);
        Player.Point(new Vector3(-3, 0, 3));
        Player.Frames(5);
        Player.Release();
        Player.Frames(120);
        Player.Press(Game.Body.transform.position);
        Assert.Same(Game.Body, Game.DragManager.CurrentDrag);
    }

    [Fact]
    public void Job6_TotalsAreTheHeadPlusOnePartPerSocket()
    {
        int changes = 0;
        Game.Stats.OnStatsChanged += () => changes++;
        Player.Drag(Game.Arms[0].transform.position, At(SocketType.LeftArm));
        Player.Drag(Game.Legs[0].transform.position, At(SocketType.LeftLeg));
        // Head {10,1,2,1} plus left arm and left leg gives {15,4,3,3}, so those two parts add
        // {5,3,1,2}; the two drags raise the event twice.
        Assert.Equal(new[] { 15, 4, 3, 3 }, Values(Game.Stats.TotalStats));
        Assert.Equal(2, changes);
        // A second part in the same socket replaces the first; removing from an empty socket changes nothing.
        Game.Stats.AddPart(Game.Arms[1].GetComponent<BodyPart>(), SocketType.LeftLeg);
        Game.Stats.RemovePart(SocketType.RightLeg);
        // Seating the second arm in LeftLeg replaces the leg: {14,7,2,1} minus the head leaves
        // {4,6,0,0} for the two arms; the removal from the empty RightLeg adds no third event.
        Assert.Equal(new[] { 14, 7, 2, 1 }, Values(Game.Stats.TotalStats));
        Assert.Equal(3, changes);
        // The head's config keeps its base stats; totals are computed without writing into it.
        Assert.Equal(new[] { 10, 1, 2, 1 }, Values(Game.HeadConfig.baseStats));
    }

    [Fact]
    public void Job7_BattleButtonSavesTheBuildAndLoadsTheBattle()
    {
        ToBattle((Game.Arms[1], SocketType.RightArm));
        var build = Game.BuildData.currentBuild;
        Assert.Equal("head", build.headId);
        Assert.Equal(new[] { 10, 1, 2, 1 }, Values(build.headStats));
        var saved = Assert.Single(build.parts);
        Assert.Equal(("arm", SocketType.RightArm), (saved.partId, saved.socketType));
        Assert.Equal(new[] { 2, 3, 0, 0 }, Values(saved.stats));
        // Compared with == so that, for engine objects, a destroyed manager counts as null,
        // meaning the constructor scene is gone.
        Assert.True(Game.DragManager == null);
        Assert.True(Game.PostBattle != null);
    }

    [Fact]
    public void Job8_BattleRebuildsTheCreatureUnderItsSockets()
    {
        ToBattle((Game.Arms[0], SocketType.RightArm), (Game.Legs[0], SocketType.LeftLeg));
        Player.Frames(1);
        int[] constructorTotals = { 15, 4, 3, 3 };
        // The battle totals match the constructor's totals for the same arm and leg, so stats
        // survive the scene change through the saved build.
        Assert.Equal(constructorTotals, Values(Game.BattleStats.TotalStats));
        var sockets = Game.BattleSockets.ToDictionary(s => s.socketType, s => s.attachPoint);
        var parts = Game.BattleStats.CurrentParts;
        Assert.Equal(2, parts.Count);
        foreach (var (socket, part) in parts)
        {
            Assert.Same(sockets[socket], part.transform.parent);
            Near(sockets[socket].position, part.transform.position);
        }
        // The right arm's x scale is negative, so it is still mirrored in battle.
        Near(new Vector3(-0.8f, 0.8f, 0.8f), parts[SocketType.RightArm].transform.localScale);
        Near(new Vector3(1.2f, 1.2f, 1.2f), parts[SocketType.LeftLeg].transform.localScale);
    }

    [Fact]
    public void Battle_SkipsUnknownIdsAndSocketsWithNoEntry()
    {
        // "tail" is an id the battle cannot build, and the "leg" entry targets RightLeg, which the
        // scene below has no socket for, so neither part is seated and only the head's hp 5
        // counts.
        Game.BuildData.currentBuild = new AssembledBodySaveData
        {
            headId = "head",
            headStats = new StatsBlock { hp = 5 },
            parts = new List<BodyPartSaveData>
            {
                new() { partId = "tail", socketType = SocketType.LeftArm, stats = new StatsBlock { hp = 1 } },
                new() { partId = "leg", socketType = SocketType.RightLeg, stats = new StatsBlock { hp = 1 } }
            }
        };
        // Replaces the scene builder so that the RightLeg socket is removed before the scene
        // starts.
        Engine.Scenes["BattleScene"] = () =>
        {
            Game.BuildBattleScene();
            Game.BattleSockets.RemoveAll(s => s.socketType == SocketType.RightLeg);
        };
        SceneManager.LoadScene("BattleScene");
        Player.Frames(1);
        Assert.Empty(Game.BattleStats.CurrentParts);
        Assert.Equal(new[] { 5, 0, 0, 0 }, Values(Game.BattleStats.TotalStats));
    }

    [Fact]
    public void Job9_BattleEndRaisesAHeadStatAndReturnsToTheConstructor()
    {
        ToBattle((Game.Arms[0], SocketType.LeftArm));
        // Each end applies one bonus; only hp and attack are positive on the arm.
        for (int i = 0; i < 20; i++)
            Game.PostBattle.OnBattleEnd();
        Player.Frames(1);
        int[] head = Values(Game.Head.Stats);
        // Head hp plus attack starts at 11; twenty ends raise that sum by 20 to 60, while defense
        // and speed stay at 2 and 1.
        Assert.InRange(head[0] + head[1] - 11, 20, 60);
        Assert.Equal((2, 1), (head[2], head[3]));
        Assert.Empty(Game.BuildData.currentBuild.parts);
        Assert.Same(Game.DragManager, DragManager.Instance);
        ToBattle((Game.Arms[1], SocketType.LeftArm));
        // The next build saves the raised head, and battle hp is that head hp plus the second
        // arm's hp of 2.
        Assert.Equal(head, Values(Game.BuildData.currentBuild.headStats));
        Assert.Equal(head[0] + 2, Game.BattleStats.TotalStats.hp);
    }

    [Fact]
    public void BattleEnd_WithNoPartsGivesNoBonus()
    {
        // With no seats, this only clicks the battle button.
        ToBattle();
        Game.PostBattle.OnBattleEnd();
        Player.Frames(1);
        Assert.Equal(new[] { 10, 1, 2, 1 }, Values(Game.Head.Stats));
        // The head keeps its base stats, and the constructor's drag manager is back after the
        // battle ends.
        Assert.True(Game.DragManager != null);
    }

    [Fact]
    public void Job10_ScaleTweensToAFactorOfTheDefaultAndBack()
    {
        var part = Game.Legs[0];
        // A factor of 2 on the default scale 0.9 gives a target of 1.8, reached over 0.5 seconds.
        part.SetScaleWithTween(new Vector3(2, 2, 2), 0.5f);
        Player.Frames(10);
        // After ten frames the scale is partway there, strictly between the start and the target.
        Assert.InRange(part.transform.localScale.x, 0.91f, 1.79f);
        Player.Frames(30);
        Near(new Vector3(1.8f, 1.8f, 1.8f), part.transform.localScale, 1e-6f);
        part.SetDefaultScale();
        // Exact equality with no frames in between shows that SetDefaultScale sets 0.9 at once
        // instead of tweening.
        Assert.Equal(new Vector3(0.9f, 0.9f, 0.9f), part.transform.localScale);
    }
}
