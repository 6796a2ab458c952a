using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace Ward
{
    [StaticConstructorOnStartup]
    public static class WardMod
    {
        static WardMod()
        {
            // PatchAll applies every HarmonyPatch class in this assembly; the id string keys the
            // patches, so changing it leaves any other mod's unpatch by id pointing at nothing.
            new Harmony("example.ward").PatchAll();
        }
    }

    /// Surface a Ward patient's treatment state on the inspect panel ("Psychiatric care: recovering (60%)").
    /// Shows "stabilised — ready for discharge" once Recovery is complete, and flags a patient who has
    /// gone untreated for two days or more.
    [HarmonyPatch(typeof(Pawn), nameof(Pawn.GetInspectString))]
    public static class Patch_Pawn_GetInspectString
    {
        private static void Postfix(Pawn __instance, ref string __result)
        {
            if (!Contraband.InstitutionSettings.ward || !WardUtility.IsPsychCarePatient(__instance)) return;
            string extra = StatusLine(__instance);
            if (extra.NullOrEmpty()) return;
            // Appends rather than replaces so the vanilla inspect text stays; an empty result
            // avoids a leading blank line.
            __result = __result.NullOrEmpty() ? extra : __result + "\n" + extra;
        }

        // "Psychiatric care: recovering (60%)" — or awaiting treatment / under treatment when no Recovery
        // has accumulated yet — plus a "neglected" tag once the patient's gone a stretch untreated
        // (taken from the map's MapComponent_WardNeglect tracking).
        private static string StatusLine(Pawn p)
        {
            var sb = new System.Text.StringBuilder("Psychiatric care: ");
            Hediff recovery = p.health.hediffSet.GetFirstHediffOfDef(WardDefOf.Ward_Recovery);
            bool underTreatment = p.health.hediffSet.HasHediff(WardDefOf.Ward_UnderTreatment);
            // Same 0.999 cutoff as the discharge alert, so "stabilised" here and the alert always
            // agree.
            if (recovery != null && recovery.Severity >= 0.999f)
            {
                sb.Append("stabilised — ready for discharge");
            }
            else if (recovery != null)
            {
                // Severity 0.6 shows as "recovering (60%)"; F0 rounds, so 0.995 would read 100%
                // while still under the stabilised cutoff.
                sb.Append("recovering (").Append((recovery.Severity * 100f).ToString("F0")).Append("%)");
            }
            else if (WardUtility.HasActiveDisorder(p))
            {
                sb.Append(underTreatment ? "under treatment" : "awaiting treatment");
            }
            else
            {
                sb.Append(underTreatment ? "settling in" : "awaiting treatment");
            }
            // Null when the map is gone, the component is absent, or the patient has no recorded
            // contact, in which case no neglect tag is shown.
            float? daysOff = p.Map?.GetComponent<MapComponent_WardNeglect>()?.DaysSinceTreated(p);
            // Two days matches NeglectAfterTicks (120000 ticks), the point where the Neglected
            // thought starts.
            if (daysOff.HasValue && daysOff.Value >= 2f)
            {
                sb.Append(" — neglected (").Append(daysOff.Value.ToString("F0")).Append("d untreated)");
            }
            return sb.ToString();
        }
    }
}
