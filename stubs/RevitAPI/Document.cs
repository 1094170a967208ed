// Stand-in for Autodesk Revit 2020's API (RevitAPI.dll): the application, in-memory documents,
// transactions, the element collector and the document events that the Obvivel add-in calls,
// written from its calls. Revit itself is not rebuilt. Documents are kept in a plain text format
// of the stand-in's own (see DocumentFile), not in Revit's .rvt/.rfa format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
	/// <summary>The Revit session. The host creates it; a project starts from a template file.</summary>
	public class Application
	{
		public string SharedParametersFilename { get; set; } = "";
		public Creation.Application Create { get; } = new Creation.Application();

		/// <summary>Raised after each committed transaction that changed a document.</summary>
		public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

		/// <summary>The shared parameter file that SharedParametersFilename names, or null.</summary>
		public DefinitionFile OpenSharedParameterFile() => DefinitionFile.Read(SharedParametersFilename);

		/// <summary>Opens a document file; Save writes it back to the same path.</summary>
		public Document OpenDocumentFile(string modelPath) => DocumentFile.Read(this, modelPath, modelPath);

		/// <summary>A new, unsaved project holding the template's elements.</summary>
		public Document NewProjectDocument(string templateFileName) => DocumentFile.Read(this, templateFileName, null);

		internal void RaiseDocumentChanged(Document document, DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);
	}
}

namespace Autodesk.Revit.Creation
{
	public class Application
	{
		internal Application() { }

		public CategorySet NewCategorySet() => new CategorySet();
		public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
		public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
	}
}

namespace Autodesk.Revit.DB.Events
{
	public class DocumentChangedEventArgs : EventArgs
	{
		private readonly ICollection<ElementId> _added, _deleted, _modified;

		internal DocumentChangedEventArgs(ICollection<ElementId> added, ICollection<ElementId> deleted, ICollection<ElementId> modified)
		{
			_added = added;
			_deleted = deleted;
			_modified = modified;
		}

		public ICollection<ElementId> GetAddedElementIds() => _added;
		public ICollection<ElementId> GetDeletedElementIds() => _deleted;
		public ICollection<ElementId> GetModifiedElementIds() => _modified;
	}

	public class DocumentClosingEventArgs : EventArgs
	{
		internal DocumentClosingEventArgs() { }
	}
}

namespace Autodesk.Revit.DB
{
	/// <summary>A family document's family parameters; the add-in only disposes it.</summary>
	public class FamilyManager : IDisposable
	{
		internal FamilyManager() { }

		public void Dispose() { }
	}

	/// <summary>
	/// A project or family document held in memory. Changes need the document's one open
	/// transaction, which records them so that they can be undone.
	/// </summary>
	public class Document
	{
		private readonly List<Element> _elements = new List<Element>();
		private int _lastId;
		internal Transaction OpenTransaction;

		internal Document(Application application, string pathName, bool isFamilyDocument)
		{
			Application = application;
			PathName = pathName;
			IsFamilyDocument = isFamilyDocument;
			ParameterBindings = new BindingMap(this);
		}

		public Application Application { get; }
		public string PathName { get; }
		public bool IsFamilyDocument { get; }
		public Settings Settings { get; } = new Settings();
		public BindingMap ParameterBindings { get; }
		public FamilyManager FamilyManager => IsFamilyDocument ? new FamilyManager() : null;
		internal IEnumerable<Element> Elements => _elements;

		/// <summary>Raised by Close.</summary>
		public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

		/// <summary>Null when no element of this document has the id.</summary>
		public Element GetElement(ElementId id) => _elements.FirstOrDefault(e => e.Id.Equals(id));

		public ICollection<ElementId> Delete(ElementId elementId) => Delete(new[] { elementId });

		/// <summary>Removes the elements that exist and gives their ids.</summary>
		public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
		{
			List<Element> deleted = elementIds.Select(GetElement).Where(e => e != null).Distinct().ToList();
			foreach (Element element in deleted)
			{
				int index = _elements.IndexOf(element);
				Changed(element.Id, () => _elements.Insert(index, element), Transaction.Change.Deleted);
				_elements.RemoveAt(index);
			}
			return deleted.Select(e => e.Id).ToList();
		}

		/// <summary>
		/// Loads a family document file: adds a Family element and copies the file's materials, with
		/// their assets, that this document has no material of the same name for.
		/// </summary>
		public bool LoadFamily(string filename, out Family family)
		{
			family = null;
			Document source = DocumentFile.Read(Application, filename, filename);
			if (!source.IsFamilyDocument)
				return false;
			family = Add(new Family { Name = Path.GetFileNameWithoutExtension(filename) });
			foreach (Material material in source.Elements.OfType<Material>().Where(m => _elements.OfType<Material>().All(own => own.Name != m.Name)).ToList())
			{
				var copy = (Material)material.Copy();
				copy.AppearanceAssetId = CopyIn(source, material.AppearanceAssetId);
				copy.StructuralAssetId = CopyIn(source, material.StructuralAssetId);
				copy.ThermalAssetId = CopyIn(source, material.ThermalAssetId);
				Add(copy);
			}
			return true;
		}

		private ElementId CopyIn(Document source, ElementId id)
		{
			Element element = source.GetElement(id);
			return element == null ? ElementId.InvalidElementId : Add(element.Copy()).Id;
		}

		/// <summary>Writes the document to the file it was opened from.</summary>
		public void Save()
		{
			if (PathName == null)
				throw new InvalidOperationException("The document has never been saved; it has no file to save to.");
			DocumentFile.Write(this);
		}

		public bool Close()
		{
			DocumentClosing?.Invoke(this, new DocumentClosingEventArgs());
			return true;
		}

		internal T Add<T>(T element) where T : Element
		{
			Changed(new ElementId(_lastId + 1), () => _elements.Remove(element), Transaction.Change.Added);
			return Load(element, ++_lastId);
		}

		/// <summary>Adds an element read from a file, keeping its id; no transaction is needed.</summary>
		internal T Load<T>(T element, int id) where T : Element
		{
			element.Document = this;
			element.Id = new ElementId(id);
			element.Category = element.CategoryId is BuiltInCategory category ? Settings.Categories.get_Item(category) : null;
			_elements.Add(element);
			_lastId = Math.Max(_lastId, id);
			return element;
		}

		/// <summary>Records a change, with the action that undoes it, in the open transaction.</summary>
		internal void Changed(ElementId id, Action undo, Transaction.Change change = Transaction.Change.Modified)
		{
			if (OpenTransaction == null)
				throw new InvalidOperationException("Modifying the document is forbidden outside of an open transaction.");
			OpenTransaction.Record(id, change, undo);
		}
	}

	/// <summary>
	/// Groups changes to one document. Commit keeps them and raises DocumentChanged; disposing a
	/// started transaction that was not committed rolls them back.
	/// </summary>
	public class Transaction : IDisposable
	{
		internal enum Change { Added, Deleted, Modified }

		private readonly Document _document;
		private readonly List<Action> _undo = new List<Action>();
		private readonly List<(ElementId Id, Change Change)> _changes = new List<(ElementId, Change)>();
		private bool _started, _ended;

		public Transaction(Document document, string name)
		{
			_document = document;
			Name = name;
		}

		internal string Name { get; }

		public void Start()
		{
			if (_started)
				throw new InvalidOperationException($"The transaction \"{Name}\" has already been started.");
			if (_document.OpenTransaction != null)
				throw new InvalidOperationException($"The transaction \"{Name}\" can't start while \"{_document.OpenTransaction.Name}\" is open.");
			_started = true;
			_document.OpenTransaction = this;
		}

		public void Commit()
		{
			End();
			ElementId[] Ids(Change change) => _changes.Where(c => c.Change == change && c.Id != null).Select(c => c.Id).Distinct().ToArray();
			ElementId[] added = Ids(Change.Added), deleted = Ids(Change.Deleted);
			ElementId[] modified = Ids(Change.Modified).Except(added).Except(deleted).ToArray();
			if (_changes.Count > 0)
				_document.Application.RaiseDocumentChanged(_document, new DocumentChangedEventArgs(added.Except(deleted).ToList(), deleted.Except(added).ToList(), modified));
		}

		public void Dispose()
		{
			if (!_started || _ended)
				return;
			End();
			for (int i = _undo.Count - 1; i >= 0; i--)
				_undo[i]();
		}

		internal void Record(ElementId id, Change change, Action undo)
		{
			_changes.Add((id, change));
			_undo.Add(undo);
		}

		private void End()
		{
			if (!_started || _ended)
				throw new InvalidOperationException($"The transaction \"{Name}\" is not open.");
			_ended = true;
			_document.OpenTransaction = null;
		}
	}

	/// <summary>Filters a document's elements; each filter narrows the ones before it.</summary>
	public class FilteredElementCollector
	{
		private IEnumerable<Element> _elements;

		public FilteredElementCollector(Document document) { _elements = document.Elements; }

		public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
		public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.CategoryId == category);
		public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);
		public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));

		public IList<Element> ToElements() => _elements.ToList();

		private FilteredElementCollector Where(Func<Element, bool> predicate)
		{
			_elements = _elements.Where(predicate);
			return this;
		}
	}

	/// <summary>
	/// The stand-in's own document file format, plain text. The first line is
	/// "REVIT STAND-IN DOCUMENT", a tab and "Project" or "Family"; then one element a line:
	/// class, id and name, then key=value fields, all tab-separated. The fields are
	/// Appearance, Structural and Thermal (a material's asset ids), Kind (a wall type's WallKind),
	/// Layers (a compound structure, "Function Width-in-feet MaterialId" per layer, comma-separated,
	/// from the exterior side) and Shells (the exterior and interior shell layer counts).
	/// </summary>
	internal static class DocumentFile
	{
		private const string Header = "REVIT STAND-IN DOCUMENT";

		internal static Document Read(Application application, string path, string pathName)
		{
			string[] lines = File.ReadAllLines(path);
			string[] header = lines.FirstOrDefault()?.Split('\t');
			if (header?[0] != Header)
				throw new InvalidDataException($"{path} is not a document of the Revit stand-in.");
			var document = new Document(application, pathName, header[1] == "Family");
			foreach (string[] fields in lines.Skip(1).Where(l => l.Trim().Length > 0).Select(l => l.Split('\t')))
			{
				var element = (Element)Activator.CreateInstance(typeof(Element).Assembly.GetType("Autodesk.Revit.DB." + fields[0], true), true);
				Dictionary<string, string> values = fields.Skip(3).Select(f => f.Split(new[] { '=' }, 2)).ToDictionary(f => f[0], f => f[1]);
				ElementId Id(string key) => values.TryGetValue(key, out string id) ? new ElementId(int.Parse(id)) : ElementId.InvalidElementId;
				element.Name = fields[2];
				if (element is Material material)
				{
					material.AppearanceAssetId = Id("Appearance");
					material.StructuralAssetId = Id("Structural");
					material.ThermalAssetId = Id("Thermal");
				}
				if (element is WallType wallType)
					wallType.Kind = (WallKind)Enum.Parse(typeof(WallKind), values["Kind"]);
				if (element is HostObjAttributes type && values.TryGetValue("Layers", out string layers))
				{
					int[] shells = values["Shells"].Split(' ').Select(int.Parse).ToArray();
					type.Structure = new CompoundStructure(layers.Split(',').Select(l => l.Trim().Split(' ')).Select(l => new CompoundStructureLayer
					{
						Function = (MaterialFunctionAssignment)Enum.Parse(typeof(MaterialFunctionAssignment), l[0]),
						Width = double.Parse(l[1], CultureInfo.InvariantCulture),
						MaterialId = new ElementId(int.Parse(l[2]))
					}), shells[0], shells[1]);
				}
				document.Load(element, int.Parse(fields[1]));
			}
			return document;
		}

		internal static void Write(Document document)
		{
			var lines = new List<string> { Header + "\t" + (document.IsFamilyDocument ? "Family" : "Project") };
			foreach (Element element in document.Elements)
			{
				var fields = new List<string> { element.GetType().Name, element.Id.IntegerValue.ToString(), element.Name };
				if (element is Material material)
					fields.AddRange(new[] { "Appearance=" + material.AppearanceAssetId.IntegerValue, "Structural=" + material.StructuralAssetId.IntegerValue, "Thermal=" + material.ThermalAssetId.IntegerValue });
				if (element is WallType wallType)
					fields.Add("Kind=" + wallType.Kind);
				if (element is HostObjAttributes type && type.Structure != null)
				{
					fields.Add("Layers=" + string.Join(", ", type.Structure.GetLayers().Select(l => $"{l.Function} {l.Width.ToString(CultureInfo.InvariantCulture)} {l.MaterialId.IntegerValue}")));
					fields.Add($"Shells={type.Structure.GetNumberOfShellLayers(ShellLayerType.Exterior)} {type.Structure.GetNumberOfShellLayers(ShellLayerType.Interior)}");
				}
				lines.Add(string.Join("\t", fields));
			}
			File.WriteAllLines(document.PathName, lines);
		}
	}
}
