/*
 * Declares P/Invoke entry points in PRx08.dll for counting readers, opening and closing a reader
 * by number, and reading a card number either as raw bytes with type and length or as a single
 * ulong. Every call except Enumerate returns a 16-bit Result, where Ok is zero.
 */
using System.Runtime.InteropServices;
namespace Brarovo.Input.Processors.Parsec {
	public static class PRx08 {
		[DllImport("PRx08.dll", CharSet = CharSet.Unicode)]
		public static extern short Enumerate();

		[DllImport("PRx08.dll", CharSet = CharSet.Unicode)]
		public static extern Result OpenReader(short num);

		[DllImport("PRx08.dll", CharSet = CharSet.Unicode)]
		public static extern Result CloseReader(short num);

		[DllImport("PRx08.dll", CharSet = CharSet.Unicode)]
		public static extern Result ReadCardNumberRaw(short num, out short ctype, byte[] cserial, out short clen);

		[DllImport("PRx08.dll", CharSet = CharSet.Unicode)]
		public static extern Result ReadCardNumber(short num, out ulong cod);

		public enum Result : short {
			Ok = 0,
			NoCardError = 1,
			ErrInvalidHandle = 2,
			Empty = 3,
			WrongParams = 4,
			CrcError = 5,
			InvalidData = 6,
			CommTimeout = 7,
			ReadError = 8,
			WriteError = 9,
			OverflowError = 10,
			JustOpened = 11,
			JustClosed = 12,
			NoImplemeted = 13,
		}
	}
}
