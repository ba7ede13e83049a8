using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;

namespace FreescaleHelper.My
{
    //This module is embedded in the My namespace.
    [GeneratedCode("MyTemplate", "10.0.0.0")]
    [Microsoft.VisualBasic.HideModuleName]
    [Microsoft.VisualBasic.CompilerServices.StandardModule]
    internal sealed class MyProject
    {
        private static MyComputer _Computer;

        /// <summary>
        /// The computer the application runs on; created on first use.
        /// </summary>
        [HelpKeyword("My.Computer")]
        internal static MyComputer Computer
        {
            [DebuggerHidden]
            get
            {
                if (_Computer == null)
                    _Computer = new MyComputer();
                return _Computer;
            }
        }
    }
}
