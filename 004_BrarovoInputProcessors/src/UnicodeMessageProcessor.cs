/*
 * Recognises a card reader's keystrokes from WM_CHAR messages. Characters are compared one by one
 * with the prefix, then collected until the buffer ends with the suffix, and the text between the
 * two becomes the card. Every message taken is kept in cardBuffer so ResendBuffer can raise the
 * messages again if the sequence is not a card. The returned codes tell KeysProcessor whether to
 * swallow a message, start the timeout, replay the buffer or read Card.
 */
using System;
using System.Windows.Interop;
using System.Collections.Generic;
using Brarovo.Framework.Windows;


namespace Brarovo.Input.Processors
{
  // Класс, предназначенный для обработки сообщений с данными, введёнными с клавиатуры, и сообщений с Unicode-символами.
  internal class UnicodeMessageProcessor : KeyboardMessageProcessor
  {
    private readonly List<Char> charBuffer = new List<Char>();
    /// <summary>
    /// Index in cardPrefix of the next expected character. Reaching cardPrefix.Count switches on
    /// cardPrefixMode.
    /// </summary>
    private Int32 cardPrefixIdx;    
    public override KeyboardProcessResult ProcessMessage(MSG msg)
    {
      switch (msg.message)
      {
        case WinApi.WM_KEYDOWN:
          if (KeyboardMessageProcessor.IsAbortKey(msg.wParam))
          {
            return KeyboardProcessResult.RESEND_BUFFER;
          }

          // The 0x0D key-down is buffered and checked as '\n', so a suffix ending in a line break
          // can match. Other allowed key-downs pass through and are read from their WM_CHAR.
          if ((Int32)msg.wParam == 0x0D)
          {
            this.cardBuffer.Add(msg);
            return this.CheckNewChar('\n');
          }

	        return KeyboardProcessResult.MESSAGE_NOT_HANDLED;

        case WinApi.WM_CHAR:
          this.cardBuffer.Add(msg);
          return this.CheckNewChar((Char)(Int32)msg.wParam);

	      default:
	        return KeyboardProcessResult.MESSAGE_NOT_HANDLED;
      }
    }

    public override void ResendBuffer()
    {
      // Clears card and all matching state, then raises every buffered message again through
      // ComponentDispatcher in its original order.
      this.ResetCard();
      this.Reset(true);
    }

    private void Reset(Boolean resend)
    {
      this.Reset();
      this.charBuffer.Clear();
      this.cardPrefixIdx = 0;
      if (resend)
      {
        foreach (var m in this.cardBuffer)
        {
          var tm = m;
          ComponentDispatcher.RaiseThreadMessage(ref tm);
        }
      }

      this.cardBuffer.Clear();
    }

    private KeyboardProcessResult CheckNewChar(Char key)
    {
      // With no suffix a card can never complete, so each character is handed straight back.
      if (this.cardSuffix.Count == 0)
      {
        return KeyboardProcessResult.RESEND_BUFFER_HANDLED;
      }

      if (!this.cardPrefixMode)
      {
        // Once the whole prefix has matched, this same character falls through to the data branch
        // below. With an empty prefix this happens on the first character.
        if (this.cardPrefixIdx == this.cardPrefix.Count)
        {
          this.cardPrefixMode = true;
        }
        else
        {
          if (key != this.cardPrefix[this.cardPrefixIdx++])
          {
            return KeyboardProcessResult.RESEND_BUFFER_HANDLED;
          }

          this.charBuffer.Add(key);
          if (!timerStarted)
          {
            timerStarted = true;
            return KeyboardProcessResult.START_TIMER;
          }
          return KeyboardProcessResult.MESSAGE_HANDLED;
        }
      }

      if (this.cardPrefixMode)
      {
        this.charBuffer.Add(key);
        // Example: prefix ";" and suffix "?" with buffer ";123?" (5 chars). The last character
        // matches the suffix, and indices 1 to 3 give the card "123".
        if (this.charBuffer.Count >= this.cardSuffix.Count + this.cardPrefix.Count)
        {
          var suffix = true;
          for (Int32 i = 0; i < this.cardSuffix.Count; i++)
          {
            if (this.charBuffer[this.charBuffer.Count - this.cardSuffix.Count + i] != this.cardSuffix[i])
            {
              suffix = false;
              break;
            }
          }

          if (suffix)
          {
            var sb = new System.Text.StringBuilder(this.charBuffer.Count);
            for (Int32 i = cardPrefix.Count; i < this.charBuffer.Count - this.cardSuffix.Count; i++)
            {
              var b = this.charBuffer[i];
              // Characters other than letters, digits, '=' and '»' are dropped from the card.
              if (IsAcceptableTrack2Char(b))
              {
                sb.Append(b);
              }
            }

            this.card = sb.ToString();
            // Clears the state without replaying, because the buffered messages formed a complete
            // card.
            this.Reset(false);
            return KeyboardProcessResult.CARD_RECEIVED;
          }
        }

        if (key == '\n')
        {
          // прервана неокончательная последовательность
          return KeyboardProcessResult.RESEND_BUFFER_HANDLED;
        }

        if (!timerStarted)
        {
          timerStarted = true;
          return KeyboardProcessResult.START_TIMER;
        }
        return KeyboardProcessResult.MESSAGE_HANDLED;
      }
      return KeyboardProcessResult.RESEND_BUFFER_HANDLED;
    }
  }
}
