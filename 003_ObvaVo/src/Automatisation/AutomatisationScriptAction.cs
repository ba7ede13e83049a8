/*
 * Wraps a ScriptAction together with the name, type, description, parameters and actor of a script
 * step. Execute runs the wrapped action and relays its progress reports with this wrapper as the
 * user state. Any error message, and the message of each inner exception, is reported before the
 * exception is rethrown. Action must be assigned before Execute is called, because neither
 * constructor sets it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ObvaVo.Actions;
using Parameter = ObvaVo.Automatisation.XML.Parameter;

namespace ObvaVo.Automatisation
{
    public class AutomatisationScriptAction
    {
        public Exception Exception { get; set; }
        public string Name { get; set; }

        public Actor Actor { get; set; }
        
        public string Description { get; set; }
        
        public string Type { get; set; }
        
       
        public ScriptAction Action { get; set; }

        public List<Parameter> Parameters { get; set; }

        public AutomatisationScriptAction(string name, string type, string description, List<Parameter> parameters)
        {
            Name = name;
            Description = description;
            Type = type;
            Parameters = parameters;
        }

        public AutomatisationScriptAction(string name, Actor actor, string type, string description, List<Parameter> parameters)
        {
            Name = name;
            Actor = actor;
            Description = description;
            Type = type;
            Parameters = parameters;
        }

        public void Execute()
        {
            try
            {
                // The handler is removed again in the finally block, so repeated runs do not stack
                // handlers on the same worker.
                Action.Worker.ProgressChanged += HookProgress;
                Action.Run();
            }
            catch (Exception ex)
            {
                
                // Each message in the chain is reported at 100 percent so listeners can show it
                // before the exception propagates.
                Action.Worker.ReportProgress(100, ex.Message);
                for (var e = ex.InnerException; e != null; e = e.InnerException)
                {
                    Action.Worker.ReportProgress(100, e.Message);
                }
                throw ex;
            }
            finally
            {
                Action.Worker.ProgressChanged -= HookProgress;
            }

        }

        public void HookProgress(object s, ProgressChangedEventArgs arg)
        {
                // Only reports whose state is a ScriptAction or null are relayed. The relayed
                // report carries this wrapper as its state and reaches this handler again, but it
                // is then ignored, so it is never relayed a second time.
                if (arg.UserState is ScriptAction)
                {
                    if(Action.Worker !=null)
                     Action.Worker.ReportProgress(arg.ProgressPercentage, this);
                }
                else if (arg.UserState == null)
                {
                    if (Action.Worker != null)
                    {
                        Action.Worker.ReportProgress(arg.ProgressPercentage, this);
                    }

                }
        }
        
    }
}
