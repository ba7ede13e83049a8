using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.Actions
{
  /// <summary>
  /// Runs Commands in order. Each one is compiled, executed and logged, with progress reported
  /// after each.
  /// </summary>
  public class ActionCommand : ScriptAction
  {
    public Actor Actor { get; protected set; }
    public EDestination Destination { get; protected set; }
    protected List<Command> Commands { get; set; }

    public override string Name { get { return "ActionCommand"; } }
    public override string Description { get { return "Generic Command"; } }

    // Constructor for compatibility with the old model (only one command to the same destination)
    public ActionCommand(Actor actor, EDestination destination, BackgroundWorker worker) : base(worker)
    {
      // Commands stays null with this constructor, so a subclass built on it overrides DoWork.
      Actor = actor;
      Destination = destination;
    }

    // Constructor for compatibility with the old model (only one command to the same destination)
    public ActionCommand(Actor actor, EDestination destination, Command command, BackgroundWorker worker) : base(worker)
    {
      Actor = actor;
      Destination = destination;
      Commands = new List<Command> { command };
    }

    // Constructor for future compatibility of a list of command of different type to the same destination unit
    public ActionCommand(Actor actor, EDestination destination, List<Command> commands, BackgroundWorker worker) : base(worker)
    {
      Actor = actor;
      Destination = destination;
      Commands = commands;
    }

    protected override void DoWork()
    {
      // Success becomes true only after every command has run. A cancellation or an exception
      // leaves it false.
      Success = false;
      int _cmdCnt = 0;
      int _progress;
      string _msg;
      foreach (Command _cmd in Commands)
      {
        // Cancellation is checked only between commands, never during one.
        if (Worker.WorkerSupportsCancellation && Worker.CancellationPending)
          throw new OperationCanceledException("Cancelling command batch...");
        _cmdCnt++;
        ExecuteCommand(_cmd);
        // The counter is incremented before this line, so 3 commands report 33, 66 and 100.
        _progress = (int)((double)_cmdCnt / Commands.Count() * 100.0f);
        _msg = String.Format("{0} ({1}%)", Name, _progress);
        Worker.ReportProgress(_progress, _msg);
      }
      Success = true;
    }

    public void ExecuteCommand(Command command)
    {
      command.Compile();
      command.Execute();
      Worker.ReportLog("Scripts", LogEntryStatus.Ok, command.TxtLog);

    }
  }
}
