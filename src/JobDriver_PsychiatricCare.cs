using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace Ward
{
    /// A counsellor (any warden) sits down with the prisoner for a session: slowly reduces their
    /// treatable conditions, and over repeated sessions stabilises them. Skill-scaled: Social dominant,
    /// Medicine contributing.
    public class JobDriver_PsychiatricCare : JobDriver
    {
        /// <summary>
        /// At 60 ticks per second, 1200 ticks is 20 seconds of game time at normal speed.
        /// </summary>
        private const int SessionTicks = 1200;      // ~20s
        private const TargetIndex PatientInd = TargetIndex.A;
        private const TargetIndex StationInd = TargetIndex.B;

        private Pawn Patient => (Pawn)job.GetTarget(PatientInd).Thing;

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            // Both patient and station are held for the whole session so no second counsellor uses
            // either.
            return pawn.Reserve(job.GetTarget(PatientInd), job, 1, -1, null, errorOnFailed)
                && pawn.Reserve(job.GetTarget(StationInd), job, 1, -1, null, errorOnFailed);
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            this.FailOnDespawnedNullOrForbidden(PatientInd);
            this.FailOnDespawnedNullOrForbidden(StationInd);
            this.FailOn(() => !Patient.IsPrisonerOfColony);
            this.FailOn(() => !Patient.guest.IsInteractionEnabled(WardDefOf.Ward_PsychiatricCare));
            this.FailOn(() => !Patient.Awake() || Patient.InMentalState);
            yield return Toils_Goto.GotoThing(PatientInd, PathEndMode.ClosestTouch)
                .FailOnDespawnedNullOrForbidden(PatientInd);
            Toil wait = Toils_General.Wait(SessionTicks, PatientInd).FailOnCannotTouch(PatientInd, PathEndMode.ClosestTouch);
            wait.WithProgressBarToilDelay(PatientInd);
            wait.socialMode = RandomSocialMode.Off;
            // Skill XP during the wait goes to Social; the fixed 60 XP after the session is on top
            // of that.
            wait.activeSkill = () => SkillDefOf.Social;
            yield return wait;
            yield return Toils_General.Do(ApplyTreatment);
        }

        /// Treats the session subject fully, plus — if they're sitting in the same treatment room — each
        /// other awake Ward patient in the room at a partial (40%) effect, so one counsellor can run a
        /// group session rather than one patient a time. The effect is driven here; DeepTalk is kept just
        /// for the vanilla "talked" feel, and not credited as the source of cure.
        private void ApplyTreatment()
        {
            Pawn p = Patient;
            if (p == null || p.Dead) return;
            int socialLevel = pawn.skills?.GetSkill(SkillDefOf.Social)?.Level ?? 0;
            int medicineLevel = pawn.skills?.GetSkill(SkillDefOf.Medicine)?.Level ?? 0;
            // Weighted skill on a 0-20 scale: Social 10 and Medicine 20 give 7 + 6 = 13.
            float skill = 0.7f * socialLevel + 0.3f * medicineLevel;
            RunSession(p, skill, 1f);
            Room room = p.GetRoom(RegionType.Set_All);
            // Group credit only indoors; an outdoor patient is treated alone.
            if (room != null && !room.PsychologicallyOutdoors)
            {
                List<Thing> roomThings = room.ContainedAndAdjacentThings;
                for (int i = 0; i < roomThings.Count; i++)
                {
                    // Excludes the main patient, who was already treated at full strength, and
                    // skips asleep or breaking co-patients.
                    if (roomThings[i] is Pawn other && other != p
                        && WardUtility.IsPsychCarePatient(other) && other.Awake() && !other.InMentalState)
                    {
                        // Co-patients get 40% of every effect, including alliance, reduction and
                        // any Recovery step.
                        RunSession(other, skill, 0.4f);
                    }
                }
            }
            // Vanilla DeepTalk kept as flavour only; the actual recovery is what RunSession does above.
            pawn.interactions?.TryInteractWith(p, InteractionDefOf.DeepTalk);
            pawn.skills?.Learn(SkillDefOf.Social, 60f);
        }

        /// One patient's share of a session: the initial therapeutic alliance (Ward_UnderTreatment) on a
        /// fresh treat, disorder reduction, an improved-mood thought, and — when nothing's left to treat —
        /// a step of Recovery. `strength` scales the effect for group sessions (1.0 = the one actively
        /// treated; partial for co-patients).
        private void RunSession(Pawn patient, float skill, float strength)
        {
            if (patient == null || patient.Dead) return;
            float facilityQuality = WardUtility.WardQualityFactor(patient);
            // Alliance runs 0.2 at skill 0 to 0.5 at skill 20 before quality and strength; skill
            // 13 at quality 1 gives 0.2 + 0.65*0.3 = 0.395.
            float alliance = (0.2f + (skill / 20f) * 0.3f) * facilityQuality * strength;
            Hediff ut = patient.health.hediffSet.GetFirstHediffOfDef(WardDefOf.Ward_UnderTreatment);
            if (ut == null)
            {
                ut = HediffMaker.MakeHediff(WardDefOf.Ward_UnderTreatment, patient);
                ut.Severity = alliance;
                patient.health.AddHediff(ut);
            }
            else
            {
                // Capped at 1 so repeated sessions cannot push the hediff past full severity.
                ut.Severity = Mathf.Min(1f, ut.Severity + alliance);
            }
            // Immediate relief — one positive thought per session.
            patient.needs?.mood?.thoughts?.memories?.TryGainMemory(WardDefOf.Ward_Counselled, pawn);
            // Reduction runs 0.5 at skill 0 to 1.0 at skill 20; skill 13 gives 0.825 at full
            // strength.
            float reduction = (0.5f + (skill / 20f) * 0.5f) * facilityQuality * strength;
            Contraband.TreatmentProgram.ReduceConditions(patient, reduction);
            // Checked after ReduceConditions, so a session that clears the last condition also
            // grants its first Recovery step.
            if (!Contraband.TreatmentProgram.HasTreatableCondition(patient))
            {
                // At quality 1 a full session adds 0.15, so about seven such sessions reach the
                // stabilised level.
                Contraband.TreatmentProgram.AdvanceRecovery(patient, WardDefOf.Ward_Recovery, 0.15f * facilityQuality * strength);
                patient.needs?.mood?.thoughts?.memories?.TryGainMemory(WardDefOf.Ward_Recovering);
            }
            // Record the contact on the neglect timer — stops this patient from accruing "I've been left
            // untreated" for a while. Co-patients in a group session get it too.
            patient.Map?.GetComponent<MapComponent_WardNeglect>()?.NotifyTreated(patient);
        }
    }
}
