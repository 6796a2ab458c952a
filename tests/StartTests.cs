/*
 * Checks that loading the mod fills its defs, binds its worker and driver classes and patches the
 * inspect string. It then calls TreatmentProgram's static helpers directly on a patient, without
 * any job. Each test starts a new Colony, which loads the mod into a fresh game.
 */
using System.Reflection;
using Contraband;
using RimWorld;
using Verse;
using Xunit;

namespace Ward.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoadingTheModFillsWardDefOfRegistersItsClassesAndPatchesTheInspectString()
        {
            var colony = new Colony();
            // Every public field of WardDefOf must hold a def whose defName equals the field's
            // name; an unfilled field gives null through ?. and the check fails.
            foreach (FieldInfo field in typeof(WardDefOf).GetFields())
            {
                Assert.Equal(field.Name, ((Def)field.GetValue(null))?.defName);
            }
            Assert.IsType<WorkGiver_Warden_PsychiatricCare>(WardDefOf.Ward_WardenPsychiatricCare.Worker);
            Assert.IsType<WorkGiver_Warden_Sedate>(WardDefOf.Ward_WardenAdministerSedative.Worker);
            Assert.Equal(typeof(JobDriver_PsychiatricCare), WardDefOf.Ward_ProvidePsychiatricCare.driverClass);
            Assert.Equal(typeof(JobDriver_AdministerSedative), WardDefOf.Ward_AdministerSedative.driverClass);
            Assert.IsType<RoomRoleWorker_PsychWard>(WardDefOf.Ward_PsychWard.Worker);
            // A new patient's inspect string that opens with this prefix shows the patch is in
            // effect.
            Assert.StartsWith("Psychiatric care: ", colony.Patient().GetInspectString());
        }
    }

    public class TreatmentProgramTests
    {
        [Fact]
        public void ReductionRemovesAConditionThatReachesZeroAndLowersTheOthers()
        {
            // The 0.04 condition falls to zero and is removed, while the 0.5 one ends at 0.45, so
            // a single treatable condition is left.
            Pawn p = new Colony().Patient(addiction: 0.04f);
            p.health.AddHediff(new Hediff_Addiction { def = Colony.Addiction, Severity = 0.5f });
            TreatmentProgram.ReduceConditions(p, 0.5f);
            Assert.Equal(0.45f, Assert.Single(TreatmentProgram.TreatableConditions(p)).Severity, 4);
        }

        [Fact]
        public void RecoveryStopsAtOne()
        {
            Pawn p = new Colony().Patient();
            // Two 0.7 steps would total 1.4, but severity stops at 1.
            TreatmentProgram.AdvanceRecovery(p, WardDefOf.Ward_Recovery, 0.7f);
            TreatmentProgram.AdvanceRecovery(p, WardDefOf.Ward_Recovery, 0.7f);
            Assert.Equal(1f, Colony.Severity(p, WardDefOf.Ward_Recovery));
        }

        [Theory]
        [InlineData(true, 1f)]
        [InlineData(false, 0.5f)]
        public void OnlyARoomWithAStationAndAPrisonerBedIsAWardOfFullQuality(bool prisonerBed, float quality)
        {
            Pawn p = new Colony(prisonerBed).Patient();
            Assert.Equal(prisonerBed ? WardDefOf.Ward_PsychWard : null, p.GetRoom().Role);
            Assert.Equal(quality, TreatmentProgram.FacilityQuality(p));
        }
    }
}
