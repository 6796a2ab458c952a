// The start: does the game's part. It loads the mod from the repository root, makes a small colony
// and lets a warden take every job the mod's work givers offer, day by day, for ten days.
using System;
using System.IO;
using RimWorld;
using Verse;
using Verse.AI;
using Ward;

// Builds one map of two rooms with a treatment station, prisoner beds, a sedative, a warden and
// three prisoners, then prints each prisoner's inspect line every day and the alert and letters at
// the end. All state is static: LoadMod must come before new Map(), whose constructor makes map
// components from the loaded types, and Find.NewGame must come before it too, as it empties the
// map list the constructor joins.
string root = AppContext.BaseDirectory;
while (!File.Exists(Path.Combine(root, "About", "About.xml"))) root = Path.GetDirectoryName(root);
Console.WriteLine("Loaded " + LoadedModManager.LoadMod(root, typeof(WardDefOf).Assembly));

Find.NewGame();
var map = new Map();
// Corners are inclusive, so this spans x and z 0 to 6 and holds the beds, Ada, Ben and the station
// at (3, 6); Cal is in the second room, and the warden and sedative are in neither.
new Room(map, new CellRect(0, 0, 6, 6));
new Room(map, new CellRect(10, 0, 13, 3));
GenSpawn.Spawn(ThingMaker.MakeThing(WardDefOf.Ward_TreatmentStation), new IntVec3(3, 6), map);
GenSpawn.Spawn(new Building_Bed { ForPrisoners = true }, new IntVec3(1, 1), map);
GenSpawn.Spawn(new Building_Bed { ForPrisoners = true }, new IntVec3(5, 1), map);
GenSpawn.Spawn(ThingMaker.MakeThing(WardDefOf.Ward_Sedative), new IntVec3(8, 8), map);
var warden = new Pawn { label = "Warden" };
warden.skills.GetSkill(SkillDefOf.Social).Level = 10;
warden.skills.GetSkill(SkillDefOf.Medicine).Level = 8;
GenSpawn.Spawn(warden, new IntVec3(8, 4), map);

Pawn Prisoner(string name, IntVec3 cell)
{
    var p = new Pawn { label = name };
    p.guest.IsPrisoner = true;
    p.guest.interactionMode = WardDefOf.Ward_PsychiatricCare;
    return (Pawn)GenSpawn.Spawn(p, cell, map);
}
Pawn ada = Prisoner("Ada", new IntVec3(1, 2));
ada.health.AddHediff(new Hediff_Addiction { def = new HediffDef { defName = "Addiction", maxSeverity = 1f }, Severity = 0.6f });
Prisoner("Ben", new IntVec3(5, 2)).needs.mood.CurLevel = 0.38f;
Prisoner("Cal", new IntVec3(11, 1));

for (int day = 1; day <= 10; day++)
{
    foreach (WorkGiverDef giver in DefDatabase<WorkGiverDef>.AllDefs)
    {
        foreach (Pawn prisoner in map.mapPawns.PrisonersOfColonySpawned)
        {
            Job job = ((WorkGiver_Scanner)giver.Worker).JobOnThing(warden, prisoner);
            if (job != null) JobDriver.Run(warden, job);
        }
    }
    // Jobs above have already ticked the game, so this stops at the next multiple of 60000: after
    // 500 job ticks it adds 59500.
    do Find.TickManager.DoSingleTick(); while (Find.TickManager.TicksGame % GenDate.TicksPerDay != 0);
    Console.WriteLine($"Day {day}");
    foreach (Pawn prisoner in map.mapPawns.PrisonersOfColonySpawned)
    {
        Console.WriteLine($"  {prisoner.LabelShortCap}: {prisoner.GetInspectString()}");
    }
}

var alert = new Alert_WardDischarge();
Console.WriteLine(alert.GetReport().active ? $"Alert: {alert.defaultLabel}\n{alert.GetExplanation()}" : "No discharge alert");
Console.WriteLine($"Letters received: {Find.LetterStack.letters.Count}");
foreach (Letter letter in Find.LetterStack.letters)
{
    Console.WriteLine($"Letter: {letter.label}: {letter.text}");
}
