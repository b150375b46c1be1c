// Stand-in for CODE.Framework.Wpf.Mvvm (not served here): the Shell main window hosting the start view and the normal views, and the view hosts.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace CODE.Framework.Wpf.Mvvm
{
    /// <summary>
    /// Main window: the start model's actions as buttons on top, the start view below, and the newest normal
    /// view (if any) under the start view, which then takes only the height it needs, so the start view's
    /// own window buttons stay in reach.
    /// </summary>
    public class Shell : Window
    {
        private readonly Border _normalViewHost = new Border { Background = SystemColors.WindowBrush, Visibility = Visibility.Collapsed };
        private readonly FrameworkElement _startView;

        internal Shell(FrameworkElement startView, object model, string title)
        {
            Title = title ?? "";
            Width = 1024;
            Height = 768;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var area = new Grid();
            area.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            area.RowDefinitions.Add(new RowDefinition());
            _startView = startView;
            Grid.SetRowSpan(startView, 2);
            Grid.SetRow(_normalViewHost, 1);
            area.Children.Add(startView);
            area.Children.Add(_normalViewHost);
            Content = CreateHost(area, model, Dock.Top);
            NormalViews.CollectionChanged += (s, e) => ShowNewestNormalView();
            Current = this;
        }

        /// <summary>The open shell.</summary>
        public static Shell Current { get; private set; }

        /// <summary>Normal views, oldest first; the newest one hosted by the shell is shown.</summary>
        public ObservableCollection<ViewResult> NormalViews { get; } = new ObservableCollection<ViewResult>();

        private void ShowNewestNormalView()
        {
            var newest = NormalViews.LastOrDefault(v => v.Window == null);
            _normalViewHost.Child = newest?.Host;
            _normalViewHost.Visibility = newest == null ? Visibility.Collapsed : Visibility.Visible;
            Grid.SetRowSpan(_startView, newest == null ? 2 : 1);
        }

        /// <summary>
        /// Puts the view and a row of buttons for the model's actions together, with the model as data context.
        /// </summary>
        internal static FrameworkElement CreateHost(FrameworkElement view, object model, Dock buttonsAt)
        {
            var buttons = new WrapPanel { Margin = new Thickness(4) };
            if (buttonsAt == Dock.Bottom) buttons.HorizontalAlignment = HorizontalAlignment.Right;
            if (model is ViewModel viewModel)
            {
                void Refresh()
                {
                    buttons.Children.Clear();
                    foreach (var action in viewModel.Actions.ToList())
                    {
                        var button = new Button { Content = action.Caption, Command = action, Margin = new Thickness(2), Padding = new Thickness(8, 2, 8, 2), MinWidth = 75 };
                        if (action is ViewAction viewAction)
                        {
                            button.IsDefault = viewAction.IsDefault;
                            button.IsCancel = viewAction.IsCancel;
                            button.Visibility = viewAction.Visibility;
                        }
                        buttons.Children.Add(button);
                    }
                }
                Refresh();
                viewModel.Actions.CollectionChanged += (s, e) => Refresh();
            }
            var panel = new DockPanel { DataContext = model, LastChildFill = true };
            DockPanel.SetDock(buttons, buttonsAt);
            panel.Children.Add(buttons);
            panel.Children.Add(view);
            return panel;
        }

        /// <summary>
        /// The plain message layout: an icon sign and the text.
        /// </summary>
        internal static FrameworkElement CreateMessageLayout(MessageBoxViewModel box)
        {
            var sign = box.Icon switch
            {
                MessageBoxImages.Information => "i",
                MessageBoxImages.Warning => "!",
                MessageBoxImages.Error => "X",
                MessageBoxImages.Hand => "X",
                MessageBoxImages.Question => "?",
                MessageBoxImages.Shield => "!",
                _ => ""
            };
            var panel = new DockPanel { Margin = new Thickness(12) };
            if (sign != "")
            {
                var icon = new TextBlock { Text = sign, FontSize = 28, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Top };
                DockPanel.SetDock(icon, Dock.Left);
                panel.Children.Add(icon);
            }
            panel.Children.Add(new TextBlock { Text = box.Text, TextWrapping = TextWrapping.Wrap, MaxWidth = 520, VerticalAlignment = VerticalAlignment.Center });
            return panel;
        }

        /// <summary>
        /// Binds the window title to the model's Title, Caption or FormTitle property, whichever it has.
        /// </summary>
        internal static void BindTitle(Window window, object model)
        {
            if (model == null) return;
            var property = new[] { "Title", "Caption", "FormTitle" }.FirstOrDefault(n => model.GetType().GetProperty(n)?.PropertyType == typeof(string));
            if (property != null) window.SetBinding(TitleProperty, new Binding(property) { Source = model });
        }
    }
}
