/*
 * Drives the map's neglect tracker, the discharge alert and the inspect line by ticking whole game
 * days. The neglect tests cover escalation for an untreated patient, a breakthrough under daily
 * treatment, and per-pawn clocks surviving a save and load. The discharge tests cover which
 * patients the alert lists and how the inspect line is built.
 */
using Contraband;
using RimWorld;
using Verse;
using Xunit;

namespace Ward.Tests
{
    public class NeglectTests
    {
        [Fact]
        public void AnUntreatedPatientIsNeglectedThenWorsensThenBreaks()
        {
            Pawn p = new Colony().Patient(addiction: 0.5f);
            // First seen at the end of day 1; two days untreated at the end of day 3.
            Colony.TickDays(2);
            Assert.DoesNotContain(WardDefOf.Ward_Neglected, p.needs.mood.thoughts.memories.Memories);
            Colony.TickDays(1);
            Assert.Contains(WardDefOf.Ward_Neglected, p.needs.mood.thoughts.memories.Memories);
            Assert.Equal(0.5f, Colony.Severity(p, Colony.Addiction));
            // Two more untreated days raise the addiction from 0.5 to 0.55.
            Colony.TickDays(2);
            Assert.Equal(0.55f, Colony.Severity(p, Colony.Addiction), 4);
            // Ten further days bring exactly one "Violent episode" letter and a berserk state.
            Colony.TickDays(10);
            Assert.Equal("Violent episode", Assert.Single(Find.LetterStack.letters).label);
            Assert.Same(MentalStateDefOf.Berserk, p.mindState.mentalStateHandler.CurStateDef);
        }

        [Fact]
        public void ARecoveringRecentlyTreatedPatientMayBreakThrough()
        {
            var colony = new Colony();
            Pawn p = colony.Patient();
            TreatmentProgram.AdvanceRecovery(p, WardDefOf.Ward_Recovery, 0.5f);
            // Treatment is reported before each day's ticks, so the patient is never neglected.
            // The loop stops at the first letter or after 60 days, and Colony's fixed random seed
            // keeps the outcome repeatable.
            for (int day = 0; day < 60 && Find.LetterStack.letters.Count == 0; day++)
            {
                colony.map.GetComponent<MapComponent_WardNeglect>().NotifyTreated(p);
                Colony.TickDays(1);
            }
            Assert.Equal("Breakthrough", Assert.Single(Find.LetterStack.letters).label);
            // The breakthrough takes recovery from 0.5 straight to 1.
            Assert.Equal(1f, Colony.Severity(p, WardDefOf.Ward_Recovery));
        }

        [Fact]
        public void ClocksComeBackAfterALoadWithoutPawnsGoneSinceTheSave()
        {
            var colony = new Colony();
            Pawn kept = colony.Patient(), gone = colony.Patient(4, 2);
            var tracker = colony.map.GetComponent<MapComponent_WardNeglect>();
            tracker.NotifyTreated(kept);
            tracker.NotifyTreated(gone);
            Colony.TickDays(1);
            var saved = Scribe.SaveToMemory(tracker);
            // This patient is destroyed after the save, so the loaded tracker drops its clock and
            // returns null for it, while the kept patient still reads 1 day.
            gone.Destroy();
            var loaded = new MapComponent_WardNeglect(colony.map);
            Scribe.LoadFromMemory(loaded, saved);
            Assert.Equal(1f, loaded.DaysSinceTreated(kept));
            Assert.Null(loaded.DaysSinceTreated(gone));
        }
    }

    public class DischargeTests
    {
        [Fact]
        public void TheAlertListsOnlyStabilisedPatients()
        {
            var colony = new Colony();
            var alert = new Alert_WardDischarge();
            Pawn stable = colony.Patient(), recovering = colony.Patient(4, 2);
            TreatmentProgram.AdvanceRecovery(recovering, WardDefOf.Ward_Recovery, 0.9f);
            // A recovery of 0.9 is not stabilised, so nothing is reported.
            Assert.False(alert.GetReport().active);
            TreatmentProgram.AdvanceRecovery(stable, WardDefOf.Ward_Recovery, 1f);
            Assert.Equal(new[] { stable }, alert.GetReport().culprits);
            // With the ward setting off, the alert goes inactive even with a stabilised patient.
            InstitutionSettings.ward = false;
            Assert.False(alert.GetReport().active);
        }

        [Fact]
        public void TheInspectLineShowsTheTreatmentStateAndNeglect()
        {
            Pawn p = new Colony().Patient();
            Assert.Equal("Psychiatric care: awaiting treatment", p.GetInspectString());
            TreatmentProgram.AdvanceRecovery(p, WardDefOf.Ward_Recovery, 0.6f);
            Assert.Equal("Psychiatric care: recovering (60%)", p.GetInspectString());
            // Adding 0.4 to 0.6 gives 1, which makes the patient stabilised; three untreated days
            // then read as 2d, matching the day count in the neglect test.
            TreatmentProgram.AdvanceRecovery(p, WardDefOf.Ward_Recovery, 0.4f);
            Colony.TickDays(3);
            Assert.Equal("Psychiatric care: stabilised — ready for discharge — neglected (2d untreated)", p.GetInspectString());
            InstitutionSettings.ward = false;
            // Turning the ward setting off removes the whole line and leaves an empty string.
            Assert.Equal("", p.GetInspectString());
        }
    }
}
