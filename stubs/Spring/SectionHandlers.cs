// Replacement for Spring.NET (Spring.Core, not served on NuGet): the two configuration section
// handlers of the usual Spring.NET App.config layout, holding only what this program needs:
//   <sectionGroup name="spring">
//     <section name="context" type="Spring.Context.Support.ContextHandler, MPPA.Stubs"/>
//     <section name="objects" type="Spring.Context.Support.DefaultSectionHandler, MPPA.Stubs"/>
//   </sectionGroup>
//   <spring>
//     <context><resource uri="config://spring/objects"/></context>
//     <objects xmlns="http://www.springframework.net">
//       <object type="Namespace.Type, Assembly"><property name="X" value="..."/></object>
//     </objects>
//   </spring>
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Spring.Context.Support
{
    /// <summary>Handler of the `spring/context` section: builds the application context from its resources.</summary>
    public class ContextHandler : IConfigurationSectionHandler
    {
        private const string ConfigUriPrefix = "config://";

        public object Create(object parent, object configContext, XmlNode section)
        {
            var context = new XmlApplicationContext();
            foreach (XmlNode node in section.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element || node.LocalName != "resource")
                {
                    continue;
                }
                string uri = ((XmlElement)node).GetAttribute("uri");
                if (!uri.StartsWith(ConfigUriPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ConfigurationErrorsException("Unsupported resource uri '" + uri + "': only '" + ConfigUriPrefix + "<section>' resources are supported.", node);
                }
                string sectionName = uri.Substring(ConfigUriPrefix.Length);
                var objects = ConfigurationManager.GetSection(sectionName) as XmlNode;
                if (objects == null)
                {
                    throw new ConfigurationErrorsException("Configuration section '" + sectionName + "' named by resource '" + uri + "' was not found.", node);
                }
                context.LoadObjects(objects);
            }
            return context;
        }
    }

    /// <summary>Handler of the `spring/objects` section: hands the section XML on as it is.</summary>
    public class DefaultSectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            return section;
        }
    }

    /// <summary>The context: the objects defined in the configuration, created and configured.</summary>
    public class XmlApplicationContext : IApplicationContext
    {
        private readonly List<object> objects = new List<object>();

        internal void LoadObjects(XmlNode objectsSection)
        {
            foreach (XmlNode node in objectsSection.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.LocalName == "object")
                {
                    // Each object is created at once and kept only in this list; its id or name
                    // attribute is ignored, so unlike a Spring.NET context nothing can be fetched
                    // by name.
                    objects.Add(CreateObject((XmlElement)node));
                }
            }
        }

        private static object CreateObject(XmlElement definition)
        {
            string typeName = definition.GetAttribute("type");
            Type type = Type.GetType(typeName, true);
            object instance = type.IsAbstract ? null : Activator.CreateInstance(type, true);

            foreach (XmlNode node in definition.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element || node.LocalName != "property")
                {
                    continue;
                }
                var property = (XmlElement)node;
                string name = property.GetAttribute("name");
                // Only literal values are read, so a ref or collection property that Spring.NET
                // accepts has neither form and throws here.
                string value = property.HasAttribute("value") ? property.GetAttribute("value") : ValueElementText(property);

                PropertyInfo info = type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
                if (info == null || !info.CanWrite)
                {
                    throw new ConfigurationErrorsException("Type '" + type.FullName + "' has no writable property '" + name + "'.", node);
                }
                object converted = TypeDescriptor.GetConverter(info.PropertyType).ConvertFromString(null, CultureInfo.InvariantCulture, value);
                bool isStatic = info.GetSetMethod(true).IsStatic;
                info.SetValue(isStatic ? null : instance, converted, null);
            }
            return instance ?? type;
        }

        private static string ValueElementText(XmlElement property)
        {
            foreach (XmlNode child in property.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.LocalName == "value")
                {
                    return child.InnerText;
                }
            }
            throw new ConfigurationErrorsException("Property '" + property.GetAttribute("name") + "' has no value.", property);
        }
    }
}
