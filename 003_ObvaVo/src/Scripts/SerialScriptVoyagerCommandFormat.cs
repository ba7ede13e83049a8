/*
 * Turns a SetCommandFormat script element into a script step that holds a quiet period and two
 * strings meant to open and close a serial command. CreateType reads the element's attributes and
 * builds the step through the protected constructor. That constructor first seeds defaults, and
 * the object initializer then overwrites them. The three typed properties read and write the
 * inherited Attributes dictionary by key, so they and any code using Attributes directly see the
 * same values. Init and Clean do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.XPath;

namespace ObvaVo.Scripts
{
    public class SerialScriptVoyagerCommandFormat : ScriptType
    {
        #region Constant
        public const string TypeName = "SetCommandFormat";
        public const string AttributeQuietBefore = "quietBefore";
        public const string AttributeCmdBegin = "cmdBegin";
        public const string AttributeCmdEnd = "cmdEnd";
        #endregion Constant

        public int QuietBefore
        {
            get
            {
                return (int)Attributes[AttributeQuietBefore];
            }
            set
            {
                Attributes[AttributeQuietBefore] = value;
            }
        }
        public string CmdBegin
        {
            get
            {
                return (string)Attributes[AttributeCmdBegin];
            }
            set
            {
                Attributes[AttributeCmdBegin] = value;
            }
        }
        public string CmdEnd
        {
            get
            {
                return (string)Attributes[AttributeCmdEnd];
            }
            set
            {
                Attributes[AttributeCmdEnd] = value;
            }
        }

        /// <summary>
        /// Composite format whose {0}, {1} and {2} take the quiet period, begin string and end
        /// string, while the name is always written as $cmdFormat.
        /// </summary>
        public const string XmlTemplateFormat = "<SetCommandFormat name=\"$cmdFormat\" quietBefore=\"{0}\" cmdBegin=\"{1}\" cmdEnd=\"{2}\" />";
        
        public static SerialScriptVoyagerCommandFormat CreateType(XPathNavigator nav, ref int line, Script script)
        {
            string name = nav.GetAttribute(AttributeName, "");

            // GetAttribute also returns an empty string for a missing attribute, so an absent name
            // and a blank name both throw, reporting <empty> as the value.
            if (name == string.Empty)
            {
                throw new CommandException(TypeName, line, AttributeName, "<empty>");
            }

            int quietBefore = (int) script.GetAttributeValue(line, TypeName, AttributeQuietBefore, nav.GetAttribute(AttributeQuietBefore, ""), "d#", typeof(int), null);
            // Unlike the name, a missing cmdBegin or cmdEnd is not rejected: it comes back empty
            // and replaces the constructor's default.
            string cmdBegin = nav.GetAttribute(AttributeCmdBegin, "");
            string cmdEnd = nav.GetAttribute(AttributeCmdEnd, "");

            SerialScriptVoyagerCommandFormat format = new SerialScriptVoyagerCommandFormat(line, script)
            {
                VariableName = name,
                QuietBefore = quietBefore,
                CmdBegin = cmdBegin,
                CmdEnd = cmdEnd
            };
            
            return format;
        }

        public override void Init(BackgroundWorker worker)
        {
            //nothing to do
        }

        public override void Clean(BackgroundWorker worker)
        {
            //nothing to do
        }
        
        protected SerialScriptVoyagerCommandFormat(int line, Script script) : base(script, TypeName, line, "Set Command Serial Format")
        {
            Attributes = new Dictionary<String, Object>
            {
              {AttributeQuietBefore, 2000},
              {AttributeCmdBegin, "+++"},
              {AttributeCmdEnd, "O\r"}
            };
        }

        
    }
}
