// Stands in for MAUI's XAML loader: builds a page's element tree from its XAML at run time (elements, attributes, events, resources, bindings, templates).
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml
{
    public static class XamlLoader
    {
        private static readonly XNamespace s_xnsX = "http://schemas.microsoft.com/winfx/2009/xaml";

        public static void Load(Element root, string xaml) => Fill(root, XDocument.Parse(xaml).Root!, root);

        internal static View CreateContent(DataTemplate dt, object oItem)
        {
            View v = (View)Create(dt.m_xContent!, dt.m_eRoot!)!;
            v.BindingContext = oItem;
            return v;
        }

        private static Type? ResolveType(XNamespace xns, string sName)
        {
            string sNs = xns.NamespaceName;
            string[] asClr = sNs switch
            {
                "http://schemas.microsoft.com/dotnet/2021/maui" => ["Microsoft.Maui.Controls"],
                "http://schemas.microsoft.com/dotnet/2021/maui/maps" => ["Microsoft.Maui.Controls.Maps"],
                "http://schemas.microsoft.com/dotnet/2022/maui/toolkit" => ["CommunityToolkit.Maui.Views", "CommunityToolkit.Maui.Converters"],
                _ when sNs.StartsWith("clr-namespace:") => [sNs[14..].Split(';')[0]],
                _ => [],
            };
            return (from sClr in asClr
                    from asm in AppDomain.CurrentDomain.GetAssemblies()
                    let t = asm.GetType(sClr + "." + sName)
                    where t != null
                    select t).FirstOrDefault();
        }

        private static object? Create(XElement x, Element eRoot)
        {
            Type? t = ResolveType(x.Name.Namespace, x.Name.LocalName);
            if (t == typeof(DataTemplate))
                return new DataTemplate { m_xContent = x.Elements().FirstOrDefault(), m_eRoot = eRoot };
            // An element whose type no known namespace resolves gives null and is dropped, where
            // MAUI's XAML parser reports an unknown type as an error.
            if (t == null)
                return null;
            object o = Activator.CreateInstance(t)!;
            Fill(o, x, eRoot);
            return o;
        }

        private static void Fill(object o, XElement x, Element eRoot)
        {
            foreach (XAttribute xa in x.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (xa.Name == s_xnsX + "Name")
                {
                    eRoot.m_dNames[xa.Value] = o;
                    if (o is Element e)
                        e.m_sName = xa.Value;
                }
                else if (xa.Name.Namespace == XNamespace.None && !xa.Name.LocalName.Contains('.'))
                {
                    // Dotted attribute names, such as the attached property Grid.Row that MAUI
                    // sets, are skipped before this point.
                    SetMember(o, xa.Name.LocalName, xa.Value.StartsWith('{') ? Markup(xa.Value, x, eRoot) : xa.Value, eRoot);
                }
            }

            foreach (XElement xChild in x.Elements())
            {
                int nDot = xChild.Name.LocalName.IndexOf('.');
                if (nDot < 0)
                {
                    AddChild(o, Create(xChild, eRoot), xChild);
                    continue;
                }
                PropertyInfo? pi = o.GetType().GetProperty(xChild.Name.LocalName[(nDot + 1)..]);
                if (pi == null)
                    continue;
                foreach (object? oValue in xChild.Elements().Select(xe => Create(xe, eRoot)))
                {
                    if (pi.GetValue(o) is IList l && oValue != null && !pi.CanWrite)
                        l.Add(oValue);
                    else
                        SetMember(o, pi.Name, oValue, eRoot);
                }
            }
        }

        private static void AddChild(object oParent, object? oChild, XElement xChild)
        {
            switch (oParent)
            {
                case Layout l when oChild is View v:
                    l.Children.Add(v);
                    v.Parent = l;
                    break;
                case ResourceDictionary rd when oChild != null:
                    rd[(string)xChild.Attribute(s_xnsX + "Key")!] = oChild;
                    break;
                case MultiBinding mb when oChild is BindingBase b:
                    mb.Bindings.Add(b);
                    break;
                default:
                    oParent.GetType().GetProperty("Content")?.SetValue(oParent, oChild);
                    break;
            }
        }

        private static void SetMember(object o, string sName, object? oValue, Element eRoot)
        {
            // Any failure, such as a missing handler method or a value that cannot be converted,
            // is swallowed and the member left unset, where MAUI raises a XAML parse error.
            try
            {
                EventInfo? ei = o.GetType().GetEvent(sName);
                if (ei != null)
                {
                    MethodInfo mi = eRoot.GetType().GetMethod((string)oValue!, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!;
                    ei.AddEventHandler(o, Delegate.CreateDelegate(ei.EventHandlerType!, eRoot, mi));
                    return;
                }
                PropertyInfo? pi = o.GetType().GetProperty(sName);
                if (pi == null || oValue == null)
                    return;
                if (oValue is BindingBase b && pi.PropertyType != typeof(BindingBase) && o is Element e)
                {
                    e.m_lBindings.Add((pi, b));
                    e.ApplyBindingContext();
                }
                else if (oValue is not string s || pi.PropertyType == typeof(string))
                    pi.SetValue(o, oValue);
                else if (pi.PropertyType == typeof(Color))
                    pi.SetValue(o, Color.Parse(s));
                else
                    pi.SetValue(o, Convert.ChangeType(s, pi.PropertyType, CultureInfo.InvariantCulture));
            }
            catch (Exception) { }
        }

        private static object? Markup(string sValue, XElement x, Element eRoot)
        {
            string sBody = sValue[1..^1].Trim();
            int nSpace = sBody.IndexOf(' ');
            string sKind = nSpace < 0 ? sBody : sBody[..nSpace];
            List<string> lsArgs = [];
            int nDepth = 0, nStart = nSpace + 1;
            for (int i = nStart; nSpace >= 0 && i <= sBody.Length; i++)
            {
                if (i == sBody.Length || (sBody[i] == ',' && nDepth == 0))
                {
                    lsArgs.Add(sBody[nStart..i].Trim());
                    nStart = i + 1;
                }
                else if (sBody[i] == '{')
                    nDepth++;
                else if (sBody[i] == '}')
                    nDepth--;
            }

            switch (sKind)
            {
                case "Binding":
                    Binding b = new();
                    foreach (string sArg in lsArgs)
                    {
                        if (sArg.StartsWith("Converter="))
                            b.Converter = (IValueConverter?)Markup(sArg[10..], x, eRoot);
                        else
                            b.Path = sArg.StartsWith("Path=") ? sArg[5..] : sArg;
                    }
                    return b;
                case "StaticResource":
                case "DynamicResource":
                    // Only the root page's own Resources are searched and a missing key gives
                    // null, while MAUI also searches parent elements and the application's
                    // resources and reports a missing static resource as an error.
                    return (eRoot as Page)?.Resources.GetValueOrDefault(lsArgs[0]);
                default:
                    string[] asPrefix = sKind.Split(':');
                    Type? t = ResolveType(x.GetNamespaceOfPrefix(asPrefix[0])!, asPrefix[^1]);
                    return t == null ? null : Activator.CreateInstance(t);
            }
        }
    }
}
