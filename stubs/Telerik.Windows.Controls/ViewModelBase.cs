// Stand-in for Telerik UI for WPF, which no registry serves here: the property-change base classes (ViewModelBase, PropertyChangedBase) the program's models derive from.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Telerik.Windows.Controls
{
    /// <summary>Base view model: raises INotifyPropertyChanged by name or by a property expression.</summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>Raises PropertyChanged for the property named by <c>() =&gt; Property</c>.</summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression is null) throw new ArgumentNullException(nameof(propertyExpression));
            Expression body = propertyExpression.Body is UnaryExpression u ? u.Operand : propertyExpression.Body;
            if (body is not MemberExpression member)
                throw new ArgumentException("The expression must name a property, as in () => Property.", nameof(propertyExpression));
            OnPropertyChanged(member.Member.Name);
        }

        /// <summary>Same as <see cref="OnPropertyChanged(string)"/>.</summary>
        public void RaisePropertyChanged(string propertyName) => OnPropertyChanged(propertyName);
    }
}

namespace Telerik.Windows.Core
{
    /// <summary>Minimal INotifyPropertyChanged base for plain data objects.</summary>
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
