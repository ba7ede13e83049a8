namespace ObvaVo.Switch.ViewModel
{
    /// <summary>
    /// Per-port display state for one preset: whether the port is a source or destination in the
    /// preset, whether it is the chosen source, and whether it is routed from the chosen source.
    /// </summary>
    public class PortPresetInfoViewModel : BasicViewModel
    {
        /// <summary>
        /// Keep a reference to the parent
        /// </summary>
        public PortPresetRowViewModel Row
        {
            get;
            protected set;
        }

        /// <summary>
        /// Keep ref to the port
        /// </summary>
        public PortViewModel Port
        {
            get;
            protected set;
        }

        private bool _IsActiveAsSource
        { get; set; }

        /// <summary>
        /// Define if this preset is active in the CURRENT active in the switch configuration
        /// </summary>
        public bool IsActiveAsSource
        {
            get
            {
                return _IsActiveAsSource;
            }

            set
            {
                if (_IsActiveAsSource != value)
                {
                    _IsActiveAsSource = value;

                    NotifyPropertyChanged("IsActiveAsSource");
                }
            }
        }

        private bool _IsSelectedAsSource
        { get; set; }

        /// <summary>
        /// Define if this port is selected. There can only be one selected port
        /// </summary>
        public bool IsSelectedAsSource
        {
            get
            {
                return _IsSelectedAsSource;
            }

            // Unlike the other flags, this setter notifies on every assignment, even when the
            // value does not change.
            set
            {
                _IsSelectedAsSource = value;
                NotifyPropertyChanged("IsSelectedAsSource");
            }
        }

        private bool _IsActiveAsDestination
        { get; set; }

        /// <summary>
        /// Define if this preset is active in the CURRENT configuration in the switch
        /// </summary>
        public bool IsActiveAsDestination
        {
            get
            {
                return _IsActiveAsDestination;
            }

            set
            {
                if (_IsActiveAsDestination != value)
                {
                    _IsActiveAsDestination = value;

                    NotifyPropertyChanged("IsActiveAsDestination");
                }
            }
        }

        private bool _IsConnectedToSelectedSource
        {
            get;
            set;
        }

        /// <summary>
        /// Set by PresetViewModel.UpdateSelectedSourceDestinations for each destination of the
        /// currently selected source port.
        /// </summary>
        public bool IsConnectedToSelectedSource
        {
            get
            {
                return _IsConnectedToSelectedSource;
            }

            set
            {
                if (_IsConnectedToSelectedSource != value)
                {
                    _IsConnectedToSelectedSource = value;

                    NotifyPropertyChanged("IsConnectedToSelectedSource");
                }
            }
        }

        public PortPresetInfoViewModel(PortPresetRowViewModel row, PortViewModel pvm)
        {
            Row = row;
            Port = pvm;
        }
    }
}
