/*
 * Gives WPF controls a map from property name to error messages, which bindings that validate
 * through INotifyDataErrorInfo read per property, plus a helper that raises PropertyChanged for
 * derived controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// A user control that reports property changes and input errors to its bindings.
    /// </summary>
    public class UserControlWithNotifyErrorBase : UserControl, INotifyPropertyChanged, INotifyDataErrorInfo
    {
        protected Dictionary<string, List<string>> ErrorCollection = new Dictionary<string, List<string>>();

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors
        {
            // A name whose list is empty still counts, so HasErrors turns false only once every
            // key is removed.
            get { return ErrorCollection.Count > 0; }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            List<string> errors;
            // A null name, which is the query for the whole object, gets no errors.
            if (propertyName != null && ErrorCollection.TryGetValue(propertyName, out errors))
            {
                return errors;
            }
            return null;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
