// Stand-in for CODE.Framework.Wpf.Mvvm (not served here): message box model, result and the enums the apps use.
namespace CODE.Framework.Wpf.Mvvm
{
    public enum MessageBoxButtons
    {
        OK,
        Ok = OK,
        YesNo,
        YesNoCancel
    }

    public enum MessageBoxImages
    {
        None,
        Information,
        Warning,
        Error,
        Hand,
        Question,
        Shield
    }

    public enum MessageBoxResults
    {
        None,
        OK,
        Ok = OK,
        Cancel,
        Yes,
        No
    }

    /// <summary>
    /// Model of a message box. Subclasses bring their own actions and view; a plain one gets a button per
    /// MessageBoxButtons choice. The chosen button sets Result.
    /// </summary>
    public class MessageBoxViewModel : ViewModel
    {
        private string _text = "";
        private string _caption = "";
        private MessageBoxResults _result = MessageBoxResults.None;

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                NotifyChanged(nameof(Text));
            }
        }

        public string Caption
        {
            get => _caption;
            set
            {
                _caption = value;
                NotifyChanged(nameof(Caption));
            }
        }

        public MessageBoxImages Icon { get; set; }
        public MessageBoxResults DefaultResult { get; set; }

        public MessageBoxResults Result
        {
            get => _result;
            set
            {
                _result = value;
                NotifyChanged(nameof(Result));
            }
        }
    }

    /// <summary>
    /// What a message box callback receives once the box has closed.
    /// </summary>
    public class MessageBoxResult
    {
        public MessageBoxViewModel ModelMessageBox { get; set; }
    }
}
