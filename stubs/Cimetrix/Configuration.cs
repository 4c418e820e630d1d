// Stand-in for the host framework's configuration service and service locator, which no package
// registry serves. It reads the configuration tree from the XML file that the drivers ship
// (Configuration.xml, copied next to the program). Only the members the drivers call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Cimetrix.Library
{
    /// <summary>One instance of TImplementation per pair, created on first use.</summary>
    public static class ServiceLocator<TInterface, TImplementation> where TImplementation : TInterface, new()
    {
        private static readonly Lazy<TInterface> Instance = new Lazy<TInterface>(() => new TImplementation());

        public static TInterface Service
        {
            get { return Instance.Value; }
        }
    }
}

namespace Cimetrix.CimControlFramework.Configuration
{
    public interface IConfigurationClientService
    {
        Branch GetBranch(string path);

        T GetParameterValue<T>(string path, T defaultValue);
    }

    public class ConfigurationClientService : IConfigurationClientService
    {
        public const string FileName = "Configuration.xml";

        private readonly Branch mRoot;

        public ConfigurationClientService()
        {
            mRoot = new Branch(XDocument.Load(Path.Combine(AppContext.BaseDirectory, FileName)).Root);
        }

        public Branch GetBranch(string path)
        {
            return mRoot.FindBranch(path);
        }

        /// <summary>Reads "branch.path.parameter"; the default when either is absent.</summary>
        public T GetParameterValue<T>(string path, T defaultValue)
        {
            int dot = path.LastIndexOf('.');
            Parameter parameter = mRoot.FindBranch(path.Substring(0, Math.Max(dot, 0)))?.GetParameter(path.Substring(dot + 1));
            if (parameter == null)
                return defaultValue;
            return (T)Convert.ChangeType(parameter.Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A &lt;Branch name="..."&gt; element of the configuration file.</summary>
    public class Branch
    {
        private readonly XElement mElement;

        public Branch(XElement element)
        {
            mElement = element;
        }

        /// <summary>Finds a branch below this one by its dotted path; null when absent.</summary>
        public Branch FindBranch(string path)
        {
            XElement element = mElement;
            foreach (string name in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                element = element.Elements("Branch").FirstOrDefault(e => (string)e.Attribute("name") == name);
                if (element == null)
                    return null;
            }
            return new Branch(element);
        }

        public Parameter GetParameter(string name)
        {
            return Parameters().FirstOrDefault(p => p.Name == name);
        }

        /// <summary>Appends the parameters whose names start with prefix, in file order.</summary>
        public void GetParameters(string prefix, List<Parameter> parameters)
        {
            parameters.AddRange(Parameters().Where(p => p.Name.StartsWith(prefix, StringComparison.Ordinal)));
        }

        private IEnumerable<Parameter> Parameters()
        {
            return mElement.Elements("Parameter").Select(e => new Parameter((string)e.Attribute("name"), (string)e.Attribute("value")));
        }
    }

    public class Parameter
    {
        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }
}
