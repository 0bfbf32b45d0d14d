// Does the host game's part for the mod, as README describes: loads it, lays out a level, grabs
// and swings the sword, runs frames, then joins a room and leaves it. What it shows comes from
// the mod's own log lines and the game's state.
using System;
using System.IO;
using System.Linq;
using Example;
using NeonArsenal;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

// A frame this long lets the settings sync tick, which it does every 2 s.
const float SyncFrame = 2f;

Console.WriteLine("== The loader loads the mod");
Plugin plugin = Level.LoadPlugin();
var level = new Level();

Console.WriteLine("\n== The game starts the sword item");
Engine.Step(Time.fixedDeltaTime);
Transform sword = level.Sword.transform;
Console.WriteLine("Katana parts: " + string.Join(", ", sword.Find("Katana Visual")!.GetComponentsInChildren<MeshFilter>()
    .Select(f => $"{f.name} ({f.sharedMesh!.triangles.Length / 3} triangles)")));
Console.WriteLine($"Tip at {sword.Find("Katana Visual/Tip")!.position}; the sword's own look shown: "
    + sword.Find("Sword Mesh")!.GetComponent<MeshRenderer>().enabled);

Console.WriteLine("\n== The player grabs the sword and swings it down fast");
level.GrabSword();
level.Swing(new Vector3(0f, -8f, 0f));
Console.WriteLine($"Waves flying: {Level.Waves}");
float furthest = Level.RunWaves();
Console.WriteLine($"The wave faded at z = {furthest:0.00}, before the wall at z = 7.85; waves left: {Level.Waves}");
Console.WriteLine($"Health: {level.NearEnemy.name} {Level.Health(level.NearEnemy)}/100, "
    + $"{level.BesideEnemy.name} {Level.Health(level.BesideEnemy)}/100");

void PrintSettings() => Console.WriteLine("Settings: " + string.Join(", ", plugin.Config.Select(e =>
    $"{e.Key.Key} = {e.Value.GetSerializedValue()}")) + "\nIn your file: "
    + string.Join(", ", File.ReadAllLines(plugin.Config.ConfigFilePath).Where(l => l.Contains(" = "))));

Console.WriteLine("\n== Joining a room whose host shares other settings");
var room = new Room(new Player());
// As the host's ConfigSync writes it: a line per entry, section, key and value between tabs.
room.CustomProperties[Plugin.GUID + "_config"] =
    "Air Slash\tEnabled\tTrue\nAir Slash\tSwing Speed\t4\nAir Slash\tCooldown\t0.5\n"
    + "Air Slash\tSpeed\t20\nAir Slash\tRange\t15\nAir Slash\tDamage\t75\n";
PhotonNetwork.SetRoom(room);
Engine.Step(SyncFrame);
PrintSettings();
level.Swing(new Vector3(0f, -8f, 0f));
Console.WriteLine($"A swing here: waves flying: {Level.Waves} (only the host detects swings)");

Console.WriteLine("\n== Leaving the room");
PhotonNetwork.SetRoom(null);
Engine.Step(SyncFrame);
PrintSettings();
