/*
 * Holds ten named settings, S1 to S10, each with a default value and a pair of converters between
 * its stored value and a display string. The constructor builds the table and then loads values
 * from the application settings. "???" is the shared invalid marker: converters return it for bad
 * input, IsValid rejects it, and a saved "???" means the default is used. Settings S1, S3, S4 and
 * S6 are stored as a byte and shown multiplied by 100, and S7 is shown multiplied by 5. S9 is left
 * out of both saving and loading, so it keeps its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// One setting whose Value may be a byte, an int or a string; the owner supplies converters
    /// that know which one it is.
    /// </summary>
    public class VlcpSetting
    {
        public string Id { get; set; }
        public bool Supported { get; set; }
        public object Value { get; set; }
        /// <summary>
        /// Kept apart from Value so SetDefault and DefaultToString can always return to the value
        /// given at construction.
        /// </summary>
        private object DefaultVal { get; set; }

        public Func<object, string> ToStringConverter { get; set; }
        public Func<string, object> FromStringConverter { get; set; }

        /// <summary>
        /// The from-string converter is taken as Func&lt;object, object&gt; and stored as
        /// Func&lt;string, object&gt;; the assignment compiles through delegate variance, since a
        /// function that accepts any object also accepts a string.
        /// </summary>
        public VlcpSetting(string id, bool supported, object defaultVal, Func<object, string> toStringConverter, Func<object, object> fromStringConverter)
        {
            Id = id;
            Supported = supported;
            DefaultVal = defaultVal;
            Value = DefaultVal;
            ToStringConverter = toStringConverter;
            FromStringConverter = fromStringConverter;
        }

        public string DefaultToString()
        {
            return ToStringConverter(DefaultVal);
        }

        /// <summary>
        /// Null, an empty string or "???" count as invalid; any non-string value such as byte 20 is
        /// valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (Value == null)
                    return false;
                if (Value is string == true)
                    if (((string)Value).Count() == 0)
                        return false;
                    else
                        return ((string)Value != "???");
                return true;
            }
        }

        public override string ToString()
        {
            return ToStringConverter(Value);
        }

        public void SetDefault()
        {
            Value = DefaultVal;
        }
        /// <summary>
        /// Bad text produces "???" from the converters, which then makes IsValid false.
        /// </summary>
        public void FromString(string val)
        {
            Value = FromStringConverter(val);
        }

        /// <summary>
        /// Text that parses as a byte is stored as a byte, otherwise it is stored as a string: "20"
        /// gives byte 20, while "300" and "@" stay strings. This restores the byte form that the
        /// config save wrote with ToString.
        /// </summary>
        public void FromRawString(string rawVal)
        {
            byte v = 0;
            if (byte.TryParse(rawVal, out v))
                Value = v;
            else
                Value = rawVal;
        }
    }


    public class VlcpConfiguration
    {
        public Dictionary<string, VlcpSetting> Settings { get; private set; }

        /// <summary>
        /// Accepts an int, a byte or numeric text and multiplies by 100, so byte 20 displays as
        /// "2000"; anything else gives "???".
        /// </summary>
        private string IntToString100(object b)
        {
            if (b is int)
                return (((int)b) * 100).ToString();
           
            if (b is byte)
                return (((byte)b) * 100).ToString();

            if ( b is string )
            {
                int val = 0;
                if ( Int32.TryParse((string)b, out val))
                {
                    return (val*100).ToString();
                }
            }
            return "???";
        }

        /// <summary>
        /// Turns display text back into a stored byte by integer division, so "2000" and "2050"
        /// both give 20; text above 25500 or not numeric, and any non-string, gives "???".
        /// </summary>
        private object StringToInt100(object b)
        {
            if (b is string)
            {
                int val = 0;

                if (!Int32.TryParse((string)b, out val))
                    return "???";

                if (val > 0xFF * 100 )
                    return "???";

                return (byte)(val / 100);
            }

            return "???";
        }

        /// <summary>
        /// Same as the ×100 converter with a factor of 5, so byte 24 displays as "120".
        /// </summary>
        private string IntToString5(object b)
        {
            if (b is int)
                return (((int)b) * 5).ToString();
           
            if (b is byte)
                return (((byte)b) * 5).ToString();

            if ( b is string )
            {
                int val = 0;
                if ( Int32.TryParse((string)b, out val))
                {
                    return (val*5).ToString();
                }
            }
       
            return "???";
        }

        /// <summary>
        /// "120" gives byte 24 and "124" also gives 24 after truncation; the upper limit is 255×5 =
        /// 1275.
        /// </summary>
        private object StringToInt5(object b)
        {
            if (b is string)
            {
                int val = 0;

                if (!Int32.TryParse((string)b, out val))
                    return "???";

                if (val > 0xFF * 5)
                    return "???";

                return (byte)(val / 5);
            }

            return "???";
        }

        /// <summary>
        /// Any non-null value is shown through its ToString; null or empty text gives "???".
        /// </summary>
        private string ValidateString(object b)
        {
            if (b == null)
                return "???";

            string ret = b.ToString();
            
            if (ret.Count() == 0)
                return "???";

            return ret;
        }

        /// <summary>
        /// Only strings are accepted back; empty text or a non-string gives "???".
        /// </summary>
        private object ValidateStringInv(object b)
        {
            if ((b is string)==false)
                return "???";

            string ret = b.ToString();
            
            if (ret.Count() == 0)
                return "???";

            return ret;
        }

        public VlcpConfiguration()
        {
            // S9 is marked unsupported; S9 and S10 use pass-through converters, so their Value is
            // whatever object is given.
            Settings = new Dictionary<string, VlcpSetting>()
            {
                   {"S1", new VlcpSetting("S1", true, (object)20, IntToString100, StringToInt100) }
                   ,{"S2", new VlcpSetting("S2", true, "@", ValidateString, ValidateStringInv) }
                   ,{"S3", new VlcpSetting("S3", true, (object)20, IntToString100, StringToInt100) }
                   ,{"S4", new VlcpSetting("S4", true, (object)20, IntToString100, StringToInt100) }
                   ,{"S5", new VlcpSetting("S5", true, "+++", ValidateString, ValidateStringInv) }
                   ,{"S6", new VlcpSetting("S6", true, (object)20, IntToString100, StringToInt100) }
                   ,{"S7", new VlcpSetting("S7", true, (object)24, IntToString5, StringToInt5) }
                   ,{"S8", new VlcpSetting("S8", true, "Unknown", ValidateString, ValidateStringInv) }
                   ,{"S9", new VlcpSetting("S9", false, (object)255, val => val.ToString(), val => val) }
                   ,{"S10", new VlcpSetting("S10", true, (object)0, val => val.ToString(), val => val) }
            };

            // Sync these values from our config file
            SetSavedValues();
        }

        /// <summary>
        /// Resets all ten settings, including S9.
        /// </summary>
        public void SetAllDefaultValues()
        {
            foreach (var s in Settings)
                s.Value.SetDefault();
        }

        /// <summary>
        /// S9 is skipped; only the Save call at the end writes the settings to disk, so
        /// SaveValueToConfigFile on its own changes them only in memory.
        /// </summary>
        public void SaveAllValueToConfigFile()
        {
            SaveValueToConfigFile("S1");
            SaveValueToConfigFile("S2");
            SaveValueToConfigFile("S3");
            SaveValueToConfigFile("S4");
            SaveValueToConfigFile("S5");
            SaveValueToConfigFile("S6");
            SaveValueToConfigFile("S7");
            SaveValueToConfigFile("S8");
            SaveValueToConfigFile("S10");
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Unknown names, including S9, are ignored. Value must be non-null because it is stored
        /// with ToString, so byte 20 is saved as "20" and an invalid "???" is saved as-is.
        /// </summary>
        public void SaveValueToConfigFile(string settingName)
        {
            switch (settingName)
            {
                case "S1":
                    ObvaVo.Properties.Settings.Default.Vlcp_S1 = Settings["S1"].Value.ToString();
                    break;

                case "S2":
                    ObvaVo.Properties.Settings.Default.Vlcp_S2 = Settings["S2"].Value.ToString();
                    break;

                case "S3":
                    ObvaVo.Properties.Settings.Default.Vlcp_S3 = Settings["S3"].Value.ToString();
                    break;

                case "S4":
                    ObvaVo.Properties.Settings.Default.Vlcp_S4 = Settings["S4"].Value.ToString();
                    break;

                case "S5":
                    ObvaVo.Properties.Settings.Default.Vlcp_S5 = Settings["S5"].Value.ToString();
                    break;

                case "S6":
                    ObvaVo.Properties.Settings.Default.Vlcp_S6 = Settings["S6"].Value.ToString();
                    break;

                case "S7":
                    ObvaVo.Properties.Settings.Default.Vlcp_S7 = Settings["S7"].Value.ToString();
                    break;

                case "S8":
                    ObvaVo.Properties.Settings.Default.Vlcp_S8 = Settings["S8"].Value.ToString();
                    break;

                case "S10":
                    ObvaVo.Properties.Settings.Default.Vlcp_S10 = Settings["S10"].Value.ToString();
                    break;
            }
        }

        /// <summary>
        /// A saved "???" restores the default, and any other text goes through FromRawString; an
        /// empty saved string is kept as "", which IsValid rejects.
        /// </summary>
        public void SetSavedValues()
        {
            if (ObvaVo.Properties.Settings.Default.Vlcp_S1 == "???")
                Settings["S1"].SetDefault();
            else
                Settings["S1"].FromRawString(ObvaVo.Properties.Settings.Default.Vlcp_S1);      

            if (ObvaVo.Properties.Settings.Default.Vlcp_S2 == "???")
                Settings["S2"].SetDefault();
            else
                Settings["S2"].FromRawString(ObvaVo.Properties.Settings.Default.Vlcp_S2);
          
            if (ObvaVo.Properties.Settings.Default.Vlcp_S3 == "???")
                Settings["S3"].SetDefault();
            else
                Settings["S3"].FromRawString(ObvaVo.Properties.Settings.Default.Vlcp_S3);
         

            if (ObvaVo.Properties.Settings.Default.Vlcp_S4 == "???")
                Settings["S4"].SetDefault();
            else
                Settings["S4"].FromRawString(ObvaVo.Properties.Settings.Default.Vlcp_S4);
            

            if(ObvaVo.Properties.Settings.Default.Vlcp_S5 == "???")
                Settings["S5"].SetDefault();
            else
                Settings["S5"].FromRawString(ObvaVo.Properties.Settings.Default.Vlcp_S5);
    

            if (ObvaVo.Properties.Settings.Default.Vlcp_S6 == "???")
                Settings["S6"].SetDefault();
            else
                Settings["S6"].FromRawString(ObvaVo.Properties.Settings.Default.Vlcp_S6);
    

            if (ObvaVo.Properties.Settings.Default.Vlcp_S7 == "???")
                Settings["S7"].SetDefault();
            else
                Settings["S7"].FromRawString(ObvaVo.Properties.Settings.Default.Vlcp_S7);
            

            if (ObvaVo.Properties.Settings.Default.Vlcp_S8 == "???")
                Settings["S8"].SetDefault();
            else
                Settings["S8"].FromRawString(ObvaVo.Properties.Settings.Default.Vlcp_S8);
      

            if (ObvaVo.Properties.Settings.Default.Vlcp_S10 == "???")
                Settings["S10"].SetDefault();
            else
                Settings["S10"].FromRawString(ObvaVo.Properties.Settings.Default.Vlcp_S10);
        }
    }
}
