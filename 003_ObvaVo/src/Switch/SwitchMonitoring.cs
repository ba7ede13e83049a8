/*
 * Polls a switch for several kinds of health reports, each on its own thread-pool timer, and keeps
 * a text history per kind. Each tick builds a fresh report command and hands it to the commands
 * manager. The report's completion callback appends its history entry, re-arms that kind's timer
 * with a delay picked by the report's Green, Yellow or Red status, and then raises the matching
 * event. StartMonitoring arms the timers with staggered first ticks and StopMonitoring disarms
 * them. The MonitoringStarted flag they share is also read by the callbacks.
 */
using System.Collections.Generic;
using System.Threading;

namespace ObvaVo.Switch {
	public class SwitchMonitoring {
		public delegate void TemperatureReportDelegate(SwitchCommandTemperatureReport report);
		public delegate void VoltageReportDelegate(SwitchCommandVoltageReport report);
		public delegate void PowerSupplyReportDelegate(SwitchCommandPowerSupplyReport report);
		public delegate void FanReportDelegate(SwitchCommandFanReport report);
		public delegate void AirFilterReportDelegate(SwitchCommandAirFilterReport report);
		public delegate void AlarmFilterReportDelegate(SwitchCommandAlarmReport report);
		public delegate void IoCardReportDelegate(SwitchCommandIoCardReport report);

		/// <summary>
		/// Temperature polling state; the same layout of timer, history, event and three status
		/// delays repeats for each kind below.
		/// </summary>
		protected System.Threading.Timer SystemTemperatureMonitoring;
		public List<string> Temperature_History { get; protected set; }
		public event TemperatureReportDelegate TemperatureUpdate;
		/// <summary>
		/// Copied from the application settings when the instance is constructed, so later settings
		/// changes do not reach an existing monitor; Timer.Change reads each delay as milliseconds.
		/// </summary>
		protected int Temperature_GreenDelay = Properties.Settings.Default.SwitchMonitoring_Temperature_Green;
		protected int Temperature_YellowDelay = Properties.Settings.Default.SwitchMonitoring_Temperature_Yellow;
		protected int Temperature_RedDelay = Properties.Settings.Default.SwitchMonitoring_Temperature_Red;
		/// <summary>
		/// First-tick delay in milliseconds, read only by StartMonitoring; the offsets step by 100
		/// so the kinds do not send their first commands at the same moment.
		/// </summary>
		int Temperature_TimerOffset = 0;

		protected Timer SystemVoltageMonitoring;
		public List<string> Voltage_History { get; protected set; }
		public event VoltageReportDelegate VoltageUpdate;
		protected int Voltage_GreenDelay = Properties.Settings.Default.SwitchMonitoring_Voltage_Green;
		protected int Voltage_YellowDelay = Properties.Settings.Default.SwitchMonitoring_Voltage_Yellow;
		protected int Voltage_RedDelay = Properties.Settings.Default.SwitchMonitoring_Voltage_Red;
		int Voltage_TimerOffset = 100;

		protected Timer PowerSupplyMonitoring;
		public List<string> PowerSupply_History { get; protected set; }
		public event PowerSupplyReportDelegate PowerSupplyUpdate;
		protected int PowerSupply_GreenDelay = Properties.Settings.Default.SwitchMonitoring_PowerSupply_Green;
		protected int PowerSupply_YellowDelay = Properties.Settings.Default.SwitchMonitoring_PowerSupply_Yellow;
		protected int PowerSupply_RedDelay = Properties.Settings.Default.SwitchMonitoring_PowerSupply_Red;
		int PowerSupply_TimerOffset = 200;

		protected Timer FanMonitoring;
		public List<string> Fan_History { get; protected set; }
		public event FanReportDelegate FanUpdate;
		protected int Fan_GreenDelay = Properties.Settings.Default.SwitchMonitoring_Fan_Green;
		protected int Fan_YellowDelay = Properties.Settings.Default.SwitchMonitoring_Fan_Yellow;
		protected int Fan_RedDelay = Properties.Settings.Default.SwitchMonitoring_Fan_Red;
		int Fan_TimerOffset = 300;
		
		protected Timer AirFilterMonitoring;
		public List<string> AirFilter_History { get; protected set; }
		public event AirFilterReportDelegate AirFilterUpdate;
		protected int AirFilter_GreenDelay = Properties.Settings.Default.SwitchMonitoring_AirFilter_Green;
		protected int AirFilter_YellowDelay = Properties.Settings.Default.SwitchMonitoring_AirFilter_Yellow;
		protected int AirFilter_RedDelay = Properties.Settings.Default.SwitchMonitoring_AirFilter_Red;
		int AirFilter_TimerOffset = 400;

		protected Timer AlarmMonitoring;
		public List<string> Alarm_History { get; protected set; }
		public event AlarmFilterReportDelegate AlarmUpdate;
		protected int Alarm_GreenDelay = Properties.Settings.Default.SwitchMonitoring_Alarm_Green;
		protected int Alarm_YellowDelay = Properties.Settings.Default.SwitchMonitoring_Alarm_Yellow;
		protected int Alarm_RedDelay = Properties.Settings.Default.SwitchMonitoring_Alarm_Red;
		int Alarm_TimerOffset = 500;

		protected Timer IoCardMonitoring;
		public List<string> IoCard_History { get; protected set; }
		public event IoCardReportDelegate IoCardUpdate;
		protected int IoCard_GreenDelay = Properties.Settings.Default.SwitchMonitoring_IoCard_Green;
		protected int IoCard_YellowDelay = Properties.Settings.Default.SwitchMonitoring_IoCard_Yellow;
		protected int IoCard_RedDelay = Properties.Settings.Default.SwitchMonitoring_IoCard_Red;

		/// <summary>
		/// Besides guarding Start and Stop, this is read by the completion callbacks: while false
		/// they still record history and raise events but leave their timer as it is.
		/// </summary>
		public bool MonitoringStarted { get; set; }
		protected SwitchCommandsManager Manager;
		protected LorroRel Matrix;

		/// <summary>
		/// Both arguments are stored as given; Matrix is first dereferenced in StartMonitoring and
		/// Manager on the first timer tick.
		/// </summary>
		public SwitchMonitoring(LorroRel matrix, SwitchCommandsManager manager) {
			Matrix = matrix;
			Manager = manager;
			Temperature_History = new List<string>();
			Voltage_History = new List<string>();
			PowerSupply_History = new List<string>();
			Fan_History = new List<string>();
			AirFilter_History = new List<string>();
			Alarm_History = new List<string>();
			IoCard_History = new List<string>();

			// create timers.
			SystemTemperatureMonitoring = new System.Threading.Timer(Check_SystemTemperature, this, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			// Due time and period are both Timeout.Infinite, so no timer fires until Change arms
			// it; the callbacks ignore the state argument.
			SystemVoltageMonitoring = new Timer(Check_Voltage, this, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			PowerSupplyMonitoring = new Timer(Check_PowerSupply, this, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			FanMonitoring = new Timer(Check_Fan, this, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			AirFilterMonitoring = new Timer(Check_AirFilter, this, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			AlarmMonitoring = new Timer(Check_Alarms, this, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			IoCardMonitoring = new Timer(Check_IoCard, this, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
		}

		public void StartMonitoring() {
			// Repeated calls do nothing while running, so a second call cannot reset the offsets
			// or replace a Yellow or Red schedule already in force.
			if (MonitoringStarted) return;
			// The offset is the due time and the Green delay the period; e.g. voltage with a green
			// delay of 5000 first polls at 100 ms, then every 5000 ms until a reply changes it.
			SystemTemperatureMonitoring.Change(Temperature_TimerOffset, Temperature_GreenDelay);
			SystemVoltageMonitoring.Change(Voltage_TimerOffset, Voltage_GreenDelay);
			PowerSupplyMonitoring.Change(PowerSupply_TimerOffset, PowerSupply_GreenDelay);
			FanMonitoring.Change(Fan_TimerOffset, Fan_GreenDelay);
			AirFilterMonitoring.Change(AirFilter_TimerOffset, AirFilter_GreenDelay);
			// Matrix is read only here: alarm polling is armed only when the primary manager's
			// connection is a GenericUsbComm, and otherwise its timer stays disarmed.
			if (Matrix.PrimaryManager.Connection is GenericUsbComm) AlarmMonitoring.Change(Alarm_TimerOffset, Alarm_GreenDelay);
			MonitoringStarted = true;
		}
		public void StopMonitoring() {
			if (!MonitoringStarted) return;
			SystemTemperatureMonitoring.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			SystemVoltageMonitoring.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			PowerSupplyMonitoring.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			FanMonitoring.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			AirFilterMonitoring.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			// A command already sent can still complete after this; its callback records history
			// and raises the event but, seeing the flag false, does not re-arm the timer.
			AlarmMonitoring.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			MonitoringStarted = false;
		}

		/// <summary>
		/// Runs on a thread-pool thread each time the timer fires; it only sends the command, and
		/// all result handling waits for the completion callback.
		/// </summary>
		protected void Check_SystemTemperature(object state) {
			var report = new SwitchCommandTemperatureReport();
			// The handler is attached before SendCommand so no completion is missed, and the
			// closure captures this tick's report, so overlapping ticks each handle their own
			// reply.
			report.CommandCompleted += () => {
				Temperature_History.Add(report.HistoryEntry);
				// Each Change sets due time and period to the status delay, restarting the
				// schedule from the reply; e.g. a Red reply with a red delay of 1000 gives a poll
				// 1000 ms later and every 1000 ms after. Any other status leaves the current
				// period running.
				if (MonitoringStarted) switch (report.Status) {
					case EMonitoringStatus.Green:
						SystemTemperatureMonitoring.Change(Temperature_GreenDelay, Temperature_GreenDelay);
						break;
					case EMonitoringStatus.Yellow:
						SystemTemperatureMonitoring.Change(Temperature_YellowDelay, Temperature_YellowDelay);
						break;
					case EMonitoringStatus.Red:
						SystemTemperatureMonitoring.Change(Temperature_RedDelay, Temperature_RedDelay);
						break;
				}
				// Subscribers run after the entry is recorded and the timer re-armed, on whichever
				// thread raised CommandCompleted.
				if (TemperatureUpdate != null) TemperatureUpdate(report);
			};

			// The timer's period keeps running while the command is pending, so a reply slower
			// than the period lets another tick send a second command first.
			Manager.SendCommand(report);
		}

		/// <summary>
		/// Same flow as Check_SystemTemperature, with voltage reports, Voltage_History and the
		/// voltage delays.
		/// </summary>
		protected void Check_Voltage(object state) {
			var report = new SwitchCommandVoltageReport();
			report.CommandCompleted += () => {
				Voltage_History.Add(report.HistoryEntry);
				if (MonitoringStarted) switch (report.Status) {
					case EMonitoringStatus.Green:
						SystemVoltageMonitoring.Change(Voltage_GreenDelay, Voltage_GreenDelay);
						break;
					case EMonitoringStatus.Yellow:
						SystemVoltageMonitoring.Change(Voltage_YellowDelay, Voltage_YellowDelay);
						break;
					case EMonitoringStatus.Red:
						SystemVoltageMonitoring.Change(Voltage_RedDelay, Voltage_RedDelay);
						break;
				}
				if (VoltageUpdate != null) VoltageUpdate(report);
			};

			Manager.SendCommand(report);
		}

		/// <summary>
		/// Same flow for power supply reports and their history and delays.
		/// </summary>
		protected void Check_PowerSupply(object state) {
			var report = new SwitchCommandPowerSupplyReport();
			report.CommandCompleted += () => {
				PowerSupply_History.Add(report.HistoryEntry);
				if (MonitoringStarted) switch (report.Status) {
					case EMonitoringStatus.Green:
						PowerSupplyMonitoring.Change(PowerSupply_GreenDelay, PowerSupply_GreenDelay);
						break;
					case EMonitoringStatus.Yellow:
						PowerSupplyMonitoring.Change(PowerSupply_YellowDelay, PowerSupply_YellowDelay);
						break;
					case EMonitoringStatus.Red:
						PowerSupplyMonitoring.Change(PowerSupply_RedDelay, PowerSupply_RedDelay);
						break;
				}
				if (PowerSupplyUpdate != null) PowerSupplyUpdate(report);
			};

			Manager.SendCommand(report);
		}

		/// <summary>
		/// Same flow for fan reports and their history and delays.
		/// </summary>
		protected void Check_Fan(object state) {
			var report = new SwitchCommandFanReport();
			report.CommandCompleted += () => {
				Fan_History.Add(report.HistoryEntry);
				if (MonitoringStarted) switch (report.Status) {
					case EMonitoringStatus.Green:
						FanMonitoring.Change(Fan_GreenDelay, Fan_GreenDelay);
						break;
					case EMonitoringStatus.Yellow:
						FanMonitoring.Change(Fan_YellowDelay, Fan_YellowDelay);
						break;
					case EMonitoringStatus.Red:
						FanMonitoring.Change(Fan_RedDelay, Fan_RedDelay);
						break;
				}
				if (FanUpdate != null) FanUpdate(report);
			};

			Manager.SendCommand(report);
		}

		/// <summary>
		/// Same flow for air filter reports and their history and delays.
		/// </summary>
		protected void Check_AirFilter(object state) {
			var report = new SwitchCommandAirFilterReport();
			report.CommandCompleted += () => {
				AirFilter_History.Add(report.HistoryEntry);
				if (MonitoringStarted) switch (report.Status) {
					case EMonitoringStatus.Green:
						AirFilterMonitoring.Change(AirFilter_GreenDelay, AirFilter_GreenDelay);
						break;
					case EMonitoringStatus.Yellow:
						AirFilterMonitoring.Change(AirFilter_YellowDelay, AirFilter_YellowDelay);
						break;
					case EMonitoringStatus.Red:
						AirFilterMonitoring.Change(AirFilter_RedDelay, AirFilter_RedDelay);
						break;
				}
				if (AirFilterUpdate != null) AirFilterUpdate(report);
			};

			Manager.SendCommand(report);
		}

		/// <summary>
		/// Same flow for alarm reports; StartMonitoring arms this timer only on a GenericUsbComm
		/// connection.
		/// </summary>
		protected void Check_Alarms(object state) {
			var report = new SwitchCommandAlarmReport();
			report.CommandCompleted += () => {
				Alarm_History.Add(report.HistoryEntry);
				if (MonitoringStarted) switch (report.Status) {
					case EMonitoringStatus.Green:
						AlarmMonitoring.Change(Alarm_GreenDelay, Alarm_GreenDelay);
						break;
					case EMonitoringStatus.Yellow:
						AlarmMonitoring.Change(Alarm_YellowDelay, Alarm_YellowDelay);
						break;
					case EMonitoringStatus.Red:
						AlarmMonitoring.Change(Alarm_RedDelay, Alarm_RedDelay);
						break;
				}
				if (AlarmUpdate != null) AlarmUpdate(report);
			};

			Manager.SendCommand(report);
		}

		/// <summary>
		/// Same flow for IO card reports, using IoCard_History and the IO card delays.
		/// </summary>
		protected void Check_IoCard(object state) {
			var report = new SwitchCommandIoCardReport();
			report.CommandCompleted += () => {
				IoCard_History.Add(report.HistoryEntry);
				switch (report.Status) {
					case EMonitoringStatus.Green:
						IoCardMonitoring.Change(IoCard_GreenDelay, IoCard_GreenDelay);
						break;
					case EMonitoringStatus.Yellow:
						IoCardMonitoring.Change(IoCard_YellowDelay, IoCard_YellowDelay);
						break;
					case EMonitoringStatus.Red:
						IoCardMonitoring.Change(IoCard_RedDelay, IoCard_RedDelay);
						break;
				}
				if (IoCardUpdate != null) IoCardUpdate(report);
			};

			Manager.SendCommand(report);
		}
	}
}
