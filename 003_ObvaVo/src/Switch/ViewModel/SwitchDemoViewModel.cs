namespace ObvaVo.Switch.ViewModel
{
   using System.Windows.Input;
   
   /// <summary>
   /// Represent one preset
   /// </summary>
   public class SwitchDemoViewModel : BasicViewModel
   {
      #region UI Section

      #region helper properties

      /// <summary>
      /// Gets the presets view model
      ///  </summary>
      public PresetsViewModel Psvm { get; protected set; }

      /// <summary>
      /// Gets the switch view model
      /// </summary>
      public SwitchViewModel Svm { get { return this.Psvm.Svm; } }

      /// <summary>
      /// Gets the Multi-Switch view model
      /// </summary>
      public MultiSwitchViewModel Msvm { get { return this.Psvm.Msvm; } }


      private int _Id { get; set; }
      /// <summary>
      /// Gets identifier for this preset
      /// </summary>
      public int Id { get { return _Id; } }

      private string _Name { get; set; }
      /// <summary>
      /// Gets name given to this preset
      /// </summary>
      public string Name { get { return _Name; } }

      private int PauseTime { get; set; }
      
      private bool _IsActive { get; set; }

      /// <summary>
      /// Gets or sets whether this demo preset is active
      /// </summary>
      public bool IsActive
      {
         get { return _IsActive; }
         set
         {
            _IsActive = value;
            NotifyPropertyChanged("IsActive");
         }
      }

      protected string CommandName
      {
         get
         {
            // %DS<ID>,<DELAY>
            return "%DS" + Id.ToString() + "," + PauseTime.ToString();
         }
      }

      #endregion

      #endregion
 

      #region constructor(s)

      /// <summary>
      /// The ID goes into the %DS command, and pauseTime is the delay argument that follows the
      /// comma.
      /// </summary>
      public SwitchDemoViewModel(PresetsViewModel psvm, int id, string name, int pauseTime)
      {
         this.Psvm = psvm;
         this._Id = id;
         this._Name = name;
         this.PauseTime = pauseTime;
      }
      #endregion

      #region commands

      private RelayCommand _LoadDemoMode;
      /// <summary>
      /// Gets the command for loading a demo mode
      /// </summary>
      public ICommand LoadDemoMode
      {
         get
         {
            if (_LoadDemoMode == null)
            {
               _LoadDemoMode = new RelayCommand(
                  param =>
                  {
                     // Every demo entry, this one included, is assigned in the same pass, so the
                     // clicked entry ends up with IsActive set to true and all the others with
                     // false.
                     foreach (var preset in Psvm.DemoPresets)
                     {
                        preset.IsActive = preset == this;
                     }

                     // make and send demo command
                     var cmd = new SwitchCommandRoutingDemo(Id, PauseTime);
                     // The call is synchronous with a 5000 ms wait, so for ID 2 and delay 300 the
                     // device gets "%DS2,300".
                     Svm.Product.PrimaryManager.SendCommandAndWait(cmd, 5000);
                  },
                  (param) => true);
            }
            return _LoadDemoMode;
         }
      } 

      #endregion
   }
}
