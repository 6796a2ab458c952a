using RimWorld;
using Verse;

namespace Ward
{
    /// The Treatment Ward is a room of its own: at least one treatment station plus a prisoner bed.
    /// Score scales with the bed count so a bigger ward out-scores a single cell if both happen to be
    /// candidates.
    public class RoomRoleWorker_PsychWard : RoomRoleWorker
    {
        public override float GetScore(Room room)
        {
            int beds = 0;
            int stations = 0;
            var things = room.ContainedAndAdjacentThings;
            for (int i = 0; i < things.Count; i++)
            {
                Thing t = things[i];
                if (t.def == WardDefOf.Ward_TreatmentStation)
                {
                    stations++;
                }
                else if (t is Building_Bed b && b.ForPrisoners)
                {
                    beds++;
                }
            }
            // Both a station and a prisoner bed are required; either missing means this role
            // scores zero.
            if (stations == 0 || beds == 0) return 0f;
            // Large multiplier so the ward outranks other roles; each extra prisoner bed adds
            // another million.
            return 1000000f * beds;
        }
    }
}
