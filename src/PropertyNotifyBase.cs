/*
 * Base class for bindable objects: derived classes call OnPropertyChanged with a property name to
 * notify WPF bindings, and VerifyPropertyName calls are kept only in DEBUG builds.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace Bentley.Installer.AutoPlant.UX
{
    public abstract class PropertyNotifyBase : INotifyPropertyChanged
    {
        #region Constructor
        protected PropertyNotifyBase()
        {
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Debugging
        /// <summary>
        /// Because of the Conditional attribute, the compiler removes calls to this method from
        /// builds without DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            if (null == TypeDescriptor.GetProperties(this)[propertyName])
            {
                return;
            }
        }
        #endregion

        #region Protected Methods
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means the null check and the call use the same handler
            // list, even if a subscriber detaches in between.
            var handler = PropertyChanged;

            if (null == handler)
            {
                return;
            }

            handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
