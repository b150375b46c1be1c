// Stand-in for CODE.Framework.Wpf.Mvvm (not served here): Controller (actions found by name, views shown in windows), ActionResult, ViewResult.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;

namespace CODE.Framework.Wpf.Mvvm
{
    public enum ViewLevel
    {
        Normal,
        High,
        Critical
    }

    public enum ViewScope
    {
        Local,
        Global
    }

    /// <summary>
    /// What a controller action returns.
    /// </summary>
    public class ActionResult
    {
    }

    /// <summary>
    /// A view shown for a model.
    /// </summary>
    public class ViewResult : ActionResult
    {
        public object Model { get; internal set; }
        public string ViewName { get; internal set; }
        public FrameworkElement View { get; internal set; }
        public ViewLevel Level { get; internal set; }
        public ViewScope Scope { get; internal set; }

        /// <summary>The view with its action buttons, as placed in the shell or a window.</summary>
        internal FrameworkElement Host { get; set; }

        /// <summary>The window the view is shown in, when it is not hosted by the shell.</summary>
        internal Window Window { get; set; }
    }

    /// <summary>
    /// Base of the apps' controllers. Controller.Action("Home", "Start") finds HomeController in the entry
    /// assembly and calls its Start method; the view of an action is the entry-assembly element class named
    /// like the action (or the name given).
    /// </summary>
    public class Controller
    {
        /// <summary>Views shown in windows (modal views and message boxes), newest last.</summary>
        private static readonly List<ViewResult> WindowViews = new List<ViewResult>();

        /// <summary>Controller name without "Controller", as the action was called.</summary>
        protected string ControllerName { get; private set; }

        /// <summary>Name of the action being run; the default view name.</summary>
        protected string ActionName { get; private set; }

        /// <summary>
        /// Runs an action: route values (an anonymous object) are bound to the method's parameters by name
        /// when every parameter has a same-named value (ignoring case), else by position. eventSinks is not
        /// used; a new controller is made for every call, so forceNewInstance changes nothing.
        /// </summary>
        public static ActionResult Action(string controller = "Home", string action = "Index", object routeValues = null,
            object eventSinks = null, bool forceNewInstance = false)
        {
            var type = FindTypes(controller + "Controller").FirstOrDefault(t => typeof(Controller).IsAssignableFrom(t));
            if (type == null) throw new InvalidOperationException($"Controller '{controller}Controller' not found.");
            var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == action && typeof(ActionResult).IsAssignableFrom(m.ReturnType));
            if (method == null) throw new InvalidOperationException($"Action '{action}' not found on {type.Name}.");

            var instance = (Controller)Activator.CreateInstance(type, true);
            instance.ControllerName = controller;
            instance.ActionName = action;
            var arguments = BindParameters(method.GetParameters(), routeValues);
            return OnUiThread(() =>
            {
                try
                {
                    return (ActionResult)method.Invoke(instance, arguments);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    throw;
                }
            });
        }

        private static object[] BindParameters(ParameterInfo[] parameters, object routeValues)
        {
            var values = routeValues == null
                ? new List<KeyValuePair<string, object>>()
                : routeValues.GetType().GetProperties().OrderBy(p => p.MetadataToken)
                    .Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(routeValues))).ToList();
            var byName = parameters.All(p => values.Any(v => string.Equals(v.Key, p.Name, StringComparison.OrdinalIgnoreCase)));
            var arguments = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                var parameter = parameters[i];
                object value;
                if (byName) value = values.First(v => string.Equals(v.Key, parameter.Name, StringComparison.OrdinalIgnoreCase)).Value;
                else if (i < values.Count) value = values[i].Value;
                else if (parameter.HasDefaultValue) value = parameter.DefaultValue;
                else value = null;

                var targetType = Nullable.GetUnderlyingType(parameter.ParameterType) ?? parameter.ParameterType;
                if (value == null)
                    arguments[i] = parameter.ParameterType.IsValueType && Nullable.GetUnderlyingType(parameter.ParameterType) == null
                        ? Activator.CreateInstance(parameter.ParameterType) : null;
                else if (targetType.IsInstanceOfType(value)) arguments[i] = value;
                else arguments[i] = Convert.ChangeType(value, targetType);
            }
            return arguments;
        }

        /// <summary>
        /// Opens the main window (the shell) with the action's view and the model as its data context.
        /// </summary>
        protected ActionResult Shell(object model, string title = "")
        {
            var view = CreateView(ActionName, ControllerName)
                       ?? throw new InvalidOperationException($"View '{ActionName}' not found.");
            var shell = new Mvvm.Shell(view, model, title);
            if (Application.Current != null) Application.Current.MainWindow = shell;
            shell.Show();
            return new ViewResult { Model = model, ViewName = ActionName, View = view, Host = shell.Content as FrameworkElement, Window = shell };
        }

        /// <summary>
        /// Shows the action's view as a normal view in the shell. While a modal window is open the shell
        /// cannot be used, so the view then gets a modal window of its own (still listed as a normal view).
        /// keepHistory is accepted; the stand-in keeps no navigation history.
        /// </summary>
        protected ActionResult View(object model, bool keepHistory = true)
        {
            var result = CreateViewResult(ActionName, model, ViewLevel.Normal, ViewScope.Local);
            var shell = Mvvm.Shell.Current ?? throw new InvalidOperationException("No shell is open.");
            var window = WindowViews.Any() ? CreateWindow(result) : null;
            shell.NormalViews.Add(result);
            window?.ShowDialog();
            return result;
        }

        /// <summary>
        /// Shows the action's view in a modal window; returns once the window has closed.
        /// </summary>
        protected ActionResult ViewModal(object model, ViewLevel level = ViewLevel.Normal, ViewScope scope = ViewScope.Local)
        {
            return ViewModal(ActionName, model, level, scope);
        }

        /// <summary>
        /// Shows the named view in a modal window; returns once the window has closed.
        /// </summary>
        protected ActionResult ViewModal(string viewName, object model, ViewLevel level = ViewLevel.Normal, ViewScope scope = ViewScope.Local)
        {
            var result = CreateViewResult(viewName, model, level, scope);
            CreateWindow(result).ShowDialog();
            return result;
        }

        /// <summary>
        /// Shows a message box model with the action's view (or the plain message layout when there is none).
        /// </summary>
        protected ActionResult MessageBox(MessageBoxViewModel model)
        {
            if (model.Actions.Count == 0) AddButtons(model, MessageBoxButtons.OK, MessageBoxResults.OK);
            return ShowMessageBox(model, ActionName, ControllerName, null);
        }

        /// <summary>
        /// Brings the view of an open model to the front.
        /// </summary>
        protected ActionResult ActivateView(object model)
        {
            var result = FindOpenView(model);
            if (result == null) return new ActionResult();
            var shell = Mvvm.Shell.Current;
            if (result.Window != null) result.Window.Activate();
            else if (shell != null && shell.NormalViews.Remove(result)) shell.NormalViews.Add(result);
            return result;
        }

        /// <summary>
        /// The first open model of the given type, or null.
        /// </summary>
        public static T GetOpenModel<T>() where T : class
        {
            return AllOpenViews().Select(v => v.Model).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Closes the view (window or normal view) that shows the model.
        /// </summary>
        public static void CloseViewForModel(object model)
        {
            OnUiThread(() =>
            {
                var result = FindOpenView(model);
                if (result == null) return false;
                Mvvm.Shell.Current?.NormalViews.Remove(result);
                if (result.Window != null)
                {
                    result.Window.Tag = ClosedByCode;
                    result.Window.Close();
                }
                return true;
            });
        }

        /// <summary>
        /// Shows a message box and returns once it is answered, then calls the callback with the box model
        /// (its Result is the answer; closing the window without a button gives Cancel). A model and view
        /// name show that view (looked up under the controller type's name); viewActions replace the buttons.
        /// </summary>
        public static void Message(string messageBoxText, string caption = "Message", MessageBoxButtons buttons = MessageBoxButtons.OK,
            MessageBoxImages icon = MessageBoxImages.Information, MessageBoxResults defaultResult = MessageBoxResults.OK,
            System.Action<MessageBoxResult> callback = null, IEnumerable<IViewAction> viewActions = null,
            MessageBoxViewModel model = null, string viewName = null, Type controllerType = null)
        {
            OnUiThread(() =>
            {
                var box = model ?? new MessageBoxViewModel();
                box.Text = messageBoxText ?? "";
                box.Caption = caption ?? "";
                box.Icon = icon;
                box.DefaultResult = defaultResult;
                if (viewActions != null)
                    foreach (var action in viewActions) box.Actions.Add(action);
                if (box.Actions.Count == 0) AddButtons(box, buttons, defaultResult);
                var controllerName = controllerType == null ? null : controllerType.Name.Replace("Controller", "");
                ShowMessageBox(box, viewName, controllerName, callback);
                return true;
            });
        }

        /// <summary>
        /// Same as the other Message, with the callback named response.
        /// </summary>
        public static void Message(string messageBoxText, string caption, MessageBoxButtons buttons, MessageBoxImages icon,
            System.Action<MessageBoxResult> response, IEnumerable<IViewAction> viewActions = null)
        {
            Message(messageBoxText, caption, buttons, icon, MessageBoxResults.OK, response, viewActions);
        }

        private static void AddButtons(MessageBoxViewModel box, MessageBoxButtons buttons, MessageBoxResults defaultResult)
        {
            var results = buttons == MessageBoxButtons.YesNo ? new[] { MessageBoxResults.Yes, MessageBoxResults.No }
                : buttons == MessageBoxButtons.YesNoCancel ? new[] { MessageBoxResults.Yes, MessageBoxResults.No, MessageBoxResults.Cancel }
                : new[] { MessageBoxResults.OK };
            var defaultButton = results.Contains(defaultResult) ? defaultResult : results[0];
            foreach (var result in results)
            {
                box.Actions.Add(new MessageBoxViewAction(result.ToString(), false, (a, o) =>
                {
                    box.Result = result;
                    CloseViewForModel(box);
                })
                {
                    IsDefault = result == defaultButton,
                    IsCancel = result == results[results.Length - 1] && results.Length > 1
                });
            }
        }

        private static ActionResult ShowMessageBox(MessageBoxViewModel box, string viewName, string controllerName, System.Action<MessageBoxResult> callback)
        {
            foreach (var action in box.Actions.OfType<MessageBoxViewAction>()) action.Model = box;
            box.Result = MessageBoxResults.None;
            var view = string.IsNullOrEmpty(viewName) ? null : CreateView(viewName, controllerName);
            var result = new ViewResult { Model = box, ViewName = viewName, View = view };
            result.Host = Mvvm.Shell.CreateHost(view ?? Mvvm.Shell.CreateMessageLayout(box), box, Dock.Bottom);
            var window = CreateWindow(result);
            window.ShowDialog();
            if (!ReferenceEquals(window.Tag, ClosedByCode) && box.Result == MessageBoxResults.None) box.Result = MessageBoxResults.Cancel;
            callback?.Invoke(new MessageBoxResult { ModelMessageBox = box });
            return result;
        }

        private static readonly object ClosedByCode = new object();

        private ViewResult CreateViewResult(string viewName, object model, ViewLevel level, ViewScope scope)
        {
            var view = CreateView(viewName, ControllerName)
                       ?? throw new InvalidOperationException($"View '{viewName}' not found.");
            return new ViewResult
            {
                Model = model, ViewName = viewName, View = view, Level = level, Scope = scope,
                Host = Mvvm.Shell.CreateHost(view, model, Dock.Top)
            };
        }

        /// <summary>
        /// Makes the window (owned by the active window) that shows the hosted view; ShowDialog then waits for it.
        /// </summary>
        private static Window CreateWindow(ViewResult result)
        {
            var window = new Window
            {
                Content = result.Host,
                SizeToContent = SizeToContent.WidthAndHeight,
                MinWidth = 320,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Title = result.ViewName ?? ""
            };
            Mvvm.Shell.BindTitle(window, result.Model);
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
            if (owner != null && owner.IsVisible) window.Owner = owner;
            result.Window = window;
            WindowViews.Add(result);
            // The window's X goes through the model's Close action, as its Close button does: the window
            // stays open and closes only if that action closes the view (CloseViewForModel). The action
            // runs once the closing has been cancelled, as a window cannot be closed while closing.
            window.Closing += (s, e) =>
            {
                var close = (result.Model as ViewModel)?.Actions["Close"];
                if (close == null || ReferenceEquals(window.Tag, ClosedByCode)) return;
                e.Cancel = true;
                window.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (close.CanExecute(null)) close.Execute(null);
                }));
            };
            window.Closed += (s, e) =>
            {
                WindowViews.Remove(result);
                Mvvm.Shell.Current?.NormalViews.Remove(result);
            };
            return window;
        }

        private static IEnumerable<ViewResult> AllOpenViews()
        {
            var normal = Mvvm.Shell.Current?.NormalViews.ToList() ?? new List<ViewResult>();
            return WindowViews.ToList().Concat(normal.Where(v => !WindowViews.Contains(v)));
        }

        private static ViewResult FindOpenView(object model) =>
            AllOpenViews().LastOrDefault(v => ReferenceEquals(v.Model, model));

        /// <summary>
        /// Makes the entry-assembly view class (a FrameworkElement, not a Window) with the given name,
        /// preferring one in a namespace ending in ".Views.&lt;controller&gt;"; null when there is none.
        /// </summary>
        private static FrameworkElement CreateView(string viewName, string controllerName)
        {
            var candidates = FindTypes(viewName)
                .Where(t => typeof(FrameworkElement).IsAssignableFrom(t) && !typeof(Window).IsAssignableFrom(t)
                            && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).ToList();
            var type = candidates.FirstOrDefault(t => t.Namespace != null && controllerName != null && t.Namespace.EndsWith(".Views." + controllerName))
                       ?? candidates.FirstOrDefault();
            return type == null ? null : (FrameworkElement)Activator.CreateInstance(type);
        }

        private static IEnumerable<Type> FindTypes(string name)
        {
            var assembly = Assembly.GetEntryAssembly();
            if (assembly == null) return Enumerable.Empty<Type>();
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t => t.Name == name);
        }

        private static T OnUiThread<T>(Func<T> work)
        {
            var dispatcher = Application.Current?.Dispatcher;
            return dispatcher != null && !dispatcher.CheckAccess() ? dispatcher.Invoke(work) : work();
        }
    }
}
