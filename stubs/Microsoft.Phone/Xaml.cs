// Stands in for Silverlight's XAML reader: builds the element tree of a component from its XAML.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        internal static void Load(FrameworkElement component, XElement root)
        {
            component.NameScope = new Dictionary<string, object>();
            Fill(component, root, component);
        }

        // A property the stand-in does not have (layout hints, row definitions) is left out: nothing is rendered.
        internal static void SetProperty(object target, string name, object value)
        {
            var property = target.GetType().GetProperty(name);
            if (property != null)
            {
                property.SetValue(target, value is string text ? Convert(text, property.PropertyType) : value);
            }
        }

        private static object Convert(string text, Type type)
        {
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Color))
            {
                // Only #AARRGGBB is read as Silverlight reads it: #RRGGBB comes out with alpha 0
                // here, where Silverlight makes it opaque.
                var argb = System.Convert.ToUInt32(text.Substring(1), 16);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static Type TypeOf(XName name)
        {
            var ns = name.NamespaceName;
            if (ns.StartsWith("clr-namespace:"))
            {
                var parts = ns.Substring(14).Split(";assembly=");
                return Type.GetType(parts[0] + "." + name.LocalName + ", " + parts[1], true);
            }
            return new[] { "Controls.", "Media.", "" }
                .Select(space => typeof(UIElement).Assembly.GetType("System.Windows." + space + name.LocalName))
                .First(type => type != null);
        }

        private static object Create(XElement element, FrameworkElement component)
        {
            var created = Activator.CreateInstance(TypeOf(element.Name));
            Fill(created, element, component);
            return created;
        }

        private static void Fill(object target, XElement element, FrameworkElement component)
        {
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                var value = attribute.Value;
                if (attribute.Name == X + "Name")
                {
                    component.NameScope[value] = target;
                    SetProperty(target, "Name", value);
                }
                else if (attribute.Name.Namespace != XNamespace.None)
                {
                    continue;
                }
                else if (target.GetType().GetEvent(attribute.Name.LocalName) is var e && e != null)
                {
                    e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, component, value));
                }
                else if (value.StartsWith("{StaticResource "))
                {
                    // The key is looked up only in the component's own Resources, unlike
                    // Silverlight, which also searches enclosing elements and the application's
                    // resources.
                    SetProperty(target, attribute.Name.LocalName, component.Resources[value.Substring(16).TrimEnd('}')]);
                }
                else
                {
                    SetProperty(target, attribute.Name.LocalName, value);
                }
            }

            foreach (var child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    AddChild(target, Create(child, component));
                }
                else if (target.GetType().GetProperty(child.Name.LocalName.Substring(dot + 1))?.GetValue(target) is ResourceDictionary resources)
                {
                    foreach (var item in child.Elements())
                    {
                        resources[(string)item.Attribute(X + "Key") ?? (string)item.Attribute(X + "Name")] = Create(item, component);
                    }
                }
            }
        }

        private static void AddChild(object parent, object child)
        {
            switch (parent)
            {
                case Panel panel: panel.Children.Add((UIElement)child); break;
                case Border border: border.Child = (UIElement)child; break;
                case Style style: style.Setters.Add((Setter)child); break;
                case ContentControl control: control.Content = child; break;
            }
        }
    }
}
