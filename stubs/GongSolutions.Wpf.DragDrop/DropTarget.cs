// Stand-in for GongSolutions.Wpf.DragDrop (not served here): the drop-target interface, drop information and adorner kinds 006's view models use.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Implemented by a view model that accepts drops.
    /// </summary>
    public interface IDropTarget
    {
        /// <summary>Called while something is dragged over the target; set Effects (and an adorner) to accept it.</summary>
        void DragOver(IDropInfo dropInfo);

        /// <summary>Called when the dragged data is dropped.</summary>
        void Drop(IDropInfo dropInfo);
    }

    /// <summary>
    /// What is being dragged and where it would land.
    /// </summary>
    public interface IDropInfo
    {
        /// <summary>The dragged item.</summary>
        object Data { get; }

        /// <summary>Index in the target list where the item would be inserted.</summary>
        int InsertIndex { get; }

        /// <summary>Effects the target allows.</summary>
        DragDropEffects Effects { get; set; }

        /// <summary>Adorner shown on the target.</summary>
        DropTargetAdorners DropTargetAdorner { get; set; }
    }

    /// <summary>
    /// Adorner a drop target can ask for.
    /// </summary>
    public enum DropTargetAdorners
    {
        None,

        /// <summary>Highlights the item under the pointer.</summary>
        Highlight
    }
}
