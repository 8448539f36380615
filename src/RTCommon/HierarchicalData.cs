/*
 * Declares a source of hierarchical items that lists a parent's children and tells whether it has
 * any, flag sets for data and items, and a change event that carries empty arguments.
 */
using System;
using System.Collections.Generic;

namespace Battlehub.UIControls.Binding
{
    public interface IHierarchicalData<T>
    {
        IEnumerable<T> GetChildren(T parent);
        bool HasChildren(T parent);
    }

    [Flags]
    public enum HierarchicalDataFlags
    {
        None = 0,
    }

    [Flags]
    public enum HierarchicalDataItemFlags
    {
        None = 0,
        Selectable = 1,
    }
}

namespace Battlehub.RTCommon.EditorTreeView
{
    public interface INotifyHierarchicalDataChanged
    {
        event EventHandler<Components.HierarchicalDataChangedEventArgs> HierarchicalDataChanged;
    }
}

namespace Battlehub.RTCommon.EditorTreeView.Components
{
    public class HierarchicalDataChangedEventArgs : EventArgs { }
}
