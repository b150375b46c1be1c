// Stand-in for CODE.Framework.Wpf.Mvvm (not served here): IViewAction, ViewAction and its special kinds, with the constructor shapes the apps use.
using System;
using System.Windows;
using System.Windows.Input;

namespace CODE.Framework.Wpf.Mvvm
{
    /// <summary>
    /// A command a view model offers, with a caption.
    /// </summary>
    public interface IViewAction : ICommand
    {
        string Caption { get; set; }
        string Id { get; set; }
        void InvalidateCanExecute();
    }

    public enum ViewActionSignificance
    {
        Normal,
        AboveNormal
    }

    /// <summary>
    /// Icon names the apps give their actions (shown by the views, if at all).
    /// </summary>
    public enum StandardIcons
    {
        None, Add, Arrow, Cancel, Close, Copy, Delete, Download, Duplicate, Edit, Exit, Export, Forward, Group,
        Import, Library, Lightning, ListView, Open, Paste, Pill, Preview, PrintDetail, PrintList, Printer,
        Profile, Report, Save, Stop, Upload, UserGroup, UserSecurity
    }

    /// <summary>
    /// A command made from an execute delegate and an optional can-execute delegate; both get the action
    /// itself and the command parameter.
    /// </summary>
    public class ViewAction : IViewAction
    {
        /// <summary>
        /// The first 24 parameters are in the order the apps pass them positionally. The apps also name
        /// the same things differently (text; action/viewActionHandler; enabler/enabled/canExecuteHandler;
        /// name/codeTag; icon/standard/IconImage/iconGlyphKey); those names are accepted too.
        /// </summary>
        public ViewAction(string caption = "", bool beginGroup = false, Action<IViewAction, object> execute = null,
            Func<IViewAction, object, bool> canExecute = null, string visualResourceKey = "", string groupTitle = "",
            string categoryName = "", int order = 0, bool isDefault = false, bool isCancel = false,
            ViewActionSignificance significance = ViewActionSignificance.Normal, string[] userRoles = null,
            string brushResourceKey = "", string logoBrushResourceKey = "", string categoryTitle = "",
            int categoryOrder = 10000, char accessKey = ' ', Key shortcutKey = Key.None,
            ModifierKeys shortcutModifiers = ModifierKeys.None, char categoryAccessKey = ' ',
            bool isDefaultSelection = false, bool isPinned = false, string id = "",
            StandardIcons standardIcon = StandardIcons.None,
            string text = null, Action<IViewAction, object> action = null,
            Action<IViewAction, object> viewActionHandler = null, Func<IViewAction, object, bool> enabler = null,
            Func<IViewAction, object, bool> enabled = null, Func<IViewAction, object, bool> canExecuteHandler = null,
            string name = null, string codeTag = null, StandardIcons icon = StandardIcons.None,
            StandardIcons standard = StandardIcons.None, StandardIcons IconImage = StandardIcons.None,
            StandardIcons iconGlyphKey = StandardIcons.None)
        {
            Caption = text ?? caption ?? "";
            BeginGroup = beginGroup;
            Execute = execute ?? action ?? viewActionHandler;
            Enabled = canExecute ?? enabler ?? enabled ?? canExecuteHandler;
            GroupTitle = groupTitle;
            CategoryName = categoryName;
            Order = order;
            IsDefault = isDefault;
            IsCancel = isCancel;
            Significance = significance;
            AccessKey = accessKey;
            ShortcutKey = shortcutKey;
            ShortcutModifiers = shortcutModifiers;
            Id = !string.IsNullOrEmpty(id) ? id : name ?? codeTag ?? "";
            StandardIcon = standardIcon != StandardIcons.None ? standardIcon
                : icon != StandardIcons.None ? icon
                : standard != StandardIcons.None ? standard
                : IconImage != StandardIcons.None ? IconImage : iconGlyphKey;
        }

        /// <summary>
        /// As WPF's own commands: bound controls ask CanExecute again whenever WPF suggests a requery (after
        /// input, focus changes, or InvalidateRequerySuggested).
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public string Caption { get; set; }

        /// <summary>
        /// Same as Caption.
        /// </summary>
        public string Text
        {
            get => Caption;
            set => Caption = value;
        }

        public string Id { get; set; }
        public object Tag { get; set; }
        public Action<IViewAction, object> Execute { get; set; }
        public Func<IViewAction, object, bool> Enabled { get; set; }
        public bool BeginGroup { get; set; }
        public string GroupTitle { get; set; }
        public string CategoryName { get; set; }
        public int Order { get; set; }
        public bool IsDefault { get; set; }
        public bool IsCancel { get; set; }
        public ViewActionSignificance Significance { get; set; }
        public StandardIcons StandardIcon { get; set; }
        public char AccessKey { get; set; }
        public Key ShortcutKey { get; set; }
        public ModifierKeys ShortcutModifiers { get; set; }
        public Visibility Visibility { get; set; } = Visibility.Visible;

        bool ICommand.CanExecute(object parameter) => Enabled == null || Enabled(this, parameter);

        void ICommand.Execute(object parameter)
        {
            if (Enabled != null && !Enabled(this, parameter)) return;
            Execute?.Invoke(this, parameter);
        }

        /// <summary>
        /// Tells bound controls to ask CanExecute again (on the UI thread).
        /// </summary>
        public void InvalidateCanExecute() => RequeryAll();

        /// <summary>
        /// Asks WPF to requery every bound command, this action's and any other (on the UI thread).
        /// </summary>
        internal static void RequeryAll()
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
                dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
            else
                CommandManager.InvalidateRequerySuggested();
        }

        public override string ToString() => Caption;
    }

    /// <summary>
    /// An action that ends the application.
    /// </summary>
    public class ApplicationShutdownViewAction : ViewAction
    {
        public ApplicationShutdownViewAction(string caption = "Exit") : base(caption, execute: (a, o) => Application.Current?.Shutdown())
        {
        }
    }

    /// <summary>
    /// A button of a message box; Model is the message box it belongs to (set when the box is shown).
    /// </summary>
    public class MessageBoxViewAction : ViewAction
    {
        public MessageBoxViewAction(string caption = "", bool beginGroup = false, Action<IViewAction, object> execute = null,
            Func<IViewAction, object, bool> canExecute = null, Action<IViewAction, object> viewActionHandler = null)
            : base(caption, beginGroup, execute ?? viewActionHandler, canExecute)
        {
        }

        public MessageBoxViewModel Model { get; set; }
    }
}
