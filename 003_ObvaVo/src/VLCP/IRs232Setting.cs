/*
 * Contract for one RS232 setting. It holds a string Value, its choices in Values, an int view in
 * ValueInt and the enum type that backs it. Refresh and Apply each take a BackgroundWorker
 * supplied by the caller, and SelectDefault resets the choice.
 */
using System;
using System.ComponentModel;

namespace ObvaVo.VLCP
{
    public interface IRs232Setting
    {
        bool Supported { get; set; }

        string CommandId { get; set; }

        int CommandIndex { get; set; }

        string Description { get; set; }

        Type EnumType { get; set; }

        string Value { get; set; }

        int ValueInt { get; }

        string[] Values { get; }

        void Refresh(BackgroundWorker bw);

        void SelectDefault();

        void Apply(BackgroundWorker bw);
    }
}
