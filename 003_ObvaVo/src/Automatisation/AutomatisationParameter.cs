/*
 * Builds an automatisation variable whose value is fixed at construction, always passing "---" as
 * the base's second argument. A string value always goes through EvaluateValue. An object value is
 * parsed that way only when it is a string and VarType is not typeof(ValueType); otherwise it is
 * stored as given.
 */
using System;

namespace ObvaVo.Automatisation
{

    public class AutomatisationParameter : AutomatisationVariable
    {

        public AutomatisationParameter(string name, string varType, string value)
            : base(name, "---", varType)
        {
            Value = EvaluateValue(value);            
        }

        public AutomatisationParameter(string name, Type varType, string value)
            : base(name, "---", varType)
        {
            Value = EvaluateValue(value);            
        }

        public AutomatisationParameter(string name, string varType, object value)
            : base(name, "---", varType)
        {
            
            // A non-string object, such as a boxed int, skips parsing and is stored unchanged.
            if (VarType != typeof(ValueType) && value is string)
            {
                Value = EvaluateValue((string) value);
                return;
            }

            Value = value;
        }

        public AutomatisationParameter(string name, Type varType, object value)
            : base(name, "---", varType)
        {

            if (VarType != typeof(ValueType) && value is string)
            {
                Value = EvaluateValue((string) value);
                return;
            }

            Value = value;
        }
    }
}
