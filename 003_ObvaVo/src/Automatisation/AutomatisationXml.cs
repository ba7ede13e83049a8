using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObvaVo.Automatisation.XML
{
    /// <summary>
    /// An automated production script file as read by the XmlSerializer:
    /// &lt;AutomatisationScript Name DiagramFileName&gt; with Description/Line, Variables/Variable,
    /// Actors/Actor, Monitoring/Monitor/MonitorVariable and Actions/Action/Parameter.
    /// </summary>
    [XmlRoot("AutomatisationScript")]
    public class AutomatisationScript
    {
        /// <summary>
        /// Each of these is read from an attribute of the AutomatisationScript element.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string DiagramFileName { get; set; }

        /// <summary>
        /// Written as a Description element that wraps one Line element per entry.
        /// </summary>
        [XmlArrayItem("Line")]
        public List<Line> Description { get; set; }

        [XmlArrayItem("Variable")]
        public List<Variable> Variables { get; set; }

        [XmlArrayItem("Actor")]
        public List<Actor> Actors { get; set; }

        [XmlArrayItem("Monitor")]
        public List<Monitor> Monitoring { get; set; }

        [XmlArrayItem("Action")]
        public List<Action> Actions { get; set; }

        /// <summary>
        /// The lists start empty, so a file that leaves out a section gives an empty list, not
        /// null.
        /// </summary>
        public AutomatisationScript()
        {
            Description = new List<Line>();
            Variables = new List<Variable>();
            Actors = new List<Actor>();
            Monitoring = new List<Monitor>();
            Actions = new List<Action>();
        }
    }

    public class Line
    {
        [XmlAttribute]
        public string Indent { get; set; }

        /// <summary>
        /// The element's inner text. Indent is kept as text and is not parsed here.
        /// </summary>
        [XmlText]
        public string Text { get; set; }
    }

    public class Variable
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public string DefaultValue { get; set; }

        /// <summary>
        /// A missing attribute leaves 0. Text that is not an integer makes the whole file fail to
        /// read.
        /// </summary>
        [XmlAttribute]
        public int MaxLength { get; set; }
    }

    public class Actor
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Role { get; set; }
    }

    public class Monitor
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// MonitorVariable elements sit directly inside Monitor, with no wrapping element.
        /// </summary>
        [XmlElement("MonitorVariable")]
        public List<MonitorVariable> MonitorVariables { get; set; }

        public Monitor()
        {
            MonitorVariables = new List<MonitorVariable>();
        }
    }

    public class MonitorVariable
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        [XmlAttribute]
        public string Base { get; set; }

        [XmlAttribute]
        public string ExpectedValue { get; set; }
    }

    /// <summary>
    /// This shares its name with System.Action, so a file that uses both has to qualify one of
    /// them.
    /// </summary>
    public class Action
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Actor { get; set; }

        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        /// <summary>
        /// Parameter elements sit directly inside Action, with no wrapping element.
        /// </summary>
        [XmlElement("Parameter")]
        public List<Parameter> Parameters { get; set; }

        public Action()
        {
            Parameters = new List<Parameter>();
        }
    }

    public class Parameter
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Variable { get; set; }

        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}
