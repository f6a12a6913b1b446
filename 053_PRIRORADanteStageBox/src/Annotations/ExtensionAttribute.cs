using System;
using JetBrains.Annotations;

namespace PRIRORA.DanteStageBox.Annotations
{
    /// <summary>
    /// This marker holds no state and is valid only on parameters. Inherited = true lets it carry
    /// through derived members.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Parameter, Inherited = true)]
    public sealed class InstantHandleAttribute : Attribute {}
    /// <summary>
    /// This attribute is valid on any target and carries one flag, Required, which is fixed at
    /// construction.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.All, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute
{
	/// <summary>
	/// Leaving out the argument means required, because this chains to the bool constructor with
	/// true.
	/// </summary>
	public LocalizationRequiredAttribute()
		: this(true)
	{
	}

	public LocalizationRequiredAttribute(bool required)
	{
		Required = required;
	}

	/// <summary>
	/// The private setter means only the constructors assign Required, so it cannot change after
	/// the attribute is built.
	/// </summary>
	public bool Required { get; private set; }
}

    /// <summary>
    /// This attribute is marked with itself, naming Attribute as the base type its targets are
    /// expected to derive from. AllowMultiple = true lets one class carry several entries.
    /// </summary>
    [BaseTypeRequired(typeof(Attribute))]
    [AttributeUsageAttribute(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// baseType is stored as given. The NotNull annotation states an expectation and does not
        /// check anything at runtime.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }

        [NotNull]
        public Type BaseType { get; private set; }
    }

    /// <summary>
    /// This is a marker for parameters only and carries no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : Attribute { }

    /// <summary>
    /// This is a marker for methods only and carries no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class PureAttribute : Attribute {}

    /// <summary>
    /// AllowMultiple = false allows one instance per constructor or method, so each one names a
    /// single format parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <summary>
        /// formatParameterName is the name of the parameter that holds the format string. It is
        /// stored unchanged in FormatParameterName.
        /// </summary>
        public StringFormatMethodAttribute([NotNull] string formatParameterName)
        {
            
            FormatParameterName = formatParameterName;
        }
    
        [NotNull]
        public string FormatParameterName { get; private set; }
    }
}

namespace PRIRORA.DanteStageBox.Annotations
{
    /// <summary>
    /// ASP.NET MVC attribute
    /// 
    /// If applied to an assembly, defines the location format method for what becomes an MVC master location format method for the defined area.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiple = true lets an assembly apply this attribute several times, once per
        /// format string. The same holds for the five location format attributes below.
        /// </summary>
        public AspMvcAreaMasterLocationFormatAttribute(string format)
        {
        }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// 
    /// If applied to an assembly, defines the location format method for what becomes an MVC partial view location format method for the defined area.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaPartialViewLocationFormatAttribute(string format)
        {
        }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// 
    /// If applied to an assembly, defines the location format method for what becomes an MVC view location format method for the defined area.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaViewLocationFormatAttribute(string format)
        {
        }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// 
    /// If applied to an assembly, defines the location format method for what becomes an MVC master location format method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcMasterLocationFormatAttribute : Attribute
    {
        public AspMvcMasterLocationFormatAttribute(string format)
        {
        }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// 
    /// If applied to an assembly, defines the location format method for what becomes an MVC partial view location format method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute
    {
        public AspMvcPartialViewLocationFormatAttribute(string format)
        {
        }
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// 
    /// If applied to an assembly, defines the location format method for what becomes an MVC view location format method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcViewLocationFormatAttribute : Attribute
    {
        public AspMvcViewLocationFormatAttribute(string format)
        {
        }
    }

    /// <summary>
    /// ASP.NET MVC attribute.
    /// Indicates that a parameter represents a name of the view for the current action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute
    {
    }

    /// <summary>
    /// ASP.NET MVC attribute.
    /// 
    /// Indicates that a parameter represents a model type used in a view for the current action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute
    {
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// 
    /// Determines the partial that corresponds to the parameter. The partial is a path to a controller that handles the current action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute
    {
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// 
    /// Determines that the action is handled with the Controller
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AspMvcSupressViewErrorAttribute : Attribute
    {
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// 
    /// Indicates that a parameter represents the name of the display template for the current action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute
    {
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// 
    /// Indicates that a parameter represents the name of the editor template for the current action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute
    {
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// 
    /// Indicates that a parameter represents the name of the template for the current action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcTemplateAttribute : Attribute
    {
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// 
    /// Determines the view that corresponds to the parameter. The view is a path to a controller that handles the current action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcViewAttribute : PathReferenceAttribute
    {
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// 
    /// Used to pass a parameter into a PartialView via a model object
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : Attribute
    {
    }

    /// <summary>
    /// ASP.NET MVC attribute
    /// 
    /// Indicates that a parameter represents the name of the razor section for the current action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute
    {
    }
}
