// Stands in for the game: things, buildings and pawns with the trackers the mod reads, kept as plain
// state that a caller sets. Written from what the mod calls, not from the game.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public enum DestroyMode { Vanish }

    public class Thing
    {
        private static int nextID;
        public int thingIDNumber = nextID++;
        public ThingDef def;
        public string label;
        public IntVec3 Position;
        public Map Map;
        public bool forbidden, Destroyed;

        public bool Spawned => Map != null;
        public string LabelShortCap => label ?? def?.label;
        public string GetUniqueLoadID() => "Thing_" + thingIDNumber;
        public virtual string GetInspectString() => "";

        public void DeSpawn()
        {
            Map.things.Remove(this);
            Map = null;
        }

        public void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (Spawned) DeSpawn();
            Destroyed = true;
        }
    }

    public class Building : Thing { }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def)
        {
            var thing = (Thing)System.Activator.CreateInstance(def.thingClass);
            thing.def = def;
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, IntVec3 cell, Map map)
        {
            thing.Position = cell;
            thing.Map = map;
            map.things.Add(thing);
            return thing;
        }
    }

    public static class ForbidUtility
    {
        /// <summary>
        /// Ignores the pawn, whereas the game lets forbidding matter only to pawns of the player's
        /// faction.
        /// </summary>
        public static bool IsForbidden(this Thing thing, Pawn pawn) => thing.forbidden;
    }

    public class Pawn : Thing
    {
        public Pawn_HealthTracker health = new Pawn_HealthTracker();
        public Pawn_GuestTracker guest = new Pawn_GuestTracker();
        public Pawn_NeedsTracker needs = new Pawn_NeedsTracker();
        public Pawn_SkillTracker skills = new Pawn_SkillTracker();
        public Pawn_InteractionsTracker interactions = new Pawn_InteractionsTracker();
        public Pawn_MindState mindState = new Pawn_MindState();
        public Pawn_CarryTracker carryTracker = new Pawn_CarryTracker();
        public Job CurJob;
        public bool Dead, Downed, asleep;

        public bool IsPrisonerOfColony => guest.IsPrisoner;
        public bool InMentalState => mindState.mentalStateHandler.CurStateDef != null;

        // Not inlined, so a Harmony patch on it is always reached.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetInspectString() => base.GetInspectString();
    }

    public static class RestUtility
    {
        public static bool Awake(this Pawn pawn) => !pawn.asleep;
    }

    public class Hediff
    {
        public HediffDef def;
        /// <summary>
        /// A plain field with no clamp, where the game's Severity setter clamps the value to the
        /// def's severity range, such as maxSeverity.
        /// </summary>
        public float Severity;
    }

    public static class HediffMaker
    {
        /// <summary>
        /// Always a plain Hediff with no pawn set, where the game makes an instance of the def's
        /// hediff class.
        /// </summary>
        public static Hediff MakeHediff(HediffDef def, Pawn pawn) => new Hediff { def = def };
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet = new HediffSet();
        public void AddHediff(Hediff hediff) => hediffSet.hediffs.Add(hediff);
        public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new List<Hediff>();
        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);
        public bool HasHediff(HediffDef def) => GetFirstHediffOfDef(def) != null;
    }

    public class Pawn_CarryTracker
    {
        private Thing carried;
        /// The thing in hand; a thing destroyed in hand is gone.
        public Thing CarriedThing { get => carried is { Destroyed: false } ? carried : null; set => carried = value; }
    }
}

namespace RimWorld
{
    using Verse;

    public class Hediff_Addiction : Hediff { }

    public class Building_Bed : Building
    {
        public bool ForPrisoners;
    }

    public class Pawn_GuestTracker
    {
        public bool IsPrisoner;
        public PrisonerInteractionModeDef interactionMode;
        public bool IsInteractionEnabled(PrisonerInteractionModeDef mode) => interactionMode == mode;
    }

    public class Pawn_NeedsTracker
    {
        public Need_Mood mood = new Need_Mood();
    }

    public class Need_Mood
    {
        public float CurLevel = 0.5f;
        public ThoughtHandler thoughts = new ThoughtHandler();
    }

    public class ThoughtHandler
    {
        public MemoryThoughtHandler memories = new MemoryThoughtHandler();
    }

    public class MemoryThoughtHandler
    {
        public List<ThoughtDef> Memories = new List<ThoughtDef>();
        public void TryGainMemory(ThoughtDef def, Pawn otherPawn = null) => Memories.Add(def);
    }

    public class Pawn_SkillTracker
    {
        public List<SkillRecord> skills = new List<SkillRecord>();

        public SkillRecord GetSkill(SkillDef def)
        {
            SkillRecord record = skills.FirstOrDefault(s => s.def == def);
            if (record == null) skills.Add(record = new SkillRecord { def = def });
            return record;
        }

        /// <summary>
        /// Adds raw xp and never raises Level, where the game applies learning factors and levels
        /// the skill up.
        /// </summary>
        public void Learn(SkillDef def, float xp) => GetSkill(def).xpSinceLastLevel += xp;
    }

    public class SkillRecord
    {
        public SkillDef def;
        public int Level;
        public float xpSinceLastLevel;
    }

    public class Pawn_InteractionsTracker
    {
        /// <summary>
        /// Always succeeds and ignores the recipient and def, whereas the game's version can refuse
        /// an interaction.
        /// </summary>
        public bool TryInteractWith(Pawn recipient, InteractionDef def) => true;
    }

    public class Pawn_MindState
    {
        public MentalBreaker mentalBreaker = new MentalBreaker();
        public MentalStateHandler mentalStateHandler = new MentalStateHandler();
    }

    public class MentalBreaker
    {
        /// <summary>
        /// Fixed at 0.35, where the game derives the threshold from the pawn's stats.
        /// </summary>
        public float BreakThresholdMinor => 0.35f;
    }

    public class MentalStateHandler
    {
        public MentalStateDef CurStateDef;

        public bool TryStartMentalState(MentalStateDef def, string reason = null)
        {
            if (CurStateDef != null) return false;
            CurStateDef = def;
            return true;
        }
    }
}
