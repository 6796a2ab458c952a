/*
 * Holds the mod's defs in static fields that RimWorld's DefOf binding fills by matching each field
 * name to a defName. Renaming a field or a def breaks that match.
 */
using RimWorld;
using Verse;

namespace Ward
{
    [DefOf]
    public static class WardDefOf
    {
        public static PrisonerInteractionModeDef Ward_PsychiatricCare;
        public static WorkGiverDef Ward_WardenPsychiatricCare;
        public static WorkGiverDef Ward_WardenAdministerSedative;
        public static JobDef Ward_ProvidePsychiatricCare;
        public static JobDef Ward_AdministerSedative;
        public static HediffDef Ward_UnderTreatment;
        public static HediffDef Ward_Recovery;
        public static HediffDef Ward_Sedated;
        public static ThingDef Ward_Sedative;
        public static ThoughtDef Ward_Counselled;
        public static ThoughtDef Ward_Recovering;
        public static ThoughtDef Ward_Breakthrough;
        public static ThoughtDef Ward_Neglected;
        public static ThingDef Ward_TreatmentStation;
        public static RoomRoleDef Ward_PsychWard;

        static WardDefOf()
        {
            // Reading a field before the binding runs triggers a warning here, so early access is
            // caught rather than silently returning null.
            DefOfHelper.EnsureInitializedInCtor(typeof(WardDefOf));
        }
    }
}
