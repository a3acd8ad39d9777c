using System;
using Stubs;

namespace AtsOptimumHost
{
    /// <summary>--show: opens one of the plug-in's dialogs in a window.</summary>
    internal static class DialogWindow
    {
        public static int Show(StandInHost host, string[] arguments)
        {
            throw new NotImplementedException();
        }
    }
}
