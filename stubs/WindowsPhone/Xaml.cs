// Stand-in for the Silverlight runtime's XAML loader, not Silverlight itself: it creates the elements of the
// XAML embedded in the app, sets x:Name and the attributes that match a property, joins each event attribute
// to the component's method of that name, keeps ItemTemplate and ContextMenu, and ignores layout and theme.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace WindowsPhone
{
    internal static class Xaml
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        internal static XElement Read(Assembly assembly, string file)
        {
            using (Stream stream = assembly.GetManifestResourceStream(file))
            {
                return XDocument.Load(stream).Root;
            }
        }

        // the x:Class of an embedded XAML file
        internal static Type ClassOf(Assembly assembly, string file)
        {
            return assembly.GetType((string)Read(assembly, file).Attribute(X + "Class"));
        }

        internal static void Load(object component, XElement root)
        {
            Fill(component, root, component, null);
        }

        // an element and its children; item, when given, is what {Binding X} reads
        internal static object Create(XElement element, object component, object item)
        {
            object created = Activator.CreateInstance(TypeOf(element.Name));
            Fill(created, element, component, item);
            return created;
        }

        private static Type TypeOf(XName name)
        {
            Assembly stub = typeof(Xaml).Assembly;
            if (name.NamespaceName == Presentation)
                return stub.GetType("System.Windows.Controls." + name.LocalName) ?? stub.GetType("System.Windows." + name.LocalName);
            return stub.GetType(name.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0] + "." + name.LocalName);
        }

        private static void Fill(object target, XElement element, object component, object item)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                string value = attribute.Value;
                // Attached-property attributes such as Grid.Row are skipped here, unlike
                // Silverlight's loader, which sets them.
                if (attribute.IsNamespaceDeclaration || name.Contains('.')) continue;
                if (attribute.Name.Namespace == X)
                {
                    if (name == "Name")
                    {
                        ((FrameworkElement)target).Name = value;
                        ((FrameworkElement)component).Names[value] = target;
                    }
                    continue;
                }
                EventInfo handler = type.GetEvent(name);
                if (handler != null)
                {
                    handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, component, value));
                    continue;
                }
                PropertyInfo property = type.GetProperty(name);
                if (property == null || !property.CanWrite) continue;
                // A binding reads one property of the item once, when the element is made, with no
                // path and no later updates, unlike Silverlight's Binding; other markup extensions
                // such as StaticResource are skipped instead of resolved.
                if (value.StartsWith("{Binding "))
                    property.SetValue(target, item.GetType().GetProperty(value.Substring(9).TrimEnd('}').Trim()).GetValue(item));
                else if (!value.StartsWith("{"))
                    property.SetValue(target, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, value) : value);
            }
            foreach (XElement child in element.Elements())
            {
                string[] owner = child.Name.LocalName.Split('.');
                if (owner.Length == 1)
                {
                    ((FrameworkElement)target).Add(Create(child, component, item));
                    continue;
                }
                // Owner.Property: a property element of the target, or an attached one set through Owner.SetProperty
                Type ownerType = TypeOf(child.Name.Namespace + owner[0]);
                XElement content = child.Elements().FirstOrDefault();
                PropertyInfo property = type.GetProperty(owner[1]);
                if (!ownerType.IsInstanceOfType(target))
                    ownerType.GetMethod("Set" + owner[1]).Invoke(null, new[] { target, Create(content, component, item) });
                else if (property != null && property.PropertyType == typeof(DataTemplate))
                    property.SetValue(target, new DataTemplate(content.Elements().First(), component));
                else if (property != null)
                    foreach (XElement value in child.Elements())
                        ((IList)property.GetValue(target)).Add(Create(value, component, item));
            }
        }
    }
}
