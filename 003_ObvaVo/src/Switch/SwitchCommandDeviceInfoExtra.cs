/*
 * Parses the reply of the extra device-info command into full firmware and microcontroller
 * versions plus a list of I/O card entries. The reply is split on commas and line terminators. The
 * first two items are versions, and each further item describes one card, numbered from 1.
 * Simulate fills the same properties from a VirtualSwitch instead of a serial reply.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace ObvaVo.Switch
{
	public class IoCardInfo
	{
		public IoCardInfo(int id, string version)
		{
			this.Id = id;
			this.IsDetected = false;

			// "0" marks an empty slot, so the card stays undetected and Version stays null;
			// otherwise "-1" becomes "0" before parsing, so "2.-1" parses as 2.0.
			if (version != "0")
			{
				this.IsDetected = true;
				version = version.Replace("-1", "0");
				this.Version = new Version(version);
			}
		}

		public int Id { get; set; }
		public bool IsDetected { get; set; }
		public Version Version { set; get; }
		public EIoCardType IoCardType;
		public List<ESFPType> PortsType;
		public int Temperature;
	}

	public class SwitchCommandDeviceInfoExtra : SwitchCommand
	{
		protected const string DeviceInfo = "%DI1";

		public SwitchCommandDeviceInfoExtra()
			: base(SwitchCommandDeviceInfoExtra.DeviceInfo, "Get Extra Device Information (full versions and i/o cards version)", true)
		{
			IoCards = new List<IoCardInfo>();
		}

		public override bool IsSupportedByFirmware
		{
			get { return true; }
		}

		public override void Simulate(VirtualSwitch matrix)
		{
			this.FullFirmwareVersion = matrix.FullFirmwareVersion;
			this.FullMicroControllerVersion = matrix.FullMicroControllerVersion;
			this.IoCards = matrix.IoCards;
			this.Success = true;
		}

		public Version FullFirmwareVersion { get; set; }
		public Version FullMicroControllerVersion { get; set; }
		public List<IoCardInfo> IoCards { get; set; }

		protected override void ProcessSpecificCommandAnswer()
		{
			// An empty reply records an exception and returns without setting Success.
			if (InputText.Count() == 0)
			{
				Exception = new SerialException(String.Format("Invalid Serial Input text: {0}", InputText));
				return;
			}

			var answerItems = InputText.Split(new string[] { ",", SwitchCommand.End_ok_r, "\r" }, StringSplitOptions.RemoveEmptyEntries);
			if (answerItems.Count() < 2)
			{
				this.Exception = new SwitchCommandException("DeviceInfo (%DI)", String.Format("Invalid parameter size: {0} expecting at least 2 items.", answerItems.Count()), base.OutputText, base.InputText);
				return;
			}

			this.FullFirmwareVersion = new Version(answerItems[0]);
			this.FullMicroControllerVersion = new Version(answerItems[1]);
			this.IoCards.Clear();
			// Card ids follow reply position: "1.2,3.4,0,2.1" gives card 1 undetected and card 2
			// at 2.1; a reply with only the two versions lists 20 undetected cards, ids 1 to 20.
			if(answerItems.Count() > 2)
			{
				for (int i = 2; i < answerItems.Count(); i++)
				{
					this.IoCards.Add(new IoCardInfo(i - 1, answerItems[i]));
				}
			}
			else
			{
				for (int i = 2; i < 22; i++)
				{
					this.IoCards.Add(new IoCardInfo(i - 1, "0"));
				}
			}
			this.Success = true;
		}
	}
}
