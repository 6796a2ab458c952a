// Stands in for the game: defs, their database, the XML loader that loads a mod, DefOf filling and
// startup constructors. Written from what the mod calls, not from the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;

namespace Verse
{
    public class Def
    {
        public string defName, label;
    }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(Thing);
    }

    public class HediffDef : Def
    {
        public float maxSeverity = float.MaxValue;
    }

    public class JobDef : Def
    {
        public Type driverClass;
    }

    public class WorkGiverDef : Def
    {
        public Type giverClass;
        public WorkTypeDef workType;
        private WorkGiver worker;
        public WorkGiver Worker => worker ??= MakeWorker();

        private WorkGiver MakeWorker()
        {
            var w = (WorkGiver)Activator.CreateInstance(giverClass);
            w.def = this;
            return w;
        }
    }

    public class RoomRoleDef : Def
    {
        public Type workerClass;
        private RoomRoleWorker worker;
        public RoomRoleWorker Worker => worker ??= (RoomRoleWorker)Activator.CreateInstance(workerClass);
    }

    public class SkillDef : Def { }
    public class InteractionDef : Def { }
    public class MentalStateDef : Def { }
    public class LetterDef : Def { }

    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute { }

    public static class DefDatabase<T> where T : Def
    {
        public static IEnumerable<T> AllDefs => LoadedModManager.defs.OfType<T>();
        /// <summary>
        /// A missing name gives null silently here, whereas the game's GetNamed also logs an error
        /// by default.
        /// </summary>
        public static T GetNamed(string defName) => AllDefs.FirstOrDefault(d => d.defName == defName);
    }

    /// Loads a mod as the game does: its About/About.xml, every def in Defs/*.xml, then its DefOf
    /// classes and its [StaticConstructorOnStartup] classes.
    public static class LoadedModManager
    {
        internal static readonly List<Def> defs = new List<Def> { WorkTypeDefOf.Warden };
        internal static List<Type> types = typeof(Def).Assembly.GetTypes().ToList();
        private static readonly List<string> loaded = new List<string>();

        /// Loads the mod at `root`, whose code is `modAssembly`; returns its name. Loading the same
        /// mod again does nothing.
        public static string LoadMod(string root, Assembly modAssembly)
        {
            string name = XDocument.Load(Path.Combine(root, "About", "About.xml")).Root.Element("name").Value;
            if (loaded.Contains(root)) return name;
            loaded.Add(root);
            Type[] modTypes = modAssembly.GetTypes();
            types.AddRange(modTypes);
            // Every def is made first, so a reference to a def defined later in the files resolves.
            var elements = Directory.GetFiles(Path.Combine(root, "Defs"), "*.xml")
                .SelectMany(f => XDocument.Load(f).Root.Elements()).ToList();
            var made = elements.Select(e => (Def)Activator.CreateInstance(TypeNamed(e.Name.LocalName, typeof(Def)))).ToList();
            for (int i = 0; i < made.Count; i++) made[i].defName = elements[i].Element("defName")?.Value;
            defs.AddRange(made);
            for (int i = 0; i < made.Count; i++) Fill(made[i], elements[i]);
            DefOfHelper.binding = true;
            foreach (Type t in modTypes.Where(t => t.IsDefined(typeof(DefOfAttribute))))
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    f.SetValue(null, DefNamed(f.FieldType, f.Name));
                }
            }
            foreach (Type t in modTypes.Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            }
            return name;
        }

        /// <summary>
        /// Only child elements are read, so the Abstract and ParentName attributes that the game
        /// uses for def inheritance have no effect here.
        /// </summary>
        private static void Fill(object target, XElement element)
        {
            foreach (XElement child in element.Elements())
            {
                // An unknown field throws and stops the whole load here, where the game logs an
                // XML error and keeps loading.
                FieldInfo field = target.GetType().GetField(child.Name.LocalName)
                    ?? throw new InvalidDataException($"{element.Name} has no field {child.Name}");
                field.SetValue(target, Parse(field.FieldType, child));
            }
        }

        private static object Parse(Type type, XElement element)
        {
            string text = element.Value.Trim();
            if (type == typeof(string)) return text;
            if (type == typeof(Type)) return TypeNamed(text, typeof(object));
            if (type.IsEnum) return Enum.Parse(type, text);
            if (typeof(Def).IsAssignableFrom(type)) return DefNamed(type, text);
            if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            object value = Activator.CreateInstance(type);
            if (value is IList list)
            {
                foreach (XElement li in element.Elements("li")) list.Add(Parse(type.GetGenericArguments()[0], li));
            }
            else
            {
                Fill(value, element);
            }
            return value;
        }

        private static Type TypeNamed(string name, Type baseType)
        {
            return types.FirstOrDefault(t => (t.FullName == name || t.Name == name) && baseType.IsAssignableFrom(t))
                ?? throw new InvalidDataException($"no type {name}");
        }

        private static Def DefNamed(Type type, string defName)
        {
            return defs.FirstOrDefault(d => type.IsInstanceOfType(d) && d.defName == defName)
                ?? throw new InvalidDataException($"no {type.Name} named {defName}");
        }
    }
}

namespace RimWorld
{
    using Verse;

    public class ThoughtDef : Def
    {
        public List<ThoughtStage> stages = new List<ThoughtStage>();
    }

    public class ThoughtStage
    {
        public string label, description;
        public float baseMoodEffect;
    }

    public class PrisonerInteractionModeDef : Def { }
    public class WorkTypeDef : Def { }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefOfAttribute : Attribute { }

    public static class DefOfHelper
    {
        internal static bool binding;

        /// Warns when a DefOf class is touched before the loader fills it.
        public static void EnsureInitializedInCtor(Type defOf)
        {
            if (!binding) Console.Error.WriteLine($"warning: {defOf.Name} used before defs were loaded");
        }
    }

    // The game's own defs that the mod names, as plain instances.
    public static class SkillDefOf
    {
        /// <summary>
        /// These are fixed instances that no def database holds, where the game binds such fields
        /// to loaded defs; only the Warden work type is also put into the database, in
        /// LoadedModManager.defs.
        /// </summary>
        public static SkillDef Social = new SkillDef { defName = "Social" }, Medicine = new SkillDef { defName = "Medicine" };
    }

    public static class InteractionDefOf
    {
        public static InteractionDef DeepTalk = new InteractionDef { defName = "DeepTalk" };
    }

    public static class MentalStateDefOf
    {
        public static MentalStateDef Berserk = new MentalStateDef { defName = "Berserk" };
    }

    public static class LetterDefOf
    {
        public static LetterDef PositiveEvent = new LetterDef { defName = "PositiveEvent" }, ThreatSmall = new LetterDef { defName = "ThreatSmall" };
    }

    public static class WorkTypeDefOf
    {
        public static WorkTypeDef Warden = new WorkTypeDef { defName = "Warden" };
    }
}
