// Stand-in for System.Web's PropertyGridEditorPart, which Mono's System.Web lacks: only the members
// the EditorZone stand-in calls, doing their work.
using System.ComponentModel;
using System.Linq;

namespace System.Web.UI.WebControls.WebParts
{
    /// <summary>
    /// Edits the WebBrowsable(true) properties of the part: a labelled input each (its
    /// WebDisplayName, else its name), a check box for a bool and a text box otherwise.
    /// </summary>
    public class PropertyGridEditorPart : EditorPart
    {
        private PropertyDescriptor[] Properties
        {
            get { return TypeDescriptor.GetProperties(WebPartToEdit, new Attribute[] { WebBrowsableAttribute.Yes }).Cast<PropertyDescriptor>().ToArray(); }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            foreach (var property in Properties)
            {
                var displayName = ((WebDisplayNameAttribute)property.Attributes[typeof(WebDisplayNameAttribute)]).DisplayName;
                Controls.Add(new Label { Text = HttpUtility.HtmlEncode(string.IsNullOrEmpty(displayName) ? property.Name : displayName), AssociatedControlID = property.Name });
                Controls.Add(new LiteralControl("<br />"));
                Controls.Add(property.PropertyType == typeof(bool) ? (Control)new CheckBox { ID = property.Name } : new TextBox { ID = property.Name });
                Controls.Add(new LiteralControl("<br />"));
            }
        }

        public override void SyncChanges()
        {
            EnsureChildControls();
            foreach (var property in Properties)
            {
                var input = FindControl(property.Name);
                if (input is CheckBox)
                    ((CheckBox)input).Checked = (bool)property.GetValue(WebPartToEdit);
                else
                    ((TextBox)input).Text = property.Converter.ConvertToInvariantString(property.GetValue(WebPartToEdit));
            }
        }

        /// <summary>
        /// Writes the inputs into the part; a value that does not convert is left out, and the
        /// answer is then false.
        /// </summary>
        public override bool ApplyChanges()
        {
            EnsureChildControls();
            var applied = true;
            foreach (var property in Properties)
            {
                var input = FindControl(property.Name);
                try
                {
                    property.SetValue(WebPartToEdit, input is CheckBox ? ((CheckBox)input).Checked : property.Converter.ConvertFromInvariantString(((TextBox)input).Text));
                }
                catch (Exception)
                {
                    applied = false;
                }
            }
            return applied;
        }
    }
}
