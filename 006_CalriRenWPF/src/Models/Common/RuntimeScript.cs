/*
 * Holds a named, versioned script with its creator and creation time, and raises PropertyChanged
 * after each property is set so bound views can refresh.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CalriRen.WPF.Models.Common
{
    public class RuntimeScript : INotifyPropertyChanged
    {
        private string _script;
        private int _version;
        private string _creator;
        private string _name;
        private DateTime _created;

        public RuntimeScript()
        {
            // Stamps local time at construction. The setter raises PropertyChanged, but no handler
            // can be attached yet.
            Created = DateTime.Now;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters pass nothing. The
        /// event fires even when the new value equals the old one.
        /// </summary>
        private void NotifyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Script
        {
            get { return _script; }
            set { _script = value; NotifyChanged(); }
        }

        public int Version
        {
            get { return _version; }
            set { _version = value; NotifyChanged(); }
        }

        public string Creator
        {
            get { return _creator; }
            set { _creator = value; NotifyChanged(); }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; NotifyChanged(); }        
        }

        public DateTime Created
        {
            get { return _created; }
            set { _created = value; NotifyChanged(); }
        }
    }
}
