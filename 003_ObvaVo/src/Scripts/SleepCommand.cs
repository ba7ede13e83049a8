/*
 * Implements the Sleep script step. The element's text is kept as an expression, evaluated to a
 * millisecond count each time the step runs, and the worker thread is then blocked for that long.
 * Waits over one second are cut into one-second slices, so a cancellation request on the
 * BackgroundWorker is noticed between slices.
 */
using System;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.ComponentModel;
using System.Threading;

using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.Scripts
{
  public class SleepCommand : ScriptCommand
  {
    public const string CommandName = "Sleep";
    public const string XmlTemplate = "<Sleep>{0}</Sleep>";

    #region Properties

    private ValvalinViewModel Mvm { get; set; }
    
    public string MilliSecondsExpression { get; set; }
    public Int32 MilliSeconds { get; set; }

    #endregion

    /// <summary>
    /// The expression is stored unevaluated, so variables are resolved at Run time rather than
    /// parse time. line is passed by ref but not advanced here.
    /// </summary>
    public static SleepCommand CreateCommand(ValvalinViewModel mvm, XPathNavigator nav, ref Int32 line, Script script)
    {
      string s = nav.Value;

      SleepCommand sc = new SleepCommand(mvm, line, script) { Name = CommandName, MilliSecondsExpression = s };
      return sc;
    }

    protected SleepCommand(ValvalinViewModel mvm, Int32 line, Script script)
      : base(script, CommandName, line, "Sleep Script Command")
    {
      this.Mvm = mvm;

      this.MilliSeconds = 0;
    }

    public override void Run(BackgroundWorker worker)
    {
      this._log.Clear();

      this.BreakPending = false;
      this.Success = false;

      try
      {
        // Any evaluation failure, including a result that does not unbox to Int32, falls back to a
        // 2000 ms wait instead of failing the step.
        this.MilliSeconds = (Int32)this.Script.EvaluateVariableExpression(this.Line, SleepCommand.CommandName, this.MilliSecondsExpression, "d#");
      }
      catch (Exception)
      {
        this.MilliSeconds = 2000;
      }


      if (Mvm.Logger.ShowAdvancedLogging)
      {
        LogAndReport(worker, EScriptStatus.InProgress, EMessageOutput.Log, null, "Waiting {0} milliseconds", this.MilliSeconds);
      }

      // check if we can break the sleep time into 1 second increments
      // the result here is that the program will be in breakable between the 1 second intervals
      if (this.MilliSeconds <= 1000)
      {
        System.Threading.Thread.Sleep(this.MilliSeconds);
        this.Success = true;
      }
      else // have to do the breakable sleep thingie
      {
        // Example: 2500 ms sleeps 1000, 1000, then 500, checking for cancellation before each
        // slice. A cancel returns early with Success still false.
        for (int time = 0; time < this.MilliSeconds; time += 1000)
        {
          if (worker.CancellationPending)
          {
            // break if this has been cancelled
            return;
          }
          else
          {
            if ((this.MilliSeconds - time) < 1000)
            {
              // sleep the remainder, this is less than 1 second
              System.Threading.Thread.Sleep(this.MilliSeconds - time);
            }
            else
            {
              // sleep the next second
              System.Threading.Thread.Sleep(1000);
            }
          }
        }
        // A cancel that arrives during the last slice also counts as failure.
        this.Success = !worker.CancellationPending;
      }
    }

    /// <summary>
    /// The setter parses an integer and throws on anything else. Run re-evaluates
    /// MilliSecondsExpression, so a value set here lasts only until the next Run.
    /// </summary>
    public override string ValueString
    {
      get
      {
        return this.MilliSeconds.ToString();
      }
      set
      {
        this.MilliSeconds = Int32.Parse(value);
      }
    }

    public override string ToString()
    {
      return String.Format("Sleep: {0}ms", this.MilliSeconds);
    }
  }

}
