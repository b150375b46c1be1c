/*
 * Attached property On names a target element; setting it to a non-null value hooks the owning
 * element's Loaded event so that keyboard focus moves to that target.
 */
using System.Windows;
using System.Windows.Input;

namespace CalriRen.WPF.Behaviours
{
    /// <summary>
    /// Moves keyboard focus to the given element once the attached element has loaded
    /// </summary>
    public static class KeyboardFocus
    {
        public static readonly DependencyProperty OnProperty =
            DependencyProperty.RegisterAttached(
                "On",
                typeof(FrameworkElement),
                typeof(KeyboardFocus),
                new PropertyMetadata(OnSetCallback));

        public static void SetOn(UIElement element, FrameworkElement value)
        {
            element.SetValue(OnProperty, value);
        }

        public static FrameworkElement GetOn(UIElement element)
        {
            return (FrameworkElement)element.GetValue(OnProperty);
        }

        private static void OnSetCallback(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // The cast throws InvalidCastException unless the property sits on a FrameworkElement.
            var element = (FrameworkElement) dependencyObject;
            var target = GetOn(element);
            if (target == null)
                return;

            // The handler is never detached, so focus moves to the captured target on every Loaded
            // event.
            element.Loaded += (s, e) => Keyboard.Focus(target);
        }
    }
}
