/*
 * Base state for turning a card reader's keyboard messages into a card string. Subclasses buffer
 * incoming MSG values in cardBuffer, match them against the prefix and suffix codes and store the
 * extracted text in card. KeysProcessor reads Card when a subclass reports success and then calls
 * ResetCard.
 */
using System;
using System.Collections.Generic;
using System.Windows.Interop;
using Brarovo.Framework.Common;


namespace Brarovo.Input.Processors
{
  public abstract class KeyboardMessageProcessor
  {
    protected string card = String.Empty;
    protected List<MSG> cardBuffer = new List<MSG>();

    protected List<Int32> cardPrefix = new List<Int32>();
    protected List<Int32> cardSuffix = new List<Int32>();
    protected bool cardPrefixMode;
    protected bool timerStarted;

    public void SetupPrefixAndSuffix(List<Int32> prefix, List<Int32> suffix)
    {
      cardPrefix.Set(prefix);
      cardSuffix.Set(suffix);
    }

    public String Card
    {
      // Any '»' held in card is returned as '=', so callers see one separator either way.
      get { return card.Replace('»', '='); }
    }

    public void ResetCard()
    {
      card = String.Empty;
    }

    public abstract KeyboardProcessResult ProcessMessage(MSG msg);
    public abstract void ResendBuffer();

    protected void Reset()
    {
      cardPrefixMode = false;
      timerStarted = false;
    }

    public static Boolean IsAbortKey(IntPtr key)
    {
      var pKey = (Int32)key;
      // True for any key that is not a letter or digit and not one of the listed codes.
      // UnicodeMessageProcessor answers true by abandoning the current read.
      return !Char.IsLetterOrDigit((Char)pKey) && pKey != 13 && pKey != 187 && pKey != 16 && pKey != 191 && pKey != 188 && pKey != 190;
    }

    protected bool IsAcceptableTrack2Char(Char buffer)
    {
      return Char.IsLetterOrDigit(buffer) || buffer == '=' || buffer == '»';
    }
  }
}
