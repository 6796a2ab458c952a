using System.Collections.Generic;
using Verse;

namespace Ward
{
    public static class WardUtility
    {
        /// Patients that respond to progressive Psychiatric Care: living prisoners of the colony with the
        /// Psychiatric care interaction mode enabled.
        public static bool IsPsychCarePatient(Pawn p)
        {
            // Null guest excludes non-humans and pawns without guest tracking before the prisoner
            // checks run.
            return p?.guest != null
                && !p.Dead
                && p.IsPrisonerOfColony
                && p.guest.IsInteractionEnabled(WardDefOf.Ward_PsychiatricCare);
        }

        /// The patient's ward-treatable conditions, as listed by Contraband's TreatmentProgram.
        public static List<Hediff> TreatableDisorders(Pawn p)
            => Contraband.TreatmentProgram.TreatableConditions(p);

        /// Still has at least one treatable condition to reduce — the stabilisation gate.
        public static bool HasActiveDisorder(Pawn p)
            => Contraband.TreatmentProgram.HasTreatableCondition(p);

        /// The treatment facility's quality factor for this patient, from Contraband's TreatmentProgram.
        public static float WardQualityFactor(Pawn p) => Contraband.TreatmentProgram.FacilityQuality(p);
    }
}
