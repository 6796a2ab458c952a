using RimWorld;
using Verse;
using Verse.AI;

namespace Ward
{
    /// The counselling loop: a prisoner with Ward psych-care enabled, awake, not downed and not in a
    /// mental state. Picks an unforbidden treatment station in or beside the patient's room. Carries
    /// out a session via JobDriver_PsychiatricCare.
    public class WorkGiver_Warden_PsychiatricCare : WorkGiver_Warden
    {
        public override Job JobOnThing(Pawn pawn, Thing t, bool forced = false)
        {
            // The mod-wide ward switch disables counselling jobs entirely.
            if (!Contraband.InstitutionSettings.ward) return null;
            if (!ShouldTakeCareOfPrisoner(pawn, t, forced)) return null;
            // The base check runs first; the cast covers any non-pawn thing offered to this work
            // giver.
            if (!(t is Pawn p)) return null;
            if (!p.guest.IsInteractionEnabled(WardDefOf.Ward_PsychiatricCare)) return null;
            if (!p.Awake() || p.InMentalState || p.Downed) return null;
            if (!pawn.CanReserve(p, 1, -1, null, forced)) return null;

            Building station = FindTreatmentStationFor(p, pawn, forced);
            if (station == null) return null;

            // Target order must match JobDriver_PsychiatricCare: patient A, station B.
            Job job = JobMaker.MakeJob(WardDefOf.Ward_ProvidePsychiatricCare, p, station);
            job.count = 1;
            return job;
        }

        // The station has to belong to the patient's own room (contained or adjacent) and be one the
        // warden may use and reserve; an outdoor patient gets none.
        private static Building FindTreatmentStationFor(Pawn patient, Pawn warden, bool forced)
        {
            Room room = patient.GetRoom();
            if (room == null || room.PsychologicallyOutdoors) return null;
            // Returns the first usable station found, with no preference among several.
            foreach (Thing t in room.ContainedAndAdjacentThings)
            {
                // Forbidden is judged against the warden doing the session, as a prisoner heeds no forbidding.
                if (t.def == WardDefOf.Ward_TreatmentStation && t is Building b && !t.IsForbidden(warden)
                    && warden.CanReserve(b, 1, -1, null, forced))
                {
                    return b;
                }
            }
            return null;
        }
    }
}
