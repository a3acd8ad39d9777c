// Stand-in for the host framework's parameters manager: the brick that holds the models of one
// element id, its port, the names of the drive parameter model, and the reader of the plain XML
// model files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ArchitectureLayer.Architecture;
using CommonDtmShared.DeviceConfigurationCountersImpl;
using CommonParameterTemplates;
using ParametersManager.Descriptors.DataTypes;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Attributes.Mixed;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Architecture
{
    public interface IParametersManagerPort
    {
        string PMId { get; }
        IAttribute GetAttribute(string path);
        object GetElement(string path);
    }

    public static class ParameterModels
    {
        public const string DeviceParameters = "DeviceParameters";
    }

    public static class ConfigurationNames
    {
        public const string RAM = "RAM";
        public const string DeviceConfigStateManagement = "DeviceConfigStateManagement";
    }

    public static class ParameterNames
    {
        public const string DeviceConfigStatePrm = "DeviceConfigState";
    }

    public static class ParameterAttributes
    {
        public const string Value = "Value";
    }

    /// <summary>The models registered under one element id.</summary>
    public class ParametersManagerBrick : IArchitectureElement
    {
        public ParametersManagerBrick(string fullId, IEnumerable<Model> models)
        {
            FullId = fullId;
            Models = models.ToList();
            parameterManagerPort = new ParametersManagerPort(this);
        }

        public string FullId { get; }
        public List<Model> Models { get; }
        public IParametersManagerPort parameterManagerPort { get; set; }

        public IModel GetModel(string modelName) => Models.FirstOrDefault(m => m.Id == modelName);

        /// <summary>Resolves "MDL#name|CFG#...|ATB#..." (a trailing '|' is allowed); null when any level is missing.</summary>
        public object GetElement(string path)
        {
            var tokens = (path ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0 || !tokens[0].StartsWith("MDL#", StringComparison.Ordinal))
            {
                return null;
            }
            return Models.FirstOrDefault(m => m.Id == tokens[0].Substring(4))?.Find(tokens.Skip(1));
        }
    }

    public class ParametersManagerPort : IParametersManagerPort
    {
        public ParametersManagerPort(ParametersManagerBrick brick)
        {
            Brick = brick;
        }

        public ParametersManagerBrick Brick { get; }
        public string PMId => Brick.FullId;
        public IAttribute GetAttribute(string path) => GetElement(path) as IAttribute;
        public object GetElement(string path) => Brick.GetElement(path);
        public IModel GetModel(string modelName) => Brick.GetModel(modelName);
    }

    /// <summary>
    /// Reads a model file: &lt;Models&gt; with &lt;Model id&gt;, nested &lt;Configuration id&gt;,
    /// &lt;Parameter|DeviceParameter|DeviceConfigStateParameters id&gt;, &lt;Attribute id type value&gt;
    /// (type string, bool, byte, short, ushort, int, uint, double or list; kind enum with &lt;Label&gt;
    /// children or mixed; min, max and step give the range) and &lt;Property&gt; under an attribute.
    /// </summary>
    public static class ModelFile
    {
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>
        {
            { "string", typeof(string) }, { "bool", typeof(bool) }, { "byte", typeof(byte) },
            { "short", typeof(short) }, { "ushort", typeof(ushort) }, { "int", typeof(int) },
            { "uint", typeof(uint) }, { "double", typeof(double) }, { "list", typeof(List<string>) }
        };

        public static List<Model> Load(string file)
        {
            var folder = System.IO.Path.GetDirectoryName(file);
            var models = new List<Model>();
            foreach (var element in XDocument.Load(file).Root.Elements("Model"))
            {
                var model = new Model((string)element.Attribute("id"), folder);
                AddChildren(model, element);
                models.Add(model);
            }
            return models;
        }

        private static void AddChildren(Element parent, XElement element)
        {
            foreach (var child in element.Elements())
            {
                var id = (string)child.Attribute("id");
                switch (child.Name.LocalName)
                {
                    case "Configuration":
                        AddChildren(parent.Add(new Configuration(id)), child);
                        break;
                    case "Parameter":
                        AddChildren(parent.Add(new Parameter(id)), child);
                        break;
                    case "DeviceParameter":
                        AddChildren(parent.Add(new DeviceParameter(id)), child);
                        break;
                    case "DeviceConfigStateParameters":
                        AddChildren(parent.Add(new DeviceConfigStateParameters(id)), child);
                        break;
                    case "Attribute":
                    case "Property":
                        AddChildren(parent.Add(CreateAttribute(child, child.Name.LocalName == "Property" ? "PPT" : "ATB")), child);
                        break;
                }
            }
        }

        private static ValueAttribute CreateAttribute(XElement element, string kind)
        {
            var id = (string)element.Attribute("id");
            var value = (string)element.Attribute("value") ?? string.Empty;
            var range = new Range
            {
                Min = (double?)element.Attribute("min"),
                Max = (double?)element.Attribute("max"),
                Step = (double?)element.Attribute("step") ?? 1
            };
            ValueAttribute attribute;
            switch ((string)element.Attribute("kind"))
            {
                case "enum":
                    foreach (var label in element.Elements("Label"))
                    {
                        range.Labels[(string)label.Attribute("code")] = (string)label.Attribute("text");
                    }
                    return new EnumAttribute(id, new DataType(range), value);
                case "mixed":
                    attribute = new MixedAttribute(id, value);
                    break;
                default:
                    var type = Types[(string)element.Attribute("type") ?? "string"];
                    attribute = type == typeof(string)
                        ? new StringAttribute(id, value, kind)
                        : new ValueAttribute(id, type, value.Length == 0 && type.IsValueType ? Activator.CreateInstance(type) : value, kind);
                    break;
            }
            attribute.UpdateRange(range);
            return attribute;
        }
    }
}
