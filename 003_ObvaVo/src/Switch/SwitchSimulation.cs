/*
 * Emulates a switch's text protocol so that commands can be answered without a device. Simulate
 * splits the raw command on CR and commas and chooses a reply by the first token. The replies come
 * from canned geometry, alarm and connection tables and from a little mutable state: the system
 * mode and the last rejected command. Tokens the switch statement does not handle are looked up in
 * the static Simulator table, first by exact raw string and then by placeholder templates. Unknown
 * commands return "ER01>\r" and are stored for %RE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObvaVo.Switch
{
    public class SwitchSimulation
    {
        /// <summary>
        /// Changed by %SM0 and %SM1 and reported by %SM; it is held per instance, so each simulator
        /// keeps its own mode.
        /// </summary>
        private ESystemMode SystemMode = ESystemMode.DualSwitching;

        /// <summary>
        /// SerialNumber, Version and LastUpdate are used only to build the DeviceInformation reply.
        /// </summary>
        private string SerialNumber = "12345";
        private string Version = "v1.0";
        private string LastUpdate = "01\\01\\2011\"";
        /// <summary>
        /// Holds the full raw text of the last unrecognised command, trailing CR included; it
        /// starts empty, so %RE answers a bare OK until a command fails.
        /// </summary>
        private string LastErrorCommand = "";

        /// <summary>
        /// The list starts empty, so %DG4 replies with a bare OK unless alarms are added.
        /// </summary>
        private List<string> CurrentAlarms = new List<string>()
        {
        };

        /// <summary>
        /// Returned whole as the reply to %SG0.
        /// </summary>
        private string SystemGeometryGeneralInfo = "16,0,0,16,16";
        /// <summary>
        /// Card rows: %SG2.* lists all four, and %SG2 with an argument picks one by 1-based index.
        /// </summary>
        private string[] SystemGeometryCardInfo = new string[] {
            "1,2,0,2,2,2,2,2,2,2,2",
            "2,2,0,2,2,2,2,2,2,2,2",
            "3,2,0,2,2,2,2,2,2,2,2",
            "4,2,0,2,2,2,2,2,2,2,2",
        };
        /// <summary>
        /// Port rows for ports 1 to 32: %SG1.* lists them all, and %SG1 with an argument picks one
        /// by 1-based index.
        /// </summary>
        private string[] SystemGeometryPortInfo = new string[] {"1,1,2",
            "2,1,2",
            "3,1,2",
            "4,1,2",
            "5,1,2",
            "6,1,2",
            "7,1,2",
            "8,1,2",
            "9,2,2",
            "10,2,2",
            "11,2,2",
            "12,2,2",
            "13,2,2",
            "14,2,2",
            "15,2,2",
            "16,2,2",
            "17,1,2",
            "18,1,2",
            "19,1,2",
            "20,1,2",
            "21,1,2",
            "22,1,2",
            "23,1,2",
            "24,1,2",
            "25,2,2",
            "26,2,2",
            "27,2,2",
            "28,2,2",
            "29,2,2",
            "30,2,2",
            "31,2,2",
            "32,2,2"};

        private string[] PortsDirectionConfig = new string[] { "1",
            "1",
            "1",
            "1",
            "1",
            "1",
            "1",
            "1",
            "2",
            "2",
            "2",
            "2",
            "2",
            "2",
            "2",
            "2",
            "1",
            "1",
            "1",
            "1",
            "1",
            "1",
            "1",
            "1",
            "2",
            "2",
            "2",
            "2",
            "2",
            "2",
            "2",
            "2"};

        /// <summary>
        /// Listed by %XD as one "key,value" line per entry, in the dictionary's enumeration order.
        /// </summary>
        Dictionary<string, string> ConnectionDict = new Dictionary<string, string>
        {
            {"9","1"},
            {"10","2"},
            {"11","3"},
            {"12","4"},
            {"13","5"},
            {"14","6"},
            {"15","7"},
            {"16","8"},
            {"25","17"},
            {"26","18"},
            {"27","19"},
            {"28","20"},
            {"29","21"},
            {"30","22"},
            {"31","23"},
            {"32","24"}
        };
        private string DeviceInformation
        {
            get
            {
                // Builds seven numeric fields followed by the serial, version and update strings,
                // each wrapped in double quotes.
                return "1,16,0,0,8,8,0,\"" + SerialNumber + "\",\"" + Version + "\",\"" + LastUpdate + "\"";
            }
        }
        public string Simulate(string output)
        {
            // Splitting on both CR and comma turns "%SG1,3\r" into ["%SG1","3"]; empty entries are
            // dropped, so an input of only "\r" yields no tokens.
            var lines = output.Split(new[] { "\r", "," }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Count() == 0) return "ER01>\r";
            // Only the first token picks the case, so extra arguments are ignored by cases that do
            // not read lines[1].
            switch (lines[0])
            {
                case "%DG0":
                    return "+12.10,+5.11,+3.29,+2.51,+1.20,+3.30" + "\r" + "OK>\r";
                case "%DG1":
                    return "1,0,1,0" + "\r" + "OK>\r";
                case "%DG2":
                    return "0,0,0,0,2600,2601,2599,2598" + "\r" + "OK>\r";
                case "%DG3":
                    return "0,60" + "\r" + "OK>\r";
                case "%DG4":
                    {
                        var res1 = "";
                        foreach (var alarm in CurrentAlarms)
                        {
                            // Alarms are joined with "." between them; for example, "A" and "B"
                            // give "A.B".
                            if (res1.Count() > 0) res1 += ".";
                            res1 += alarm;
                        }
                        if (res1.Count() > 0) return res1 + "\r" + "OK>\r";
                        return "OK>\r";
                    }
                case "%DG5":
                    return "1,0" + "\r" + "OK>\r";

                case "%ST":
                    return "+40,+41,+42,+43" + "\r" + "OK>\r";

                case "%RE":
                    {
                        // The stored command still ends in CR, so the reply carries that CR before
                        // the OK line.
                        if (LastErrorCommand.Count() > 0) return LastErrorCommand + "\r" + "OK>\r";
                        return "OK>\r";
                    }

                case "%DI":
                    return DeviceInformation + "\r" + "OK>\r";

                #region %SM
                case "%SM":
                    {
                        // The mode is reported as "SM1" when SystemMode is SingleSwitching and as
                        // "SM0" otherwise.
                        if (SystemMode == ESystemMode.SingleSwitching) return "SM1" + "\r" + "OK>\r";
                        else return "SM0" + "\r" + "OK>\r";
                    }
                case "%SM0":
                    {
                        SystemMode = ESystemMode.SingleSwitching;
                        return "OK>\r";
                    }
                case "%SM1":
                    {
                        SystemMode = ESystemMode.DualSwitching;
                        return "OK>\r";
                    }
                #endregion

                #region %SG
                case "%SG0":
                    return SystemGeometryGeneralInfo + "\r" + "OK>\r";

                // Case labels are compared as literal strings, so the first token must be exactly
                // "%SG1.*"; the ".*" is not a pattern here.
                case "%SG1.*":
                    {
                        var res = "";

                        foreach (string p in SystemGeometryPortInfo)
                        {
                            res += p + "\r";
                        }
                        res += "OK>\r";
                        return res;
                    }
                case "%SG1":
                    {
                        // The argument is 1-based: "%SG1,3\r" reads index 2, which is "3,1,2". A
                        // missing or non-numeric argument throws at lines[1] or int.Parse, and a
                        // value outside 1..32 throws when the array is indexed.
                        var idx = int.Parse(lines[1]);
                        return SystemGeometryPortInfo[idx - 1] + "\r" + "OK>\r";
                    }

                case "%SG2.*":
                    {
                        var res = "";

                        foreach (string c in SystemGeometryCardInfo)
                        {
                            res += c + "\r";
                        }
                        res += "OK>\r";
                        return res;
                    }
                case "%SG2":
                    {
                        // Same 1-based lookup as %SG1, over the four card rows, so valid values
                        // are 1..4.
                        var idx = int.Parse(lines[1]);
                        return SystemGeometryCardInfo[idx - 1] + "\r" + "OK>\r";
                    }
                #endregion

                #region %XD
                case "%XD":
                    {
                        var res = "";
                        foreach (var item in ConnectionDict)
                        {
                            res += item.Key.ToString() + "," + item.Value.ToString() + "\r";
                        }
                        res += "OK>\r";
                        return res;
                    }

                #endregion

                default:
                    {
                        // Any first token containing "%PC" is accepted without further checks.
                        if (lines[0].Contains("%PC")) return "OK>\r";
                        // The lookup uses the whole raw input, CR included. The keys with {0}
                        // placeholders match any value in the place of each placeholder.
                        if (Simulator.ContainsKey(output))
                            return Simulator[output];
                        // Only keys with "{" are tried. Each is escaped, and every escaped "{n}"
                        // is replaced by [^,\r]+, so one placeholder matches one field. For
                        // example, "@VI{0},{1}\r" matches "@VI3,5\r" but not "@VI3,5,7\r", which
                        // only "@VI{0},{1},{2}\r" accepts. Because a field cannot contain a comma,
                        // those two templates never match the same input.
                        var template = Simulator.Keys.FirstOrDefault(k => k.Contains("{") &&
                            Regex.IsMatch(output, "^" + Regex.Replace(Regex.Escape(k), @"\\\{\d+}", @"[^,\r]+") + "$"));
                        if (template != null)
                            return Simulator[template];
                        // The rejected command is recorded before the error reply, so a following
                        // %RE can return it.
                        LastErrorCommand = output;
                        return "ER01>\r";
                    }
            }
        }

        /// <summary>
        /// Shared by every instance. Its replies end in "\r\n", unlike the "\r" used in Simulate's
        /// own cases. Queries %SC21 to %SC36 answer with a value line but no OK&gt; line.
        /// </summary>
        protected static Dictionary<string, string> Simulator = new Dictionary<string, string>
        {
             {"%SI\r","OK>\r\n"},
                {"%SI0\r","OK>\r\n"},
                {"%SI1\r","OK>\r\n"},
                {"%SI2\r","OK>\r\n"},
                {"%SI3\r","OK>\r\n"},
                {"%SI4\r","OK>\r\n"},
                {"%SI5\r","OK>\r\n"},
                {"%SI6\r","OK>\r\n"},
                {"%SI7\r","OK>\r\n"},
                {"%SI8\r","OK>\r\n"},
                {"%SI9\r","OK>\r\n"},

                {"%SC1\r","1,9600\r\nOK>\r\n"},
                {"%SC1,{0}\r","OK>\r\n"},
                {"%SC2\r","2,19200\r\nOK>\r\n"},
                {"%SC2,{0}\r","OK>\r\n"},
                {"%SC3\r","3,19200\r\nOK>\r\n"},
                {"%SC3,{0}\r","OK>\r\n"},
                {"%SC4\r","4,19200\r\nOK>\r\n"},
                {"%SC4,{0}\r","OK>\r\n"},
                {"%SC5\r","5,0\r\nOK>\r\n"},
                {"%SC5,{0}\r","OK>\r\n"},
                {"%SC6\r","6,0\r\nOK>\r\n"},
                {"%SC6,{0}\r","OK>\r\n"},
                {"%SC7\r","7,0\r\nOK>\r\n"},
                {"%SC7,{0}\r","OK>\r\n"},
                {"%SC8\r","8,0\r\nOK>\r\n"},
                {"%SC8,{0}\r","OK>\r\n"},
                {"%SC9\r","9,0\r\nOK>\r\n"},
                {"%SC9,{0}\r","OK>\r\n"},
                {"%SC10\r","10,0\r\nOK>\r\n"},
                {"%SC10,{0}\r","OK>\r\n"},
                {"%SC11\r","11,FF:FF:FF:FF:FF:FF\r\nOK>\r\n"},
                {"%SC12\r","12,0\r\nOK>\r\n"},
                {"%SC12,0\r","OK>\r\n"},
                {"%SC12,1\r","OK>\r\n"},
                {"%SC13\r","13,10.10.0.1\r\nOK>\r\n"},
                {"%SC13,10.10.0.1\r","OK>\r\n"},
                {"%SC14\r","14,10.10.0.1\r\nOK>\r\n"},
                {"%SC14,10.10.0.1\r","OK>\r\n"},
                {"%SC15\r","15,10.10.0.1\r\nOK>\r\n"},
                {"%SC15,10.10.0.1\r","OK>\r\n"},
                {"%SC16\r","16,10.10.0.1\r\nOK>\r\n"},
                {"%SC17\r","17,10.10.0.1\r\nOK>\r\n"},
                {"%SC18\r","18,10.10.0.1\r\nOK>\r\n"},
                {"%SC19\r","19,23\r\nOK>\r\n"},
                {"%SC19,{0}\r","OK>\r\n"},
                {"%SC20\r","20,23\r\nOK>\r\n"},

                {"%SC21\r","21,1\r\n"},
                {"%SC21,0\r","OK>\r\n"},
                {"%SC21,1\r","OK>\r\n"},

                {"%SC22\r","22,1\r\n"},
                {"%SC22,0\r","OK>\r\n"},
                {"%SC22,1\r","OK>\r\n"},

                {"%SC23\r","23,1\r\n"},
                {"%SC23,{0}\r","OK>\r\n"},
                {"%SC24\r","24,1\r\n"},
                {"%SC24,{0}\r","OK>\r\n"},
                {"%SC25\r","25,3\r\n"},
                {"%SC25,{0}\r","OK>\r\n"},

                {"%SC26\r","26,0\r\n"},
                {"%SC26,0\r","OK>\r\n"},
                {"%SC26,1\r","OK>\r\n"},
                {"%SC27\r","27,1\r\n"},
                {"%SC27,0\r","OK>\r\n"},
                {"%SC27,1\r","OK>\r\n"},

                {"%SC28\r","28,1\r\n"},
                {"%SC28,0\r","OK>\r\n"},
                {"%SC28,1\r","OK>\r\n"},

                {"%SC29\r","29,1\r\n"},
                {"%SC29,0\r","OK>\r\n"},
                {"%SC29,1\r","OK>\r\n"},

                {"%SC30\r","30,1\r\n"},
                {"%SC30,0\r","OK>\r\n"},
                {"%SC30,1\r","OK>\r\n"},

                {"%SC31\r","31,1\r\n"},
                {"%SC31,0\r","OK>\r\n"},
                {"%SC31,1\r","OK>\r\n"},

                {"%SC32\r","32,1\r\n"},
                {"%SC32,0\r","OK>\r\n"},
                {"%SC32,1\r","OK>\r\n"},

                {"%SC33\r","33,1\r\n"},
                {"%SC33,0\r","OK>\r\n"},
                {"%SC33,1\r","OK>\r\n"},

                {"%SC34\r","34,30\r\n"},
                {"%SC34,{0}\r","OK>\r\n"},
                {"%SC35\r","35,1\r\n"},
                {"%SC35,0\r","OK>\r\n"},
                {"%SC35,1\r","OK>\r\n"},
                {"%SC36\r","36,4\r\n"},
                {"%XX\r","OK>\r\n"},
                {"%XO1\r","1,1\r\nOK>\r\n"},
                {"%XO2\r","2,1\r\nOK>\r\n"},
                {"%XO3\r","3,2\r\nOK>\r\n"},
                {"%XO4\r","4,3\r\nOK>\r\n"},
                {"%XO5\r","5,0\r\nOK>\r\n"},
                {"%XO6\r","6,0\r\nOK>\r\n"},
                {"%XO7\r","7,0\r\nOK>\r\n"},
                {"%XO8\r","8,0\r\nOK>\r\n"},
                {"%XI1\r","1,1,2\r\nOK>\r\n"},
                {"%XI2\r","2,3\r\nOK>\r\n"},
                {"%XI3\r","3,4\r\nOK>\r\n"},
                {"%XI4\r","4,0\r\nOK>\r\n"},
                {"%XI5\r","5,0\r\nOK>\r\n"},
                {"%XI6\r","6,0\r\nOK>\r\n"},
                {"%XI7\r","7,0\r\nOK>\r\n"},
                {"%XI8\r","8,0\r\nOK>\r\n"},
                {"@VO{0},{1}\r","OK>\r\n"},
                {"@VI{0},{1}\r","OK>\r\n"},
                {"@VI{0},{1},{2}\r","OK>\r\n"}
        };

    }
}
