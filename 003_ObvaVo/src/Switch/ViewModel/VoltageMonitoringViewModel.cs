/*
 * Builds six rail monitors with fixed nominal ranges and feeds them from the product's
 * VoltageUpdate event. Each assignment to a rail's Voltage runs that rail's Red/Yellow/Green
 * classification and raises its notifications.
 */
using System.Windows.Media.Animation;

namespace ObvaVo.Switch.ViewModel
{
    public class VoltageMonitoringViewModel : BasicViewModel
    {
        private SwitchViewModel Svm { get; set; }

        public SwitchVoltageViewModel Voltage12 { get; protected set; }
        public SwitchVoltageViewModel Voltage5 { get; protected set; }
        public SwitchVoltageViewModel Voltage3p3 { get; protected set; }
        public SwitchVoltageViewModel Voltage2p5 { get; protected set; }
        public SwitchVoltageViewModel Voltage1p2 { get; protected set; }
        public SwitchVoltageViewModel Voltage3p3MGT { get; protected set; }

        public VoltageMonitoringViewModel(SwitchViewModel svm)
        {
            Svm = svm;
            // The ranges set the alarm bands. For example, the 3.3V rails accept 3.1 to 3.5, and
            // the 0.4 span gives a Yellow band of 0.06 at each edge.
            Voltage12 = new SwitchVoltageViewModel(this, "12V", 10, 14);
            Voltage5 = new SwitchVoltageViewModel(this, "5V", 4, 6);
            Voltage3p3 = new SwitchVoltageViewModel(this, "3.3V", 3.1, 3.5);
            Voltage2p5 = new SwitchVoltageViewModel(this, "2.5V", 2.3, 2.7);
            Voltage1p2 = new SwitchVoltageViewModel(this, "1.2V", 1.0, 1.4);
            Voltage3p3MGT = new SwitchVoltageViewModel(this, "3.3V (MGT)", 3.1, 3.5);

            // Every rail is created before subscribing, so the handler never sees an unset rail.
            Svm.Product.PrimaryMonitoring.VoltageUpdate += vInfo =>
            {
                Voltage12.Voltage = vInfo.Voltage12;
                Voltage5.Voltage = vInfo.Voltage5;
                Voltage3p3.Voltage = vInfo.Voltage3p3;
                Voltage2p5.Voltage = vInfo.Voltage2p5;
                Voltage1p2.Voltage = vInfo.Voltage1p2;
                Voltage3p3MGT.Voltage = vInfo.Voltage3p3MGT;
            };
        }
    }
}
