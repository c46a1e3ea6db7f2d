using System;
using JetBrains.Annotations;

#pragma warning disable 1591

namespace EvveRen.Annotations
{
    /// <summary>
    /// Marks a member that builds a string from a format pattern and its arguments.
    /// </summary>
    [AttributeUsage(
      AttributeTargets.Constructor | AttributeTargets.Method |
      AttributeTargets.Property | AttributeTargets.Delegate)]
    // ReSharper disable once UnusedType.Global
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <param name="formatParameterName">
        /// Specifies which parameter of an annotated method should be treated as the format string
        /// </param>
        public StringFormatMethodAttribute([NotNull] string formatParameterName)
        {
            // These attributes hold only metadata for code analysis and run no logic. This stores
            // the parameter's name, not its value, unchecked, so a name matching no parameter is
            // not reported here.
            FormatParameterName = formatParameterName;
        }

        /// <summary>
        /// Nothing here checks for null; the promise rests on callers honoring the constructor's
        /// annotation.
        /// </summary>
        [NotNull]
        public string FormatParameterName { get; }
    }

    /// <summary>
    /// For a parameter that is expected to be one of the limited set of values.
    /// Specify fields of which type should be used as values for this parameter.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter,
        AllowMultiple = true)]
    public sealed class ValueProviderAttribute : Attribute
    {
        /// <summary>
        /// Name of the type whose fields supply the allowed values. Several providers may be
        /// stacked on one target, since AllowMultiple is true.
        /// </summary>
        public ValueProviderAttribute([NotNull] string name)
        {
            Name = name;
        }

        [NotNull]
        public string Name { get; }
    }

    /// <summary>
    /// Carries no data. It marks a parameter that receives the name of one of the caller's
    /// parameters, such as the name passed to an argument exception.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
    }

    /// <summary>
    /// States whether the marked element needs to be localized.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <param name="required"><c>true</c> if a string needs to be localized</param>
        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        /// <summary>
        /// With no argument, the element counts as needing localization.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true)
        {
        }

        /// <summary>
        /// False marks text that is not to be localized.
        /// </summary>
        public bool Required { get; }
    }
    
    /// <summary>
    /// Indicates that the value of the marked type (or its derivatives)
    /// cannot be compared using '==' or '!=' operators and <c>Equals()</c>
    /// should be used instead. However, using '==' or '!=' for comparison
    /// with <c>null</c> is always permitted.
    /// </summary>
    /// <example><code>
    /// [CannotApplyEqualityOperator]
    /// class NoEquality { }
    /// class UsesNoEquality {
    ///   void Test() {
    ///     var ca1 = new NoEquality();
    ///     var ca2 = new NoEquality();
    ///     if (ca1 != null) { // OK
    ///       bool condition = ca1 == ca2; // Warning
    ///     }
    ///   }
    /// }
    /// </code></example>
    [AttributeUsage(
        AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute
    {
    }

    /// <summary>
    /// When applied to a target attribute, specifies a requirement for any type which is marked with
    /// the target attribute to implement or inherit specific type or types.
    /// </summary>
    /// <example><code>
    /// [BaseTypeRequired(typeof(IComponent)] // Specify requirement
    /// public class ComponentAttribute : Attribute { }
    /// 
    /// [Component] // ComponentAttribute requires implementing IComponent interface
    /// public class MyComponent : IComponent { }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [BaseTypeRequired(typeof(Attribute))]
    // ReSharper disable once UnusedType.Global
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// This class is marked with itself using typeof(Attribute), so any attribute marked with
        /// it must itself derive from Attribute.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }

        [NotNull]
        public Type BaseType { get; }
    }

    /// <summary>
    /// Marks a parameter whose value is used only during the call and not kept afterwards.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InstantHandleAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a method that has no observable side effects.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PureAttribute : Attribute
    {
    }

    /// <summary>
    /// Method or property containing a code template. ReSharper extracts the templates from the metadata files during
    /// ReSharper runtime.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SourceTemplateAttribute : Attribute
    {
    }

    /// <summary>
    /// For MVC projects.<br/>
    /// Specifies a location format for master pages within areas.
    /// </summary>
    /// <example><code>
    /// [AspMvcAreaMasterLocationFormat(@"~/Views/MySpecialAreas/{2}/{1}/{0}.master")]
    /// </code></example>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Assembly,
        AllowMultiple = true)]
    public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// In these formats {0} is the view, partial or master name, {1} the controller and {2} the
        /// area, as the examples show. Only the area variants need {2}.
        /// </summary>
        public AspMvcAreaMasterLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }

        [NotNull]
        public string Format { get; }
    }

    /// <summary>
    /// For MVC projects.<br/>
    /// Specifies a location format for partial views within areas.
    /// </summary>
    /// <example><code>
    /// [AspMvcAreaPartialViewLocationFormat(@"~/Views/MySpecialAreas/{2}/{1}/{0}.partial")]
    /// </code></example>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Assembly,
        AllowMultiple = true)]
    public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaPartialViewLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }

        [NotNull]
        public string Format { get; }
    }

    /// <summary>
    /// For MVC projects.<br/>
    /// Specifies a location format for views within areas.
    /// </summary>
    /// <example><code>
    /// [AspMvcAreaViewLocationFormat(@"~/Views/MySpecialAreas/{2}/{1}/{0}.cshtml")]
    /// </code></example>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Assembly,
        AllowMultiple = true)]
    public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaViewLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }

        [NotNull]
        public string Format { get; }
    }

    /// <summary>
    /// For MVC projects.<br/>
    /// Specifies a location format for master pages.
    /// </summary>
    /// <example><code>
    /// [AspMvcMasterLocationFormat(@"~/Views/{1}/{0}.master")]
    /// </code></example>
    // ReSharper disable once UnusedType.Global
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Assembly,
        AllowMultiple = true)]
    public sealed class AspMvcMasterLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Non-area formats fill only {0} and {1}. AllowMultiple and the Assembly target let
        /// several search locations be declared once for the whole assembly.
        /// </summary>
        public AspMvcMasterLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }

        [NotNull]
        public string Format { get; }
    }

    /// <summary>
    /// For MVC projects.<br/>
    /// Specifies a location format for partial views.
    /// </summary>
    /// <example><code>
    /// [AspMvcPartialViewLocationFormat(@"~/Views/{1}/{0}.partial")]
    /// </code></example>
    // ReSharper disable once UnusedType.Global
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Assembly,
        AllowMultiple = true)]
    public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute
    {
        public AspMvcPartialViewLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }

        [NotNull]
        public string Format { get; }
    }

    /// <summary>
    /// For MVC projects.<br/>
    /// Specifies a location format for views.
    /// </summary>
    /// <example><code>
    /// [AspMvcViewLocationFormat(@"~/Views/{1}/{0}.cshtml")]
    /// </code></example>
    // ReSharper disable once UnusedType.Global
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Assembly,
        AllowMultiple = true)]
    public sealed class AspMvcViewLocationFormatAttribute : Attribute
    {
        public AspMvcViewLocationFormatAttribute([NotNull] string format)
        {
            Format = format;
        }

        [NotNull]
        public string Format { get; }
    }
}
