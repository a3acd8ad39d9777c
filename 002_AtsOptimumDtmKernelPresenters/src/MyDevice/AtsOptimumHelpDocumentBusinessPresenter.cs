/*
 * Registers the option board references that have help documents by overriding the base
 * presenter's help initialization. InitializeHelpFile makes sure the inherited dictionary exists,
 * then adds each board reference as a key with an empty value through AddHelpReference. It returns
 * true only when every step finishes without an exception.
 */
using CommonDtmPresenter.MyDevice.InformationTopology;
using System;
using System.Collections.Generic;

namespace AtsOptimumDtmKernelPresenters.MyDevice
{
    public class AtsOptimumHelpDocumentBusinessPresenter:HelpDocumentBusinessPresenter
    {
        protected override bool InitializeHelpFile()
        {
            bool isSuccess = false;
            try
            {

                //Fieldbus Help
                if (_fieldbusReferenceAndHelpFileReferenceDict == null)
                {
                    // The dictionary is created only when missing, so a second initialization
                    // reuses the existing one.
                    _fieldbusReferenceAndHelpFileReferenceDict = new Dictionary<string, string>();
                }

                this.AddHelpReference(ref _fieldbusReferenceAndHelpFileReferenceDict, "VW3A372x");
                this.AddHelpReference(ref _fieldbusReferenceAndHelpFileReferenceDict, "VW3A3720");
                this.AddHelpReference(ref _fieldbusReferenceAndHelpFileReferenceDict, "VW3A3721");

                this.AddHelpReference(ref _fieldbusReferenceAndHelpFileReferenceDict, "VW3A3607");
                this.AddHelpReference(ref _fieldbusReferenceAndHelpFileReferenceDict, "VW3A3608");
                this.AddHelpReference(ref _fieldbusReferenceAndHelpFileReferenceDict, "VW3A3618");
                this.AddHelpReference(ref _fieldbusReferenceAndHelpFileReferenceDict, "VW3A3628");
                this.AddHelpReference(ref _fieldbusReferenceAndHelpFileReferenceDict, "VW3A3647");
                

                // This is reached only after all additions succeed; any exception leaves the
                // result false.
                isSuccess = true;
            }
            catch (Exception)
            {
            }
            return isSuccess;
        }

        private void AddHelpReference(ref Dictionary<string, string> HelpReferenceDictionary, string OptionBoardReference)
        {
            // Without the ContainsKey check, Dictionary.Add would throw on a repeated reference
            // and the whole initialization would report failure.
            if (HelpReferenceDictionary != null && !HelpReferenceDictionary.ContainsKey(OptionBoardReference))
            {
                // Only the key matters here; the value is stored as an empty string.
                HelpReferenceDictionary.Add(OptionBoardReference, "");
            }
        }
    }
}
