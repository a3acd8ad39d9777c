// Stand-in for the host framework's parameter model: a tree Model > Configuration (nested) >
// Parameter > Attribute > Property, addressed by MDL#|CFG#|PRM#|ATB#|PPT# paths and read from the
// plain XML model files of the plug-in's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ParametersManager.Descriptors.DataTypes;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Valorizations
{
    public interface IElement
    {
        string Id { get; }
        string Path { get; }
        IElement Parent { get; }
    }

    /// <summary>A node of the model tree; its path is the parent's path plus "KIND#Id".</summary>
    public abstract class Element : IElement
    {
        private readonly List<Element> _children = new List<Element>();

        protected Element(string kind, string id)
        {
            Kind = kind;
            Id = id;
        }

        public string Kind { get; }
        public string Id { get; }
        public IElement Parent { get; private set; }
        public string Path => (Parent == null ? string.Empty : Parent.Path + "|") + Kind + "#" + Id;
        public IEnumerable<Element> Children => _children;

        public T Add<T>(T child) where T : Element
        {
            child.Parent = this;
            _children.Add(child);
            return child;
        }

        public Element Child(string kind, string id) => _children.FirstOrDefault(c => c.Kind == kind && c.Id == id);

        /// <summary>Walks a relative path such as "CFG#RAM|PRM#C1CT|ATB#Value"; null when a level is missing.</summary>
        public Element Find(IEnumerable<string> tokens)
        {
            Element current = this;
            foreach (var token in tokens)
            {
                var parts = token.Split(new[] { '#' }, 2);
                current = parts.Length == 2 ? current?.Child(parts[0], parts[1]) : null;
            }
            return current;
        }

        public IEnumerable<ValueAttribute> AllAttributes()
        {
            foreach (var child in _children)
            {
                if (child is ValueAttribute attribute)
                {
                    yield return attribute;
                }
                foreach (var nested in child.AllAttributes())
                {
                    yield return nested;
                }
            }
        }
    }
}

namespace ParametersManager.Valorizations.Attributes
{
    public interface IExtendedAttribute
    {
        IAttribute GetProperty(string name);
        bool Modified { get; }
        string AsString();
    }

    public interface IAttribute : IExtendedAttribute, IElement
    {
        string AsDisplayedValue();
        string PersistedValueAsDisplayedValue();
        bool AsBoolean();
        object AsObject();
        void ApplyChanges();
        void CancelChanges();
        bool ChangeFrom(object sender, object value, bool notify = false);
        bool ChangeFromString(object sender, string value, bool notify = false);
        bool ChangeFromDisplayedString(object sender, string value, bool notify = false);
        void UpdateRange(Range range);
        Range Range { get; }
    }

    /// <summary>
    /// A typed value. ChangeFrom converts the new value to the attribute's type and reports whether
    /// the value changed; the persisted value follows only on ApplyChanges, and Modified tells the two
    /// apart.
    /// </summary>
    public class ValueAttribute : Valorizations.Element, IAttribute
    {
        private object _value;
        private object _persisted;

        public ValueAttribute(string id, Type valueType, object value, string kind = "ATB") : base(kind, id)
        {
            ValueType = valueType;
            _value = _persisted = Convert(value);
        }

        public Type ValueType { get; }
        public Range Range { get; private set; }
        public bool Modified => !Equals(Format(_value), Format(_persisted));

        public IAttribute GetProperty(string name) => Child("PPT", name) as IAttribute;
        public string AsString() => Format(_value);
        public virtual string AsDisplayedValue() => Display(_value);
        public virtual string PersistedValueAsDisplayedValue() => Display(_persisted);
        public bool AsBoolean() => _value is bool b ? b : bool.TryParse(AsString(), out var parsed) && parsed;
        public object AsObject() => _value;
        public void ApplyChanges() => _persisted = _value;
        public void CancelChanges() => _value = _persisted;
        public void UpdateRange(Range range) => Range = range;

        public bool ChangeFrom(object sender, object value, bool notify = false)
        {
            var newValue = Convert(value);
            var changed = !Equals(Format(newValue), Format(_value));
            _value = newValue;
            return changed;
        }

        public bool ChangeFromString(object sender, string value, bool notify = false) => ChangeFrom(sender, value, notify);

        public virtual bool ChangeFromDisplayedString(object sender, string value, bool notify = false) => ChangeFrom(sender, value, notify);

        protected virtual string Display(object value) => Format(value);

        protected object Convert(object value)
        {
            if (value == null || ValueType == null || ValueType.IsInstanceOfType(value))
            {
                return value;
            }
            if (ValueType == typeof(List<string>))
            {
                return value.ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).ToList();
            }
            if (ValueType == typeof(string))
            {
                return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return System.Convert.ChangeType(value, ValueType, CultureInfo.InvariantCulture);
        }

        private static string Format(object value)
        {
            if (value is List<string> list)
            {
                return string.Join(",", list);
            }
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Every string attribute of the models is a StringAttribute.</summary>
    public class StringAttribute : ValueAttribute
    {
        public StringAttribute(string id, object value, string kind = "ATB") : base(id, typeof(string), value, kind)
        {
        }

        public string Value => AsString();
    }
}

namespace ParametersManager.Valorizations.Attributes.Enum
{
    public interface IEnumerableAttribute : IAttribute
    {
        string GetCodeValueFromDisplayedValue(string displayed);
        object DataType { get; }
    }

    /// <summary>An attribute that holds a code and shows the code's label.</summary>
    public class EnumAttribute : ValueAttribute, IEnumerableAttribute
    {
        public EnumAttribute(string id, DataType dataType, object value) : base(id, typeof(string), value)
        {
            DataType = dataType;
            UpdateRange(dataType.GetRange());
        }

        public object DataType { get; }

        public string GetCodeValueFromDisplayedValue(string displayed) =>
            Range?.Labels.FirstOrDefault(pair => pair.Value == displayed).Key;

        public override bool ChangeFromDisplayedString(object sender, string value, bool notify = false) =>
            ChangeFrom(sender, GetCodeValueFromDisplayedValue(value) ?? value, notify);

        protected override string Display(object value)
        {
            var code = value as string;
            return code != null && Range != null && Range.Labels.TryGetValue(code, out var label) ? label : code;
        }
    }
}

namespace ParametersManager.Valorizations.Attributes.Mixed
{
    /// <summary>An attribute whose value is either a number or a word (for example "Auto").</summary>
    public abstract class AbstractMixedAttribute : ValueAttribute
    {
        protected AbstractMixedAttribute(string id, object value) : base(id, typeof(string), value)
        {
        }
    }

    public class MixedAttribute : AbstractMixedAttribute
    {
        public MixedAttribute(string id, object value) : base(id, value)
        {
        }
    }
}

namespace ParametersManager.Descriptors.DataTypes
{
    /// <summary>Bounds of a numeric value, or the labels of the codes of an enumeration.</summary>
    public class Range
    {
        public double? Min { get; set; }
        public double? Max { get; set; }
        public double Step { get; set; } = 1;
        public Dictionary<string, string> Labels { get; } = new Dictionary<string, string>();
    }

    public class DataType
    {
        private readonly Range _range;

        public DataType(Range range)
        {
            _range = range;
        }

        public Range GetRange() => _range;

        public IAttribute InstantiateAttribute(string id, bool persisted, string value) =>
            new Valorizations.Attributes.Enum.EnumAttribute(id, this, value);
    }
}

namespace ParametersManager.Valorizations.Parameters
{
    public interface IParameter : IElement
    {
        IAttribute GetAttribute(string attributeName);
        bool Persisted { get; }
    }

    public interface ICustomParameter : IElement
    {
        string GetAttributeValue(string attributeId);
    }

    public class Parameter : Valorizations.Element, IParameter
    {
        public Parameter(string id) : base("PRM", id)
        {
        }

        public bool Persisted => true;

        public IAttribute GetAttribute(string id) => Child("ATB", id) as IAttribute;
    }
}

namespace ParametersManager.Valorizations.Configurations
{
    public interface IConfiguration : IElement
    {
        IParameter GetParameter(string name);
        IConfiguration GetSubConfiguration(string name);
    }

    public class Configuration : Valorizations.Element, IConfiguration
    {
        public Configuration(string id) : base("CFG", id)
        {
        }

        public IParameter GetParameter(string name) => Child("PRM", name) as IParameter;

        public IConfiguration GetSubConfiguration(string name) => Child("CFG", name) as IConfiguration;
    }
}

namespace ParametersManager.Valorizations.Model
{
    public interface IModel : IElement
    {
        IConfiguration GetConfiguration(string name);
        byte[] GetFileContent(string fileName, string version, string subFolder);
        Dictionary<Parameter, Dictionary<string, Parameter>> GetLinkedParametersWithCustomAttribute();
    }

    public class Model : Valorizations.Element, IModel
    {
        public Model(string id, string folder) : base("MDL", id)
        {
            Folder = folder;
        }

        /// <summary>The folder of the model file; the files the model names sit beside it.</summary>
        public string Folder { get; }

        public IConfiguration GetConfiguration(string name) => Child("CFG", name) as IConfiguration;

        public byte[] GetFileContent(string fileName, string version, string subFolder)
        {
            var path = System.IO.Path.Combine(Folder, subFolder ?? string.Empty, fileName);
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllBytes(path) : null;
        }

        /// <summary>No parameter of the stand-in models takes an attribute from a custom parameter.</summary>
        public Dictionary<Parameter, Dictionary<string, Parameter>> GetLinkedParametersWithCustomAttribute() => new Dictionary<Parameter, Dictionary<string, Parameter>>();
    }
}
