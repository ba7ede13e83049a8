/*
 * Lists the roles of an automation script, one RoleInfoViewModel per actor, after letting the
 * script guess a device for each actor. RefreshDevices reloads the product list on a background
 * worker and then rebuilds the roles on that same worker thread.
 */
namespace ObvaVo.UI.ViewModel
{
    using System.ComponentModel;
    using System.Windows.Input;
    using ObvaVo.SydaLix.ViewModel;
    using ObvaVo.Actions;
    using ObvaVo.Automatisation;

    public class AutomatisationRolesViewModel : BasicViewModel
    {
        private RelayCommand _RefreshDevices;
        private ValvalinViewModel Mvm { get; set; }
        private AutomatisationScript AutomScript { get; set; }

       public AsyncObservableCollection<RoleInfoViewModel> RolesInfo { get; set; }

        public AutomatisationRolesViewModel(ValvalinViewModel mvm, AutomatisationScript automScript)
        {
            Mvm = mvm;
            AutomScript = automScript;
            RolesInfo = new AsyncObservableCollection<RoleInfoViewModel>();
            RefreshRoles();
        }

        public ICommand RefreshDevices
        {
            get
            {
                // The command is created on first access and reused after that.
                if (_RefreshDevices == null)
                {
                    _RefreshDevices = new RelayCommand(param =>
                            {
                                BackgroundWorker worker = new BackgroundWorker();
                                worker.WorkerReportsProgress = true;
                                // Set before the worker starts so the command's CanExecute turns
                                // false at once and a second refresh cannot begin. Progress and
                                // completion go to the main view model's default handlers.
                                Mvm.IsBusy = true;
                                worker.DoWork += (s, arg) => {
                                    Mvm.RefreshProducts(worker, Mvm.CurrentProduct);
                                    // Runs after RefreshProducts returns, so the roles are rebuilt
                                    // only once the product refresh has finished.
                                    RefreshRoles();
                                };
                                worker.ProgressChanged += Mvm.DefaultProgressChanged;
                                worker.RunWorkerCompleted += Mvm.DefaultRunWorkerCompleted;
                                worker.RunWorkerAsync();
                            },
                            param => !Mvm.IsBusy
                    );
                }
                return _RefreshDevices;
            }
        }

        public void RefreshRoles()
        {
            // Guessing runs first so each actor's Product is current when its wrapper is made.
            // Clear then discards the previous wrappers instead of updating them.
            AutomScript.AutoGuessDevicesForActors();
            RolesInfo.Clear();
            foreach (Actor act in AutomScript.Actors)
            {
                RolesInfo.Add(new RoleInfoViewModel(Mvm, AutomScript, act));
            }
        }
    }
}
