/*
 * Captures barcodes that arrive as keystrokes. While open, it filters thread messages through
 * ComponentDispatcher, appends WM_CHAR characters to a 1024-char buffer and starts a Win32 timer
 * on the first one. A CR or LF ends the read: text that matches the configured card-reader prefix
 * and suffix is rejected as a card swipe, and anything else is raised as BarcodeScanned. Timer
 * expiry and buffer overflow raise CardRollFailed and reset the buffer. Messages are never marked
 * handled, so the typed text still reaches the focused control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using Brarovo.Framework.Common;
using Brarovo.Framework.Windows;
using Brarovo.Front.Localization.Resources;

namespace Brarovo.Input.Processors.BarcodeDrivers {
	internal sealed class BarcodeKeyboardDriver : BarcodeDriver {
		private readonly short[] cardPrefixKeys;
		private readonly short[] cardSuffixKeys;
		/// <summary>
		/// VkKeyScan puts the shift state in its high byte, and 0x100 is its Shift bit.
		/// </summary>
		private const Int16 ShiftBitMask = 0x100;
		private const byte KeyCodeBitMask = 0xFF;
		/// <summary>
		/// Keeps the key code and Shift bit of a VkKeyScan result and drops Ctrl (0x200) and Alt
		/// (0x400), so typed chars compare with the configured codes.
		/// </summary>
		private const Int16 ScanCodeBitMask = 0x1FF;
		private readonly bool configured;
		private readonly uint bufferingTimeout;

		internal BarcodeKeyboardDriver(
			bool configured, IEnumerable<int> cardReaderPrefix, IEnumerable<int> cardReaderSuffix, uint bufferingTimeout) {
			cardPrefixKeys = ConvertVirtualKeyCodesToScanCodes(cardReaderPrefix).ToArray();
			cardSuffixKeys = ConvertVirtualKeyCodesToScanCodes(cardReaderSuffix).ToArray();
			this.configured = configured;
			this.bufferingTimeout = bufferingTimeout;
		}

		/// <summary>
		/// 16 is VK_SHIFT. A two-key list containing Shift collapses to one shifted code, so {16,
		/// 0x41} gives 0x141. Longer lists keep their typed order, and each Shift applies to the key
		/// after it: {0x41, 16, 0x42} gives 0x41, then 0x142.
		/// </summary>
		private static IEnumerable<Int16> ConvertVirtualKeyCodesToScanCodes(IEnumerable<int> virtualKeys) {
			// This collapse ignores order: {0x41, 16} also gives 0x141, where the loop below would
			// drop the trailing Shift and give 0x41. Two entries that are both 16 make Single
			// throw.
			if (virtualKeys.Count() == 2) {
				if (virtualKeys.Any(vk => vk == 16)) {
					var virtualKey = (Int16) (virtualKeys.Single(vk => vk != 16) & KeyCodeBitMask);
					yield return (Int16) (ShiftBitMask + virtualKey);
					yield break;
				}
			}
			bool isShiftPressed = false;
			foreach (var k in virtualKeys) {
				if (k == 16) {
					isShiftPressed = true;
					continue;
				}
				var virtualKey = (Int16) (k & KeyCodeBitMask);
				yield return isShiftPressed ? (Int16) (ShiftBitMask + virtualKey) : virtualKey;
				isShiftPressed = false;
			}
		}

		#region Fields

		private readonly BarcodeBuffer buffer = new BarcodeBuffer();
		private readonly object lockObject = new object();
		private IntPtr bufferingTimer = IntPtr.Zero;
		private readonly char[] newLine = Environment.NewLine.ToCharArray();

		#endregion

		#region BarCode Control

		#region properties

		public override bool Enabled { get; set; }

		#endregion

		public override void Open() {
			if (Enabled) {
				return;
			}

			lock (lockObject) {
				buffer.Size = 1024;
				buffer.Clear();
			}

			// ComponentDispatcher is per thread, so only messages pumped on the thread that calls
			// Open are seen. Close must run on that same thread to unsubscribe.
			ComponentDispatcher.ThreadFilterMessage += PreprocessMessage;
			Enabled = true;
		}

		public override void Close() {
			ComponentDispatcher.ThreadFilterMessage -= PreprocessMessage;
			Enabled = false;
		}

		private void PreprocessMessage(ref MSG msg, ref bool handled) {
			handled = false;

			// A timer created without a window posts WM_TIMER with hwnd zero and its id in wParam.
			// A match means the read did not finish within bufferingTimeout ms. The timer repeats
			// until it is killed.
			if (msg.message == WinApi.WM_TIMER &&
			    bufferingTimer != IntPtr.Zero &&
			    msg.wParam == bufferingTimer &&
			    msg.hwnd == IntPtr.Zero
				) {
				lock (lockObject) {
					StopBuffering();
				}
				OnCardRollFailed(this, new EventArgs<object>(string.Empty));
				return;
			}

			if (msg.message != WinApi.WM_CHAR) {
				return;
			}

			// For WM_CHAR, wParam carries the character code.
			var c = (char)msg.wParam;
			if (c == 0) {
				return;
			}
			// Either CR or LF ends a read. A scanner that sends CR then LF ends the read on CR,
			// and the LF then finds an empty buffer and is ignored.
			if (Array.IndexOf(newLine, c) == -1) {
				bool isBufferingStarted = false;
				bool isBufferingFailed = false;
				lock (lockObject) {
					if (buffer.Add(c)) {
						if (buffer.Length == 1) {
							// With no window, SetTimer returns a new timer id, which the WM_TIMER
							// check above compares against wParam.
							bufferingTimer = WinApi.SetTimer(IntPtr.Zero, IntPtr.Zero, bufferingTimeout, IntPtr.Zero);
							isBufferingStarted = true;
						}
					} else {
						// The character that did not fit is dropped along with the rest of the
						// buffer.
						StopBuffering();
						isBufferingFailed = true;
					}
				}
				// Events are raised after the lock is released, so handlers do not run while it is
				// held.
				if (isBufferingStarted) {
					OnCardRollStarted(this, EventArgs.Empty);
				}
				if (isBufferingFailed) {
					OnCardRollFailed(this, new EventArgs<object>(InputProcessorsLocalResources.BufferOverflow));
				}
			} else {
				if (buffer.Length > 0) {
					string code = null;
					lock (lockObject) {
						// A match means a card reader typed the text, so code stays null and the
						// read fails with BarcodeSimilarCard.
						if (!CanBufferContainCardTrack()) {
							code = new String(buffer.Data, 0, buffer.Length);
						}
						StopBuffering();
					}
					if (!string.IsNullOrEmpty(code)) {
						OnCardRollCompleted(this, EventArgs.Empty);
						OnBarcodeScanned("<KeyboardDriver/>", code);
					} else {
						OnCardRollFailed(this, new EventArgs<object>(InputProcessorsLocalResources.BarcodeSimilarCard));
					}
				}
			}
		}

		private void StopBuffering() {
			WinApi.KillTimer(IntPtr.Zero, bufferingTimer);
			ResetBuffering();
		}

		private void ResetBuffering() {
			buffer.Clear();
			bufferingTimer = IntPtr.Zero;
		}

		/// <summary>
		/// Compares the scan codes of the first and last chars with the prefix and suffix lists.
		/// Example: a prefix of 2, a suffix of 1 and a 10-char buffer check Data[0] and Data[1]
		/// against the prefix and Data[9] against the suffix. Unconfigured or empty lists never
		/// match.
		/// </summary>
		private bool CanBufferContainCardTrack() {
			if (!configured) {
				return false;
			}
			if (cardPrefixKeys.Length == 0 || cardSuffixKeys.Length == 0) {
				return false;
			}
			if (buffer.Length < cardPrefixKeys.Length + cardSuffixKeys.Length) {
				return false;
			}
			// check prefix
			for (var i = 0; i < cardPrefixKeys.Length; i++) {
				if (GetScanCodeByChar(buffer.Data[i]) != cardPrefixKeys[i]) {
					return false;
				}
			}
			// check suffix
			for (int prefixPos = buffer.Length - cardSuffixKeys.Length, i = 0; i < cardSuffixKeys.Length; i++, prefixPos++) {
				if (GetScanCodeByChar(buffer.Data[prefixPos]) != cardSuffixKeys[i]) {
					return false;
				}
			}
			return true;
		}

		private static Int16 GetScanCodeByChar(Char c) {
			// VkKeyScan uses the current keyboard layout, so the same char can map to different
			// codes under another layout.
			return (Int16) (WinApi.VkKeyScan(c) & ScanCodeBitMask);
		}

		#region Event

		public event EventHandler CardRollStarted;

		private void OnCardRollStarted(object sender, EventArgs e) {
			if (CardRollStarted != null) {
				CardRollStarted(sender, e);
			}
		}
		public event EventHandler CardRollCompleted;

		private void OnCardRollCompleted(object sender, EventArgs e) {
			var handler = CardRollCompleted;
			if (handler != null) {
				handler(this, EventArgs.Empty);
			}
		}

		public event EventHandler<EventArgs<object>> CardRollFailed;

		private void OnCardRollFailed(object sender, EventArgs<object> e) {
			if (CardRollFailed != null) {
				CardRollFailed(sender, e);
			}
		}

		#endregion

		#endregion
	}
}
