using System;
using Stubs;

namespace AtsOptimumHost
{
    /// <summary>--mydevice: prints the My Device presenters as the host's panel shows them.</summary>
    internal static class MyDevicePanel
    {
        public static object Print(StandInHost host)
        {
            throw new NotImplementedException();
        }
    }
}
