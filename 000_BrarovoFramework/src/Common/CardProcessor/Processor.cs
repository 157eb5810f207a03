using System;

namespace Brarovo.Framework.Common.CardProcessor
{
    /// <summary>
    /// Base of every card and barcode reader. The front runs one as CheckIsActive, then when active
    /// Configurate, Attach and Claim; it reports reads through the card roll events until Release
    /// and Detach.
    /// </summary>
    public abstract class Processor
    {
        public abstract bool CheckIsActive(ICardReaderConfig config);

        public virtual void Configurate(ICardReaderConfig config)
        {
        }

        public abstract void Attach();

        public abstract void Detach();

        public virtual bool Enabled { get; set; }

        public virtual void Claim()
        {
            Enabled = true;
        }

        public virtual void Release()
        {
            Enabled = false;
        }

        public event EventHandler CardRollStarted;

        public event EventHandler<EventArgs<MagnetTrackData>> CardRollSucceeded;

        public event EventHandler<EventArgs<object>> CardRollFailed;

        public event EventHandler CardRollCompleted;

        protected void OnCardRollStarted(object sender, EventArgs e)
        {
            CardRollStarted?.Invoke(sender, e);
        }

        protected void OnCardRollSucceeded(object sender, EventArgs<MagnetTrackData> e)
        {
            CardRollSucceeded?.Invoke(sender, e);
        }

        protected void OnCardRollFailed(object sender, EventArgs<object> e)
        {
            CardRollFailed?.Invoke(sender, e);
        }

        protected void OnCardRollCompleted(object sender, EventArgs e)
        {
            CardRollCompleted?.Invoke(sender, e);
        }
    }
}
