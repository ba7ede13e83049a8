using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel;

namespace ObvaVo
{
	/// <summary>
	/// Class for checksum calculation and validation.
	/// </summary>
	public class Checksum
	{
		/// <summary>
		/// Calculates the checksum of the bytes in the specified list.
		/// </summary>
		/// <param name="data">The bytes to use for calculation.</param>
		/// <returns>The calculated checksum.</returns>
		public static byte CalculateChecksum(List<byte> data)
		{
			byte checksum = 0;
			foreach (byte b in data)
			{
				checksum += b;
			}
			// Two's complement of the wrapped sum: data plus checksum adds to 0 mod 256. Example:
			// 0x10, 0x20 sum to 0x30, checksum 0xD0, 0x30 + 0xD0 = 0x100.
			return (byte)-checksum;
		}

		/// <summary>
		/// Calculates the checksum of the bytes in the specified list.
		/// </summary>
		/// <param name="data">The bytes to use for calculation.</param>
		/// <returns>The calculated checksum.</returns>
		public static byte CalculateChecksum(byte[] data)
		{
			byte checksum = 0;
			foreach (byte b in data)
			{
				checksum += b;
			}
			return (byte)-checksum;
		}

		/// <summary>
		/// Calculates the checksum of the bytes in the specified byte array.
		/// </summary>
		/// <param name="data">The bytes to use for calculation.</param>
		/// <param name="from">Index from.</param>
		/// <param name="to">Index to.</param>
		/// <returns>The calculated checksum.</returns>
		public static byte CalculateChecksum(byte[] data, int from, int to)
		{
			// Returns 0 when from or to is past the element count; otherwise both ends are
			// inclusive.
			if(to > data.Count() || from > data.Count())
			{
				return 0;
			}

			byte checksum = 0;
			for(int i = from; i <= to; i++)
			{
				checksum += data[i];
			}

			return (byte)-checksum;
		}

		/// <summary>
		/// Validates the checksum based on the specified data and data size.
		/// </summary>
		/// <param name="data">The bytes to use for validation.</param>
		/// <param name="dataSize">The data size.</param>
		/// <returns>The validated checksum.</returns>
		public static byte ValidateChecksum(List<byte> data, byte dataSize)
		{
			byte checksum = 0;
			// Sums only the first dataSize - 1 bytes, leaving out the last one. Example: dataSize
			// 4 sums indices 0 to 2; dataSize 0 or 1 returns 0.
			for (int i = 0; i < dataSize - 1; i++)
			{
				checksum += data[i];
			}
			return (byte)-checksum;
		}

		/// <summary>
		/// Calculates the checksum of the specified file.
		/// </summary>
		/// <param name="fileName">Filename of the file.</param>
		/// <param name="worker">The worker that operates this function (optional).</param>
		/// <param name="bytesCount">The bytes count.</param>
		/// <returns>The calculated checksum.</returns>
		public static byte CalculateFileChecksum(string fileName, BackgroundWorker worker, out long bytesCount)
		{
			// The StreamReader is used only for its BaseStream; disposing it closes the file.
			using(var stream = new StreamReader(fileName))
			using (var buffer = new BufferedStream(stream.BaseStream, 256))
			{
				return CalculateFileChecksum(buffer, worker, 0, buffer.Length, out bytesCount);
			}
		}

		/// <summary>
		/// Calculates the checksum of the specified file.
		/// </summary>
		/// <param name="fileName">Filename of the file.</param>
		/// <param name="worker">The worker that operates this function (optional).</param>
		/// <param name="origin">The origin to start calculating.</param>
		/// <param name="size">The size to calculate.</param>
		/// <param name="bytesCount">The bytes count.</param>
		/// <returns>The calculated checksum.</returns>
		public static byte CalculateFileChecksum(string fileName, BackgroundWorker worker, long origin, long size, out long bytesCount)
		{
			using (var stream = new StreamReader(fileName))
			using (var buffer = new BufferedStream(stream.BaseStream, 256))
			{
				return CalculateFileChecksum(buffer, worker, origin, size, out bytesCount);
			}
		}

		/// <summary>
		/// Calculates the checksum of the specified file.
		/// </summary>
		/// <param name="buffer">The inout file buffer.</param>
		/// <param name="worker">The worker that operates this function (optional).</param>
		/// <param name="origin">The origin to start calculating.</param>
		/// <param name="size">The size to calculate.</param>
		/// <param name="bytesCount">The bytes count.</param>
		/// <returns>The calculated checksum.</returns>
		public static byte CalculateFileChecksum(BufferedStream buffer, BackgroundWorker worker, long origin, long size, out long bytesCount)
		{
			// The caller's position is saved and restored at the end, so the stream is left where
			// it was.
			var initialOrigin = buffer.Position;
			buffer.Seek(origin, SeekOrigin.Begin);

			byte checksum = 0;
			bytesCount = 0;

			int prevProgress = 0;
			int progress = 0;

			byte[] bytes = new byte[256];
			int readBytes;
			while ((readBytes = buffer.Read(bytes, 0, bytes.Length)) > 0)
			{
				// A block whose end passes origin + size stops the loop and is not summed.
				if(buffer.Position > origin + size)
				{
					break;
				}

				List<byte> bytesList = new List<byte>(bytes);
				// A short final read leaves stale bytes from the previous block, so they are
				// replaced with 0xFF. A 300-byte file gives one full block plus 44 bytes and 212
				// padding bytes, so bytesCount is 512.
				if (readBytes < 256)
				{
					for (int i = readBytes; i < 256; ++i)
					{
						bytesList[i] = 0xFF;
					}
				}

				foreach (byte b in bytesList)
				{
					++bytesCount;
					checksum += b;
				}

				// The worker is optional; with null, no progress is reported.
				if (worker != null)
				{
					int percent = progress * 100 / 5799;

					if (percent != prevProgress)
					{
						worker.ReportProgress(percent, progress);
					}

					prevProgress = percent;
				}
			}
			++progress;

			checksum = (byte)-checksum;
			buffer.Seek(initialOrigin, SeekOrigin.Begin);
			return checksum;
		}
	}
}
