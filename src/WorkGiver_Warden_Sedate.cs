/*
 * Decides whether a warden should sedate a prisoner. The prisoner must be under Psychiatric care,
 * awake, not downed, not in a mental state, not already sedated, and have a mood within 0.05 of
 * their minor-break threshold. It then finds the nearest sedative and builds a
 * Ward_AdministerSedative job, with the patient as target A, the drug as target B and a count of
 * 1.
 */
using RimWorld;
using Verse;
using Verse.AI;

namespace Ward
{
    /// Sedate a prisoner who's acutely deteriorating — Psychiatric-Care opted-in, awake, not already
    /// sedated, and sitting at or near the Minor-mental-break line. Stopping the slide before a true
    /// break is the whole point.
    public class WorkGiver_Warden_Sedate : WorkGiver_Warden
    {
        public override Job JobOnThing(Pawn pawn, Thing t, bool forced = false)
        {
            if (!Contraband.InstitutionSettings.ward) return null;
            if (!ShouldTakeCareOfPrisoner(pawn, t, forced)) return null;
            if (!(t is Pawn p)) return null;
            if (!p.guest.IsInteractionEnabled(WardDefOf.Ward_PsychiatricCare)) return null;
            if (!p.Awake() || p.InMentalState || p.Downed) return null;
            if (p.health.hediffSet.HasHediff(WardDefOf.Ward_Sedated)) return null;

            MentalBreaker breaker = p.mindState?.mentalBreaker;
            Need_Mood mood = p.needs?.mood;
            // For example, with a threshold of 0.35 the cutoff is 0.40: a mood of 0.39 continues,
            // and a mood of 0.42 returns null.
            if (breaker == null || mood == null || mood.CurLevel > breaker.BreakThresholdMinor + 0.05f) return null;
            if (!pawn.CanReserve(p, 1, -1, null, forced)) return null;

            Thing drug = FindSedativeFor(pawn, p);
            if (drug == null) return null;
            // The drug is checked for reservation here so that the driver's reservation does not
            // fail later.
            if (!pawn.CanReserve(drug, 1, -1, null, forced)) return null;

            Job job = JobMaker.MakeJob(WardDefOf.Ward_AdministerSedative, p, drug);
            job.count = 1;
            return job;
        }

        private static Thing FindSedativeFor(Pawn warden, Pawn patient)
        {
            // The search starts at the patient's position, so the drug chosen is the one nearest
            // the patient. Reachability is judged with the warden's traverse parameters.
            return GenClosest.ClosestThingReachable(
                patient.Position, patient.Map,
                ThingRequest.ForDef(WardDefOf.Ward_Sedative),
                PathEndMode.ClosestTouch,
                TraverseParms.For(warden),
                validator: t => !t.IsForbidden(warden) && warden.CanReserve(t));
        }
    }
}
