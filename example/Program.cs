// The start: plays the game's loop through on the engine stand-in, printing what the game's objects computed.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

Game.Setup();
SceneManager.LoadScene("ConstructorScene");
// LoadScene only records the name. This step runs Engine.Load and then Start and Update, so
// Game.Head exists only after it.
Player.Frames(1);
Console.WriteLine($"ConstructorScene: head {Text(Game.Head.Stats)}");

Seat(Game.Arms[0], SocketType.LeftArm);
var leg = Game.Legs[0];
Player.Drag(leg.transform.position, Game.Keepers[SocketType.RightArm].transform.position);
Console.WriteLine($"leg dropped on RightArm: refused, back at {leg.transform.position}, parent {Parent(leg)}");
Seat(Game.Arms[1], SocketType.RightArm);
Seat(leg, SocketType.LeftLeg);
Seat(Game.Legs[1], SocketType.RightLeg);

Player.Drag(Game.Body.transform.position, new Vector3(0, 0, 2));
Console.WriteLine($"body dragged while holding parts: stays at {Game.Body.transform.position}");

var pulled = Game.Legs[1];
Player.Drag(pulled.transform.position, new Vector3(2, 0, 2));
Console.WriteLine($"RightLeg pulled out: back at {pulled.transform.position}, parent {Parent(pulled)}, " +
    $"socket free {Game.Keepers[SocketType.RightLeg].IsFree}, total {Text(Game.Stats.TotalStats)}");

Player.Click(Game.BattleButton.transform.position);
// A scene load that the click requests runs at the start of a later Step. The extra frame lets the
// battle scene's objects start before they are read.
Player.Frames(1);
var build = Game.BuildData.currentBuild;
Console.WriteLine($"saved build: head {build.headId} {Text(build.headStats)}; parts " +
    string.Join(", ", build.parts.Select(p => $"{p.partId} in {p.socketType}")));
foreach (var (socket, part) in Game.BattleStats.CurrentParts)
    Console.WriteLine($"BattleScene {socket}: {part.config.partId} under {part.transform.parent.name}, scale {part.transform.localScale}");
Console.WriteLine($"BattleScene total {Text(Game.BattleStats.TotalStats)}");

Game.PostBattle.OnBattleEnd();
// Steps once more so that a load requested by OnBattleEnd builds ConstructorScene anew.
Player.Frames(1);
Console.WriteLine($"back in ConstructorScene: head {Text(Game.Head.Stats)}");
// The rebuild refilled Game.Arms and Game.Keepers, so this seats the new scene's arm.
Seat(Game.Arms[0], SocketType.LeftArm);

static void Seat(DraggableObject part, SocketType socket)
{
    Player.Drag(part.transform.position, Game.Keepers[socket].transform.position);
    Console.WriteLine($"{part.name} into {socket}: at {part.transform.position}, parent {Parent(part)}, " +
        $"scale {part.transform.lossyScale}, total {Text(Game.Stats.TotalStats)}");
}

// For a part under a keeper's SocketPoint, this gives the socket object's name, such as LeftArm,
// because SocketPoint is made as that object's child.
static string Parent(DraggableObject part) => part.transform.parent == null ? "none" : part.transform.parent.parent.name;

static string Text(StatsBlock s) => $"(hp {s.hp}, attack {s.attack}, defense {s.defense}, speed {s.speed})";
