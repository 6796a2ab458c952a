// Stands in for the game: jobs, their drivers and toils, reservations, work givers, room roles and
// alerts. A job runs at once to its end. Written from what the mod calls, not from the game.
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace Verse.AI
{
    public enum TargetIndex { A, B }
    public enum PathEndMode { ClosestTouch }
    public enum RandomSocialMode { Off }

    public readonly record struct LocalTargetInfo(Thing Thing)
    {
        public static implicit operator LocalTargetInfo(Thing thing) => new LocalTargetInfo(thing);
    }

    public class Job
    {
        public JobDef def;
        public LocalTargetInfo targetA, targetB;
        public int count = -1;
        public LocalTargetInfo GetTarget(TargetIndex ind) => ind == TargetIndex.A ? targetA : targetB;
    }

    public static class JobMaker
    {
        public static Job MakeJob(JobDef def, LocalTargetInfo a, LocalTargetInfo b) => new Job { def = def, targetA = a, targetB = b };
    }

    /// What can carry fail conditions: a whole job's driver, or one toil.
    public interface IJobEndable
    {
        Pawn GetActor();
        void AddFailCondition(Func<bool> failed);
    }

    public abstract class JobDriver : IJobEndable
    {
        public Pawn pawn;
        public Job job;
        private readonly List<Func<bool>> failConditions = new List<Func<bool>>();

        public Pawn GetActor() => pawn;
        public void AddFailCondition(Func<bool> failed) => failConditions.Add(failed);
        public abstract bool TryMakePreToilReservations(bool errorOnFailed);
        protected abstract IEnumerable<Toil> MakeNewToils();

        /// Runs `job` by `pawn` to its end with a driver of the job's driverClass: reserves, then
        /// does each toil in order, ticking the game through its waits, and checks the driver's and
        /// the toil's fail conditions before each toil and after each tick. Reservations are
        /// released at the end. True when the job succeeded.
        public static bool Run(Pawn pawn, Job job)
        {
            var driver = (JobDriver)Activator.CreateInstance(job.def.driverClass);
            driver.pawn = pawn;
            driver.job = job;
            pawn.CurJob = job;
            bool succeeded = driver.TryMakePreToilReservations(false) && driver.RunToils();
            ReservationUtility.ReleaseAll(pawn);
            pawn.CurJob = null;
            return succeeded;
        }

        private bool RunToils()
        {
            foreach (Toil toil in MakeNewToils())
            {
                toil.actor = pawn;
                bool Failed() => failConditions.Concat(toil.failConditions).Any(f => f());
                if (Failed()) return false;
                toil.initAction?.Invoke();
                for (int i = 0; i < toil.defaultDuration; i++)
                {
                    Find.TickManager.DoSingleTick();
                    if (Failed()) return false;
                }
            }
            return true;
        }
    }

    public class Toil : IJobEndable
    {
        public Pawn actor;
        public Action initAction;
        public int defaultDuration;
        public RandomSocialMode socialMode;
        public Func<SkillDef> activeSkill;
        internal readonly List<Func<bool>> failConditions = new List<Func<bool>>();

        public Pawn GetActor() => actor;
        public void AddFailCondition(Func<bool> failed) => failConditions.Add(failed);
    }

    public static class ToilFailConditions
    {
        /// The thing in that target of the job its actor is running.
        internal static Thing Target(this IJobEndable f, TargetIndex ind) => f.GetActor().CurJob.GetTarget(ind).Thing;

        public static T FailOn<T>(this T f, Func<bool> condition) where T : IJobEndable
        {
            f.AddFailCondition(condition);
            return f;
        }

        public static T FailOnDespawnedNullOrForbidden<T>(this T f, TargetIndex ind) where T : IJobEndable
        {
            return f.FailOn(() => f.Target(ind) is not { Spawned: true } t || t.IsForbidden(f.GetActor()));
        }

        /// Touching is standing within one cell of the target.
        public static Toil FailOnCannotTouch(this Toil toil, TargetIndex ind, PathEndMode mode)
        {
            return toil.FailOn(() => toil.Target(ind) is not { Spawned: true } t || t.Position.DistanceToSquared(toil.actor.Position) > 2);
        }
    }

    public static class ToilEffects
    {
        public static Toil WithProgressBarToilDelay(this Toil toil, TargetIndex ind) => toil;
    }

    public static class Toils_Goto
    {
        /// Walking puts the pawn on the target's cell.
        public static Toil GotoThing(TargetIndex ind, PathEndMode mode)
        {
            var toil = new Toil();
            toil.initAction = () => toil.actor.Position = toil.Target(ind).Position;
            return toil;
        }
    }

    public static class Toils_Haul
    {
        /// Takes the target off the map into the pawn's hands.
        public static Toil StartCarryThing(TargetIndex ind)
        {
            var toil = new Toil();
            toil.initAction = () =>
            {
                Thing thing = toil.Target(ind);
                thing.DeSpawn();
                toil.actor.carryTracker.CarriedThing = thing;
            };
            return toil;
        }
    }

    public static class Toils_General
    {
        public static Toil Wait(int ticks, TargetIndex face) => new Toil { defaultDuration = ticks };
        public static Toil Do(Action action) => new Toil { initAction = action };
    }

    /// One pawn at a time holds a reserved thing.
    public static class ReservationUtility
    {
        internal static readonly Dictionary<Thing, Pawn> reserved = new Dictionary<Thing, Pawn>();

        public static bool CanReserve(this Pawn p, LocalTargetInfo target, int maxPawns = 1, int stackCount = -1, object layer = null, bool ignoreOtherReservations = false)
        {
            return target.Thing != null && (ignoreOtherReservations || reserved.GetValueOrDefault(target.Thing, p) == p);
        }

        public static bool Reserve(this Pawn p, LocalTargetInfo target, Job job, int maxPawns = 1, int stackCount = -1, object layer = null, bool errorOnFailed = true)
        {
            if (!p.CanReserve(target)) return false;
            reserved[target.Thing] = p;
            return true;
        }

        internal static void ReleaseAll(Pawn p)
        {
            foreach (Thing t in reserved.Where(r => r.Value == p).Select(r => r.Key).ToList()) reserved.Remove(t);
        }
    }

    public readonly record struct ThingRequest(ThingDef singleDef)
    {
        public static ThingRequest ForDef(ThingDef def) => new ThingRequest(def);
    }

    public readonly record struct TraverseParms(Pawn pawn)
    {
        public static TraverseParms For(Pawn pawn) => new TraverseParms(pawn);
    }

    public static class GenClosest
    {
        /// The nearest spawned thing of the requested def that passes the validator.
        public static Thing ClosestThingReachable(IntVec3 root, Map map, ThingRequest request, PathEndMode mode, TraverseParms parms, Predicate<Thing> validator = null)
        {
            return map.things.Where(t => t.def == request.singleDef && (validator == null || validator(t)))
                .OrderBy(t => t.Position.DistanceToSquared(root)).FirstOrDefault();
        }
    }
}

namespace RimWorld
{
    public abstract class WorkGiver
    {
        public WorkGiverDef def;
    }

    public abstract class WorkGiver_Scanner : WorkGiver
    {
        public virtual Job JobOnThing(Pawn pawn, Thing t, bool forced = false) => null;
    }

    public abstract class WorkGiver_Warden : WorkGiver_Scanner
    {
        /// A spawned, unforbidden prisoner of the colony.
        protected bool ShouldTakeCareOfPrisoner(Pawn warden, Thing prisoner, bool forced = false)
        {
            return prisoner is Pawn p && p.IsPrisonerOfColony && p.Spawned && !p.IsForbidden(warden);
        }
    }

    public abstract class RoomRoleWorker
    {
        public abstract float GetScore(Room room);
    }

    public enum AlertPriority { Medium }

    public struct AlertReport
    {
        public bool active;
        public List<Pawn> culprits;
        public static AlertReport Inactive => new AlertReport();
        public static AlertReport CulpritsAre(List<Pawn> culprits) => new AlertReport { active = true, culprits = culprits };
    }

    public abstract class Alert
    {
        public string defaultLabel;
        public AlertPriority defaultPriority;
        public virtual TaggedString GetExplanation() => defaultLabel;
        public abstract AlertReport GetReport();
    }
}
