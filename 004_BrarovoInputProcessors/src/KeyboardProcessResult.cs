/*
 * Members have no explicit values, so they number from 0 (START_TIMER) to 6 (CARD_RECEIVED) in
 * declared order.
 */
namespace Brarovo.Input.Processors
{
  public enum KeyboardProcessResult
  {
    START_TIMER,
    MESSAGE_HANDLED,
    MESSAGE_NOT_HANDLED,
    RESEND_BUFFER,
    RESEND_BUFFER_HANDLED,
    RESEND_BUFFER_REPOST,
    CARD_RECEIVED
  };
}
