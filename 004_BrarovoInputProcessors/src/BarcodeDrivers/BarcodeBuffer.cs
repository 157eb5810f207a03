/*
 * Holds one scan in a fixed-capacity char array that Add fills in order. Add returns false when
 * the array is full or not yet allocated by Clear, and Clear resets Length.
 */
using System;

namespace Brarovo.Input.Processors.BarcodeDrivers {
	internal sealed class BarcodeBuffer {
		public char[] Data { get; private set; }

		public int Length { get; set; }

		public int Size { get; set; }

		public bool Add(char c) {
			if (Data != null && Length < Data.Length) {
				Data[Length++] = c;
				return true;
			}
			return false;
		}

		public void Clear() {
			if (Data == null || Data.Length != Size) {
				Data = new char[Size];
			} else {
				Array.Clear(Data, 0, Data.Length);
			}
			Length = 0;
		}
	}
}
