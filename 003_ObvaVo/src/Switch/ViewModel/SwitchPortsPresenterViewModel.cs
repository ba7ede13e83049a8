/*
 * Backs a view of one switch's ports: display toggles for named ports, sources and destinations,
 * the port selected in the view, and two live, filtered views over Svm.IoCards. The constructor
 * binds both views to the same card collection. Cards with odd Ids go to the left view and cards
 * with even Ids go to the right, and each side is sorted by Id in descending order. Example: cards
 * 1 to 4 give a left view of 3, 1 and a right view of 4, 2.
 */
using System.ComponentModel;
using System.Windows.Data;

namespace ObvaVo.Switch.ViewModel
{
    public class SwitchPortsPresenterViewModel : BasicViewModel
    {
        /// <summary>
        /// Copied from Svm in the constructor and not kept in step with it afterwards.
        /// </summary>
        public MultiSwitchViewModel Msvm { get; set; }
        public SwitchViewModel Svm { get; set; }

        private bool _IsShowOnlyNamedPorts  { get; set; }
        public bool IsShowOnlyNamedPorts
        {
            get
            {
                return _IsShowOnlyNamedPorts;
            }
            set
            {
                if (!ReferenceEquals(_IsShowOnlyNamedPorts, value))
                {
                    _IsShowOnlyNamedPorts = value;

                    NotifyPropertyChanged("IsShowOnlyNamedPorts");
                }
            }
        }

        private bool _IsShowSources { get; set; }
        public bool IsShowSources
        {
            get
            {
                return _IsShowSources;
            }
            set
            {
                if (!ReferenceEquals(_IsShowSources, value))
                {
                    _IsShowSources = value;

                    NotifyPropertyChanged("IsShowSources");
                }
            }
        }

        private bool _IsShowDestinations { get; set; }
        public bool IsShowDestinations
        {
            get
            {
                return _IsShowDestinations;
            }
            set
            {
                if (!ReferenceEquals(_IsShowDestinations, value))
                {
                    _IsShowDestinations = value;

                    NotifyPropertyChanged("IsShowDestinations");
                }
            }
        }


        private PortViewModel _PortsView_SelectedPort { get; set; }
        public PortViewModel PortsView_SelectedPort
        {
            get
            {
                return _PortsView_SelectedPort;
            }
            set
            {
                if (!ReferenceEquals(_PortsView_SelectedPort, value))
                {
                    _PortsView_SelectedPort = value;

                    NotifyPropertyChanged("PortsView_SelectedPort");
                }
            }
        }

        internal CollectionViewSource _CvsIoCardsLeft { get; set; }
        public ICollectionView IoCardsLeft { get { return _CvsIoCardsLeft.View; } }
        public void FilterIoCardLeft(object sender, FilterEventArgs e)
        {
            var item = e.Item as IoCardViewModel;
            // Accepts odd Ids; a negative odd Id gives a remainder of -1 and so appears in neither
            // view.
            e.Accepted = (((item.Id % 2) == 1));
        }

        internal CollectionViewSource _CvsIoCardsRight { get; set; }
        public ICollectionView IoCardsRight { get { return _CvsIoCardsRight.View; } }
        public void FilterIoCardRight(object sender, FilterEventArgs e)
        {
            var item = e.Item as IoCardViewModel;
            // Accepts even Ids, which include 0.
            e.Accepted = (((item.Id % 2) == 0));
        }

        public SwitchPortsPresenterViewModel(SwitchViewModel svm)
        {
            Svm = svm;
            Msvm = Svm.Msvm;

            // The filter and sort are set on the CollectionViewSource itself, so IoCardsRight and
            // IoCardsLeft apply them whenever the view is read or refreshed.
            _CvsIoCardsRight = new CollectionViewSource();
            _CvsIoCardsRight.Source = Svm.IoCards;
            _CvsIoCardsRight.Filter += new FilterEventHandler(FilterIoCardRight);
            _CvsIoCardsRight.SortDescriptions.Add(new System.ComponentModel.SortDescription("Id", System.ComponentModel.ListSortDirection.Descending));

            _CvsIoCardsLeft = new CollectionViewSource();
            _CvsIoCardsLeft.Source = Svm.IoCards;
            _CvsIoCardsLeft.Filter += new FilterEventHandler(FilterIoCardLeft);
            _CvsIoCardsLeft.SortDescriptions.Add(new System.ComponentModel.SortDescription("Id", System.ComponentModel.ListSortDirection.Descending));

        }
    }
}
