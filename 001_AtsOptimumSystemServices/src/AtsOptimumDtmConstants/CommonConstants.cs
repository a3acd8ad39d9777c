namespace AtsOptimumDtmConstants
{
    public static class CommonConstants
    {
        /// <summary>
        /// The C1CT values (compatibility word 9) of the control board firmware this plug-in is made
        /// for: those of the firmware versions of data\TopologyFiles\ReferenceFilterConfiguration.
        /// A drive reporting one of them has its C1CT copied into the project.
        /// </summary>
        public static readonly ushort[] C1CTParameterAcceptableInternalFirmwareValues = { 1, 2 };
    }
}
