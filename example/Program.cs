// Does the mod loader's part: loads the module, plays the boss ending, then loads the room again.
using System;
using Celeste;
using Celeste.Mod.MijnCustomEinde;

var mod = new MijnModModule();
mod.Load();
var level = new Level(args[0]);
level.Add(new Player());
level.Add(new BadelineCrying { Position = new(160, 90) });
level.LoadLevel(Player.IntroTypes.None);
level.Add(new CS06_BossEnd());
for (int i = 0; i < 60; i++) level.Update();

level.Session.SetFlag("BossFightDefeated");
level.Add(new BadelineCrying { Position = new(160, 90) });
level.Add(new FinalBoss());
level.LoadLevel(Player.IntroTypes.None);
foreach (var e in level.Entities) Console.WriteLine($"Left: {e.GetType().Name}");
Console.WriteLine($"CustomBossEndingDone: {level.Session.GetFlag("CustomBossEndingDone")}");
mod.Unload();
