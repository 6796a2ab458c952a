// Stands in for the game: the world (Find, ticks, maps and their components, rooms, letters), a
// seeded Rand and an in-memory save. Written from what the mod calls, not from the game.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public static class Find
    {
        public static List<Map> Maps = new List<Map>();
        public static TickManager TickManager = new TickManager();
        public static LetterStack LetterStack = new LetterStack();

        /// Starts a new game: no maps, tick 0, no letters, no reservations.
        public static void NewGame()
        {
            Maps = new List<Map>();
            TickManager = new TickManager();
            LetterStack = new LetterStack();
            Verse.AI.ReservationUtility.reserved.Clear();
        }
    }

    public class TickManager
    {
        public int TicksGame;

        /// <summary>
        /// Only map components tick here; the game also ticks things, pawns and their needs on each
        /// tick.
        /// </summary>
        public void DoSingleTick()
        {
            TicksGame++;
            foreach (Map map in Find.Maps)
            {
                map.components.ForEach(c => c.MapComponentTick());
            }
        }
    }

    public record Letter(string label, string text, LetterDef def, LookTargets lookTargets);
    public record LookTargets(Thing thing);

    public class LetterStack
    {
        public List<Letter> letters = new List<Letter>();

        /// <summary>
        /// Only records the letter; the game also shows it to the player.
        /// </summary>
        public void ReceiveLetter(string label, string text, LetterDef def, LookTargets lookTargets) => letters.Add(new Letter(label, text, def, lookTargets));
    }

    public static class GenDate
    {
        public const int TicksPerDay = 60000;
    }

    /// A map of the current game: made, it joins Find.Maps with one of each map component.
    public class Map
    {
        public List<Thing> things = new List<Thing>();
        public List<Room> rooms = new List<Room>();
        public List<MapComponent> components;
        public MapPawns mapPawns;

        public Map()
        {
            mapPawns = new MapPawns(this);
            components = LoadedModManager.types.Where(t => t.IsSubclassOf(typeof(MapComponent)) && !t.IsAbstract)
                .Select(t => (MapComponent)Activator.CreateInstance(t, this)).ToList();
            Find.Maps.Add(this);
        }

        public T GetComponent<T>() where T : MapComponent => components.OfType<T>().FirstOrDefault();
    }

    public class MapPawns
    {
        private readonly Map map;
        public MapPawns(Map map) => this.map = map;
        public List<Pawn> PrisonersOfColonySpawned => map.things.OfType<Pawn>().Where(p => p.IsPrisonerOfColony).ToList();
    }

    public abstract class MapComponent : IExposable
    {
        public Map map;
        public MapComponent(Map map) => this.map = map;
        public virtual void MapComponentTick() { }
        public virtual void ExposeData() { }
    }

    public record struct IntVec3(int x, int z)
    {
        public int DistanceToSquared(IntVec3 o) => (x - o.x) * (x - o.x) + (z - o.z) * (z - o.z);
    }

    /// <summary>
    /// Takes inclusive corner coordinates, where the game's CellRect constructor takes minX, minZ,
    /// width and height; (0, 0, 6, 6) here spans seven cells a side.
    /// </summary>
    public record struct CellRect(int minX, int minZ, int maxX, int maxZ)
    {
        public bool Contains(IntVec3 c) => c.x >= minX && c.x <= maxX && c.z >= minZ && c.z <= maxZ;
        public CellRect ExpandedBy(int n) => new CellRect(minX - n, minZ - n, maxX + n, maxZ + n);
    }

    public enum RegionType { Set_All }

    /// An indoor room: a rectangle of cells on a map.
    public class Room
    {
        public Map map;
        public CellRect rect;
        public bool PsychologicallyOutdoors;

        public Room(Map map, CellRect rect)
        {
            this.map = map;
            this.rect = rect;
            map.rooms.Add(this);
        }

        public List<Thing> ContainedAndAdjacentThings => map.things.Where(t => rect.ExpandedBy(1).Contains(t.Position)).ToList();

        /// The role whose worker scores highest above 0, or null.
        public RoomRoleDef Role => DefDatabase<RoomRoleDef>.AllDefs.Select(d => (def: d, score: d.Worker.GetScore(this)))
            .Where(r => r.score > 0f).OrderByDescending(r => r.score).Select(r => r.def).FirstOrDefault();
    }

    /// <summary>
    /// A cell in no listed rectangle gives null here, whereas in the game open ground still belongs
    /// to an outdoors room.
    /// </summary>
    public static class RegionAndRoomQuery
    {
        /// The room holding the thing's cell, or null outdoors.
        public static Room GetRoom(this Thing thing, RegionType type = RegionType.Set_All) => thing.Map?.rooms.FirstOrDefault(r => r.rect.Contains(thing.Position));
    }

    public static class Rand
    {
        private static Random random = new Random(0);
        public static int Seed { set => random = new Random(value); }
        public static bool Chance(float chance) => random.NextDouble() < chance;
    }

    public interface IExposable
    {
        void ExposeData();
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars, PostLoadInit }
    public enum LookMode { Value, Reference }

    /// Saves to and loads from memory: a saved object is a dictionary of labelled values, and
    /// references are kept by load id, resolved on load against the things on the maps.
    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static Dictionary<string, object> node;

        /// <summary>
        /// Keeps the save as an in-memory dictionary, where the game's Scribe writes and reads XML
        /// files.
        /// </summary>
        public static Dictionary<string, object> SaveToMemory(IExposable obj)
        {
            node = new Dictionary<string, object>();
            Run(obj, LoadSaveMode.Saving);
            return node;
        }

        public static void LoadFromMemory(IExposable obj, Dictionary<string, object> saved)
        {
            node = saved;
            Run(obj, LoadSaveMode.LoadingVars);
            Run(obj, LoadSaveMode.PostLoadInit);
        }

        private static void Run(IExposable obj, LoadSaveMode runMode)
        {
            mode = runMode;
            obj.ExposeData();
            mode = LoadSaveMode.Inactive;
        }
    }

    public static class Scribe_Collections
    {
        /// On load the keys and values are resolved into the working lists, then paired up again.
        public static void Look<K, V>(ref Dictionary<K, V> dict, string label, LookMode keyMode, LookMode valueMode, ref List<K> keysWorkingList, ref List<V> valuesWorkingList)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                Scribe.node[label] = dict?.Select(kv => (Save(kv.Key, keyMode), Save(kv.Value, valueMode))).ToList();
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                dict = null;
                if (Scribe.node.GetValueOrDefault(label) is not List<(object, object)> saved) return;
                keysWorkingList = saved.Select(s => Load(s.Item1, keyMode) is K k ? k : default).ToList();
                valuesWorkingList = saved.Select(s => (V)Load(s.Item2, valueMode)).ToList();
                dict = new Dictionary<K, V>();
                for (int i = 0; i < saved.Count; i++)
                {
                    // A reference that no longer resolves can't be a dictionary key; it is dropped.
                    if (keysWorkingList[i] != null) dict[keysWorkingList[i]] = valuesWorkingList[i];
                }
            }
        }

        private static object Save(object value, LookMode mode) => mode == LookMode.Reference ? ((Thing)value).GetUniqueLoadID() : value;

        private static object Load(object saved, LookMode mode) => mode == LookMode.Reference
            ? Find.Maps.SelectMany(m => m.things).FirstOrDefault(t => t.GetUniqueLoadID() == (string)saved) : saved;
    }

    public static class GenCollection
    {
        public static void RemoveAll<K, V>(this Dictionary<K, V> dict, Predicate<KeyValuePair<K, V>> match)
        {
            foreach (var kv in dict.Where(kv => match(kv)).ToList()) dict.Remove(kv.Key);
        }
    }

    public static class GenText
    {
        public static bool NullOrEmpty(this string s) => string.IsNullOrEmpty(s);
        public static string TrimEndNewlines(this string s) => s.TrimEnd('\r', '\n');
    }

    public readonly record struct TaggedString(string RawText)
    {
        public static implicit operator TaggedString(string s) => new TaggedString(s);
        public static implicit operator string(TaggedString s) => s.RawText;
        public override string ToString() => RawText;
    }
}

namespace UnityEngine
{
    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
    }
}
