namespace AtsOptimumDtmKernelPresenters.Properties
{
    // Skeleton; see issue 8.
    internal class Resources
    {
        internal static string Safety_Board => "Safety Board";
        internal static string EmbeddedComm_Board => "Embedded Comm Board";
        internal static string Display_Terminal => "Display Terminal";
        internal static string SLOT_A => "Slot A";
        internal static System.Drawing.Bitmap HelpManualOpenIcon => null;
        internal static System.Drawing.Bitmap HelpManualIcon => null;
    }
}
