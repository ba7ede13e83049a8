using System.CodeDom.Compiler;
using System.ComponentModel;
using Microsoft.VisualBasic.ApplicationServices;
using Microsoft.VisualBasic.CompilerServices;

namespace FreescaleHelper.My
{
    [GeneratedCode("MyTemplate", "10.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class MyApplication : ConsoleApplicationBase
    {
        public MyApplication()
        {
        }
    }
}
