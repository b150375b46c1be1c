// Stand-in for CODE.Framework.Wpf.Mvvm (not served here): ViewModel, its Actions collection, ModelStatus and the AddRange helper.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace CODE.Framework.Wpf.Mvvm
{
    /// <summary>
    /// What a view model is busy with; AsyncWorker sets it while work runs.
    /// </summary>
    public enum ModelStatus
    {
        Ready,
        Loading,
        Saving,
        Updating
    }

    /// <summary>
    /// Base view model: property change notification and a list of actions.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        private ModelStatus _status = ModelStatus.Ready;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Actions (commands) the model offers; hosts show them as buttons.
        /// </summary>
        public ViewActionsCollection Actions { get; } = new ViewActionsCollection();

        public ModelStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                NotifyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Raises PropertyChanged; an empty name tells bindings that every property changed.
        /// </summary>
        protected virtual void NotifyChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for the property the expression names, e.g. NotifyChanged(() => Title).
        /// </summary>
        protected void NotifyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            NotifyChanged(((MemberExpression)body).Member.Name);
        }

        /// <summary>
        /// Makes every action re-evaluate whether it can execute: those in Actions and those the model
        /// keeps in properties, as all are bound commands WPF requeries.
        /// </summary>
        public void InvalidateAllActions() => ViewAction.RequeryAll();
    }

    /// <summary>
    /// Actions of a view model, also reachable by id or caption.
    /// </summary>
    public class ViewActionsCollection : ObservableCollection<IViewAction>
    {
        /// <summary>
        /// The action whose Id (or else Caption) is the key; null when there is none.
        /// </summary>
        public IViewAction this[string key] =>
            this.FirstOrDefault(a => a.Id == key) ?? this.FirstOrDefault(a => a.Caption == key);
    }

    /// <summary>
    /// Adds many items to an observable collection.
    /// </summary>
    public static class ObservableCollectionHelper
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            if (items == null) return;
            foreach (var item in items.ToList())
                collection.Add(item);
        }
    }
}
