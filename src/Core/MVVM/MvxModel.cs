using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace ControlSoftware.Core.MVVM
{
    /// <summary>
    /// Base of the models that bindings observe.
    /// </summary>
    public abstract class MvxModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the property that the expression reads, e.g. () => Name.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = ((MemberExpression)property.Body).Member.Name;
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
