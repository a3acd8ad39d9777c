using ArchitectureLayer.Services;
using CommonDtmServices.ControlPanel;
using GUILibraryInterfaces.Common.PropertyModel;
using System;

namespace AtsOptimumSystemServices.ControlPanel
{
    public class AtsOptimumRunAuthorizationService : RunAuthorizationService
    {
        public AtsOptimumRunAuthorizationService(IServiceOwner serviceOwner) : base(serviceOwner)
        {
        }

        /// <summary>
        /// Gets the AuthorizeRUN property value
        /// </summary>
        /// <returns></returns>
        protected override bool CheckIfRunAuthorized()
        {
            //value true allow the click on RUN, Value false doesn't
            bool canRun = true;
            try
            {
                // Gets the load Status (the current Status as ID).
                object labelObj = _deviceBrick?.ExtraDataParametersManager.GetElement("MDL#Environment|CFG#ATVCommandState|PRM#State_CurrentStatusLabel|ATB#command.label") as ParametersManager.Valorizations.Attributes.IAttribute;

                string stateValue = (labelObj as ParametersManager.Valorizations.Attributes.IAttribute)?.AsString();

                if (!string.IsNullOrEmpty(stateValue))
                {
                    // 1 - Not ready to switch ON
                    if (string.Equals(stateValue, "NST", StringComparison.InvariantCultureIgnoreCase))
                    {
                        canRun = false;
                    }
                }
                else
                {
                    canRun = false;
                }
            }
            catch (Exception)
            {
                // Error => the state is unknown, RUN is not allowed
                canRun = false;
            }

            return canRun;
        }
    }
}
