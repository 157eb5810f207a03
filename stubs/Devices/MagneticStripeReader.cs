// Stand-in for a POS for .NET magnetic stripe reader; no such device can be had here. A reader is
// plugged in by its service object name with Connect, and a card swiped with Swipe; while that
// reader is activated the swipe's three tracks reach CardSlided.
using System;
using System.Collections.Generic;

namespace Brarovo.Framework.POS
{
    public delegate void CardSlidedHandler(List<string> tracks);

    public static class MagneticStripeReader
    {
        private static readonly HashSet<string> connected = new HashSet<string>();
        private static string activated;

        public static event CardSlidedHandler CardSlided;

        public static void Connect(string serviceObjectName)
        {
            lock (connected)
                connected.Add(serviceObjectName);
        }

        /// <summary>
        /// Throws when no reader with that service object name is plugged in.
        /// </summary>
        public static void Activate(string serviceObjectName)
        {
            lock (connected)
                if (!connected.Contains(serviceObjectName))
                    throw new InvalidOperationException("Magnetic stripe reader '" + serviceObjectName + "' is not connected.");
            activated = serviceObjectName;
        }

        public static void Deactivate()
        {
            activated = null;
        }

        public static void Swipe(string serviceObjectName, string track1, string track2, string track3)
        {
            if (activated != null && activated == serviceObjectName)
                CardSlided?.Invoke(new List<string> { track1, track2, track3 });
        }
    }
}
