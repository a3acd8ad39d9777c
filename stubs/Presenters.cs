// Stand-in for the host framework's rule engine (the rules manager runs a named rule chain) and
// "My Device" presenters (skeleton; see issue 8).
using System.Collections.Generic;
using System.Drawing;

namespace RuleEngine
{
    public interface IRule
    {
        void Execute();
    }

    public interface IRuleEngineFactory
    {
        RulesManager GetRulesManager();
    }

    /// <summary>Keeps the named rule chains; the host's panel runs one by name when the user changes a choice.</summary>
    public class RulesManager
    {
        public Dictionary<string, List<IRule>> Rules { get; } = new Dictionary<string, List<IRule>>();

        public void AddRule(string contextName, List<IRule> rules) => Rules[contextName] = rules;

        /// <summary>Runs the rules of the chain in list order.</summary>
        public void ExecuteRules(string contextName) => Rules[contextName].ForEach(rule => rule.Execute());
    }
}

namespace CommonDtmShared.MyDevice
{
    public class DeviceInformationStructureModel
    {
        public enum Alignment
        {
            Left,
            Center
        }

        public string Material { get; set; }
        public string Slot { get; set; }
        public bool CanBeHidden { get; set; }
        public Image HelpLinkOpen { get; set; }
        public Image HelpLinkUpload { get; set; }
        public Alignment DataAlignment { get; set; }
    }
}

namespace CommonDtmPresenter.MyDevice.InformationTopology
{
    using CommonDtmShared.MyDevice;

    public abstract class HelpDocumentBusinessPresenter
    {
        protected Dictionary<string, string> _fieldbusReferenceAndHelpFileReferenceDict;

        protected abstract bool InitializeHelpFile();
    }

    public abstract class MyDeviceEmbeddedBoardCommunicationBusinessPresenter
    {
        protected abstract int IndexEmb { get; }
        protected abstract int IndexModbusFieldbus { get; }
        protected abstract int IndexModbusHMI { get; }
        protected abstract int IndexOb1 { get; }
    }

    public abstract class MyDeviceInformationEmbeddedCommBusinessPresenter
    {
        protected abstract int RowEmbeddedBoard { get; }
        protected abstract int RowDisplayTerminal { get; }
        protected abstract int RowOb1 { get; }
        protected abstract int RowSafetyBoard { get; }

        protected virtual void InitializeDeviceInformation()
        {
        }

        protected void AddDeviceInformation(DeviceInformationStructureModel information)
        {
        }
    }
}
