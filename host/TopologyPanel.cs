using System;
using Stubs;

namespace AtsOptimumHost
{
    /// <summary>--filter: runs a reference filter chain as the host's topology panel does.</summary>
    internal static class TopologyPanel
    {
        public static object Filter(StandInHost host, string[] arguments)
        {
            throw new NotImplementedException();
        }
    }
}
