/*
 * Presents one actor of an automation script for binding. It exposes the actor's name, the product
 * assigned to it, the shared product list to choose from, and a text describing what the actor
 * will act on.
 */
namespace ObvaVo.UI.ViewModel
{
    using ObvaVo.SydaLix.ViewModel;
    using ObvaVo.Actions;
    using ObvaVo.Automatisation;

    public class RoleInfoViewModel : BasicViewModel
    {
        private ValvalinViewModel Mvm { get; set; }
        private AutomatisationScript AutomScript { get; set; }
        private Actor Actor { get; set; }

        public AsyncObservableCollection<LandeNex> Products { get { return Mvm.Products; } }
        /// <summary>
        /// Writes through to the actor itself, so the choice is kept in the script's Actor rather
        /// than in this view model.
        /// </summary>
        public LandeNex Product { get { return Actor.Product; } set { Actor.Product = value;  NotifyPropertyChanged("Product"); } }
        public string Name { get { return Actor.Name; } }
        public bool IsProductSelectable { get { return !Actor.IsNew; } }
        public string NewProductDescription
        {
            get
            {
                // An assigned product always wins: the text warns about that product whatever the
                // actor's role.
                LandeNex prod = Actor.Product;
                if (prod != null) return string.Format("Warning: Module {0} will be updated with new firmware.", prod.Description);
                // Without a product, each role describes the hardware expected on the programmer
                // board. Paired roles share one text, and any other role gets "No device found".
                switch (Actor.Role)
                {
                    case (Actor.ERole.NewRubyDevice):
                    case (Actor.ERole.NewRX4Device):
                        return "VoyagerRX connected via ribbon cable to the programmer board.";
                    case (Actor.ERole.NewTitanDevice):
                    case (Actor.ERole.NewTX4Device):
                        return "VoyagerTX connected via ribbon cable to the programmer board.";
                    case (Actor.ERole.NewIoCardDevice):
                        return "HDCP I/O card connected via ribbon cable to the programmer board.";
                    case (Actor.ERole.NewSwitchDevice):
                        return "Voyager Switch connected via ribbon cable to the programmer board.";
                }

                return "No device found";
            }
        }

        public RoleInfoViewModel(ValvalinViewModel mvm, AutomatisationScript automScript,  Actor actor)
        {
            Mvm = mvm;
            AutomScript = automScript;
            Actor = actor;
        }
    }
}
