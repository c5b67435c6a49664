// Stand-in for Telerik UI for WPF, which no registry serves here: the collection helpers and theme palette the program uses (RadObservableCollection, ForEach/RemoveAll extensions, MaterialPalette).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Telerik.Windows.Data
{
    /// <summary>An ObservableCollection that can add many items with one Reset notification, and pause notifications.</summary>
    public class RadObservableCollection<T> : ObservableCollection<T>
    {
        private int suspendCount;
        private bool changedWhileSuspended;

        public RadObservableCollection() { }
        public RadObservableCollection(IEnumerable<T> collection) : base(collection) { }

        public void SuspendNotifications() => suspendCount++;

        /// <summary>Ends one SuspendNotifications; the last one raises a single Reset if anything changed.</summary>
        public void ResumeNotifications()
        {
            if (suspendCount == 0) return;
            if (--suspendCount == 0 && changedWhileSuspended)
            {
                changedWhileSuspended = false;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            if (items is null) throw new ArgumentNullException(nameof(items));
            SuspendNotifications();
            try { foreach (T item in items) Add(item); }
            finally { ResumeNotifications(); }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (suspendCount > 0) { changedWhileSuspended = true; return; }
            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (suspendCount > 0) { changedWhileSuspended = true; return; }
            base.OnPropertyChanged(e);
        }
    }
}

namespace Telerik.Windows.Diagrams.Core
{
    public static class CommonExtensions
    {
        /// <summary>Runs the action on each item of the sequence.</summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source is null) throw new ArgumentNullException(nameof(source));
            if (action is null) throw new ArgumentNullException(nameof(action));
            foreach (T item in source) action(item);
        }
    }
}

namespace Telerik.Windows.Controls
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>Removes every item of the collection.</summary>
        public static void RemoveAll<T>(this Collection<T> collection)
        {
            if (collection is null) throw new ArgumentNullException(nameof(collection));
            collection.Clear();
        }
    }

    /// <summary>Colour settings of the Material theme; the stand-in only remembers the chosen variation.</summary>
    public static class MaterialPalette
    {
        public enum ColorVariation { Light, Dark }

        public static ColorVariation CurrentVariation { get; private set; } = ColorVariation.Light;

        public static void LoadPreset(ColorVariation variation) => CurrentVariation = variation;
    }
}
