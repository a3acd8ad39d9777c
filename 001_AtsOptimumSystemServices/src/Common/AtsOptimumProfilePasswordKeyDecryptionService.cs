using CommonDtmServices.CyberSecurity;
using System;
using DD.SysDev.Architecture;
using System.Reflection;

namespace AtsOptimumSystemServices.Common
{
    class AtsOptimumProfilePasswordKeyDecryptionService:ProfilePasswordKeyDecryptionService
    {
        private const string DTM_TYPE_ID = "D17962AA-9FE1-408D-B2FE-95CD0F51B3D2";
        public AtsOptimumProfilePasswordKeyDecryptionService(IDeviceBrick serviceOwner)
            :base(serviceOwner)
        {
            this.DtmIdentifier = Assembly.GetExecutingAssembly().GetName().Version.ToString().Replace(".", "") + DTM_TYPE_ID;
        }
    }
}
