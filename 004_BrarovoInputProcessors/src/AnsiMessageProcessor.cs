/*
 * Intercepts keyboard messages so that a card reader that types like a keyboard can be told apart
 * from normal typing. ProcessMessage sends each key-down and key-up to CheckNewKey. CheckNewKey
 * matches key-downs against cardPrefix, buffers every message once a prefix key is seen, and
 * collects key-up codes. On an Enter key-up whose preceding codes end with cardSuffix, it turns
 * those codes into card. When the keys turn out not to be a card, the result asks the caller to
 * use ResendBuffer, which replays the buffered messages to the application with emulated Shift
 * state and then clears the buffers.
 */
using System.Windows.Interop;
using Brarovo.Framework.Windows;

namespace Brarovo.Input.Processors;

internal class AnsiMessageProcessor : KeyboardMessageProcessor
{
    private const int WmKeyDown = 0x0100;

    private const int WmKeyUp = 0x0101;

    private const int EnterKey = 0x0D;

    private const int ShiftKey = 0x10;

    /// <summary>
    /// Virtual-key codes of key-ups seen after the prefix matched, suffix included; Enter is never
    /// added.
    /// </summary>
    private readonly System.Collections.Generic.List<int> charBuffer = new System.Collections.Generic.List<int>();

    /// <summary>
    /// Working copy of the 256-entry keyboard state used during replay; after BeginShiftEmulation
    /// only its Shift entry changes.
    /// </summary>
    private readonly byte[] newState = new byte[256];

    /// <summary>
    /// State captured by BeginShiftEmulation and put back by EndShiftEmulation.
    /// </summary>
    private readonly byte[] state = new byte[256];

    /// <summary>
    /// Number of cardPrefix entries matched so far by key-downs.
    /// </summary>
    private int cardPrefixIdx;

    public override KeyboardProcessResult ProcessMessage(MSG msg)
    {
        switch (msg.message)
        {
            case WmKeyDown:
                // An abort key ends the attempt: buffered keys are replayed and the key is
                // reposted, or with nothing buffered it simply passes through.
                if (IsAbortKey(msg.wParam))
                {
                    return cardBuffer.Count > 0
                        ? KeyboardProcessResult.RESEND_BUFFER_REPOST
                        : KeyboardProcessResult.MESSAGE_NOT_HANDLED;
                }
                // Enter with nothing buffered is ordinary typing and is left alone; this is also
                // how a reposted Enter gets through.
                if ((int)msg.wParam == EnterKey && cardBuffer.Count == 0)
                    return KeyboardProcessResult.MESSAGE_NOT_HANDLED;
                return CheckNewKey(true, (int)msg.wParam, msg);
            case WmKeyUp:
                if ((int)msg.wParam == EnterKey && cardBuffer.Count == 0)
                    return KeyboardProcessResult.MESSAGE_NOT_HANDLED;
                return CheckNewKey(false, (int)msg.wParam, msg);
            default:
                return KeyboardProcessResult.MESSAGE_NOT_HANDLED;
        }
    }

    /// <summary>
    /// Replays the buffered keys and starts prefix matching again from the first entry.
    /// </summary>
    public override void ResendBuffer()
    {
        ResetCard();
        Reset(true);
    }

    /// <summary>
    /// Clears the matching state; with resend true the buffered messages are first given back to
    /// the application in their original order.
    /// </summary>
    private void Reset(bool resend)
    {
        Reset();
        charBuffer.Clear();
        cardPrefixIdx = 0;
        if (resend)
        {
            BeginShiftEmulation();
            foreach (MSG message in cardBuffer)
            {
                // A foreach variable cannot be passed by ref, so a copy goes to RaiseThreadMessage
                // and TranslateMessage.
                MSG current = message;
                if ((int)message.wParam == EnterKey)
                {
                    // Enter is posted to its window's queue instead of being dispatched here, so
                    // it is handled after the replay, once cardBuffer is empty and ProcessMessage
                    // lets it through.
                    WinApi.PostMessage(message.hwnd, message.message, message.wParam, message.lParam);
                }
                else if (!ComponentDispatcher.RaiseThreadMessage(ref current))
                {
                    // Shift is not dispatched; it only changes the emulated keyboard state, so the
                    // keys translated after it get the right case.
                    if ((int)message.wParam == ShiftKey)
                        EmulateShift(message.message == WmKeyDown);
                    else
                    {
                        // TranslateMessage only adds the character message; the key message is
                        // still dispatched, so keys with no character are not lost.
                        WinApi.TranslateMessage(ref current);
                        WinApi.DispatchMessage(ref current);
                    }
                }
            }
            EndShiftEmulation();
        }
        cardBuffer.Clear();
    }

    private KeyboardProcessResult CheckNewKey(bool keydown, int key, MSG msg)
    {
        // With no suffix configured no card can be recognized, so every key is given back.
        if (cardSuffix.Count == 0)
            return KeyboardProcessResult.RESEND_BUFFER;

        if (!cardPrefixMode && keydown)
        {
            // Once all prefix entries are matched, the next key-down switches to card mode and
            // falls through to be buffered as card data; an empty prefix switches on the first
            // key-down.
            if (cardPrefixIdx == cardPrefix.Count)
            {
                cardPrefixMode = true;
            }
            else
            {
                // A mismatch ends the attempt; a mismatching Enter is also reposted so the
                // application still receives it.
                if (key != cardPrefix[cardPrefixIdx++])
                {
                    return key != EnterKey
                        ? KeyboardProcessResult.RESEND_BUFFER
                        : KeyboardProcessResult.RESEND_BUFFER_REPOST;
                }
                cardBuffer.Add(msg);
                // The first buffered key asks the caller to start a timer; later keys are only
                // swallowed.
                if (!timerStarted)
                {
                    timerStarted = true;
                    return KeyboardProcessResult.START_TIMER;
                }
                return KeyboardProcessResult.MESSAGE_HANDLED;
            }
        }

        // Key-ups of prefix keys already buffered are kept with them, so the replay pairs every
        // key-down with its key-up.
        if (!cardPrefixMode && timerStarted && !keydown)
        {
            cardBuffer.Add(msg);
            return KeyboardProcessResult.MESSAGE_HANDLED;
        }

        // Key-ups while nothing is buffered belong to normal typing.
        if (!cardPrefixMode)
            return KeyboardProcessResult.MESSAGE_NOT_HANDLED;

        cardBuffer.Add(msg);
        if (!keydown)
        {
            if (key != EnterKey)
            {
                charBuffer.Add(key);
            }
            else
            {
                // Example: suffix {0x41} and charBuffer {0x31, 0x32, 0x41} compare index 3 - 1 + 0
                // = 2, which matches, and the card text is built from the first two codes.
                if (charBuffer.Count >= cardSuffix.Count)
                {
                    bool suffixMatches = true;
                    for (int i = 0; i < cardSuffix.Count; i++)
                    {
                        if (charBuffer[charBuffer.Count - cardSuffix.Count + i] != cardSuffix[i])
                        {
                            suffixMatches = false;
                            break;
                        }
                    }
                    if (suffixMatches)
                    {
                        var builder = new System.Text.StringBuilder(charBuffer.Count);
                        for (int i = 0; i < charBuffer.Count - cardSuffix.Count; i++)
                        {
                            // Virtual-key codes of digits and letters equal their ASCII
                            // characters, so the cast gives the typed character; codes that
                            // IsAcceptableTrack2Char rejects are dropped.
                            char ch = (char)charBuffer[i];
                            if (IsAcceptableTrack2Char(ch))
                                builder.Append(ch);
                        }
                        card = builder.ToString();
                        // The keys formed the card, so they are dropped rather than replayed.
                        Reset(false);
                        return KeyboardProcessResult.CARD_RECEIVED;
                    }
                }
                // Enter without the suffix ends the attempt; the Enter itself is already in
                // cardBuffer, so a replay includes it.
                return KeyboardProcessResult.RESEND_BUFFER_HANDLED;
            }
        }
        if (!timerStarted)
        {
            timerStarted = true;
            return KeyboardProcessResult.START_TIMER;
        }
        return KeyboardProcessResult.MESSAGE_HANDLED;
    }

    private void BeginShiftEmulation()
    {
        // GetKeyboardState fills all 256 virtual-key entries; Shift is cleared in the copy so a
        // physically held Shift does not change the replayed characters.
        WinApi.GetKeyboardState(state);
        state.CopyTo(newState, 0);
        newState[ShiftKey] = 0;
        WinApi.SetKeyboardState(newState);
    }

    private void EmulateShift(bool press)
    {
        // 0x80 is the high bit that Windows reads as key down.
        newState[ShiftKey] = press ? (byte)0x80 : (byte)0;
        WinApi.SetKeyboardState(newState);
    }

    private void EndShiftEmulation()
    {
        // Puts back the state saved before the replay.
        WinApi.SetKeyboardState(state);
    }
}
