/*
 * Finds Ward patients who are ready for discharge and raises an alert for them. ReadyPatients
 * walks every map's spawned colony prisoners and yields those that WardUtility.IsPsychCarePatient
 * accepts and whose Ward_Recovery severity is at least 0.999. GetReport turns them into the
 * alert's culprits, and GetExplanation lists their short names under a fixed paragraph. Each of
 * the two calls runs the scan again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RimWorld;
using Verse;

namespace Ward
{
    /// The end-of-cycle discharge call: lists every Ward patient whose Recovery has reached the
    /// stabilised level, so the player knows they are ready to be switched off care and released.
    public class Alert_WardDischarge : Alert
    {
        public Alert_WardDischarge()
        {
            defaultLabel = "Ready for discharge";
            defaultPriority = AlertPriority.Medium;
        }

        private static IEnumerable<Pawn> ReadyPatients()
        {
            List<Map> maps = Find.Maps;
            for (int m = 0; m < maps.Count; m++)
            {
                List<Pawn> prisoners = maps[m].mapPawns.PrisonersOfColonySpawned;
                for (int i = 0; i < prisoners.Count; i++)
                {
                    Pawn p = prisoners[i];
                    if (!WardUtility.IsPsychCarePatient(p)) continue;
                    Hediff recovery = p.health.hediffSet.GetFirstHediffOfDef(WardDefOf.Ward_Recovery);
                    // The 0.999 cutoff matches the inspect-panel "stabilised" check and the
                    // breakthrough bound, so the same patients count as done everywhere.
                    if (recovery != null && recovery.Severity >= 0.999f)
                    {
                        yield return p;
                    }
                }
            }
        }

        public override TaggedString GetExplanation()
        {
            var sb = new StringBuilder();
            sb.AppendLine("These patients have stabilised under psychiatric care and are ready to be discharged. Switch them off Psychiatric care and release them, or keep holding them — but a stable patient left committed will start to resent it.");
            sb.AppendLine();
            foreach (Pawn p in ReadyPatients())
            {
                sb.AppendLine($"  {p.LabelShortCap}");
            }
            // This strips the newline left by the last AppendLine, so the text does not end in a
            // blank line.
            return sb.ToString().TrimEndNewlines();
        }

        public override AlertReport GetReport()
        {
            if (!Contraband.InstitutionSettings.ward) return AlertReport.Inactive;
            // The list is built once, so the count check and CulpritsAre see the same patients.
            List<Pawn> culprits = ReadyPatients().ToList();
            if (culprits.Count <= 0) return AlertReport.Inactive;
            return AlertReport.CulpritsAre(culprits);
        }
    }
}
