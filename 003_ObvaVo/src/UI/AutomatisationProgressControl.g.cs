namespace ObvaVo.UI {
    using System;
    using System.Windows.Controls;
    using ObvaVo.Actions;
    using ObvaVo.Automatisation;
    
    
    /// <summary>
    /// AutomatisationProgressControl
    /// </summary>
    public partial class AutomatisationProgressControl : System.Windows.Controls.UserControl {
        
        public AutomatisationProgressControl() {
            InitializeComponent();
        }
        
        public void ResetAll() {
            pbOverallProgress.Value = 0d;
            DispatcherExtensions.Dispatch(this, new Action(() => {
                foreach (ActionView view in lvActions.Items) {
                    view.Progress = 0;
                    view.Status = ActionStatus.NotStartedYet;
                    view.Notes = "";
                }
            }));
        }
        
        public void Reset(AutomatisationScriptAction action) {
            ScriptAction scriptAction = action.Action;
            foreach (ActionView view in lvActions.Items) {
                if (ReferenceEquals(view.Data.Action, scriptAction)) {
                    view.Progress = 0;
                    view.Status = ActionStatus.InProgress;
                    view.Notes = "";
                    break;
                }
            }
            lvActions.Items.Refresh();
        }
        
        public void UpdateActionProgress(AutomatisationScriptAction action, int progress) {
            if (action == null) {
                foreach (ActionView view in lvActions.Items) {
                    if (view.Status == ActionStatus.InProgress) {
                        view.Progress = progress;
                        view.Notes = view.Data.Action.StatusMessage;
                        break;
                    }
                }
            } else {
                ScriptAction scriptAction = action.Action;
                foreach (ActionView view in lvActions.Items) {
                    if (ReferenceEquals(view.Data.Action, scriptAction)) {
                        view.Progress = progress;
                        view.Status = ActionStatus.InProgress;
                        view.Notes = view.Data.Action.StatusMessage;
                        break;
                    }
                }
            }
            lvActions.Items.Refresh();
        }
        
        public void UpdateActionResult(AutomatisationScriptAction action) {
            ScriptAction scriptAction = action.Action;
            int position = 0;
            foreach (ActionView view in lvActions.Items) {
                position++;
                if (!ReferenceEquals(view.Data.Action, scriptAction)) {
                    continue;
                }
                view.Progress = 0;
                if (!view.Data.Action.Success || view.Data.Action.Error != null) {
                    view.Status = ActionStatus.Fail;
                    view.Data.Action.Cancelled = true;
                    if (view.Data.Action.Error != null) {
                        view.Notes = view.Data.Action.Error.Message;
                    }
                    pbOverallProgress.Value = 100d;
                } else {
                    view.Status = ActionStatus.Pass;
                    view.Notes = view.Data.Action.StatusMessage;
                    pbOverallProgress.Value = (double)position / lvActions.Items.Count * 100d;
                }
                break;
            }
            lvActions.Items.Refresh();
        }
        
        public void UpdateErrorAction(AutomatisationScriptAction action, Exception exception) {
            ScriptAction scriptAction = action.Action;
            foreach (ActionView view in lvActions.Items) {
                if (ReferenceEquals(view.Data.Action, scriptAction)) {
                    view.Progress = 0;
                    view.Status = ActionStatus.Fail;
                    view.Data.Action.Cancelled = true;
                    pbOverallProgress.Value = 0d;
                    if (exception != null) {
                        view.Notes = exception.Message;
                    }
                    if (view.Data.Action.Error != null) {
                        view.Notes = view.Data.Action.Error.Message;
                    } else {
                        view.Notes = view.Data.Action.StatusMessage;
                    }
                    break;
                }
            }
            lvActions.Items.Refresh();
        }
    }
}
