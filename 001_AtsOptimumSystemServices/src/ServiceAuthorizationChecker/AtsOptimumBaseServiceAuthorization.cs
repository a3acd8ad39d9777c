/*
 * Adds a synchro-mode gate on top of the base service authorization. BeforeExecute looks up two
 * command-state attributes from the system device's extra-data parameters, and
 * CommandActiveStateAuthorization reads them afterwards, so the lookup must have run first or both
 * read as false. A command that passes the base check is refused, with a message box, when the
 * device is in synchro mode and either attribute reads true.
 */
using ArchitectureLayer.Architecture;
using CommonDtmServices;
using DD.SysDev;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using ParametersManager.Valorizations.Attributes;
using System;


namespace AtsOptimumSystemServices.ServiceAuthorizationChecker
{
    public class AtsOptimumBaseServiceAuthorization : BaseServiceAuthorization
    {
        private IAttribute AntiJamSequenceRunning;
        private IAttribute JogActive;
        private const string AntiJamSequenceRunningAttribute = "MDL#Environment|CFG#ATVCommandState|PRM#State_AntiJamSequenceRunning|ATB#command.state";

        private const string JogActiveAttribute = "MDL#Environment|CFG#ATVCommandState|PRM#State_JogActive|ATB#command.state";

        public override bool BeforeExecute()
        {
            try
            {
                base.BeforeExecute();
                // Failures here are swallowed and BeforeExecute still returns true; an attribute
                // that was not found stays null and is later treated as false.
                AntiJamSequenceRunning = systemDevice?.extraDataParametersManager.GetAttribute(AntiJamSequenceRunningAttribute);
                JogActive = systemDevice?.extraDataParametersManager.GetAttribute(JogActiveAttribute);
            }
            catch (Exception)
            {
            }
            return true;
        }
        public AtsOptimumBaseServiceAuthorization(IArchitectureElement serviceOwner)
            : base(serviceOwner)
        {
            // The inherited ChecksGatingOnStates handler is registered as the customized
            // authorization for the "FunctionPersonalisationId" service.
            AddCustomizedServiceAutorization("FunctionPersonalisationId", ChecksGatingOnStates); //NOSONAR
        }

        protected override ServiceResult CommandActiveStateAuthorization(string serviceId, object[] serviceArgs)
        {
            var result = base.CommandActiveStateAuthorization(serviceId, serviceArgs);
            try
            {
                // A refusal from the base check is kept as it is; only another result can be
                // downgraded here, and only while IsInSynchroMode is true.
                if (result != ServiceResult.NotAuthorized)
                {
                    if (systemDevice?.IsInSynchroMode == true)
                    {
                        if ((AntiJamSequenceRunning?.AsBoolean() ?? false) || (JogActive?.AsBoolean() ?? false))
                        {
                            result = ServiceResult.NotAuthorized;
                            ShowCommandUnauthorizedMessageBox(result);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // An exception thrown during the extra check leaves whatever result had been reached,
            // so the base decision stands.
            return result;
        }
    }
}
