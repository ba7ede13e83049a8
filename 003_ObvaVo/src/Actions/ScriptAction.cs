/*
 * Base class for a timed, named unit of script work. Run resets the status fields, calls the
 * subclass's DoWork, and then records the end time and duration. Any exception is rethrown as a
 * ScriptActionException that says whether a hardware command failed or the action was cancelled.
 */
using System;
using System.ComponentModel;

namespace ObvaVo.Actions
{
  public abstract class ScriptAction
  {
    public DateTime BeginTime;

    public DateTime EndTime;

    public TimeSpan Duration;

    public abstract string Name { get; }

    public abstract string Description { get; }

    public Exception Error;

    public bool Success { get; set; }

    public string StatusMessage { get; set; }

    public bool Cancelled { get; set; }

    public BackgroundWorker Worker { get; set; }

    public ScriptAction(BackgroundWorker worker)
    {
      Worker = worker;
    }

    protected void Begin()
    {
      Cancelled = false;
      StatusMessage = "";
      Success = false;
      Error = null;
      BeginTime = DateTime.Now;
    }

    public void Run()
    {
      try
      {
        Begin();
        DoWork();
        // End runs only when DoWork returns normally, so EndTime and Duration stay unchanged after
        // a failure.
        End();
      }
      catch (ScriptActionException se)
      {
        // A ScriptActionException raised inside DoWork passes through unwrapped and leaves Error
        // as it was.
        throw se;
      }
      catch (CommandException ce)
      {
        Error = new ScriptActionException(this, string.Format("An error occured during the following hardware command: {0}", Name), ce);
        throw Error;
      }
      catch (OperationCanceledException oce)
      {
        Error = new ScriptActionException(this, string.Format("Action Cancelled: {0}", Name), oce);
        Cancelled = true;
        throw Error;
      }
      catch (Exception ex)
      {
        Error = new ScriptActionException(this, string.Format("An error occured: {0}", Name), ex);
        throw Error;
      }

    }

    /// <summary>
    /// Subclasses set Success themselves, because Begin has already cleared it to false.
    /// </summary>
    protected abstract void DoWork();

    protected void End()
    {
      EndTime = DateTime.Now;
      Duration = EndTime - BeginTime;
    }
  }
}
