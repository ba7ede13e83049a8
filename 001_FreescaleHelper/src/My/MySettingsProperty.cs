/*
 * Exposes settings through a Settings property whose getter returns MySettings.Default on every
 * call, with no caching or state kept in this module.
 */
using System.CodeDom.Compiler;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace FreescaleHelper.My
{
    //This module is embedded in the My namespace.
    [DebuggerNonUserCode]
    [Microsoft.VisualBasic.HideModuleName]
    [Microsoft.VisualBasic.CompilerServices.StandardModule]
    internal sealed class MySettingsProperty
    {
        [HelpKeyword("My.Settings")]
        internal static MySettings Settings
        {
            get
            {
                return MySettings.Default;
            }
        }
    }
}
