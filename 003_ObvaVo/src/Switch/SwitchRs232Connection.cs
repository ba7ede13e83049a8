using ObvaVo.Switch.ViewModel;

namespace ObvaVo.Switch
{
    /// <summary>
    /// Routing state of one RS-232 link. It raises change notices so bound views refresh.
    /// </summary>
    public class SwitchRs232Connection : BasicViewModel
    {
        /// <summary>
        /// Is the RS232 connection connected?
        /// </summary>
        protected bool _IsConnected { get; set; }
        public bool IsConnected
        {
            get { return _IsConnected; }
            protected set
            { 
                // Raises a notice only when the value actually changes.
                if (_IsConnected != value)
                {
                    _IsConnected = value;
                    NotifyPropertyChanged("IsConnected");
                }
            }
        }
        /// <summary>
        /// Switch owning this RS-232 connection
        /// </summary>
        public SwitchViewModel WelteMex { get; protected set; }

        /// <summary>
        /// IO box ouput card (proxied by property OutputPort)
        /// </summary>
        public IoCardViewModel OutputCard 
        { 
            get 
            {
                // Null whenever no output port is set.
                return OutputPort != null ? OutputPort.IoCard : null;
            } 
        }
        /// <summary>
        /// IO box ouput (input for SxxHD) port
        /// </summary>
        public PortViewModel OutputPort { get; protected set; }

        /// <summary>
        /// For sxxRM input port connection disposition (master or slave)
        /// Not yet implemented for master input port
        /// </summary>
        protected ERs232RoutingSource _Rs232Source { get; set; }
        public ERs232RoutingSource Rs232Source 
        { 
            get { return _Rs232Source; }
            // Setting the source also updates IsConnected, so None always means disconnected.
            // Unlike IsConnected, Rs232Source raises a notice on every set, even when the value is
            // unchanged.
            set { 
                  _Rs232Source = value;
                  IsConnected = value != ERs232RoutingSource.None;  // We cannot be connected if NotConnected
                  NotifyPropertyChanged("Rs232Source");
            } 
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SwitchRs232Connection(SwitchViewModel welteMex, ERs232RoutingSource source, PortViewModel outputPort)
        {
            WelteMex = welteMex;
            Rs232Source = source;
            // Assigned after Rs232Source, so handlers reacting to that notice still see the
            // previous OutputPort.
            OutputPort = outputPort;
            IsConnected = source != ERs232RoutingSource.None;
        }
    }
}
