// Stand-in for Autodesk Revit 2020's API (RevitAPI.dll): the elements, categories and compound
// structures that the Obvivel add-in calls, written from its calls. Revit itself is not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.Attributes
{
	public enum TransactionMode { Manual }

	[AttributeUsage(AttributeTargets.Class)]
	public class TransactionAttribute : Attribute
	{
		public TransactionAttribute(TransactionMode mode) { Mode = mode; }

		public TransactionMode Mode { get; }
	}
}

namespace Autodesk.Revit.DB.Structure
{
	/// <summary>The add-in names this namespace; nothing in it is called.</summary>
	public enum StructuralType { NonStructural }
}

namespace Autodesk.Revit.DB
{
	public enum BuiltInCategory { OST_Walls, OST_Ceilings, OST_Materials, OST_RasterImages }
	public enum WallKind { Basic, Curtain }
	public enum ShellLayerType { Exterior, Interior }
	public enum MaterialFunctionAssignment { None, Structure, Substrate, Insulation, Finish1, Finish2, Membrane }
	public enum ImageTypeSource { Import }

	/// <summary>Equal when the integer values are equal.</summary>
	public class ElementId
	{
		public static readonly ElementId InvalidElementId = new ElementId(-1);

		public ElementId(int id) { IntegerValue = id; }

		public int IntegerValue { get; }

		public override bool Equals(object obj) => obj is ElementId other && other.IntegerValue == IntegerValue;

		public override int GetHashCode() => IntegerValue;
	}

	public class ElementSet
	{
	}

	/// <summary>
	/// An element of one document. Every change to an element that belongs to a document needs
	/// that document's open transaction, which can undo it.
	/// </summary>
	public class Element
	{
		private string _name;
		internal List<Parameter> BuiltIn = new List<Parameter>();
		internal Dictionary<string, Parameter> Shared = new Dictionary<string, Parameter>();

		public Document Document { get; internal set; }
		public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
		public Category Category { get; internal set; }
		internal virtual BuiltInCategory? CategoryId => null;

		public string Name
		{
			get => _name;
			set
			{
				string old = _name;
				Document?.Changed(Id, () => _name = old);
				_name = value;
			}
		}

		/// <summary>The built-in parameters, then the shared parameters bound to this element's category.</summary>
		public ParameterSet Parameters => new ParameterSet(BuiltIn.Concat(Document.ParameterBindings.ParametersOf(this)));

		/// <summary>A copy that belongs to no document yet, with copies of the parameters.</summary>
		internal Element Copy()
		{
			var copy = (Element)MemberwiseClone();
			copy.Document = null;
			copy.Id = ElementId.InvalidElementId;
			copy.BuiltIn = BuiltIn.Select(p => p.CopyTo(copy)).ToList();
			copy.Shared = Shared.ToDictionary(p => p.Key, p => p.Value.CopyTo(copy));
			return copy;
		}
	}

	public class ElementType : Element
	{
		/// <summary>Adds a copy of this type under a new name, which no type of the same class may have.</summary>
		public ElementType Duplicate(string name)
		{
			if (new FilteredElementCollector(Document).OfClass(GetType()).ToElements().Any(e => e.Name == name))
				throw new ArgumentException($"The name \"{name}\" is already in use.", nameof(name));
			var copy = (ElementType)Copy();
			copy.Name = name;
			return Document.Add(copy);
		}
	}

	/// <summary>A wall or ceiling type: built-in type parameters and a compound structure.</summary>
	public class HostObjAttributes : ElementType
	{
		internal CompoundStructure Structure;

		internal HostObjAttributes()
		{
			foreach (string name in new[] { "Model", "Manufacturer", "Type Comments", "Description", "Assembly Code", "URL" })
				BuiltIn.Add(new Parameter(this, new Definition(name, StorageType.String)));
			BuiltIn.Add(new Parameter(this, new Definition("Type Image", StorageType.ElementId)));
		}

		/// <summary>A copy, or null for a type without layers (a curtain wall).</summary>
		public CompoundStructure GetCompoundStructure() => Structure?.Copy();

		public void SetCompoundStructure(CompoundStructure structure)
		{
			string problem = structure.Problem();
			if (problem != null)
				throw new ArgumentException("The compound structure is not valid: " + problem, nameof(structure));
			CompoundStructure old = Structure;
			Document.Changed(Id, () => Structure = old);
			Structure = structure.Copy();
		}
	}

	public class WallType : HostObjAttributes
	{
		internal WallType()
		{
			BuiltIn.Add(new Parameter(this, new Definition("Function", StorageType.Integer)));
		}

		public WallKind Kind { get; internal set; }
		internal override BuiltInCategory? CategoryId => BuiltInCategory.OST_Walls;
	}

	public class CeilingType : HostObjAttributes
	{
		internal CeilingType() { }

		internal override BuiltInCategory? CategoryId => BuiltInCategory.OST_Ceilings;
	}

	public class Material : Element
	{
		internal Material() { }

		public ElementId AppearanceAssetId { get; internal set; } = ElementId.InvalidElementId;
		public ElementId StructuralAssetId { get; internal set; } = ElementId.InvalidElementId;
		public ElementId ThermalAssetId { get; internal set; } = ElementId.InvalidElementId;
		internal override BuiltInCategory? CategoryId => BuiltInCategory.OST_Materials;
	}

	/// <summary>A structural or thermal asset of a material.</summary>
	public class PropertySetElement : Element
	{
		internal PropertySetElement() { }
	}

	public class AppearanceAssetElement : Element
	{
		internal AppearanceAssetElement() { }
	}

	public class Family : Element
	{
		internal Family() { }
	}

	public class Level : Element
	{
		internal Level() { }

		public double Elevation { get; internal set; }
	}

	public class View : Element
	{
		internal View() { }
	}

	public class ImageTypeOptions
	{
		public ImageTypeOptions(string path, bool useRelativePath, ImageTypeSource sourceType) { Path = path; }

		internal string Path { get; }
	}

	/// <summary>An imported image. The stand-in keeps only its path and does not read the file.</summary>
	public class ImageType : ElementType
	{
		internal ImageType() { }

		public string Path { get; private set; }
		internal override BuiltInCategory? CategoryId => BuiltInCategory.OST_RasterImages;

		public static ImageType Create(Document document, ImageTypeOptions options)
		{
			return document.Add(new ImageType { Name = System.IO.Path.GetFileName(options.Path), Path = options.Path });
		}
	}

	public class Category
	{
		internal Category() { }
	}

	/// <summary>One Category object per document and built-in category.</summary>
	public class Categories
	{
		private readonly Dictionary<BuiltInCategory, Category> _categories = new Dictionary<BuiltInCategory, Category>();

		internal Categories() { }

		public Category get_Item(BuiltInCategory category)
		{
			if (!_categories.TryGetValue(category, out Category found))
				_categories[category] = found = new Category();
			return found;
		}
	}

	public class CategorySet
	{
		internal readonly HashSet<Category> Items = new HashSet<Category>();

		internal CategorySet() { }

		public bool Insert(Category category) => Items.Add(category);
	}

	public class Settings
	{
		internal Settings() { }

		public Categories Categories { get; } = new Categories();
	}

	public class CompoundStructureLayer
	{
		public MaterialFunctionAssignment Function { get; set; }
		public ElementId MaterialId { get; set; } = ElementId.InvalidElementId;
		/// <summary>In feet.</summary>
		public double Width { get; set; }

		internal CompoundStructureLayer Copy() => (CompoundStructureLayer)MemberwiseClone();
	}

	/// <summary>
	/// Layers from the exterior side inward; the first and last layers can be shells around the core.
	/// </summary>
	public class CompoundStructure
	{
		private List<CompoundStructureLayer> _layers = new List<CompoundStructureLayer>();
		private int[] _shells = new int[2];

		internal CompoundStructure(IEnumerable<CompoundStructureLayer> layers, int exteriorShells, int interiorShells)
		{
			SetLayers(layers.ToList());
			_shells = new[] { exteriorShells, interiorShells };
		}

		public IList<CompoundStructureLayer> GetLayers() => _layers.Select(l => l.Copy()).ToList();

		/// <summary>Replaces the layers; both shells then hold no layer.</summary>
		public void SetLayers(IList<CompoundStructureLayer> layers)
		{
			_layers = layers.Select(l => l.Copy()).ToList();
			_shells = new int[2];
		}

		public int GetNumberOfShellLayers(ShellLayerType shellLayerType) => _shells[(int)shellLayerType];

		public void SetNumberOfShellLayers(ShellLayerType shellLayerType, int numLayers)
		{
			if (numLayers < 0 || numLayers > _layers.Count)
				throw new ArgumentOutOfRangeException(nameof(numLayers));
			_shells[(int)shellLayerType] = numLayers;
		}

		internal CompoundStructure Copy() => new CompoundStructure(_layers, _shells[0], _shells[1]);

		/// <summary>
		/// Why the structure can't be used, or null: it needs a layer, a core between the shells,
		/// no negative width, and width on every layer but a membrane, which has none.
		/// </summary>
		internal string Problem()
		{
			if (_layers.Count == 0)
				return "it has no layer";
			if (_shells[0] + _shells[1] >= _layers.Count)
				return "the shells leave no core layer";
			int index = _layers.FindIndex(l => l.Width < 0 || (l.Function == MaterialFunctionAssignment.Membrane) != (l.Width == 0));
			return index < 0 ? null : $"layer {index + 1} has a width that its function does not allow";
		}
	}
}
