// Stand-in for the host's safety popup library: the safety messages of the drive parameters, read
// from the drive parameter model.
using System;
using System.Collections.Generic;
using System.Linq;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace GUIDeviceLibrary.SafetyPopup
{
    public class SafetyMessages
    {
        /// <summary>The names of DD.FM.Architecture.SafetyParams.eSafetyType.</summary>
        public enum CategoryType
        {
            DANGER,
            WARNING,
            CAUTION,
            NOTICE
        }

        public class SafetyCategory
        {
            public string StatementOfConsequence { get; set; }
            public string Title { get; set; }
            public CategoryType Type { get; set; }
        }

        public class SafetyParameterValue
        {
            public string ParameterValue { get; set; }
            public string StatementOfAvoidance { get; set; }
            public string StatementOfHazard { get; set; }
        }

        public class SafetyParameter
        {
            public List<SafetyParameterValue> ListOfSafetyParameterValue { get; } = new List<SafetyParameterValue>();
            public SafetyCategory Category { get; set; }
        }

        public Dictionary<string, SafetyParameter> SafetyParameters { get; } = new Dictionary<string, SafetyParameter>();

        /// <summary>
        /// Reads CFG#SafetyMessages: one configuration a parameter id, with the attributes Type, Title and
        /// StatementOfConsequence, and one parameter a value (its id) with StatementOfHazard and
        /// StatementOfAvoidance.
        /// </summary>
        public void FillSafetyDictionaries(IModel model)
        {
            var messages = (model as Element)?.Child("CFG", "SafetyMessages");
            foreach (var configuration in messages?.Children ?? Enumerable.Empty<Element>())
            {
                var safetyParameter = new SafetyParameter
                {
                    Category = new SafetyCategory
                    {
                        Type = (CategoryType)Enum.Parse(typeof(CategoryType), Text(configuration, "Type")),
                        Title = Text(configuration, "Title"),
                        StatementOfConsequence = Text(configuration, "StatementOfConsequence")
                    }
                };
                foreach (var value in configuration.Children.OfType<Parameter>())
                {
                    safetyParameter.ListOfSafetyParameterValue.Add(new SafetyParameterValue
                    {
                        ParameterValue = value.Id,
                        StatementOfHazard = Text(value, "StatementOfHazard"),
                        StatementOfAvoidance = Text(value, "StatementOfAvoidance")
                    });
                }
                SafetyParameters[configuration.Id] = safetyParameter;
            }
        }

        private static string Text(Element element, string attributeId) => (element.Child("ATB", attributeId) as IAttribute)?.AsString();
    }
}
