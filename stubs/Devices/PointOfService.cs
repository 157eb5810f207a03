// Stand-in for POS for .NET (Microsoft.PointOfService), which can't be had here: the data event
// arguments that the PC/SC reader stand-in raises.
using System;

namespace Microsoft.PointOfService
{
    public class DataEventArgs : EventArgs
    {
    }
}
