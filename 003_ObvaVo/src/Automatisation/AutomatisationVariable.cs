/*
 * Describes one automation variable by name, description, value type and optional default, and
 * turns its text values into typed objects. Both full constructors set MaxLength and, only when a
 * type and a default are both given, store the default and parse it into Value. The string-type
 * constructor first maps a type name to a Type through EvaluateType, while the Type constructor
 * takes the Type as given. EvaluateValue then parses the default according to VarType.
 */
using System;
using System.IO;

namespace ObvaVo.Automatisation
{
    public class AutomatisationVariable
    {
        /// <summary>
        /// Not set by this class, so it starts as false.
        /// </summary>
        public bool VariableFound { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public Type VarType { get; set; }
        public String DefaultValue { get; set; }
        /// <summary>
        /// Parsed form of DefaultValue. It stays null when no default or no type was given.
        /// </summary>
        public Object Value { get; set; }
        public int MaxLength { get; set; }
        /// <summary>
        /// varType is a type name resolved by EvaluateType and must be non-null, since EvaluateType
        /// calls ToLower on it; an unknown name throws AutomatisationException before any default
        /// is parsed.
        /// </summary>
        public AutomatisationVariable(String name, String description, String varType, String defaultValue, int maxLength)
        {
            Name = name;
            Description = description;
            VarType = EvaluateType(varType);
            // A non-positive maxLength means no limit: 0 or -5 both become Int32.MaxValue
            // (2147483647), while 40 stays 40.
            MaxLength = (maxLength > 0) ? maxLength : Int32.MaxValue;
            if (VarType != null && defaultValue != null)
            {
                // Parse the value
                DefaultValue = defaultValue;
                Value = EvaluateValue(DefaultValue);
            }
        }
        /// <summary>
        /// Calls the full constructor with no default and maxLength 0, so MaxLength becomes
        /// Int32.MaxValue and Value stays null.
        /// </summary>
        public AutomatisationVariable(String name, String description, String varType)
            : this(name, description, varType, null, 0)
        {
        }
        public AutomatisationVariable(String name, String description, Type varType)
            : this(name, description, varType, null, 0)
        {
        }
        /// <summary>
        /// Takes the Type directly, so any Type can be stored here, including ones EvaluateType
        /// never returns.
        /// </summary>
        public AutomatisationVariable(String name, String description, Type varType, String defaultValue, int maxLength)
        {
            Name = name;
            Description = description;
            VarType = varType;
            MaxLength = (maxLength > 0) ? maxLength : Int32.MaxValue;
            if (VarType != null && defaultValue != null)
            {
                // Parse the value
                DefaultValue = defaultValue;
                Value = EvaluateValue(DefaultValue);
            }
        }
        /// <summary>
        /// Matching ignores case, so "INT" and "Int" both give typeof(int).
        /// </summary>
        public Type EvaluateType(String varType)
        {
            switch (varType.ToLower())
            {
                case "int":
                    return typeof(int);
                case "double":
                    return typeof(double);
                case "bool":
                    return typeof(bool);
                case "string":
                    return typeof(string);
                case "destination":
                    return typeof(EDestination);
                case "firmware":
                    return typeof(EFirmwareType);
                case "fabric":
                    return typeof(EFabric);
                case "file":
                    return typeof(File);
                case "monitoring":
                    return typeof(AutomatisationMonitoring);
                case "serialnumbersource":
                    return typeof(ESerialNumberSource);
                case "blockname":
                // "blockname" and "blockname2x" resolve to the same enum type.
                case "blockname2x":
                    return typeof(EVoyager2xBlockName);
                case "blockname4x":
                    return typeof(EVoyager4xBlockName);
                case "switchblockname":
                    return typeof(ESwitchBlockName);
                case "iocardblockname":
                    return typeof(ESwitchIoCardBlockName);
                case "actor":
                    // "actor" resolves to plain string, so its values are later kept as raw text
                    // by EvaluateValue.
                    return typeof(string);
                default:
                    throw new AutomatisationException(String.Format("Not supported variable type: {0}. (supported are Int, Bool, String, Destination, Firmware, EFabric, File)", varType));
            }
        }

        /// <summary>
        /// Checks VarType against each supported type in turn and returns at the first match. Int,
        /// double and bool values go through the standard Parse methods, and enum-backed types go
        /// through Enum.Parse. The string, File, monitoring and LandeNex types return the input
        /// text unchanged.
        /// </summary>
        protected Object EvaluateValue(String value)
        {
            try
            {
                if (VarType == typeof(int))
                {
                    return Int32.Parse(value);
                }
                if (VarType == typeof(double))
                {
                    return Double.Parse(value);
                }
                if (VarType == typeof(bool))
                {
                    return Boolean.Parse(value);
                }
                if (VarType == typeof(string))
                {
                    return value;
                }
                if (VarType == typeof(EDestination))
                {
                    // Enum.Parse here is case-sensitive and accepts either a member name or a
                    // numeric string.
                    return Enum.Parse(typeof(EDestination), value);
                }
                if (VarType == typeof(EFirmwareType))
                {
                    return Enum.Parse(typeof(EFirmwareType), value);
                }
                if (VarType == typeof(EFabric))
                {
                    return Enum.Parse(typeof(EFabric), value);
                }
                if (VarType == typeof(File))
                {
                    return value;
                }
                
                if (VarType == typeof(AutomatisationMonitoring))
                {
                    return value;
                }
                if (VarType == typeof(ESerialNumberSource))
                {
                    return Enum.Parse(typeof(ESerialNumberSource), value);
                }
                if (VarType == typeof(EVoyager2xBlockName))
                {
                    return Enum.Parse(typeof(EVoyager2xBlockName), value);
                }
                if (VarType == typeof(EVoyager4xBlockName))
                {
                    return Enum.Parse(typeof(EVoyager4xBlockName), value);
                }
                if (VarType == typeof(ESwitchBlockName))
                {
                    return Enum.Parse(typeof(ESwitchBlockName), value);
                }
                if (VarType == typeof(ESwitchIoCardBlockName))
                {
                    return Enum.Parse(typeof(ESwitchIoCardBlockName), value);
                }
                if (VarType == typeof(LandeNex))
                {
                    return value;
                }

            }
            catch (Exception ex)
            {
                throw new AutomatisationException(String.Format("Error while parsing the value: {0}", value), ex);
            }
            // Reached only when VarType matches none of the checks above, which leaves Value null.
            return null;
        }
    }
}
