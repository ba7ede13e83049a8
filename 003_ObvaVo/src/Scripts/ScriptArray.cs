/*
 * Holds a script variable array parsed from a VariableArray XML element. CreateType reads the
 * name, the type attribute and each child value into ArrayElements as a raw string. Values may
 * carry a d# (decimal) or h# (hexadecimal) prefix. GetArrayElement honours or strips that prefix
 * when converting an element to int, bool, string or an enum. The ToString variants strip it when
 * building comma-separated or numbered text, and HasOK adds a trailing OK> entry to both text
 * forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Xml.XPath;

namespace ObvaVo.Scripts
{
    public class ScriptArray : ScriptType
    {
        public const string TypeName = "VariableArray";
        public const string VariableTypeAttribute = "type";
        public const string EnterTag = @"<VariableArray type=""1"" />";
        public static string XmlElementWithVariables = "<VariableArray type= \"></VariableArray>" + System.Environment.NewLine;
        public static string XmlTemplate = @"<VariableArray name=""$array"">" + Environment.NewLine
                                           + @"<Variable></Variable>" + Environment.NewLine
                                           + @"<Variable></Variable>" + Environment.NewLine
                                           + @"</VariableArray>" + Environment.NewLine;

        /// <summary>
        /// Kept in the Attributes dictionary under the type key rather than in a field. The
        /// constructor seeds it with string, and CreateType overwrites it.
        /// </summary>
        public string VariableType
        {
            get
            {
                return (string)Attributes[ScriptArray.VariableTypeAttribute];
            }
            set
            {
                Attributes[ScriptArray.VariableTypeAttribute] = value;
            }
        }

        public bool HasOK;
        public bool HasER;

        /// <summary>
        /// Raw element strings in document order with their prefixes kept. The list is empty after
        /// construction and filled by CreateType.
        /// </summary>
        public List<string> ArrayElements { get; set; }

        /// <summary>
        /// Expects nav to sit on the VariableArray element and leaves it there on return, so the
        /// caller can keep walking from the same node. A missing name attribute reads as empty and
        /// throws CommandException, which reports &lt;empty&gt;.
        /// </summary>
        public static ScriptArray CreateType(XPathNavigator nav, ref int line, Script script)
        {
            string varName = nav.GetAttribute(ScriptType.AttributeName, "");

            if (varName == string.Empty)
            {
                throw new CommandException(ScriptArray.TypeName, line, ScriptType.AttributeName, "<empty>");
            }

            // The type attribute is resolved through script.GetAttributeValue, with the line and
            // tag name for context. Its result replaces the constructor's default of string.
            string varType = (string)script.GetAttributeValue(line, TypeName, VariableTypeAttribute, nav.GetAttribute(VariableTypeAttribute, ""), "", typeof(string), "string");

            ScriptArray array = new ScriptArray(script, line);
            array.VariableName = varName;
            array.VariableType = varType;

            // MoveToChild lands on the first Variable child, and MoveToNext then visits each later
            // sibling, appending its string value in order. Children 5 and h#1F give the list [5,
            // h#1F].
            if (nav.MoveToChild("Variable", ""))
            {
                do
                {
                    array.ArrayElements.Add(nav.Value);
                }
                while (nav.MoveToNext());

                // Climbs back from the last child to the VariableArray element. This is skipped
                // when there are no Variable children, because nav never moved.
                nav.MoveToParent();
            }

            return array;
        }

        public override void Init(BackgroundWorker worker)
        {
        }

        public override void Clean(BackgroundWorker worker)
        {
        }

        public ScriptArray(Script script, int line)
            : base(script, TypeName, line, "Script variable array (string) type")
        {
            // Replaces any Attributes set by the base constructor with a dictionary that holds
            // only the default type.
            Attributes = new Dictionary<string, object>
            {
                { ScriptArray.VariableTypeAttribute, "string" }
            };
            ArrayElements = new List<string>();
        }

        /// <summary>
        /// Only index &gt;= Count is checked here. A format of d# or h# forces that parsing for
        /// values without a prefix. Conversion errors are swallowed and yield default(ReturnCast);
        /// the one exception is NotSupportedException, which is rethrown.
        /// </summary>
        public ReturnCast GetArrayElement<ReturnCast>(int index, string format = "")
        {
            if (index >= ArrayElements.Count())
            {
                throw new IndexOutOfRangeException(ArrayElements.ToString());
            }

            string result = ArrayElements[index];
            object obj = result;

            try
            {
                if (typeof(ReturnCast) == typeof(int))
                {
                    // Decimal parsing: d#42 gives 42, and with format d# a bare 42 gives 42 too. A
                    // value that is not a number throws FormatException, and the catch then
                    // returns 0.
                    if (result.StartsWith("d#") || format == "d#")
                    {
                        result = result.Replace("d#", "");
                        result = result.Replace("h#", "");

                        obj = int.Parse(result);
                    }
                    else if (result.StartsWith("h#") || format == "h#")
                    {
                        result = result.Replace("d#", "");
                        result = result.Replace("h#", "");

                        obj = int.Parse(result, System.Globalization.NumberStyles.HexNumber);
                    }
                    else
                    {
                        // Values with no prefix and no format fall back to TryParse, so abc yields
                        // 0 rather than an error.
                        int ires = 0;
                        int.TryParse(result, out ires);
                        obj = ires;
                    }
                }
                else if (typeof(ReturnCast) == typeof(bool))
                {
                    result = result.Replace("d#", "");
                    result = result.Replace("h#", "");

                    // Accepts 1 and 0 as well as true and false in any case. Anything else, such
                    // as d#2, becomes false.
                    if (result == "1")
                    {
                        obj = true;
                    }
                    else if (result == "0")
                    {
                        obj = false;
                    }
                    else
                    {
                        bool b = false;
                        bool.TryParse(result, out b);
                        obj = b;
                    }
                }
                else if (typeof(ReturnCast) == typeof(string))
                {
                    // Every d# and h# is removed wherever it appears in the text, not only at the
                    // start.
                    result = result.Replace("d#", "");
                    result = result.Replace("h#", "");

                    obj = result;
                    return (ReturnCast)obj;
                }
                else
                {
                    // Other types are treated as enums. A value containing ER> is refused with
                    // NotSupportedException, which the catch below passes on.
                    if (result.Contains("ER>"))
                    {
                        throw new NotSupportedException();
                    }

                    // A prefixed or formatted value is parsed as a number and unboxed into an
                    // int-based enum by value, so h#2 gives the member whose value is 2.
                    if (result.StartsWith("d#") || format == "d#")
                    {
                        result = result.Replace("d#", "");
                        result = result.Replace("h#", "");

                        obj = int.Parse(result);
                    }
                    else if (result.StartsWith("h#") || format == "h#")
                    {
                        result = result.Replace("d#", "");
                        result = result.Replace("h#", "");

                        obj = int.Parse(result, System.Globalization.NumberStyles.HexNumber);
                    }
                    else if (Enum.IsDefined(typeof(ReturnCast), result))
                    {
                        obj = Enum.Parse(typeof(ReturnCast), result);
                    }
                }

                return (ReturnCast)obj;
            }
            catch (NotSupportedException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
            }

            return default(ReturnCast);
        }

        /// <summary>
        /// Joins the elements with commas after stripping their prefixes: d#5 and h#A give 5,A. An
        /// empty array gives an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder onlyVarsBuilder = new StringBuilder();

            foreach (string variable in ArrayElements)
            {
                string cleanedVariable = variable.Replace("d#", "");
                cleanedVariable = cleanedVariable.Replace("h#", "");

                onlyVarsBuilder.Append(cleanedVariable);
                onlyVarsBuilder.Append(",");
            }

            string onlyVars = onlyVarsBuilder.ToString();

            // Drops the single trailing comma left by the loop.
            if (onlyVars.EndsWith(","))
            {
                onlyVars = onlyVars.Substring(0, onlyVars.Count() - 1);
            }

            return onlyVars;
        }

        /// <summary>
        /// With HasOK set, appends OK&gt; as an extra item: 5,A becomes 5,A,OK&gt;, and an empty
        /// array gives just OK&gt;.
        /// </summary>
        public string ToStringWithOk()
        {
            if (this.HasOK && this.ToString() == "")
            {
                return "OK>";
            }
            else if (this.HasOK)
            {
                return this.ToString() + ",OK>";
            }
            else
            {
                return this.ToString();
            }
        }

        /// <summary>
        /// Writes one numbered line per element, each starting with a space. For [d#5, h#A] with
        /// HasOK set, the result is a leading newline followed by " 0: 5", " 1: A" and " 2: OK&gt;"
        /// on separate lines.
        /// </summary>
        public string ToStringOutput(bool addOk = false)
        {
            StringBuilder outputBuilder = new StringBuilder();

            // The leading newline is added only when there is more than one element, so a single
            // value stays on the caller's line.
            if (ArrayElements.Count() > 1)
            {
                outputBuilder.AppendLine();
            }

            int i = 0;

            foreach (string variable in ArrayElements)
            {
                if (i > 0)
                {
                    outputBuilder.AppendLine();
                }

                string cleanedVariable = variable.Replace("d#", "");
                cleanedVariable = cleanedVariable.Replace("h#", "");

                outputBuilder.Append(" ");
                outputBuilder.Append(i);
                outputBuilder.Append(": ");
                outputBuilder.Append(cleanedVariable);
                i++;
            }

            // The OK> entry takes the next index after the elements, or index 0 when the array is
            // empty.
            if (this.HasOK)
            {
                if (i > 0)
                {
                    outputBuilder.AppendLine();
                }

                outputBuilder.Append(" ");
                outputBuilder.Append(i);
                outputBuilder.Append(": ");
                outputBuilder.Append("OK>");
            }

            return outputBuilder.ToString();
        }
    }
}
