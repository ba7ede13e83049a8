/*
 * Holds a product's current serial number and a proposed next one for an edit view, along with a
 * command that writes the proposal to the product. The command copies the new string into the
 * product's serial number, runs its Write command, then moves the proposal forward with
 * GetNextSerial on the same fabric; on completion both properties raise change notifications so
 * the view reads them again.
 */
using System;
using System.Threading;
using System.Windows.Input;

namespace ObvaVo.UI.ViewModel
{
    public class EditSerialNumberViewModel : BasicViewModel
    {
        #region View Model Interface

        public ObvaVo.SydaLix.ViewModel.ValvalinViewModel Mvm { get; set; }

        #endregion

        #region Private vars

        internal LandeNex Product { get; set; }

        #region SerialNumber
        /// <summary>
        /// Product is dereferenced here, so a null product throws at construction even though
        /// CanExecute tests it later.
        /// </summary>
        public EditSerialNumberViewModel(ObvaVo.SydaLix.ViewModel.ValvalinViewModel mvm, LandeNex product)
        {
            Mvm = mvm;
            Product = product;

            NewSerialNumber = new SerialNumberViewModel(Mvm, Product, SerialNumberViewModel.GetNextSerial(Product.SerialNumber.Fabric), false);
        }

        /// <summary>
        /// Returns the product's own object, changed in place by the command.
        /// </summary>
        public SerialNumberViewModel CurrentSerialNumber
        {
            get { return Product.SerialNumber; }
        }

        internal SerialNumberViewModel _NewSerialNumber { get; set; }
        public SerialNumberViewModel NewSerialNumber
        {
            get
            {
                return _NewSerialNumber;
            }
            set
            {
                _NewSerialNumber = value;
                NotifyPropertyChanged("NewSerialNumber");
            }
        }

        protected RelayCommand _ApplySerialNumber { get; set; }
        public ICommand ApplySerialNumber
        {
            get
            {
                // Created once on first access and cached, so the lambdas can refer to
                // _ApplySerialNumber.Worker.
                if (_ApplySerialNumber == null)
                {
                    _ApplySerialNumber = new RelayCommand(
                        (param) =>
                        {
                            _ApplySerialNumber.Worker.ReportProgress(0, "Writing new serial number...");

                            Product.SerialNumber.SerialNumberString = NewSerialNumber.SerialNumberString;
                            Product.SerialNumber.Write.Execute(null);
                            _ApplySerialNumber.Worker.ReportProgress(50, Product.SerialNumber.SerialNumberString);
                            Thread.Sleep(1000);

                            // The next proposal is computed after the write, from the fabric of
                            // the number just applied.
                            NewSerialNumber.Set(SerialNumberViewModel.GetNextSerial(NewSerialNumber.Fabric));

                            _ApplySerialNumber.Worker.ReportProgress(100, "Serial number written.");
                        },
                        (param) => (Product != null),
                        (progress) =>
                        {
                            // Only reports that carry a state reach the log, through the product's
                            // Mvm rather than this view model's.
                            if (progress.UserState != null)
                                Product.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Ok, progress.UserState as String);
                        },
                        (terminate) =>
                        {
                            // CurrentSerialNumber's object changed in place without its setter, so
                            // the notification is raised explicitly.
                            NotifyPropertyChanged("CurrentSerialNumber");
                            NotifyPropertyChanged("NewSerialNumber");
                        }
                    );
                }
                return _ApplySerialNumber;
            }
        }
        #endregion
        #endregion
    }
}
