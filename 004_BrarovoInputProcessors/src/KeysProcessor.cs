/*
 * Reads cards from a reader that types into the keyboard. It hooks the thread's message filter and
 * hands each keyboard message to the Unicode or ANSI KeyboardMessageProcessor that Configurate
 * chose, then acts on the result code. A START_TIMER result arms a thread timer. If WM_TIMER
 * arrives for that timer before the card completes, a timeout is reported and the held keys are
 * replayed. Until Configurate sets a processor, the filter passes every message through.
 */
using System;
using System.Windows.Interop;
using Brarovo.Framework.Windows;
using Brarovo.Framework.Common.CardProcessor;
using ICardReaderConfig = Brarovo.Framework.Common.CardProcessor.ICardReaderConfig;
using INonPOSCardReaderConfig = Brarovo.Framework.Common.CardProcessor.INonPOSCardReaderConfig;
using Brarovo.Framework.Common;
using Brarovo.Front.Localization.Resources;


namespace Brarovo.Input.Processors
{
  public class KeysProcessor : Processor
  {
    private KeyboardMessageProcessor processor;
    private IntPtr idTimer = IntPtr.Zero;
    private UInt32 cardTimeout = 200;

    /// <summary>
    /// Blocks re-entry while a message is being handled. Messages replayed through
    /// ComponentDispatcher.RaiseThreadMessage come back through this same filter and must pass
    /// through untouched.
    /// </summary>
    private Boolean inHandler;
    private bool timerStarted;
    // Обработчик сообщений, присылаемых системой.
    private void PreprocessMessage(ref MSG msg, ref Boolean handled)
    {
      handled = false;

      if (inHandler || !Enabled || this.processor == null)
      {
        return;
      }

      inHandler = true;

      try
      {
        // Only messages from WM_KEYDOWN up to 0x0109 reach the processor. Any other message is
        // checked against the card timeout below.
        if (msg.message >= WinApi.WM_KEYDOWN && msg.message <= 0x0109)
        {
          var result = this.processor.ProcessMessage(msg);

          switch (result)
          {
            case KeyboardProcessResult.START_TIMER:
              this.OnCardRollStarted(this, EventArgs.Empty);
              timerStarted = true;

              handled = true;
              // A zero window handle makes the timer post WM_TIMER to the thread with the returned
              // id in wParam. The timer branch below matches on exactly that.
              this.idTimer = WinApi.SetTimer(IntPtr.Zero, IntPtr.Zero, this.cardTimeout, IntPtr.Zero);
              break;

            case KeyboardProcessResult.MESSAGE_HANDLED:
              handled = true;
              break;

            case KeyboardProcessResult.MESSAGE_NOT_HANDLED:
              break;

            case KeyboardProcessResult.RESEND_BUFFER:
              this.ResendBuffer();
              break;

            case KeyboardProcessResult.RESEND_BUFFER_HANDLED:
              handled = true;
              this.ResendBuffer();
              break;

            case KeyboardProcessResult.RESEND_BUFFER_REPOST:
              handled = true;
              this.ResendBuffer();
              // The message that triggered the replay was swallowed, so it is posted again to its
              // own window after the buffered keys.
              WinApi.PostMessage(msg.hwnd, msg.message, msg.wParam, msg.lParam);
              break;

            case KeyboardProcessResult.CARD_RECEIVED:
              handled = true;
              // Order matters. The timer stops first so no timeout fires for a finished read, and
              // Card is read before ResetCard clears it.
              this.StopTimer();
              var magnetData = new MagnetTrackData(String.Empty, this.processor.Card, String.Empty);
              this.OnCardRollSucceeded(this, new Framework.Common.EventArgs<MagnetTrackData>(magnetData));
              this.processor.ResetCard();
              this.OnCardRollCompleted(this, EventArgs.Empty);
              break;
          }
        }
        else if (msg.message == WinApi.WM_TIMER && msg.wParam == this.idTimer && msg.hwnd == IntPtr.Zero)
        {
          this.OnCardRollFailed(this, new Framework.Common.EventArgs<Object>(InputProcessorsLocalResources.CardRollTimeout));
          this.ResendBuffer();
        }
      }
      finally
      {
        inHandler = false;
      }
    }

    private void StopTimer()
    {
      if (this.idTimer != IntPtr.Zero)
      {
        WinApi.KillTimer(IntPtr.Zero, this.idTimer);
        this.idTimer = IntPtr.Zero;
        this.timerStarted = false;
      }
    }

    private void ResendBuffer()
    {
      this.StopTimer();
      this.processor.ResendBuffer();
    }

    public override bool CheckIsActive(ICardReaderConfig config)
    {
      return !config.IsPOSCardReader;
    }

    public override void Configurate(ICardReaderConfig config)
    {
      // IsUnicode picks the subclass that interprets messages. The prefix and suffix lists hold
      // the codes it must see around the card data.
      processor = config.IsUnicode ? new UnicodeMessageProcessor() : new AnsiMessageProcessor();
      processor.SetupPrefixAndSuffix(config.CardReaderPrefix, config.CardReaderSuffix);
      cardTimeout = config.Timeout;
    }

    public override void Attach()
    {
      ComponentDispatcher.ThreadFilterMessage += this.PreprocessMessage;
    }

    public override void Detach()
    {
      ComponentDispatcher.ThreadFilterMessage -= this.PreprocessMessage;
    }
  }
}
