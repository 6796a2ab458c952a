/*
 * Exercises the two warden work givers end to end: each test builds a fresh Colony and asks a work
 * giver for a job on a patient through Colony.Offer. The session tests then run that job as the
 * warden with JobDriver.Run. Counselling tests check when the care job is offered and what one
 * session does to the patient, to a co-patient and to the warden's skill. Sedation tests check
 * which sedative is chosen and what is left after sedating.
 */
using Contraband;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

namespace Ward.Tests
{
    public class CounsellingTests
    {
        [Fact]
        public void OfferTargetsThePatientAndTheStationOnlyWhenASessionCanRun()
        {
            var colony = new Colony();
            Pawn p = colony.Patient();
            WorkGiverDef giver = WardDefOf.Ward_WardenPsychiatricCare;
            Job job = colony.Offer(giver, p);
            Assert.Same(WardDefOf.Ward_ProvidePsychiatricCare, job.def);
            Assert.Same(p, job.targetA.Thing);
            Assert.Same(colony.station, job.targetB.Thing);
            // Each blocking condition is turned off alone and restored before the next, so every
            // null result comes from that one condition: the care mode, wakefulness, an
            // unforbidden station, then the ward setting.
            p.guest.interactionMode = null;
            Assert.Null(colony.Offer(giver, p));
            p.guest.interactionMode = WardDefOf.Ward_PsychiatricCare;
            p.asleep = true;
            Assert.Null(colony.Offer(giver, p));
            p.asleep = false;
            colony.station.forbidden = true;
            Assert.Null(colony.Offer(giver, p));
            colony.station.forbidden = false;
            // This is left false, and the next Colony constructor sets it back to true.
            InstitutionSettings.ward = false;
            Assert.Null(colony.Offer(giver, p));
        }

        [Fact]
        public void SessionTreatsThePatientAndGivesACoPatientFortyPercent()
        {
            var colony = new Colony();
            Pawn p = colony.Patient(addiction: 0.5f);
            // At (4,2) the second patient stands in the same 6x6 room as the first and has no
            // addiction.
            Pawn other = colony.Patient(4, 2);
            Assert.True(JobDriver.Run(colony.warden, colony.Offer(WardDefOf.Ward_WardenPsychiatricCare, p)));
            // Skill 10 in a full-quality ward: alliance 0.35, the addiction down by 0.075.
            Assert.Equal(0.35f, Colony.Severity(p, WardDefOf.Ward_UnderTreatment), 4);
            Assert.Contains(WardDefOf.Ward_Counselled, p.needs.mood.thoughts.memories.Memories);
            Assert.Equal(0.425f, Colony.Severity(p, Colony.Addiction), 4);
            // A reading of zero days right after the session shows the run reported the treatment
            // to the map's neglect tracker.
            Assert.Equal(0f, colony.map.GetComponent<MapComponent_WardNeglect>().DaysSinceTreated(p));
            // The co-patient gets 0.4 × 0.35 = 0.14 alliance.
            Assert.Equal(0.4f * 0.35f, Colony.Severity(other, WardDefOf.Ward_UnderTreatment), 4);
            // The co-patient has no condition left, so gains 40% of a Recovery step.
            Assert.Equal(0.4f * 0.15f, Colony.Severity(other, WardDefOf.Ward_Recovery), 4);
            Assert.Equal(60f, colony.warden.skills.GetSkill(SkillDefOf.Social).xpSinceLastLevel);
        }

        [Fact]
        public void SessionFailsWhenThePatientLeavesTheMode()
        {
            var colony = new Colony();
            Pawn p = colony.Patient();
            Job job = colony.Offer(WardDefOf.Ward_WardenPsychiatricCare, p);
            // The mode is cleared after the job was offered, so the run must check it again; it
            // fails and adds no treatment hediff.
            p.guest.interactionMode = null;
            Assert.False(JobDriver.Run(colony.warden, job));
            Assert.False(p.health.hediffSet.HasHediff(WardDefOf.Ward_UnderTreatment));
        }
    }

    public class SedationTests
    {
        private static Thing Sedative(Colony colony, int x, int z)
        {
            return GenSpawn.Spawn(ThingMaker.MakeThing(WardDefOf.Ward_Sedative), new IntVec3(x, z), colony.map);
        }

        [Fact]
        public void OfferPicksTheSedativeNearestThePatientOnlyCloseToABreak()
        {
            var colony = new Colony();
            Pawn p = colony.Patient();
            WorkGiverDef giver = WardDefOf.Ward_WardenAdministerSedative;
            // This sedative is near the warden at (9,9) but far from the patient at (2,2), so
            // picking the one at (3,3) shows distance is measured from the patient.
            Sedative(colony, 9, 8);
            Thing near = Sedative(colony, 3, 3);
            // Mood 0.5 gets no job and 0.4 does, so the threshold lies between them.
            p.needs.mood.CurLevel = 0.5f;
            Assert.Null(colony.Offer(giver, p));
            p.needs.mood.CurLevel = 0.4f;
            Job job = colony.Offer(giver, p);
            Assert.Same(p, job.targetA.Thing);
            Assert.Same(near, job.targetB.Thing);
            p.health.AddHediff(HediffMaker.MakeHediff(WardDefOf.Ward_Sedated, p));
            Assert.Null(colony.Offer(giver, p));
        }

        [Fact]
        public void SedatingEndsWithThePatientSedatedAndTheDrugSpent()
        {
            var colony = new Colony();
            Pawn p = colony.Patient();
            p.needs.mood.CurLevel = 0.3f;
            Thing drug = Sedative(colony, 8, 8);
            Assert.True(JobDriver.Run(colony.warden, colony.Offer(WardDefOf.Ward_WardenAdministerSedative, p)));
            Assert.Equal(1f, Colony.Severity(p, WardDefOf.Ward_Sedated));
            Assert.True(drug.Destroyed);
            // The warden ends with empty hands because the carried sedative was used up.
            Assert.Null(colony.warden.carryTracker.CarriedThing);
        }
    }
}
