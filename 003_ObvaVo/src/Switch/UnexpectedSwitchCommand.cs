using System;
using System.Linq;

namespace ObvaVo.Switch {
	/// <summary>
	/// Maps raw unsolicited text from the switch to a typed command. Tests are substring checks run
	/// in order, so the first match wins.
	/// </summary>
	public  static class UnexpectedCommandFactory {
		public static UnexpectedSwitchCommand Create(string command)
		{
			// Must stay ahead of the alarm test: "!A99" also contains "!A" and would otherwise be
			// built as an alarm.
			if (command.Contains("!A99")) {
				return new ShutDownCommand(command);
			}

			// "!C" marks an alarm cleared and "!A" an alarm raised; AlarmUnexCommand reads the
			// same markers to set the status.
			if (command.Contains("!C") || command.Contains("!A"))
			{
				return new AlarmUnexCommand(command);
			}

			if (command.Contains("!M"))
			{
				// The input text is dropped; the command always carries "!M01" whatever the switch
				// sent.
				return new SwitchLayoutChangedUnexCommand();
			}

			// Any text matching none of the markers is still accepted, so an unsolicited message
			// never goes unhandled.
			return new UnexpectedSwitchCommand(command, "misc command");
		}
	}

	public class UnexpectedSwitchCommand : SwitchCommand {
		/// <summary>
		/// Creates a new instance of Unexpected command.
		/// </summary>
		/// <param name="command">Input text of unexpected command.</param>
		/// <param name="description">Description of unexpected command instance.</param>
		public UnexpectedSwitchCommand(string command, string description)
			: base("(none)", description, true) {
			InputText = command;
		}

		public override bool IsSupportedByFirmware {
			get { return true; }
		}

		/// <summary>
		/// A message raised locally on a virtual link is read the same way as one from the wire.
		/// </summary>
		public override void Simulate(VirtualSwitch matrix) {
			ProcessSpecificCommandAnswer();
		}

		/// <summary>
		/// An unsolicited message has no reply to wait for, so it counts as processed and
		/// successful as soon as it is handled.
		/// </summary>
		protected override void ProcessSpecificCommandAnswer() {
			MessageProcessed = true;
			Success = true;
		}
	}

	public class ShutDownCommand : UnexpectedSwitchCommand {
		/// <summary>
		/// Creates a new instance of Unexpected command.
		/// </summary>
		/// <param name="command">Input text of unexpected command.</param>
		public ShutDownCommand(string command)
			: base(command,  "Shut Down Request command") {
		}

		protected override void ProcessSpecificCommandAnswer() {
			base.ProcessSpecificCommandAnswer();
		}
	}

	public class AlarmUnexCommand : UnexpectedSwitchCommand {
		public EAlarmType AlarmType { get; protected set; }
		public EAlarmStatus AlarmStatus { get; protected set; }

		/// <summary>
		/// Creates a new instance of Unexpected command.
		/// </summary>
		/// <param name="command">Input text of unexpected command.</param>
		public AlarmUnexCommand(string command)
			: base(command, "Alarm unsolicited command") {
		}

		protected override void ProcessSpecificCommandAnswer() {
			if (InputText.Contains("!C") || InputText.Contains("!A")) {
				// Reads the two characters after the marker as the alarm number, e.g. "!A05" gives
				// type 5. This assumes the marker starts the text; a shorter or non-numeric text
				// throws here.
				AlarmType = (EAlarmType)int.Parse(InputText.Substring(2, 2));
				AlarmStatus = InputText.Contains("!A") ? EAlarmStatus.Red : EAlarmStatus.Green;
			}

			base.ProcessSpecificCommandAnswer();
		}
	}

	public class SwitchLayoutChangedUnexCommand : UnexpectedSwitchCommand {
		public bool SwitchLayoutChanged { get; protected set; }

		/// <summary>
		/// Creates a new instance of Unexpected command.
		/// </summary>
		public SwitchLayoutChangedUnexCommand()
			: base("!M01", "Layout Changed unsolicited command") {
			InputText = "!M01";
		}

		protected override void ProcessSpecificCommandAnswer() {
			if (InputText.Contains("!M"))   // "!M01"
			{
				SwitchLayoutChanged = true;
			}

			base.ProcessSpecificCommandAnswer();
		}
	}
}
