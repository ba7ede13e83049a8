/*
 * Turns the switch's reply to the voltage report command into six rail voltages and a Green,
 * Yellow or Red status. ProcessSpecificCommandAnswer reads the reply from InputText and either
 * sets Exception and returns early, or fills all six properties, grades them into Status and sets
 * Success.
 */
using System;
using System.Globalization;
using System.Linq;

namespace ObvaVo.Switch
{

    public class SwitchCommandVoltageReport : SwitchCommand
    {
        #region Public Properties

        protected const string VoltageReport = "%DG0";

        public double Voltage12 { get; protected set; }
        public double Voltage5 { get; protected set; }
        public double Voltage3p3 { get; protected set; }
        public double Voltage2p5 { get; protected set; }
        public double Voltage1p2 { get; protected set; }
        public double Voltage3p3MGT { get; protected set; }

        #endregion

        #region Constructors

        public SwitchCommandVoltageReport() : base(VoltageReport, "Voltage Report", true)
        {
        }

        #endregion

        #region Public Methods

        public override bool IsSupportedByFirmware => true;

        /// <summary>
        /// Copies the virtual switch's rails and reports success, but Status is not graded here;
        /// only a parsed reply sets it.
        /// </summary>
        public override void Simulate(VirtualSwitch matrix)
        {
            Voltage12 = matrix.Voltage12;
            Voltage5 = matrix.Voltage5;
            Voltage3p3 = matrix.Voltage3p3;
            Voltage2p5 = matrix.Voltage2p5;
            Voltage1p2 = matrix.Voltage1p2;
            Voltage3p3MGT = matrix.Voltage3p3MGT;

            Success = true; //Simulated success
        }

        #endregion

        #region Protected Methods

        protected override void ProcessSpecificCommandAnswer()
        {
            // Count() counts the characters of the reply string, so only a zero-length reply takes
            // this path.
            if (InputText.Count() == 0)
            {
                Exception = new SerialException(string.Format(
                    "Voltage Report: Empty Input string."
                    , InputText));
                return;
            }

            // Commas and the End_r_ok_r terminator both act as separators and empty pieces are
            // dropped, so six comma-separated numbers followed by the terminator give exactly six
            // items.
            string[] inputs = InputText.Split(new string[] { ",", End_r_ok_r }, StringSplitOptions.RemoveEmptyEntries);
            const int desiredCount = 6;
            // A missing or extra field is rejected here; a non-numeric item among six instead
            // makes double.Parse throw out of this method.
            if (inputs.Count() != desiredCount)
            {
                Exception = new SerialException(string.Format(
                    "Voltage Report: Invalid Serial Input items count ({0}). Expecting {1} items."
                    , inputs.Count()
                    , desiredCount));
                return;
            }

            // Order is fixed: 12 V, 5 V, 3.3 V, 2.5 V, 1.2 V, then the 3.3 V MGT rail. Parsing
            // uses the invariant culture.
            Voltage12 = double.Parse(inputs[0], CultureInfo.InvariantCulture);
            Voltage5 = double.Parse(inputs[1], CultureInfo.InvariantCulture);
            Voltage3p3 = double.Parse(inputs[2], CultureInfo.InvariantCulture);
            Voltage2p5 = double.Parse(inputs[3], CultureInfo.InvariantCulture);
            Voltage1p2 = double.Parse(inputs[4], CultureInfo.InvariantCulture);
            Voltage3p3MGT = double.Parse(inputs[5], CultureInfo.InvariantCulture);

            // Checks use strict less-than and all six rails must pass: Green allows ±1 V on 12 V
            // and 5 V, ±0.5 V on the 3.3 V, 2.5 V and MGT rails and ±0.25 V on 1.2 V, and Yellow
            // doubles each band. A 12 V rail at 13.2 (off by 1.2) fails Green but passes Yellow;
            // exactly 13.0 already fails Green.
            if ((Math.Abs(Voltage12 - 12) < 1)
                && (Math.Abs(Voltage5 - 5) < 1)
                && (Math.Abs(Voltage3p3 - 3.3) < 0.5)
                && (Math.Abs(Voltage2p5 - 2.5) < 0.5)
                && (Math.Abs(Voltage1p2 - 1.2) < 0.25)
                && (Math.Abs(Voltage3p3MGT - 3.3) < 0.5))
            {
                Status = EMonitoringStatus.Green;
            }
            else if ((Math.Abs(Voltage12 - 12) < 2)
                && (Math.Abs(Voltage5 - 5) < 2)
                && (Math.Abs(Voltage3p3 - 3.3) < 1)
                && (Math.Abs(Voltage2p5 - 2.5) < 1)
                && (Math.Abs(Voltage1p2 - 1.2) < 0.5)
                && (Math.Abs(Voltage3p3MGT - 3.3) < 1))
            {
                Status = EMonitoringStatus.Yellow;
            }
            else
            {
                Status = EMonitoringStatus.Red;
            }

            // Red readings still count as successful.
            Success = true;
        }

        #endregion
    }
}
