/*
 * Turns parsed monitor-variable descriptions, whose fields arrive as strings, into typed
 * monitoring records grouped under a name. AutomatisationMonitoring builds one
 * AutomatisationMonitoringVariable per MonitorVariable, in list order, and each variable starts
 * unmonitored.
 */
namespace ObvaVo.Automatisation
{
    using ObvaVo.Automatisation.XML;
    using System;
    using System.Collections.Generic;

    public class AutomatisationMonitoringVariable
    {
        public bool VariableMonitored { get; set; }
        public string Name { get; set; }
        public String Description { get; set; }
        public int DisplayBase { get; set; }
        public bool UseExpectedValue { get; set; }
        public int ExpectedValue { get; set; }
        public int Value { get; set; }

        public AutomatisationMonitoringVariable(string name, string description, string displayBase, string expectedValue)
        {
            this.VariableMonitored = false;
            this.Name = name;
            this.Description = description;
            // int.Parse throws on a non-numeric base, so one malformed entry aborts building the
            // whole monitoring list.
            this.DisplayBase = int.Parse(displayBase);
            this.UseExpectedValue = false;

            // A null or empty expected value leaves UseExpectedValue false and ExpectedValue at 0.
            if(expectedValue != null && expectedValue != "")
            {
                this.UseExpectedValue = true;
                // Base 16 parses hex digits without a prefix, so "1A" gives 26; any other base
                // parses as decimal.
                this.ExpectedValue = int.Parse(expectedValue, (DisplayBase == 16) ? System.Globalization.NumberStyles.HexNumber : System.Globalization.NumberStyles.Integer);
            }
        }
    }

    public class AutomatisationMonitoring
    {
        public string Name { get; set; }
        public List<AutomatisationMonitoringVariable> Variables { get; protected set; }

        public AutomatisationMonitoring(string name, List<MonitorVariable> monitorVariables)
        {
            this.Variables = new List<AutomatisationMonitoringVariable>();
            this.Name = name;

            AutomatisationMonitoringVariable v;
            foreach (MonitorVariable m in monitorVariables)
            {
                v = new AutomatisationMonitoringVariable(m.Name, m.Description, m.Base, m.ExpectedValue);
                this.Variables.Add(v);
            }
        }
    }
}
