using System;

namespace PRIRORA.TempestDante.Annotations
{
    /// <summary>
    /// Indicates that the marked method builds a string from a format pattern and optional arguments.
    /// </summary>
    /// <remarks>
    /// Single string parameter specifies the name of string argument of the
    /// format method that is considered a format argument.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor,
      AllowMultiple = false, Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <summary>
        /// Используется при создании экземпляра атрибута <see cref="StringFormatMethodAttribute"/>.
        /// </summary>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            
            // Stored as given; nothing here checks it against the parameters of the marked method.
            FormatParameterName = formatParameterName;
        }

        /// <summary>
        /// Возвращает значение специфичного параметра, указанного в конструкторе объекта.
        /// </summary>
        public string FormatParameterName { get; private set; }
    }

    /// <summary>
    /// Indicates that the marked string argument names one of the parameters of the calling method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute { }

    /// <summary>
    /// Indicates that the marked symbol should be localized or not.
    /// </summary>
    /// <example><code>
    /// [LocalizationRequiredAttribute(true)]
    /// public class Foo
    /// {
    ///   private string str = "my string"; // Warning: Localizable string
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Используется при создании экземпляра класса <see cref="LocalizationRequiredAttribute"/>.
        /// Требует локализации.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true) { }

        /// <summary>
        /// Используется при создании экземпляра класса <see cref="LocalizationRequiredAttribute"/>
        /// со специфичным значением, указывающем требует ли элемент локализации.
        /// </summary>
        /// <param name="required">Whether the value of the marked element should be localized</param>
        public LocalizationRequiredAttribute(bool required)
        {
            // The parameterless constructor chains here with true, so the attribute on its own
            // means localization is required.
            Required = required;
        }

        /// <summary>
        /// Возвращает значение требует ли определяемый элемент локализации.
        /// </summary>
        public bool Required { get; private set; }
    }

    /// <summary>
    /// Specifies that every type marked with the target attribute must derive from the given base type.
    /// </summary>
    [BaseTypeRequired(typeof(Attribute))]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// Используется при создании экземпляра класса <see cref="BaseTypeRequiredAttribute"/>.
        /// Указывает тип объекта, который должен быть унаследован.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            // Nothing here checks for null; the NotNull mark only states the expectation.
            BaseType = baseType;
        }

        /// <summary>
        /// Set once by the constructor and never changed afterwards.
        /// </summary>
        [NotNull]
        public Type BaseType { get; private set; }
    }

    /// <summary>
    /// Indicates that the marked parameter is used only while the method that receives it is running.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    public sealed class InstantHandleAttribute : Attribute { }

    /// <summary>
    /// Indicates that the marked method is pure (has no side-effects)
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class PureAttribute : Attribute { }

    /// <summary>
    /// ASP.NET MVC attribute that allows to specify location formats for custom view search.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Используется при создании экземпляра класса <see cref="AspMvcAreaMasterLocationFormatAttribute"/>.
        /// </summary>
        public AspMvcAreaMasterLocationFormatAttribute(string format) { }
    }

    /// <summary>
    /// ASP.NET MVC attribute that allows to specify location formats for custom view search.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Используется при создании экземпляра класса <see cref="AspMvcAreaPartialViewLocationFormatAttribute"/>.
        /// </summary>
        public AspMvcAreaPartialViewLocationFormatAttribute(string format) { }
    }

    /// <summary>
    /// ASP.NET MVC attribute that allows to specify location formats for custom view search.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Используется при создании экземпляра класса <see cref="AspMvcAreaViewLocationFormatAttribute"/>.
        /// </summary>
        public AspMvcAreaViewLocationFormatAttribute(string format) { }
    }

    /// <summary>
    /// ASP.NET MVC attribute that allows to specify location formats for custom view search.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcMasterLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Используется при создании экземпляра класса <see cref="AspMvcMasterLocationFormatAttribute"/>.
        /// </summary>
        public AspMvcMasterLocationFormatAttribute(string format) { }
    }

    /// <summary>
    /// ASP.NET MVC attribute that allows to specify location formats for custom view search.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Используется при создании экземпляра класса <see cref="AspMvcPartialViewLocationFormatAttribute"/>.
        /// </summary>
        public AspMvcPartialViewLocationFormatAttribute(string format) { }
    }

    /// <summary>
    /// ASP.NET MVC attribute that allows to specify location formats for custom view search.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcViewLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Используется при создании экземпляра класса <see cref="AspMvcViewLocationFormatAttribute"/>.
        /// </summary>
        public AspMvcViewLocationFormatAttribute(string format) { }
    }

    /// <summary>
    /// ASP.NET MVC attribute that allows to specify that a parameter is a master view name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute { }

    /// <summary>
    /// ASP.NET MVC attribute to specify that a parameter is a model type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute { }

    /// <summary>
    /// ASP.NET MVC attribute that allows to specify a server controller method as a partial view's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute { }

    /// <summary>
    /// ASP.NET MVC attribute that allows to suppress 'view not resolved' warnings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public sealed class AspMvcSupressViewErrorAttribute : Attribute { }

    /// <summary>
    /// ASP.NET MVC attribute that allows to specify the display template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute { }

    /// <summary>
    /// ASP.NET MVC attribute that allows to specify the editor template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute { }

    /// <summary>
    /// ASP.NET MVC attribute that allows to specify the template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcTemplateAttribute : Attribute { }

    /// <summary>
    /// ASP.NET MVC attribute that allows to specify a controller method as a view name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcViewAttribute : PathReferenceAttribute { }

    /// <summary>
    /// ASP.NET MVC attribute that allows to specify an action selector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : Attribute { }

    /// <summary>
    /// RazorSection attribute shows that the marked method renders Razor-section.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute { }
}
