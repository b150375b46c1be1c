// Stand-in for GongSolutions.Wpf.DragDrop (not served here): the attached properties 006's views set on a grid so its rows can be dragged and dropped onto a view model's IDropTarget.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// On an ItemsControl: IsDragSource lets a row be dragged (press on it and move past the system drag
    /// distance); IsDropTarget with a DropHandler hands a row dragged within the control to the handler,
    /// with the dragged item as Data and, as InsertIndex, the index of the row under the pointer (the item
    /// count below the last row).
    /// </summary>
    public static class DragDrop
    {
        private static readonly string Format = typeof(DragDrop).FullName;
        private static Point _start;
        private static object _pressedItem;
        private static ItemsControl _dragSource;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource",
            typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget",
            typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached("DropHandler",
            typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

        public static bool GetIsDragSource(UIElement element) => (bool)element.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDropTarget(UIElement element) => (bool)element.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);
        public static IDropTarget GetDropHandler(UIElement element) => (IDropTarget)element.GetValue(DropHandlerProperty);
        public static void SetDropHandler(UIElement element, IDropTarget value) => element.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ItemsControl control)) return;
            control.PreviewMouseLeftButtonDown -= OnMouseDown;
            control.PreviewMouseMove -= OnMouseMove;
            if (!(bool)e.NewValue) return;
            control.PreviewMouseLeftButtonDown += OnMouseDown;
            control.PreviewMouseMove += OnMouseMove;
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ItemsControl control)) return;
            control.DragOver -= OnDragOver;
            control.Drop -= OnDrop;
            control.AllowDrop = (bool)e.NewValue;
            if (!(bool)e.NewValue) return;
            control.DragOver += OnDragOver;
            control.Drop += OnDrop;
        }

        /// <summary>The item of the control's row that holds the element, or null (not on a row).</summary>
        private static object ItemAt(ItemsControl control, object element)
        {
            var row = element is DependencyObject source ? control.ContainerFromElement(source) : null;
            return row == null ? null : control.ItemContainerGenerator.ItemFromContainer(row);
        }

        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var control = (ItemsControl)sender;
            _start = e.GetPosition(control);
            _pressedItem = ItemAt(control, e.OriginalSource);
        }

        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            var control = (ItemsControl)sender;
            if (e.LeftButton != MouseButtonState.Pressed) _pressedItem = null;
            if (_pressedItem == null) return;
            var moved = e.GetPosition(control) - _start;
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            var item = _pressedItem;
            _pressedItem = null;
            _dragSource = control;
            try
            {
                System.Windows.DragDrop.DoDragDrop(control, new DataObject(Format, item), DragDropEffects.Move);
            }
            finally
            {
                _dragSource = null;
            }
        }

        /// <summary>Drop information for a row dragged from this control; null for anything else.</summary>
        private static DropInfo CreateDropInfo(ItemsControl control, DragEventArgs e)
        {
            // Only a row dragged out of this same control is accepted, unlike the GongSolutions
            // library, which also takes drops dragged in from other controls.
            if (!ReferenceEquals(_dragSource, control) || !e.Data.GetDataPresent(Format)) return null;
            var row = e.OriginalSource is DependencyObject source ? control.ContainerFromElement(source) : null;
            // InsertIndex is just the index of the row under the pointer, whereas the library also
            // checks which half of the row the pointer is over and can insert after it.
            return new DropInfo
            {
                Data = e.Data.GetData(Format),
                InsertIndex = row == null ? control.Items.Count : control.ItemContainerGenerator.IndexFromContainer(row)
            };
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var control = (ItemsControl)sender;
            var info = CreateDropInfo(control, e);
            var handler = GetDropHandler(control);
            e.Effects = DragDropEffects.None;
            // With no DropHandler set, this stub refuses the drop, while the library falls back to
            // its default drop handler, which moves the dragged item in the list.
            if (info != null && handler != null)
            {
                handler.DragOver(info);
                e.Effects = info.Effects;
            }
            e.Handled = true;
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            var control = (ItemsControl)sender;
            var info = CreateDropInfo(control, e);
            var handler = GetDropHandler(control);
            if (info == null || handler == null) return;
            handler.Drop(info);
            e.Handled = true;
        }

        private class DropInfo : IDropInfo
        {
            public object Data { get; set; }
            public int InsertIndex { get; set; }
            public DragDropEffects Effects { get; set; }
            /// <summary>
            /// A handler may set this, but this stub never draws an adorner, unlike the library,
            /// which shows the chosen adorner over the drop target.
            /// </summary>
            public DropTargetAdorners DropTargetAdorner { get; set; }
        }
    }
}
