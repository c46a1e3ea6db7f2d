using System;
using JetBrains.Annotations;
using System.Collections.Generic;

namespace EvveRen.Annotations
{
  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a parameter is an MVC master page.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcMasterAttribute : Attribute { }

  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a parameter is an MVC model type.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcModelTypeAttribute : Attribute { }

  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a parameter or a method is an MVC partial view.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
  public sealed class AspMvcPartialViewAttribute : Attribute { }

  /// <summary>
  /// ASP.NET MVC attribute. Allows disabling inspections for MVC views within a class or a method.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
  public sealed class AspMvcSuppressViewErrorAttribute : Attribute { }

  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a parameter is an MVC display template.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcDisplayTemplateAttribute : Attribute { }

  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a parameter or a method is an MVC view.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
  public sealed class AspMvcViewAttribute : Attribute { }

  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a parameter is an MVC view component name.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcViewComponentAttribute : Attribute { }

  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a parameter or a method is an MVC view component view.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
  public sealed class AspMvcViewComponentViewAttribute : Attribute { }

  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a property or a parameter is an MVC action selector.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
  public sealed class AspMvcActionSelectorAttribute : Attribute { }

  /// <summary>
  /// Indicates that the marked element holds the value of an HTML attribute with the given name.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
  public sealed class HtmlAttributeValueAttribute : Attribute
  {
    /// <summary>
    /// Attribute arguments must be compile-time constants, so the name is fixed where the attribute
    /// is applied. It is stored as passed, with no null or empty check.
    /// </summary>
    public HtmlAttributeValueAttribute([NotNull] string name)
    {
      Name = name;
    }

    /// <summary>
    /// This property is get-only, so it can only be given through the constructor and never as a
    /// named argument in the attribute usage.
    /// </summary>
    [NotNull]
    public string Name
    {
      // An auto-property without a setter, so its backing field can be assigned only in the
      // constructor.
      get;
    }
  }

  /// <summary>
  /// Razor attribute. Indicates that a parameter or a method is a Razor section.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
  public sealed class RazorSectionAttribute : Attribute { }

  /// <summary>
  /// Indicates how method, constructor invocation, or property access 
  /// over collection type affects the contents of the collection.
  /// Use <see cref="CollectionAccessType"/> as a bit mask to specify the action.
  /// </summary>
  /// <example><para>
  /// <code>
  /// [CollectionAccess(CollectionAccessType.Read)]
  /// public int GetCount() { return MyStringCollection.Count; }
  /// </code>
  ///
  /// When a method is marked with <see cref="CollectionAccessAttribute"/> as above,
  /// any use of this method assumes that the <c>MyStringCollection</c> will be used only for read operation,
  /// and a warning will appear if you somehow attempt to update this collection. 
  /// </para>
  /// </example>
  [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property)]
  public sealed class CollectionAccessAttribute : Attribute
  {
    /// <param name="collectionAccessType">Specifies the type of access to the collection</param>
    public CollectionAccessAttribute(CollectionAccessType collectionAccessType) { CollectionAccessType = collectionAccessType; }

    /// <summary>
    /// Specifies the type of access to the collection
    /// </summary>
    public CollectionAccessType CollectionAccessType
    {
      // Fixed by the constructor argument; there is no setter to change it later.
      get;
    }
  }

  /// <summary>
  /// Indicates that the marked method is an assertion method.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class AssertionMethodAttribute : Attribute { }

  /// <summary>
  /// Specifies a condition on which a method will validate passed arguments
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AssertionConditionAttribute : Attribute
  {
    /// <summary>
    /// Conditions is specified as <see cref="AssertionConditionType"/>
    /// </summary>
    public AssertionConditionType ConditionType
    {
      // Set once from the constructor argument and read-only afterwards.
      get;
    }

    /// <param name="conditionType">Specifies the assertion type for a passed argument</param>
    public AssertionConditionAttribute(AssertionConditionType conditionType) { ConditionType = conditionType; }
  }

  /// <summary>
  /// Indicates that the marked method unconditionally terminates control flow execution.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  [Obsolete("Use [ContractAnnotation('=> halt')] instead")]
  public sealed class TerminatesProgramAttribute : Attribute { }

  /// <summary>
  /// Indicates that method is a pure LINQ method, with postponed enumeration (like Enumerable.Select, .Where).
  /// This annotation allows inference of [InstantHandle] annotation for parameters of delegate types by analyzing the LINQ method body.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class LinqTunnelAttribute : Attribute { }

  /// <summary>
  /// Indicates that the marked parameter is not enumerated by the method.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class NoEnumerationAttribute : Attribute { }

  /// <summary>
  /// Indicates that the marked parameter is a regular expression pattern. A tool such as ReSharper can then perform validation of the pattern and provide assistance in writing regular expression.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class RegexPatternAttribute : Attribute { }

  /// <summary>
  /// WPF XAML attribute. Indicates that given class contains an items control configured to be used with the specified item's type.
  /// </summary>
  /// <example><para>
  /// <code>
  /// public class ListBoxItem
  /// {
  /// }
  /// 
  /// [XamlItemsControl]
  /// public class SomeItemsControl : ListBox
  /// {
  /// }
  /// </code>
  /// </para></example>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class XamlItemsControlAttribute : Attribute { }

  /// <summary>
  /// A marker with no members; it carries no data beyond its presence on a property.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class XamlItemBindingOfItemsControlAttribute : Attribute { }

  /// <summary>
  /// ASP.NET resource attribute. Way to specify the ASP Control Type.
  /// </summary>
  /// <example><para>
  /// for instance: [AspChildControlType("tagName", typeof(WebControls.Button))]
  /// </para></example>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class AspChildControlTypeAttribute : Attribute
  {
    /// <param name="tagName">The name of the tag.</param>
    /// <param name="controlType">The typeof of the control.</param>
    public AspChildControlTypeAttribute([NotNull] string tagName, [NotNull] Type controlType)
    {
      // Both values are stored unchecked, so a null for either is not rejected here.
      TagName = tagName;
      ControlType = controlType;
    }

    [NotNull]
    public string TagName
    {
      // Exposed read-only, so anything reading the attribute sees only what the constructor
      // received.
      get;
    }

    /// <summary>
    /// typeof is one of the few expressions allowed as an attribute argument, so the control type
    /// is always a compile-time type.
    /// </summary>
    [NotNull]
    public Type ControlType
    {
      get;
    }
  }

  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a parameter is an MVC editor template.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcEditorTemplateAttribute : Attribute { }

  /// <summary>
  /// ASP.NET MVC attribute. Indicates that a parameter is an MVC template. Use this attribute for custom wrappers similar to <c>System.ComponentModel.DataAnnotations.UIHintAttribute(System.String)</c>.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcTemplateAttribute : Attribute { }

  /// <summary>
  /// ASP.NET attribute. Indicates a data field.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
  public sealed class AspDataFieldAttribute : Attribute { }

  /// <summary>
  /// ASP.NET attribute. Indicates data fields.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
  public sealed class AspDataFieldsAttribute : Attribute
  {
  }

  /// <summary>
  /// ASP.NET attribute. Indicates property is specifying a control property.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class AspMethodPropertyAttribute : Attribute
  {
  }

  /// <summary>
  /// ASP.NET attribute. specifies required type for the attribute. It could be set to a fixed type
  /// or reference some other property.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class AspTypePropertyAttribute : Attribute
  {
    /// <param name="createConstructorReferences">Flag. Specify if the constructor will be referenced. [false]</param>
    public AspTypePropertyAttribute(bool createConstructorReferences)
      => CreateConstructorReferences = createConstructorReferences;

    /// <summary>
    /// The constructor parameter has no default value, so every usage must pass the flag
    /// explicitly.
    /// </summary>
    public bool CreateConstructorReferences
    {
      get;
    }
  }

  /// <summary>
  /// ASP.NET attribute. Specifies a required attribute.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class AspRequiredAttributeAttribute : Attribute
  {
    /// <summary>
    /// AllowMultiple is set on this class, so each required attribute gets its own instance. The
    /// name is stored as passed.
    /// </summary>
    public AspRequiredAttributeAttribute([NotNull] string attribute)
    {
      Attribute = attribute;
    }

    [NotNull]
    public string Attribute
    {
      get;
    }
  }

  /// <summary>
  /// Razor attribute. Indicates that a property is a valid value for Layout.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class RazorLayoutAttribute : Attribute { }

  /// <summary>
  /// Razor attribute. Indicates that the marked method writes to the output.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorWriteMethodAttribute : Attribute { }

  /// <summary>
  /// Razor attribute. Indicates that the marked method writes a literal to the output.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorWriteLiteralMethodAttribute : Attribute { }

  /// <summary>
  /// Razor attribute. Indicates a common Razor helper method.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorHelperCommonAttribute : Attribute { }

  /// <summary>
  /// Razor attribute. Indicates the parameter of a Razor write method.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class RazorWriteMethodParameterAttribute : Attribute { }

  /// <summary>
  /// This annotation allows Razor to resolve namespaces in files that specify inheritance models using the base page declaration key words <c>@model</c> and <c>@inherits</c>.
  /// For example, specifying <c>@model IEnumerable{MyModel}</c> would allow the <c>MyModel</c> class to be accessed in the page without requiring a <c>@using</c> declaration
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorImportNamespaceAttribute : Attribute
  {
    /// <summary>
    /// Applied at assembly level and allowed several times, with one instance per namespace. The
    /// value is set only through the constructor.
    /// </summary>
    [NotNull]
    public String Name
    {
      get;
    }

    /// <summary>
    /// String here is the same type as string. The name is stored without validation.
    /// </summary>
    public RazorImportNamespaceAttribute([NotNull] String name)
    {
      Name = name;
    }
  }

  /// <summary>
  /// This annotation allows Razor to resolve base pages in files that specify inheritance models using the base page declaration key words <c>@inherits</c>.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorDirectiveAttribute : Attribute
  {
    /// <summary>
    /// There is one instance per directive, since the attribute may repeat on an assembly. No
    /// setter exists.
    /// </summary>
    [NotNull]
    public String Directive
    {
      get;
    }

    /// <summary>
    /// The directive text is stored as passed, with no check for null or empty.
    /// </summary>
    public RazorDirectiveAttribute([NotNull] String directive)
    {
      Directive = directive;
    }
  }
}
