using System;
using System.IO;
using Contraband;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

// The game's state is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ward.Tests
{
    /// Does the game's part for a test: loads the mod from the repository root once, then starts a
    /// new game with a map, a treatment ward (station and prisoner bed) and a warden.
    internal sealed class Colony
    {
        public static readonly HediffDef Addiction = new HediffDef { defName = "Addiction", maxSeverity = 1f };
        public readonly Map map;
        public readonly Thing station;
        public readonly Pawn warden;

        public Colony(bool prisonerBed = true)
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "About", "About.xml"))) root = Path.GetDirectoryName(root);
            LoadedModManager.LoadMod(root, typeof(WardDefOf).Assembly);
            Find.NewGame();
            Rand.Seed = 1;
            InstitutionSettings.ward = true;
            map = new Map();
            new Room(map, new CellRect(0, 0, 6, 6));
            station = GenSpawn.Spawn(ThingMaker.MakeThing(WardDefOf.Ward_TreatmentStation), new IntVec3(3, 6), map);
            GenSpawn.Spawn(new Building_Bed { ForPrisoners = prisonerBed }, new IntVec3(1, 1), map);
            warden = (Pawn)GenSpawn.Spawn(new Pawn { label = "Warden" }, new IntVec3(9, 9), map);
            warden.skills.GetSkill(SkillDefOf.Social).Level = 10;
            warden.skills.GetSkill(SkillDefOf.Medicine).Level = 10;
        }

        /// A prisoner in the psychiatric-care mode, with an addiction of that severity when above 0.
        public Pawn Patient(int x = 2, int z = 2, float addiction = 0f)
        {
            var p = new Pawn { label = "Patient" };
            p.guest.IsPrisoner = true;
            p.guest.interactionMode = WardDefOf.Ward_PsychiatricCare;
            if (addiction > 0f) p.health.AddHediff(new Hediff_Addiction { def = Addiction, Severity = addiction });
            return (Pawn)GenSpawn.Spawn(p, new IntVec3(x, z), map);
        }

        /// The job the work giver of that def offers the warden for the patient.
        public Job Offer(WorkGiverDef giver, Pawn patient) => ((WorkGiver_Scanner)giver.Worker).JobOnThing(warden, patient);

        public static void TickDays(int days)
        {
            for (int i = 0; i < days * GenDate.TicksPerDay; i++) Find.TickManager.DoSingleTick();
        }

        public static float Severity(Pawn p, HediffDef def) => p.health.hediffSet.GetFirstHediffOfDef(def)?.Severity ?? 0f;
    }
}
