// Stand-in for Autodesk Revit 2020's API (RevitAPI.dll): parameters, shared parameters read from
// and written to a shared parameter file in Revit's text format, and parameter bindings. Written
// from the Obvivel add-in's calls; Revit itself is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public enum StorageType { Integer, Double, String, ElementId }
	public enum ParameterType { Invalid, Text, Integer, URL }

	public enum BuiltInParameterGroup
	{
		INVALID, PG_DATA, PG_SECONDARY_END, PG_GEOMETRY, PG_STRUCTURAL_ANALYSIS, PG_REBAR_ARRAY, PG_ANALYSIS_RESULTS,
		PG_STRUCTURAL_FOUNDATION, PG_ENERGY_ANALYSIS, PG_MATERIALS, PG_TITLE, PG_VISIBILITY, PG_TEXT
	}

	/// <summary>A value of one element. Setting it needs the document's open transaction.</summary>
	public class Parameter
	{
		private readonly Element _element;
		private object _value;

		internal Parameter(Element element, Definition definition)
		{
			_element = element;
			Definition = definition;
		}

		public Definition Definition { get; }
		public StorageType StorageType => Definition.StorageType;
		public bool HasValue => _value != null;

		public string AsString() => _value as string;

		public bool Set(string value) => Put(StorageType.String, value);
		public bool Set(int value) => Put(StorageType.Integer, value);
		public bool Set(double value) => Put(StorageType.Double, value);
		public bool Set(ElementId value) => Put(StorageType.ElementId, value);

		/// <summary>Text as the user would type it; empty text clears a text value and is refused by a number.</summary>
		public bool SetValueString(string valueString)
		{
			switch (StorageType)
			{
				case StorageType.String:
					return Set(valueString);
				case StorageType.Integer:
					return int.TryParse(valueString, out int integer) && Set(integer);
				case StorageType.Double:
					return double.TryParse(valueString, out double number) && Set(number);
				default:
					return false;
			}
		}

		private bool Put(StorageType storageType, object value)
		{
			if (storageType != StorageType)
				return false;
			object old = _value;
			_element.Document.Changed(_element.Id, () => _value = old);
			_value = value;
			return true;
		}

		internal Parameter CopyTo(Element element) => new Parameter(element, Definition) { _value = _value };
	}

	public class ParameterSet : IEnumerable
	{
		private readonly List<Parameter> _parameters;

		internal ParameterSet(IEnumerable<Parameter> parameters) { _parameters = parameters.ToList(); }

		public IEnumerator GetEnumerator() => _parameters.GetEnumerator();
	}

	/// <summary>A parameter's name and type; for a shared parameter also its line in the file.</summary>
	public class Definition
	{
		internal Definition(string name, StorageType storageType)
		{
			Name = name;
			StorageType = storageType;
		}

		internal Definition(string name, ParameterType type)
			: this(name, type == ParameterType.Text || type == ParameterType.URL ? StorageType.String : type == ParameterType.Integer ? StorageType.Integer : StorageType.Double)
		{
			Type = type;
		}

		public string Name { get; }
		internal StorageType StorageType { get; }
		internal ParameterType Type;
		internal string Guid = System.Guid.NewGuid().ToString();
		internal string Visible = "1";
		internal string Description = "";
		internal string UserModifiable = "1";
	}

	public class ExternalDefinitionCreationOptions
	{
		public ExternalDefinitionCreationOptions(string name, ParameterType type)
		{
			Name = name;
			Type = type;
		}

		internal string Name { get; }
		internal ParameterType Type { get; }
		public bool Visible { get; set; } = true;
	}

	/// <summary>
	/// The shared parameter file that Application.SharedParametersFilename names, read when it is
	/// opened. Creating a group or a definition writes the whole file back.
	/// </summary>
	public class DefinitionFile
	{
		private readonly string _path;

		private DefinitionFile(string path)
		{
			_path = path;
			Groups = new DefinitionGroups(this);
		}

		public DefinitionGroups Groups { get; }

		/// <summary>Null when the file is missing or not in the shared parameter format.</summary>
		internal static DefinitionFile Read(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return null;
			var file = new DefinitionFile(path);
			try
			{
				foreach (string[] fields in File.ReadAllLines(path).Select(l => l.Split('\t')))
				{
					if (fields[0] == "GROUP")
						file.Groups.Items.Add(new DefinitionGroup(file, int.Parse(fields[1]), fields[2]));
					else if (fields[0] == "PARAM")
					{
						Enum.TryParse(fields[3], true, out ParameterType type);
						file.Groups.Items.Single(g => g.Id == int.Parse(fields[5])).Definitions.Items.Add(
							new Definition(fields[2], type) { Guid = fields[1], Visible = fields[6], Description = fields[7], UserModifiable = fields[8] });
					}
				}
			}
			catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is InvalidOperationException)
			{
				return null;
			}
			return file;
		}

		internal void Write()
		{
			var lines = new List<string>
			{
				"# This is a Revit shared parameter file.",
				"# Do not edit manually.",
				"*META\tVERSION\tMINVERSION",
				"META\t2\t1",
				"*GROUP\tID\tNAME"
			};
			lines.AddRange(Groups.Items.Select(g => $"GROUP\t{g.Id}\t{g.Name}"));
			lines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE");
			lines.AddRange(Groups.Items.SelectMany(g => g.Definitions.Items.Select(d =>
				$"PARAM\t{d.Guid}\t{d.Name}\t{d.Type.ToString().ToUpperInvariant()}\t\t{g.Id}\t{d.Visible}\t{d.Description}\t{d.UserModifiable}")));
			File.WriteAllLines(_path, lines);
		}
	}

	public class DefinitionGroups
	{
		private readonly DefinitionFile _file;
		internal readonly List<DefinitionGroup> Items = new List<DefinitionGroup>();

		internal DefinitionGroups(DefinitionFile file) { _file = file; }

		/// <summary>Null when no group has this name.</summary>
		public DefinitionGroup get_Item(string name) => Items.FirstOrDefault(g => g.Name == name);

		public DefinitionGroup Create(string name)
		{
			var group = new DefinitionGroup(_file, Items.Select(g => g.Id).DefaultIfEmpty().Max() + 1, name);
			Items.Add(group);
			_file.Write();
			return group;
		}
	}

	public class DefinitionGroup
	{
		internal DefinitionGroup(DefinitionFile file, int id, string name)
		{
			Id = id;
			Name = name;
			Definitions = new Definitions(file);
		}

		internal int Id { get; }
		public string Name { get; }
		public Definitions Definitions { get; }
	}

	public class Definitions
	{
		private readonly DefinitionFile _file;
		internal readonly List<Definition> Items = new List<Definition>();

		internal Definitions(DefinitionFile file) { _file = file; }

		/// <summary>Null when no definition has this name.</summary>
		public Definition get_Item(string name) => Items.FirstOrDefault(d => d.Name == name);

		public Definition Create(ExternalDefinitionCreationOptions options)
		{
			var definition = new Definition(options.Name, options.Type) { Visible = options.Visible ? "1" : "0" };
			Items.Add(definition);
			_file.Write();
			return definition;
		}
	}

	/// <summary>Binds a shared parameter to the categories of a set.</summary>
	public abstract class Binding
	{
		internal Binding(CategorySet categories) { Categories = categories; }

		internal CategorySet Categories { get; }
	}

	/// <summary>Gives the parameter to the element types of the categories.</summary>
	public class TypeBinding : Binding
	{
		internal TypeBinding(CategorySet categories) : base(categories) { }
	}

	/// <summary>Gives the parameter to the elements of the categories that are not types.</summary>
	public class InstanceBinding : Binding
	{
		internal InstanceBinding(CategorySet categories) : base(categories) { }
	}

	/// <summary>The document's bindings, one per shared parameter name.</summary>
	public class BindingMap
	{
		private readonly Document _document;
		private readonly Dictionary<string, (Definition Definition, Binding Binding)> _bindings = new Dictionary<string, (Definition, Binding)>();

		internal BindingMap(Document document) { _document = document; }

		/// <summary>False when the definition is already bound.</summary>
		public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup) => !_bindings.ContainsKey(key.Name) && Bind(key, item);

		/// <summary>Replaces the binding of a bound definition; false when it is not bound.</summary>
		public bool ReInsert(Definition key, Binding item, BuiltInParameterGroup parameterGroup) => _bindings.ContainsKey(key.Name) && Bind(key, item);

		private bool Bind(Definition key, Binding item)
		{
			bool had = _bindings.TryGetValue(key.Name, out var old);
			_document.Changed(null, () => { if (had) _bindings[key.Name] = old; else _bindings.Remove(key.Name); });
			_bindings[key.Name] = (key, item);
			return true;
		}

		internal IEnumerable<Parameter> ParametersOf(Element element)
		{
			foreach (var bound in _bindings.Values.Where(b => b.Binding.Categories.Items.Contains(element.Category) && (b.Binding is TypeBinding) == (element is ElementType)))
			{
				if (!element.Shared.TryGetValue(bound.Definition.Name, out Parameter parameter))
					element.Shared[bound.Definition.Name] = parameter = new Parameter(element, bound.Definition);
				yield return parameter;
			}
		}
	}
}
