/*
 * Holds one connection parameter as bindable properties that raise change notifications: command
 * id, description, value, unit and default. It also offers an integer view of the text value.
 */
using System;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// View Model representing a Connection Parameter
    /// </summary>
    public class ConnectionParameterVM : BasicViewModel
    {
        string _CmdId { get; set; }

        public string CmdId
        {
            get { return _CmdId; }
            set 
            {
                _CmdId = value;
                NotifyPropertyChanged("CmdId");
            }
        }

        string _Description { get; set; }

        public string Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                NotifyPropertyChanged("Description");
            }
        }

        string _Value { get; set; }

        public string Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                NotifyPropertyChanged("Value");
                // ValueInt32 is derived from Value, so bindings to it are told to refresh whenever
                // Value changes.
                NotifyPropertyChanged("ValueInt32");
            }
        }

        public int ValueInt32 
        {
            get
            {
                // Any parse failure falls back to 0. "42" gives 42, while null, "abc" or
                // "9999999999", which is beyond the Int32 range, give 0, so a stored 0 cannot be
                // told apart from an invalid value.
                try
                {
                    return Int32.Parse(Value);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        string _Unit { get; set; }

        public string Unit
        {
            get { return _Unit; }
            set
            {
                _Unit = value;
                NotifyPropertyChanged("Unit");
            }
        }

        string _DefaultValue { get; set; }

        public string DefaultValue
        {
            get { return _DefaultValue; }
            set
            {
                _DefaultValue = value;
                NotifyPropertyChanged("DefaultValue");
            }
        }

        /// <summary>
        /// Assigning through the public setters raises a notification for each property, including
        /// ValueInt32 through Value.
        /// </summary>
        public ConnectionParameterVM(string cmdId, string description, string value, string unit, string defaultValue)
        {
            CmdId = cmdId;
            Description = description;
            Value = value;
            Unit = unit;
            DefaultValue = defaultValue;
        }
    }
}
