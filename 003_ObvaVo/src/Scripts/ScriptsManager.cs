/*
 * Declares a manager type with only an empty parameterless constructor.
 */
using ObvaVo.Switch;
using System.Windows;

namespace ObvaVo.Scripts
{
    public class ScriptsManager
    {
        public ScriptsManager()
        {
        }
    }
}
