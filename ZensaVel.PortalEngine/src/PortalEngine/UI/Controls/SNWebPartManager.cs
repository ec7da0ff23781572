using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;

namespace ZensaVel.PortalEngine.UI.Controls
{
    /// <summary>
    /// Keeps the parts of the current page in the Page node (property "Portlets"): SetDirty stores
    /// each part's zone, ID, type and personalizable property values; each request restores them,
    /// adding the parts the template does not declare.
    /// </summary>
    public class SNWebPartManager : WebPartManager
    {
        internal const string PortletsProperty = "Portlets";

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Parts are restored after Init completes, when the zones and the template's declared
            // parts exist.
            Page.InitComplete += delegate { Restore(); };
        }

        public override void SetDirty()
        {
            var page = ZensaVel.PortalEngine.Page.Current;
            var parts = Zones.SelectMany(zone => zone.WebParts.Select(part => new XElement("Part",
                new XAttribute("Zone", zone.ID), new XAttribute("ID", part.ID),
                new XAttribute("Type", part.GetType().FullName + ", " + part.GetType().Assembly.GetName().Name),
                PersonalizableProperties(part).Select(property => new XElement("Property", new XAttribute("Name", property.Name),
                    TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(property.GetValue(part, null)))))));
            page.Properties[PortletsProperty].Value = new XElement("Parts", parts).ToString();
            page.Save();
        }

        private void Restore()
        {
            var stored = ZensaVel.PortalEngine.Page.Current.Properties[PortletsProperty].Value as string;
            // With nothing stored, the page keeps only the template's parts.
            if (string.IsNullOrEmpty(stored))
                return;
            foreach (var element in XElement.Parse(stored).Elements("Part"))
            {
                var zone = Zones.FirstOrDefault(z => z.ID == (string)element.Attribute("Zone"));
                var id = (string)element.Attribute("ID");
                // A part the template declares with the stored ID only gets its values set and is
                // not added again.
                var part = WebParts.FirstOrDefault(p => p.ID == id);
                var added = part == null;
                if (added)
                    part = (WebPart)Activator.CreateInstance(Type.GetType((string)element.Attribute("Type"), true));
                foreach (var value in element.Elements("Property"))
                {
                    var property = part.GetType().GetProperty((string)value.Attribute("Name"));
                    property.SetValue(part, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value.Value), null);
                }
                // A new part whose zone no longer exists gets its values but is never added to the
                // page. Added parts go to the end of their zone, in stored order.
                if (added && zone != null)
                    AddWebPart(part, zone, zone.WebParts.Count, id);
            }
        }

        /// <summary>
        /// Mono answers null for a type without personalizable properties.
        /// </summary>
        private static PropertyInfo[] PersonalizableProperties(WebPart part)
        {
            return (PersonalizableAttribute.GetPersonalizableProperties(part.GetType()) ?? new PropertyInfo[0]).Cast<PropertyInfo>().ToArray();
        }
    }
}
