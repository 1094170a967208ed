using System;

#pragma warning disable 1591

namespace RevitPlugin.Services.Annotations
{
  /// <summary>
  /// This specifier is used to define, where marked symbol could be used implicitly
  /// </summary>
  /// <example><code>
  /// [UsedImplicitly(ImplicitUseKindFlags.InstantiatedWithFixedConstructorSignature)]
  /// public class ComponentAttribute : Attribute { }
  ///  
  /// [UsedImplicitly(ImplicitUseKindFlags.Access)]
  /// public static void EntryPoint(INotifyPropertyChanged component) { }
  /// </code>
  /// </example>
  [Flags]
  public enum ImplicitUseKindFlags
  {
    /// <summary>
    /// Combines Access, Assign and InstantiatedWithFixedConstructorSignature, so 1 | 2 | 4 gives 7.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    /// <summary>Only entity marked with attribute considered used</summary>
    Access = 1,
    /// <summary>Indicates implicit assignment to a member</summary>
    Assign = 2,
    /// <summary>
    /// Indicates implicit instantiation of a type with fixed constructor signature.
    /// That means any unused constructor parameters won't be reported as such.
    /// </summary>
    InstantiatedWithFixedConstructorSignature = 4,
    /// <summary>Indicates implicit instantiation of a type</summary>
    InstantiatedNoFixedConstructorSignature = 8,
  }

  /// <summary>
  /// Specify what is considered used implicitly when marked with <see cref="ImplicitUseKindFlags.Access"/> or <see cref="ImplicitUseKindFlags.Assign"/>
  /// </summary>
  [Flags]
  public enum ImplicitUseTargetFlags
  {
    /// <summary>
    /// Equals Itself, which is 1. WithMembers is 1 | 2, which gives 3.
    /// </summary>
    Default = Itself,
    Itself = 1,
    /// <summary>Members of entity marked with attribute are considered used</summary>
    Members = 2,
    /// <summary> Entity marked with attribute and all its members considered used </summary>
    WithMembers = Itself | Members
  }
}
