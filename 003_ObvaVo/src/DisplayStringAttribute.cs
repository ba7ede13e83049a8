using System;

namespace ObvaVo
{
    /// <summary>
    /// The text shown for an enum member in place of its name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DisplayStringAttribute : Attribute
    {
        public string Value { get; private set; }

        public DisplayStringAttribute(string value)
        {
            Value = value;
        }
    }
}
