/*
 * Links a POS magnetic stripe reader, selected by the configured service object name, to the card
 * roll events. Attach activates the shared MagneticStripeReader and subscribes to CardSlided, and
 * Detach deactivates it and unsubscribes.
 */
using System;
using System.Collections.Generic;
using Brarovo.Framework.Common;
using Brarovo.Framework.POS;

namespace Brarovo.Input.Processors
{
  public sealed class POSProcessor : Framework.Common.CardProcessor.Processor
  {
    private string serviceObjectName;

    public override bool CheckIsActive(Framework.Common.CardProcessor.ICardReaderConfig config)
    {
      return config.IsPOSCardReader;
    }

    public override void Attach()
    {
      // The handler is attached after activation; Detach removes it again.
      MagneticStripeReader.Activate(serviceObjectName);
      MagneticStripeReader.CardSlided += this.MagneticStripeReader_CardSlided;
    }

    public override void Detach()
    {
      MagneticStripeReader.Deactivate();
      MagneticStripeReader.CardSlided -= this.MagneticStripeReader_CardSlided;
    }

    public override void Configurate(Framework.Common.CardProcessor.ICardReaderConfig config)
    {
      serviceObjectName = config.ServiceObjectName;
    }

    private void MagneticStripeReader_CardSlided(List<String> tracks)
    {
      // The three tracks come from list positions 0, 1 and 2. An empty list raises no event.
      if (tracks.Count > 0)
      {
        var magnetData = new Framework.Common.CardProcessor.MagnetTrackData(tracks[0], tracks[1], tracks[2]);
        OnCardRollSucceeded(this, new Brarovo.Framework.Common.EventArgs<Framework.Common.CardProcessor.MagnetTrackData>(magnetData));
      }
    }
  }
}
