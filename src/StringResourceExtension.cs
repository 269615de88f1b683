using System;
using System.Windows.Markup;

namespace Bentley.Installer.AutoPlant.UX
{
    /// <summary>
    /// Lets XAML write a localized string inline by id; the lookup happens once, when the markup is
    /// loaded.
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class StringResourceExtension : MarkupExtension
    {
        #region Fields

        [ConstructorArgument("strId")]
        public string strId { get; set; }

        #endregion
        
        #region Constructors
        #region public StringResourceExtension()
        /// <summary>
        /// Creates a new instance initialized to default values.
        /// </summary>
        public StringResourceExtension()
        {
            // Keeps strId non-null when the parameterless form is used and no id is set.
            strId = string.Empty;
        } // End of public StringResourceExtension()
        #endregion
        #endregion

        #region Methods
        #region public override object ProvideValue(IServiceProvider serviceProvider)
        /// <summary>
        /// When implemented in a derived class, returns an object that is provided
        /// as the value of the target property for this markup extension.
        /// </summary>
        /// <param name="serviceProvider">A service provider helper that can provide
        /// services for the markup extension.</param>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The text is resolved at load time, so a later culture change does not update
            // already-built screens.
            return AutoPlantBA.GetLocalizedString(strId);
        } // End of public override object ProvideValue(
        #endregion
        #endregion
    }
}
