// Stand-in for Autodesk Revit's API: shared parameters. The shared parameter file (a real text file: groups
// and definitions with GUIDs), the document's bindings (BindingMap; each bound definition is kept as a
// SharedParameterElement with its categories), categories and category sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    /// <summary>A shared parameter bound in a document: its GUID, name, spec, and the categories it is bound to.</summary>
    public class SharedParameterElement : Element
    {
        [JsonProperty] internal Guid GuidValue;
        [JsonProperty] internal string SpecValue = "";
        [JsonProperty] internal string GroupValue = "";
        [JsonProperty] internal List<long> CategoryIdValues = new List<long>();

        public static SharedParameterElement Lookup(Document document, Guid guid) =>
            document.SharedParameters().FirstOrDefault(p => p.GuidValue == guid);

        internal bool IsBoundTo(long categoryId) => CategoryIdValues.Contains(categoryId);

        internal ParameterSpec Spec
        {
            get
            {
                ForgeTypeId spec = new ForgeTypeId(SpecValue);
                return new ParameterSpec
                {
                    Id = IdValue, Name = Name, Guid = GuidValue, Spec = spec, Storage = SpecTypeId.StorageOf(spec),
                    StoreKey = "s" + GuidValue.ToString("N"),
                };
            }
        }
    }

    public partial class Document
    {
        internal IEnumerable<SharedParameterElement> SharedParameters() => AllElements.OfType<SharedParameterElement>();

        public BindingMap ParameterBindings => new BindingMap(this);
        public Settings Settings => new Settings();
    }

    public abstract class Binding { }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
        public CategorySet Categories { get; set; }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding() : base(null) { }
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary>The document's parameter bindings (a view over its SharedParameterElements).</summary>
    public class BindingMap
    {
        readonly Document doc;
        internal BindingMap(Document doc) { this.doc = doc; }

        SharedParameterElement Find(Definition key)
        {
            if (key is ExternalDefinition ext) return SharedParameterElement.Lookup(doc, ext.GUID);
            return key == null ? null : doc.SharedParameters().FirstOrDefault(p => p.Name == key.Name);
        }

        public bool Contains(Definition key) => Find(key) != null;

        public Binding get_Item(Definition key)
        {
            SharedParameterElement p = Find(key);
            if (p == null) return null;
            CategorySet set = new CategorySet();
            foreach (long c in p.CategoryIdValues) set.Insert(Category.Of(c));
            // Every binding comes back as an InstanceBinding, because only the categories are
            // kept. Revit returns a TypeBinding for a definition that was bound by type.
            return new InstanceBinding(set);
        }

        public bool Insert(Definition key, Binding item) => Insert(key, item, GroupTypeId.Data);

        /// <summary>Binds an external definition to the binding's categories; false if it is already bound.</summary>
        public bool Insert(Definition key, Binding item, ForgeTypeId groupTypeId)
        {
            if (!(key is ExternalDefinition ext) || !(item is ElementBinding binding) || Find(key) != null) return false;
            doc.AddElement(new SharedParameterElement
            {
                NameValue = ext.Name, GuidValue = ext.GUID, SpecValue = ext.Spec.TypeId, GroupValue = groupTypeId?.TypeId ?? "",
                CategoryIdValues = binding.Categories.Cast<Category>().Select(c => c.Id.Value).Distinct().ToList(),
            });
            return true;
        }

        public bool ReInsert(Definition key, Binding item) => ReInsert(key, item, GroupTypeId.Data);

        /// <summary>Replaces the categories of a bound definition (binds it if it is not bound yet).</summary>
        public bool ReInsert(Definition key, Binding item, ForgeTypeId groupTypeId)
        {
            SharedParameterElement p = Find(key);
            if (p == null) return Insert(key, item, groupTypeId);
            if (!(item is ElementBinding binding)) return false;
            doc.NoteModified(p);
            p.CategoryIdValues = binding.Categories.Cast<Category>().Select(c => c.Id.Value).Distinct().ToList();
            return true;
        }
    }

    public class Category
    {
        static readonly Dictionary<long, string> Names = new Dictionary<long, string>
        {
            { (long)BuiltInCategory.OST_Rooms, "Rooms" },
            { (long)BuiltInCategory.OST_Floors, "Floors" },
            { (long)BuiltInCategory.OST_Levels, "Levels" },
            { (long)BuiltInCategory.OST_Views, "Views" },
            { (long)BuiltInCategory.OST_Schedules, "Schedules" },
            { (long)BuiltInCategory.OST_ProjectInformation, "Project Information" },
            { (long)BuiltInCategory.OST_ProjectBasePoint, "Project Base Point" },
            { (long)BuiltInCategory.OST_SharedBasePoint, "Survey Point" },
            { (long)BuiltInCategory.OST_ReferenceLines, "Reference Lines" },
            { (long)BuiltInCategory.OST_IOSModelGroups, "Model Groups" },
            { (long)BuiltInCategory.OST_RvtLinks, "RVT Links" },
        };

        Category(long id) { Id = new ElementId(id); }

        /// <summary>
        /// Only the categories listed above exist, and any other id gives null. Since
        /// CategorySet.Insert refuses null, a binding to another category loses it here, where
        /// Revit has a category for it.
        /// </summary>
        internal static Category Of(long id) => Names.ContainsKey(id) ? new Category(id) : null;

        public ElementId Id { get; }
        public string Name => Names[Id.Value];
    }

    public class Categories
    {
        internal Categories() { }
        public Category get_Item(BuiltInCategory categoryId) => Category.Of((long)categoryId);
    }

    public class Settings
    {
        internal Settings() { }
        public Categories Categories { get; } = new Categories();
    }

    public class CategorySet : IEnumerable
    {
        readonly List<Category> items = new List<Category>();
        public bool Insert(Category item)
        {
            if (item == null || items.Any(c => c.Id == item.Id)) return false;
            items.Add(item);
            return true;
        }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    // ---------------------------------------------------------------- the shared parameter file

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; Spec = dataType; }
        internal ForgeTypeId Spec;
        public string Name { get; set; }
        public Guid GUID { get; set; } = Guid.Empty;
        public bool Visible { get; set; } = true;
        public bool UserModifiable { get; set; } = true;
        public string Description { get; set; } = "";
    }

    /// <summary>A definition in the shared parameter file.</summary>
    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ForgeTypeId spec, Guid guid, DefinitionGroup group) : base(name, spec) { GUID = guid; OwnerGroup = group; }
        public Guid GUID { get; }
        public DefinitionGroup OwnerGroup { get; }
        internal bool Visible = true;
        internal bool UserModifiable = true;
        internal string Description = "";
    }

    /// <summary>
    /// The shared parameter file. Text, one record a line, tab-separated:
    /// "GROUP id name" and "PARAM guid name spec groupId visible description userModifiable".
    /// Every change is written back to the file at once.
    /// </summary>
    public class DefinitionFile
    {
        internal readonly string path;
        internal readonly List<DefinitionGroup> groups = new List<DefinitionGroup>();

        DefinitionFile(string path) { this.path = path; }

        public DefinitionGroups Groups => new DefinitionGroups(this);

        /// <summary>
        /// Fields are read by position in this stub's own layout. Revit's shared parameter files
        /// also carry a META record and a DATACATEGORY column before GROUP, so in a file written by
        /// Revit the fields after the data type would be misread.
        /// </summary>
        internal static DefinitionFile Open(string path)
        {
            DefinitionFile file = new DefinitionFile(path);
            Dictionary<string, DefinitionGroup> byId = new Dictionary<string, DefinitionGroup>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split('\t');
                if (f[0] == "GROUP" && f.Length >= 3)
                {
                    DefinitionGroup g = new DefinitionGroup(file, f[2]);
                    byId[f[1]] = g;
                    file.groups.Add(g);
                }
                else if (f[0] == "PARAM" && f.Length >= 8 && byId.TryGetValue(f[4], out DefinitionGroup g))
                {
                    g.definitions.Add(new ExternalDefinition(f[2], new ForgeTypeId(f[3]), new Guid(f[1]), g)
                    {
                        Visible = f[5] == "1", Description = f[6], UserModifiable = f[7] == "1",
                    });
                }
            }
            return file;
        }

        internal void Write()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("# Shared parameter file (Revit stand-in). Tab-separated records.");
            text.AppendLine("*GROUP\tID\tNAME");
            for (int i = 0; i < groups.Count; i++) text.AppendLine("GROUP\t" + (i + 1) + "\t" + groups[i].Name);
            text.AppendLine("*PARAM\tGUID\tNAME\tDATATYPE\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE");
            for (int i = 0; i < groups.Count; i++)
                foreach (ExternalDefinition d in groups[i].definitions)
                    text.AppendLine(string.Join("\t", "PARAM", d.GUID.ToString("D"), d.Name, d.Spec.TypeId, (i + 1).ToString(CultureInfo.InvariantCulture),
                        d.Visible ? "1" : "0", d.Description.Replace('\t', ' ').Replace('\n', ' '), d.UserModifiable ? "1" : "0"));
            File.WriteAllText(path, text.ToString());
        }
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        readonly DefinitionFile file;
        internal DefinitionGroups(DefinitionFile file) { this.file = file; }

        public DefinitionGroup get_Item(string name) => file.groups.FirstOrDefault(g => g.Name == name);

        public DefinitionGroup Create(string name)
        {
            if (get_Item(name) != null) throw new ArgumentException("A group named \"" + name + "\" already exists in the shared parameter file.");
            DefinitionGroup g = new DefinitionGroup(file, name);
            file.groups.Add(g);
            file.Write();
            return g;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => file.groups.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal readonly DefinitionFile file;
        internal readonly List<ExternalDefinition> definitions = new List<ExternalDefinition>();
        internal DefinitionGroup(DefinitionFile file, string name) { this.file = file; Name = name; }

        public string Name { get; }
        public Definitions Definitions => new Definitions(this);
    }

    public class Definitions : IEnumerable<Definition>
    {
        readonly DefinitionGroup group;
        internal Definitions(DefinitionGroup group) { this.group = group; }

        public Definition get_Item(string name) => group.definitions.FirstOrDefault(d => d.Name == name);

        public Definition Create(ExternalDefinitionCreationOptions option)
        {
            if (get_Item(option.Name) != null) throw new ArgumentException("A definition named \"" + option.Name + "\" already exists in this group.");
            Guid guid = option.GUID == Guid.Empty ? Guid.NewGuid() : option.GUID;
            if (group.file.groups.SelectMany(g => g.definitions).Any(d => d.GUID == guid))
                throw new ArgumentException("A definition with GUID " + guid + " already exists in the shared parameter file.");
            ExternalDefinition d = new ExternalDefinition(option.Name, option.Spec ?? SpecTypeId.String.Text, guid, group)
            {
                Visible = option.Visible, UserModifiable = option.UserModifiable, Description = option.Description ?? "",
            };
            group.definitions.Add(d);
            group.file.Write();
            return d;
        }

        public IEnumerator<Definition> GetEnumerator() => group.definitions.Cast<Definition>().ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
