/*
 * Keeps a bindable list of fan view models for one switch and refreshes their status and speed
 * from fan reports raised by the product's primary monitoring. The constructor attaches one report
 * handler, and Sync builds the list from the device's frame size. Reports arriving while the list
 * is empty are dropped. Each finished Sync leaves at least four entries, so the handler's four
 * writes stay in range. Sync clears and re-adds, so fan objects bound before a Sync are replaced
 * by new instances rather than updated.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System;

namespace ObvaVo.Switch.ViewModel
{
    /// <summary>
    /// Provides a list of SwitchFanViewModels with
    /// </summary>
    public class FanMonitoringViewModel : BasicViewModel
    {
        #region Properties
        public SwitchViewModel Svm { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<SwitchFanViewModel> Fans { get; protected set; }
        #endregion

        #region Methods
        public FanMonitoringViewModel(SwitchViewModel svm)
        {
            this.Svm = svm;
            Fans = new System.Collections.ObjectModel.ObservableCollection<SwitchFanViewModel>();
            // The handler is attached only here; calling Sync again swaps the list contents but
            // adds no second subscription.
            SwitchMonitoring monitoring = Svm.Product.PrimaryMonitoring;
            // The handler writes to Fans[0] through Fans[3], so it relies on Sync having created
            // at least four fans.
            monitoring.FanUpdate += new SwitchMonitoring.FanReportDelegate((SwitchCommandFanReport fanInfo) =>
            {
                // Guards the window before the first Sync and the moment during Sync after Clear,
                // when no entries exist yet.
                if (Fans.Count() == 0) return;
                Fans[0].FanStatus = fanInfo.Fan1Status;
                Fans[1].FanStatus = fanInfo.Fan2Status;
                Fans[2].FanStatus = fanInfo.Fan3Status;
                Fans[3].FanStatus = fanInfo.Fan4Status;
                // RotorLocked fan speeds are incorrect.  We should presume speed is zero until
                //   the fan status clears.
                if (fanInfo.Fan1Status == EFanStatus.RotorLocked) { Fans[0].Speed = 0; }
                else { Fans[0].Speed = fanInfo.Fan1Speed; }

                if (fanInfo.Fan2Status == EFanStatus.RotorLocked) { Fans[1].Speed = 0; }
                else { Fans[1].Speed = fanInfo.Fan2Speed; }

                if (fanInfo.Fan3Status == EFanStatus.RotorLocked) { Fans[2].Speed = 0; }
                else { Fans[2].Speed = fanInfo.Fan3Speed; }

                if (fanInfo.Fan4Status == EFanStatus.RotorLocked) { Fans[3].Speed = 0; }
                else { Fans[3].Speed = fanInfo.Fan4Speed; }
            });
        }

        public void Sync()
        {
            // Clear raises a collection reset for bindings; the new entries then arrive one Add
            // notification at a time.
            Fans.Clear();

            // Set up the number of fans that this product will have
            switch (Svm.Product.DeviceInfo.FrameSize)
            {
                case EFrameSize.Size160:
                    Fans.Add(new SwitchFanViewModel(this, "Upper-Left", 5000, 8000));
                    Fans.Add(new SwitchFanViewModel(this, "Upper-Right", 5000, 8000));
                    Fans.Add(new SwitchFanViewModel(this, "Lower-Left", 5000, 8000));
                    Fans.Add(new SwitchFanViewModel(this, "Lower-Right", 5000, 8000));
                    break;

                case EFrameSize.Size48:
                    Fans.Add(new SwitchFanViewModel(this, "Left", 5000, 8000));
                    Fans.Add(new SwitchFanViewModel(this, "Right", 5000, 8000));
                    // Only two fans are named here; the two placeholders keep four entries, so
                    // report values for fans 3 and 4 land on them instead of indexing out of
                    // range.
                    Fans.Add(new SwitchFanViewModel(this, "<not supported>", 5000, 8000));
                    Fans.Add(new SwitchFanViewModel(this, "<not supported>", 5000, 8000));
                    break;

                default:
                    // The count comes from the enum's integer value divided by 40, e.g. a value of
                    // 200 gives five fans named "0" to "4", while any value below 40 gives none
                    // and leaves all four entries to the placeholders below. With more than four
                    // entries, reports only update the first four.
                    for (int i = 0; i < (int)Svm.Product.DeviceInfo.FrameSize / 40; i++)
                    {
                        Fans.Add(new SwitchFanViewModel(this, i.ToString(), 5000, 8000));
                    }
                    // Placeholders keep at least four entries, which the report handler indexes
                    // unconditionally.
                    while (Fans.Count < 4)
                    {
                        Fans.Add(new SwitchFanViewModel(this, "<not supported>", 5000, 8000));
                    }
                    break;
            }
        }

        #endregion Methods
    }
}
