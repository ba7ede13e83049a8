/*
 * Represents one switch output port and the input port currently routed to it, raising change
 * notifications for binding. Setting InputPort keeps IsConnected and InputCard in step with it.
 * OutputPort is fixed once constructed, and OutputCard is derived from it.
 */
namespace ObvaVo.Switch
{
    using ObvaVo.Switch.ViewModel;
    public class SwitchConnection : BasicViewModel
    {
        protected bool _IsConnected { get; set; }
        public bool IsConnected { get { return _IsConnected; } 
            protected set
        {
            // The notification is raised only when the value actually changes.
            if (_IsConnected != value)
            {
                _IsConnected = value;
                NotifyPropertyChanged("IsConnected");
            }
        }
        }
        public SwitchViewModel MagSwitch { get; protected set; }
        public IoCardViewModel OutputCard {
            get
            {
                if (OutputPort != null) { return OutputPort.IoCard; }
                return null;
            }
        }
        public PortViewModel OutputPort { get; protected set; }

        protected IoCardViewModel _InputCard { get; set; }
        public IoCardViewModel InputCard
        {
            get { return _InputCard; } 
            protected set
            {
                _InputCard = value;
                NotifyPropertyChanged("InputCard");
            }
        }

        protected PortViewModel _InputPort { get; set; }
        public PortViewModel InputPort
        {
            get 
            {
                return _InputPort; 
            }
            set
            {
                // Assigning the same instance does nothing and raises no notifications.
                if (object.ReferenceEquals(value, _InputPort))
                {
                    // nothing to do
                }
                else
                {
                    // Clearing the input marks the connection disconnected and clears the card. A
                    // new port marks it connected and takes that port's card.
                    if (value == null)
                    {
                        IsConnected = false;
                        _InputPort = null;
                        InputCard = null;
                    }
                    else
                    {
                        IsConnected = true;
                        _InputPort = value;
                        InputCard = _InputPort.IoCard;
                    }
                    NotifyPropertyChanged("InputPort");
                }
            }
        } 

        public SwitchConnection(SwitchViewModel magSwitch, PortViewModel inputPort, PortViewModel outputPort, bool isConnected)
        {
            MagSwitch = magSwitch;
            InputPort = inputPort;
            OutputPort = outputPort;
            // Assigned after InputPort, so this argument overrides the value the InputPort setter
            // derived. A non-null input can therefore start out disconnected.
            IsConnected = isConnected;
        }

        public override string ToString()
        {
            // When disconnected, the input side is shown as -X-, for example "-X- -> " followed by
            // the output Id.
            if (IsConnected)
            {
                return string.Format("{0} -> {1}", InputPort.Id, OutputPort.Id);
            }
            else
            {
                return string.Format("-X- -> {0}", OutputPort.Id);
            }
        }
    }
}
