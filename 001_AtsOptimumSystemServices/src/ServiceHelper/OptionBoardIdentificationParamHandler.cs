/*
 * Points the inherited identification parameter handling at the first option board: the two
 * overridden path properties return the temp and current OB1 identification paths declared here
 * instead of the base class's paths.
 */
using DD.SysDev.Architecture;
using ParametersManager.Architecture;

namespace AtsOptimumSystemServices.ServiceHelper
{
    public class OptionBoardIdentificationParamHandler : BaseIdentificationParameterHandler
    {
        /// <summary>
        /// "new" hides base constants of the same name; code that reads them through the base type
        /// still sees the base values, while the overridden properties return these.
        /// </summary>
        public new const string PathTempOB1Identification = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#OB1_Temp|PRM#OB1_Identification";
        public new const string PathCurrentOB1Identification = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|CFG#OB1_Current|PRM#OB1_Identification";

        public OptionBoardIdentificationParamHandler(IDeviceBrick deviceBrick)
            : base(deviceBrick)
        {

        }

        protected override string TempIdentificationParameterPath
        {
            get
            {
                return PathTempOB1Identification;
            }
        }
        protected override string CurrentIdentificationParameterPath
        {
            get
            {
                return PathCurrentOB1Identification;
            }
        }
    }
}
