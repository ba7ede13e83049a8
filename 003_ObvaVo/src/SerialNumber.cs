/*
 * Holds one serial number in three linked forms: a 16-digit decimal string, the parsed fields
 * (fabric, date, id) and an 8-byte packet with a spaced text dump. Each constructor starts from
 * one form and derives the others. Bytes go through Decrypt then ParseSerialNumber, a string
 * through ParseSerialNumber then Encrypt, and fields through GenerateSerialNumber then Encrypt.
 * The == and != operators compare the byte packets, while Equals and GetHashCode stay reference
 * based.
 */
using System;
using System.Linq;

namespace ObvaVo {
	public class SerialNumber {
		/// <summary>
		/// Size of the binary (encrypted) serial number.
		/// </summary>
		public const int SER_PACKET_SIZE = 8;

		#region Public properties
		public EFabric Fabric { get; set; }
		public int Id { get; set; }
		public DateTime Date { get; set; }
		public string SerialNumberString { get; set; }
		public byte[] Binary { get; set; }
		public string BinaryStr { get; set; }
		#endregion
		#region Constructors
		public SerialNumber( byte[] serialNumber ) {
			Binary = serialNumber;
			Decrypt();
			ParseSerialNumber();
		}

		/// <summary>
		/// A null string returns at once, leaving every property at its default, Binary included.
		/// </summary>
		public SerialNumber( string serialNumber ) {
			if ( serialNumber == null )
				return;

			SerialNumberString = serialNumber;
			ParseSerialNumber();
			Encrypt();
		}

		public SerialNumber( int boardNumber, EFabric fabric, DateTime date ) {
			Id = boardNumber;
			Fabric = fabric;
			Date = date;
			GenerateSerialNumber();
			Encrypt();
		}

		public SerialNumber( SerialNumber serialNumber ) {
			Id = serialNumber.Id;
			Fabric = serialNumber.Fabric;
			Date = serialNumber.Date;
			BinaryStr = serialNumber.BinaryStr;
			Binary = serialNumber.Binary;
			SerialNumberString = serialNumber.SerialNumberString;
		}
		#endregion

		public void GenerateSerialNumber() {
			// Yields 3 digits of fabric code, 4 of year, 2 of month, 2 of day and 5 of id, for
			// example fabric 5, 7 March 2021 and id 42 give "0052021030700042". An id above 99999
			// widens the string, and ParseSerialNumber then rejects it for not having 16
			// characters.
			SerialNumberString = string.Format( "{0:d3}{1:d4}{2:d2}{3:d2}{4:d5}", ( byte ) Fabric, Date.Year, Date.Month, Date.Day, Id );
		}

		public void ParseSerialNumber() {
			// Check if has a valid format
			if ( SerialNumberString == null || SerialNumberString.Count() != 16 )
				return;

			// Immigration
			if ( SerialNumberString.Contains( "A" ) || SerialNumberString.Contains( "B" ) || SerialNumberString.Contains( "C" ) || SerialNumberString.Contains( "D" ) || SerialNumberString.Contains( "E" ) || SerialNumberString.Contains( "F" ) ) {
				Fabric = EFabric.NewMilford;
				Date = DateTime.Now;
				Id = 1;
				return;
			}

			// Fabric
			EFabric fabric = EFabric.NewMilford;
			// Only characters 1–2 are read, the last two digits of the three-digit fabric field,
			// so "005…" parses "05" as 5. A code of 100 or more loses its leading digit, and
			// Enum.TryParse also accepts numbers that have no named member.
			if ( Enum.TryParse( SerialNumberString.Substring( 1, 2 ), out fabric ) )
				Fabric = fabric;
			else
				Fabric = EFabric.NewMilford;

			// Date
			try {
				int year = int.Parse( SerialNumberString.Substring( 3, 4 ) );
				int month = int.Parse( SerialNumberString.Substring( 7, 2 ) );
				int day = int.Parse( SerialNumberString.Substring( 9, 2 ) );

				// The range check ignores month lengths, so a day such as 30 in February makes the
				// DateTime constructor throw. The catch then falls back to the current date, as
				// every failed path here does.
				if ( year > 2000 && year < 3000 && month >= 1 && month <= 12 && day >= 1 && day <= 31 )
					Date = new DateTime( year, month, day );
				else
					Date = DateTime.Now;
			} catch ( Exception ) {
				Date = DateTime.Now;
			}

			// Id
			try {
				var idStr = SerialNumberString.Substring( 11, 5 );
				Id = int.Parse( idStr );
			} catch ( Exception ) {
				Id = 1;
			}
		}

		/// <summary>
		/// Only an 8-byte array (SER_PACKET_SIZE) is converted. Any other length leaves the string
		/// forms untouched, so the ParseSerialNumber that follows in the constructor also exits
		/// without setting fields.
		/// </summary>
		public void Decrypt() {
			// Check if has a valid format
			if ( Binary.Count() != 8 )
				return;

			SerialNumberString = ConversionHelper.BytesArrayToStringNoSpace( Binary );
			BinaryStr = ConversionHelper.BytesArrayToString( Binary, 0, 0, " " );
		}

		public void Encrypt() {
			Binary = ConversionHelper.StringNoSpaceToByteArray( SerialNumberString );
			BinaryStr = ConversionHelper.BytesArrayToString( Binary, 0, 0, " " );
		}

		public override string ToString() {
			var fabric = Fabric.ToString();
			var id = Id.ToString();
			var date = Date.ToLongDateString();

			var result = string.Format( "{0} -> [ID: {1} Fab: {2} Date: {3}]", SerialNumberString, id, fabric, date );
			return result;
		}

		/// <summary>
		/// The static object.Equals keeps the null checks from recursing into this operator. Two
		/// nulls are equal and one null is not; otherwise the packets are compared byte by byte.
		/// </summary>
		public static bool operator == ( SerialNumber left, SerialNumber right ) {
			if ( Equals( left, null ) && Equals( right, null ) )
				return true;
			if ( Equals( left, null ) || Equals( right, null ) )
				return false;

			return left.Binary.SequenceEqual( right.Binary );
		}

		public static bool operator != ( SerialNumber left, SerialNumber right ) {
			if ( Equals( left, null ) && Equals( right, null ) )
				return false;
			if ( Equals( left, null ) || Equals( right, null ) )
				return true;

			return !left.Binary.SequenceEqual( right.Binary );
		}

		public override bool Equals( object obj ) {
			return base.Equals( obj );
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}
}
