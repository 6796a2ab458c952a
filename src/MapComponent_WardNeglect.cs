using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace Ward
{
    /// Neglect tracking for Ward patients: a patient whose condition hasn't been addressed with care for
    /// a while starts to fray — a "left untreated" thought first, then unaddressed disorders creep upward,
    /// and eventually a chance of a violent break. A patient in active Psychiatric care is safe.
    /// Per-map; tracks "last treated" per patient, prunes the removed.
    public class MapComponent_WardNeglect : MapComponent
    {
        /// <summary>
        /// Ticks are counted with a modulo on game ticks, so checks land on day boundaries, not a
        /// day after the map loads.
        /// </summary>
        private const int CheckIntervalTicks = GenDate.TicksPerDay;
        private const int NeglectAfterTicks = 120000;   // ~2 days without care -> starts to fray
        private const int EscalateAfterTicks = 240000;  // ~4 days without care -> conditions deepen, risk rises

        /// <summary>
        /// Keyed by pawn reference and saved with LookMode.Reference; entries for pawns no longer
        /// prisoners are pruned daily.
        /// </summary>
        private Dictionary<Pawn, int> lastTreatedTick = new Dictionary<Pawn, int>();
        // Working lists the load resolves the pawn keys into.
        private List<Pawn> tmpPawns;
        private List<int> tmpTicks;

        public MapComponent_WardNeglect(Map map) : base(map) { }

        /// Called when a treatment session completes on this patient. Also handles the
        /// co-patient credit in a group session (each one gets their own call).
        public void NotifyTreated(Pawn patient)
        {
            if (patient != null) lastTreatedTick[patient] = Find.TickManager.TicksGame;
        }

        public float? DaysSinceTreated(Pawn patient)
        {
            return patient != null && lastTreatedTick.TryGetValue(patient, out int last) ? (Find.TickManager.TicksGame - last) / (float)GenDate.TicksPerDay : null;
        }

        public override void MapComponentTick()
        {
            if (!Contraband.InstitutionSettings.ward) return;
            // One pass per in-game day; thoughts, worsening and incident rolls are all daily
            // rates.
            if (Find.TickManager.TicksGame % CheckIntervalTicks != 0) return;
            int now = Find.TickManager.TicksGame;
            List<Pawn> prisoners = map.mapPawns.PrisonersOfColonySpawned;
            for (int i = 0; i < prisoners.Count; i++)
            {
                Pawn p = prisoners[i];
                if (p?.guest == null || p.Dead || !p.guest.IsInteractionEnabled(WardDefOf.Ward_PsychiatricCare)) continue;
                if (!lastTreatedTick.TryGetValue(p, out int last))
                {
                    // A newly seen patient starts the clock now rather than counting as untreated
                    // since time zero.
                    lastTreatedTick[p] = now;   // first sighting — clock starts now
                    continue;
                }
                int elapsed = now - last;
                if (elapsed >= NeglectAfterTicks)
                {
                    // Mild daily resentment that something needs attention and isn't getting it.
                    p.needs?.mood?.thoughts?.memories?.TryGainMemory(WardDefOf.Ward_Neglected);
                    // Past the second stage: unaddressed disorders keep creeping up toward their cap.
                    if (elapsed >= EscalateAfterTicks)
                    {
                        var untreated = WardUtility.TreatableDisorders(p);
                        for (int j = 0; j < untreated.Count; j++)
                        {
                            Hediff h = untreated[j];
                            // 0.05 per day once past four days, clamped to the def's maxSeverity.
                            h.Severity = Mathf.Min(h.def.maxSeverity, h.Severity + 0.05f);
                        }
                    }
                }
                // Rolled for every opted-in patient, including those treated recently, because the
                // breakthrough branch needs them.
                TryWardIncident(p, elapsed);
            }
            PruneStaleEntries();
        }

        /// One low-probability per-day roll: a recovering, recently treated patient gets a small chance of a
        /// breakthrough (fully stabilised, a relieved thought); a long-neglected patient gets a chance of a
        /// berserk outburst instead, each with a letter.
        private void TryWardIncident(Pawn p, int ticksSinceTreated)
        {
            Hediff recovery = p.health.hediffSet.GetFirstHediffOfDef(WardDefOf.Ward_Recovery);
            // Breakthrough only for patients at least 40% recovered, not yet stable and treated
            // within two days; 8% per day.
            if (recovery != null && recovery.Severity >= 0.4f && recovery.Severity < 0.999f
                && ticksSinceTreated < NeglectAfterTicks
                && Rand.Chance(0.08f))
            {
                recovery.Severity = 1f;
                p.needs?.mood?.thoughts?.memories?.TryGainMemory(WardDefOf.Ward_Breakthrough);
                Find.LetterStack.ReceiveLetter("Breakthrough", $"{p.LabelShortCap} had a breakthrough in the ward and has stabilised — ready to be discharged.", LetterDefOf.PositiveEvent, new LookTargets(p));
                // Returns so a patient never gets both a breakthrough and an outburst on one day.
                return;
            }
            if (ticksSinceTreated >= EscalateAfterTicks && !p.InMentalState)
            {
                // 15% per day once four days untreated; the letter is sent only if the mental
                // state actually started.
                if (p.mindState?.mentalStateHandler != null && Rand.Chance(0.15f)
                    && p.mindState.mentalStateHandler.TryStartMentalState(MentalStateDefOf.Berserk, "left untreated in the ward"))
                {
                    Find.LetterStack.ReceiveLetter("Violent episode", $"{p.LabelShortCap}, left untreated in the ward, has had a violent episode.", LetterDefOf.ThreatSmall, new LookTargets(p));
                }
            }
        }

        private void PruneStaleEntries()
        {
            // Removals are collected first because the dictionary cannot be changed while it is
            // being enumerated.
            List<Pawn> gone = null;
            foreach (var kvp in lastTreatedTick)
            {
                Pawn p = kvp.Key;
                if (p == null || p.Dead || p.Destroyed || !p.IsPrisonerOfColony)
                {
                    gone ??= new List<Pawn>();
                    gone.Add(p);
                }
            }
            if (gone != null) for (int i = 0; i < gone.Count; i++) lastTreatedTick.Remove(gone[i]);
        }

        public override void ExposeData()
        {
            base.ExposeData();
            // Pawns saved by reference; a pawn missing on load resolves to a null key.
            Scribe_Collections.Look(ref lastTreatedTick, "lastTreatedTick", LookMode.Reference, LookMode.Value, ref tmpPawns, ref tmpTicks);
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                // An old save without this field leaves the dictionary null, so it is recreated
                // here.
                if (lastTreatedTick == null) lastTreatedTick = new Dictionary<Pawn, int>();
                else lastTreatedTick.RemoveAll(kvp => kvp.Key == null); // cross-ref to a pawn that's gone since the save — drop it
            }
        }
    }
}
