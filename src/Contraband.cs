using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Ward;

namespace Contraband
{
    /// Institution-wide settings the Ward mod reads.
    public static class InstitutionSettings
    {
        /// The mod-wide ward switch: off stops counselling, sedation, neglect, the alert and the
        /// inspect line.
        public static bool ward = true;
    }

    /// The treatment programme's own rules: which conditions a patient is treated for, how a session
    /// reduces them, how Recovery builds up, and how much the facility helps.
    public static class TreatmentProgram
    {
        /// The conditions the programme treats: the patient's addictions.
        public static List<Hediff> TreatableConditions(Pawn pawn)
        {
            return pawn.health.hediffSet.hediffs.OfType<Hediff_Addiction>().Cast<Hediff>().ToList();
        }

        public static bool HasTreatableCondition(Pawn pawn) => TreatableConditions(pawn).Count > 0;

        /// A session slowly reduces each condition by a tenth of `amount`; one that reaches 0 is
        /// cured and removed.
        public static void ReduceConditions(Pawn pawn, float amount)
        {
            foreach (Hediff h in TreatableConditions(pawn))
            {
                h.Severity -= amount * 0.1f;
                if (h.Severity <= 0f)
                {
                    pawn.health.RemoveHediff(h);
                }
            }
        }

        /// Raises the pawn's `def` hediff by `amount`, adding it when absent, never past 1.
        public static void AdvanceRecovery(Pawn pawn, HediffDef def, float amount)
        {
            Hediff h = pawn.health.hediffSet.GetFirstHediffOfDef(def);
            if (h == null)
            {
                h = HediffMaker.MakeHediff(def, pawn);
                pawn.health.AddHediff(h);
            }
            h.Severity = Mathf.Min(1f, h.Severity + amount);
        }

        /// 1 in a room with the treatment-ward role, 0.5 anywhere else.
        public static float FacilityQuality(Pawn pawn)
        {
            return pawn.GetRoom()?.Role == WardDefOf.Ward_PsychWard ? 1f : 0.5f;
        }
    }
}
