/*
 * Presents one firmware type's SVN revision, versions and export file by wrapping the
 * FirmwareFileInfo entry that the multi-file packager already holds. Because the entry is shared,
 * an export made here changes what the packager sees. The Export command runs the entry's own SVN
 * export and then raises change notices for the values it derives from that entry.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;

namespace ObvaVo.UI
{
    /// <summary>
    /// This view model provides calculation and information for the Firmware Svn information.
    /// </summary>
    public class FirmwareItemViewModel : BasicViewModel
    {
        public FirmwareUpdateSvnViewModel Fus { get; set; }

        private string _Name { get; set; }
        public string Name
        {
            get { return _Name; }
        }

        /// <summary>
        /// The setter writes into the shared entry, so the packager uses the new revision on its
        /// next export or copy.
        /// </summary>
        public int Revision
        {
            get { return FirmwareInfo.SvnRevision; }
            set 
            {
                FirmwareInfo.SvnRevision = value;
                NotifyPropertyChanged("Revision"); 
            }
        }

        public Version FirmwareVersion
        {
            get { return FirmwareInfo.SvnFirmwareVersion; }
        }

        public Version EepromVersion
        {
            get { return FirmwareInfo.SvnEepromVersion; }
        }

        private bool _IsExported { get; set; }
        /// <summary>
        /// This property is true only if an Export was successful.
        /// </summary>
        public bool IsExported
        {
            get { return _IsExported; }
            set
            {
                _IsExported = value;
                NotifyPropertyChanged("IsExported");
            }
        }

        public string ExportFile
        {
            get { return FirmwareInfo.SvnExportLocation; }
        }

        private RelayCommand _Export;
        public ICommand Export
        {
            get
            {
                if (_Export == null)
                {
                    _Export = new RelayCommand(
                        param =>
                        {
                            // Cleared before the attempt so that a failed or refused export leaves
                            // it false.
                            IsExported = false;

                            if (FirmwareInfo.SvnExport.CanExecute(null))
                            {
                                FirmwareInfo.SvnExport.Execute(null);

                                // These values live in the shared entry and change during the
                                // export without raising notices here, so bindings are refreshed
                                // by hand.
                                NotifyPropertyChanged("Revision");
                                NotifyPropertyChanged("FirmwareVersion");
                                NotifyPropertyChanged("EepromVersion");
                                NotifyPropertyChanged("ExportFile");

                                IsExported = true;
                            }
                            else
                            {
                                // Reached when the entry's export command reports it cannot run;
                                // nothing is exported and IsExported stays false.
                                Fus.Mvm.Logger.Log = new LogEntry("Firmware", LogEntryStatus.Error, "Unable to export firmware {0}.", FirmwareType);
                            }

                        },
                        param =>
                        {
                            // Always enabled, because the real check is done inside the action
                            // against the entry's own export command.
                            return true;
                        }
                    );
                }

                return _Export;
            }
        }

        private EFirmwareType FirmwareType { get; set; }

        //wrap the firmware info with this view mode. This view model gets data from the Svn helper class.
        private ObvaVo.SydaLix.ViewModel.FirmwareFileInfo FirmwareInfo { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fus"></param>
        /// <param name="firmwareType"></param>
        public FirmwareItemViewModel(FirmwareUpdateSvnViewModel fus, EFirmwareType firmwareType)
        {
            Fus = fus;
            FirmwareType = firmwareType;
            // Converts the firmware type to the location enum by its underlying number, so the two
            // enums must keep the same numbering. The packager view model must already exist, and
            // if no entry matches, FirmwareInfo is null and the property getters throw.
            FirmwareInfo = Fus.Mvm.Pvm.MultiFilePackageVM.GetFirmwareFileInfo((ObvaVo.SydaLix.ViewModel.EFirmwareLocationPropertyName)FirmwareType);
            _Name = FirmwareFile.GetFirmwareUserFriendlyName(FirmwareType);
            NotifyPropertyChanged("Name");
        }
    }



}
