/*
 * Runs the selected automation script off the UI thread when the launch button is clicked and
 * turns the script's progress reports into updates of the progress control and log entries. The
 * click handler saves the global settings, takes the engine's current script, disables the button,
 * and hands a BackgroundWorker to the script's Compile and then Execute calls. Each progress
 * report is routed by the type of its UserState: an action, the script itself, a LogEntry or a
 * plain string. On completion the button is enabled again and any exception caught during the run
 * is logged.
 */
using ObvaVo.Automatisation;
using ObvaVo.SydaLix.ViewModel;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for AutomatisationMainControl.xaml
    /// </summary>
    public partial class AutomatisationMainControl : UserControl
    {
        /// <summary>
        /// Null whenever the DataContext is not a ValvalinViewModel, so clicks are ignored until one
        /// is bound.
        /// </summary>
        ValvalinViewModel Mvm { get { return DataContext as ValvalinViewModel; } }

        public AutomatisationMainControl()
        {
            InitializeComponent();
        }

        private void LaunchTest_Click(object sender, RoutedEventArgs e)
        {
            // Returning here skips the reset and the settings save while no view model is bound.
            if (Mvm == null) return;

            // Prepare Progress control and make sure settings are saved
            ucProgress.ResetAll();
            // The save happens before the selection check, so settings are saved even when no
            // script is selected.
            Mvm.AutomatisationScriptsEngine.SaveGlobalSettings();

            AutomatisationScript selectedScript = Mvm.AutomatisationScriptsEngine.CurrentAutomatedScript;
            if (selectedScript == null) return;

            // Disabling the button prevents a second concurrent run. Only RunWorkerCompleted
            // enables it again, and the early return above happens before it is disabled.
            LaunchTest.IsEnabled = false;


            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            // Launch the script
            worker.DoWork += (s, arg) =>
            {
                try
                {
                    // An exception from Compile means Execute never runs.
                    selectedScript.Compile(worker);
                    selectedScript.Execute(worker);
                }
                catch (Exception ex)
                {
                    // Storing the exception as the result, rather than letting it escape, makes it
                    // show up in RunWorkerCompleted's Result instead of its Error.
                    arg.Result = ex;
                }
            };

            worker.ProgressChanged += (s, arg) =>
            {
                if (arg.UserState is AutomatisationScriptAction)
                {
                    AutomatisationScriptAction action = (AutomatisationScriptAction)arg.UserState;
                    // For action reports, ProgressPercentage carries an EActionState code. A value
                    // that matches none of the listed states falls to the default branch and is
                    // passed on as the action's progress.
                    switch ((EActionState)arg.ProgressPercentage)
                    {
                        case EActionState.NotStarted:
                            break;
                        case EActionState.PreviewBegin:
                            ucProgress.Reset(action);
                            Mvm.Logger.Log = new LogEntry("A-Scripts", LogEntryStatus.Ok, "Script action '{0}' beginning...", action.Description);
                            break;
                        case EActionState.ActionEnd:
                            ucProgress.UpdateActionResult(action);
                            Mvm.Logger.Log = new LogEntry("A-Scripts", LogEntryStatus.Ok, "Script action '{0}' done.", action.Description);
                            break;
                        case EActionState.Cancelled:
                            Mvm.Logger.Log = new LogEntry("A-Scripts", LogEntryStatus.Warning, "Script cancelled.");
                            break;
                        case EActionState.Error:
                            if (action != null)
                            {
                                ucProgress.UpdateErrorAction(action, action.Exception);
                                Mvm.Logger.Log = new LogEntry("A-Scripts", LogEntryStatus.Error, "Error occured during action '{0}':", action.Description);
                                if (action.Exception != null)
                                    Mvm.Logger.Log = new LogEntry("A-Scripts", LogEntryStatus.Error, "An error occured while running the automated script: {0}", action.Exception.Message);
                            }
                            break;
                        default:
                            if (action != null)
                            {
                                ucProgress.UpdateActionProgress(action, arg.ProgressPercentage);
                            }
                            break;
                    }
                }
                
                else if (arg.UserState is AutomatisationScript)
                {
                    // A report whose state is the script itself marks the end of the run.
                    Mvm.Logger.Log = new LogEntry("A-Scripts", LogEntryStatus.Ok, "Automated script run finished");
                    Mvm.Logger.Log = new LogEntry("A-Scripts", LogEntryStatus.Ok, "Duration: {0}", selectedScript.TotalDuration);
                }
        
                // This is a separate if rather than an else-if. It cannot double-handle a report,
                // because action and script states are never LogEntry or string.
                if (arg.UserState is LogEntry)
                {
                    LogEntry log = arg.UserState as LogEntry;
                    // Messages wrapped in angle brackets only move the progress control, with no
                    // action given, and are not logged.
                    if (log.Message.StartsWith("<") && log.Message.EndsWith(">"))
                    {
                        ucProgress.UpdateActionProgress(null, arg.ProgressPercentage);
                    }
                    else
                    {
                        Mvm.Logger.Log = log;
                    }
                }
                else if (arg.UserState is string)
                {
                    string str = arg.UserState as string;
                    // Strings wrapped in angle brackets are dropped without logging.
                    if (str.StartsWith("<") && str.EndsWith(">"))
                    {
                        // It is user friendly, we can differentiate
                        // between action of script / update of its own progress
                        return;
                    }
                    Mvm.Logger.Log = new LogEntry("A-Scripts", LogEntryStatus.Ok, str);
                }
            };

            worker.RunWorkerCompleted += (s, arg) =>
            {
                // The button is enabled again whether the run succeeded or failed.
                LaunchTest.IsEnabled = true;
                // Result is set only by the catch block, so it is null after a successful run.
                if (arg.Result is Exception)
                {
                    Mvm.Logger.Log = new LogEntry("A-Scripts", LogEntryStatus.Error, "Incomplete info prevent automated script to begin: {0}", (arg.Result as Exception).Message);
                }
            };
            worker.RunWorkerAsync();

        }

    }
}
