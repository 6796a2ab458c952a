/*
 * Runs a warden's sedation job. It reserves the patient (A) and the drug stack (B), walks to the
 * drug and picks it up, then walks to the patient. It waits 300 ticks there with a progress bar
 * and then calls Administer. The job's fail conditions are checked all the way through. If the
 * patient stops being a prisoner, enters a mental state or is already sedated, the job ends before
 * the injection.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace Ward
{
    /// Sedate a prisoner close to a mental break: reserve the patient (1) and the drug (2), walk to the drug
    /// and haul it, walk back, inject, spend it. Targets: patient at index 1, drug item at index 2.
    public class JobDriver_AdministerSedative : JobDriver
    {
        private const TargetIndex PatientInd = TargetIndex.A;
        private const TargetIndex DrugInd = TargetIndex.B;

        private Pawn Patient => (Pawn)job.GetTarget(PatientInd).Thing;

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            // Both reservations must succeed. Because of &&, the drug is not reserved if the
            // patient cannot be. The drug is reserved for job.count items, and the WorkGiver sets
            // that to 1.
            return pawn.Reserve(job.GetTarget(PatientInd), job, 1, -1, null, errorOnFailed)
                && pawn.Reserve(job.GetTarget(DrugInd), job, 1, job.count, null, errorOnFailed);
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            this.FailOnDespawnedNullOrForbidden(PatientInd);
            this.FailOn(() => !Patient.IsPrisonerOfColony);
            // If another warden sedates the patient first, this job ends here and does not give a
            // second dose.
            this.FailOn(() => Patient.InMentalState || Patient.health.hediffSet.HasHediff(WardDefOf.Ward_Sedated));
            yield return Toils_Goto.GotoThing(DrugInd, PathEndMode.ClosestTouch)
                .FailOnDespawnedNullOrForbidden(DrugInd);
            yield return Toils_Haul.StartCarryThing(DrugInd);
            yield return Toils_Goto.GotoThing(PatientInd, PathEndMode.ClosestTouch)
                .FailOnDespawnedNullOrForbidden(PatientInd);
            // The job fails if the patient moves out of touch range during the wait.
            Toil wait = Toils_General.Wait(300, PatientInd).FailOnCannotTouch(PatientInd, PathEndMode.ClosestTouch);
            wait.WithProgressBarToilDelay(PatientInd);
            yield return wait;
            yield return Toils_General.Do(Administer);
        }

        private void Administer()
        {
            Pawn p = Patient;
            // A dead or missing patient returns early, so the carried drug is not destroyed.
            if (p == null || p.Dead) return;
            Hediff h = p.health.hediffSet.GetFirstHediffOfDef(WardDefOf.Ward_Sedated);
            if (h == null)
            {
                h = HediffMaker.MakeHediff(WardDefOf.Ward_Sedated, p);
                h.Severity = 1f;
                p.health.AddHediff(h);
            }
            else
            {
                // Giving a dose to a patient who is already sedated sets the severity back to 1;
                // it does not add to it.
                h.Severity = 1f;
            }
            // The drug is used up only after the hediff has been applied.
            pawn.carryTracker?.CarriedThing?.Destroy(DestroyMode.Vanish);
        }
    }
}
