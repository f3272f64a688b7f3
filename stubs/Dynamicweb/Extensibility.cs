// Stand-in for Dynamicweb's extensibility (Dynamicweb.Extensibility.*): add-in attributes, parameter XML, editors, notifications. Not the real platform.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Dynamicweb.Extensibility.AddIns
{
    public class AddInNameAttribute : Attribute
    {
        /// <summary>
        /// The name is dropped here, while Dynamicweb's attribute keeps it to show the add-in by
        /// name.
        /// </summary>
        public AddInNameAttribute(string name) { }
    }

    public class AddInDescriptionAttribute : Attribute
    {
        public AddInDescriptionAttribute(string description) { }
    }

    public class AddInIgnoreAttribute : Attribute
    {
        public AddInIgnoreAttribute(bool ignore) { }
    }

    public class AddInLabelAttribute : Attribute
    {
        public string Label { get; }

        public AddInLabelAttribute(string label)
        {
            Label = label;
        }
    }

    public class AddInParameterAttribute : Attribute
    {
        public string Name { get; }

        public AddInParameterAttribute(string name)
        {
            Name = name;
        }
    }

    public class AddInParameterEditorAttribute : Attribute
    {
        public AddInParameterEditorAttribute(Type editor, string parameters) { }
    }

    public abstract class ConfigurableAddIn
    {
        // Reads <Parameters addin="TYPE"><Parameter name="N" value="V"/>...</Parameters> into a new TYPE.
        public static T GetInstanceFromParameterXml<T>(string parameterXml) where T : class
        {
            var root = XElement.Parse(parameterXml);
            var typeName = (string)root.Attribute("addin");
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(typeName)).FirstOrDefault(t => t != null);
            if (type == null)
            {
                return null;
            }
            var addIn = Activator.CreateInstance(type);
            foreach (var parameter in root.Elements("Parameter"))
            {
                var property = type.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<AddInParameterAttribute>()?.Name == (string)parameter.Attribute("name"));
                property?.SetValue(addIn, Convert.ChangeType((string)parameter.Attribute("value"), property.PropertyType));
            }
            return addIn as T;
        }
    }
}

namespace Dynamicweb.Extensibility.Editors
{
    /// <summary>
    /// These editors are empty markers here, while in Dynamicweb each editor draws the parameter's
    /// input in the administration.
    /// </summary>
    public class TextParameterEditor { }

    public class FolderSelectEditor { }

    public class DropDownParameterEditor { }

    public interface IDropDownOptions
    {
        Hashtable GetOptions(string dropdownName);
    }
}

namespace Dynamicweb.Extensibility.Notifications
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class SubscribeAttribute : Attribute
    {
        public SubscribeAttribute(string notification) { }
    }

    public class NotificationArgs { }

    public abstract class NotificationSubscriber
    {
        public abstract void OnNotify(string notification, NotificationArgs args);
    }
}
