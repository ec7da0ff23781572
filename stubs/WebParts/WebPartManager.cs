// Stand-in for the WebParts manager types that Mono's System.Web lacks (Mono has WebPart,
// EditorPart and the attributes): only the members the portal's code calls, doing their work. It
// also lets Mono's parts run and render the controls added to them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.UI;

namespace System.Web.UI.WebControls.WebParts
{
    /// <summary>
    /// How the page's parts are shown: Browse (plain), Design (with titles), Edit (with an Edit
    /// verb that selects a part for the EditorZone).
    /// </summary>
    public class WebPartDisplayMode
    {
        public WebPartDisplayMode(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public virtual bool IsEnabled(WebPartManager webPartManager)
        {
            return webPartManager.SupportedDisplayModes.Contains(this);
        }
    }

    public class WebPartDisplayModeCollection : List<WebPartDisplayMode>
    {
        public WebPartDisplayMode this[string modeName] { get { return Find(mode => mode.Name == modeName); } }
    }

    /// <summary>
    /// The page's part manager: its zones and their parts, the display mode and the part selected
    /// for editing (both kept in view state across postbacks).
    /// </summary>
    public class WebPartManager : Control
    {
        public static readonly WebPartDisplayMode BrowseDisplayMode = new WebPartDisplayMode("Browse");
        public static readonly WebPartDisplayMode DesignDisplayMode = new WebPartDisplayMode("Design");
        public static readonly WebPartDisplayMode EditDisplayMode = new WebPartDisplayMode("Edit");
        public static readonly WebPartDisplayMode CatalogDisplayMode = new WebPartDisplayMode("Catalog");
        public static readonly WebPartDisplayMode ConnectDisplayMode = new WebPartDisplayMode("Connect");
        private static readonly WebPartDisplayModeCollection Modes = new WebPartDisplayModeCollection { BrowseDisplayMode, DesignDisplayMode, EditDisplayMode };

        public readonly List<WebPartZoneBase> Zones = new List<WebPartZoneBase>();

        public event WebPartEventHandler SelectedWebPartChanged;

        /// <summary>
        /// The manager of the page; it registers itself at Init, so it stands before the zones.
        /// </summary>
        public static WebPartManager GetCurrentWebPartManager(Page page)
        {
            return page.Items[typeof(WebPartManager)] as WebPartManager;
        }

        protected override void OnInit(EventArgs e)
        {
            Page.Items[typeof(WebPartManager)] = this;
            base.OnInit(e);
        }

        public WebPartDisplayModeCollection DisplayModes { get { return Modes; } }
        public WebPartDisplayModeCollection SupportedDisplayModes { get { return Modes; } }

        /// <summary>
        /// Changing the mode ends the editing of the selected part.
        /// </summary>
        public WebPartDisplayMode DisplayMode
        {
            get { return Modes[ViewState["DisplayMode"] as string ?? "Browse"]; }
            set
            {
                ViewState["DisplayMode"] = value.Name;
                ViewState["SelectedWebPart"] = null;
            }
        }

        public List<WebPart> WebParts { get { return Zones.SelectMany(zone => zone.WebParts).ToList(); } }

        public WebPart SelectedWebPart
        {
            get { return WebParts.FirstOrDefault(part => part.ID == ViewState["SelectedWebPart"] as string); }
        }

        public void BeginWebPartEditing(WebPart webPart)
        {
            ViewState["SelectedWebPart"] = webPart.ID;
            if (SelectedWebPartChanged != null)
                SelectedWebPartChanged(this, new WebPartEventArgs(webPart));
        }

        public void EndWebPartEditing()
        {
            ViewState["SelectedWebPart"] = null;
            if (SelectedWebPartChanged != null)
                SelectedWebPartChanged(this, new WebPartEventArgs(null));
        }

        /// <summary>
        /// Puts the part at zoneIndex among the zone's parts, with a new ID ("wp1", "wp2", ...).
        /// </summary>
        public WebPart AddWebPart(WebPart webPart, WebPartZoneBase zone, int zoneIndex)
        {
            var ids = WebParts.Select(part => part.ID).ToList();
            var n = 1;
            while (ids.Contains("wp" + n))
                n++;
            return AddWebPart(webPart, zone, zoneIndex, "wp" + n);
        }

        protected WebPart AddWebPart(WebPart webPart, WebPartZoneBase zone, int zoneIndex, string id)
        {
            webPart.ID = id;
            UseOwnControls(webPart);
            var parts = zone.WebParts;
            zone.Controls.AddAt(zoneIndex < parts.Count ? zone.Controls.IndexOf(parts[zoneIndex]) : zone.Controls.Count, webPart);
            return webPart;
        }

        private static readonly FieldInfo ControlsField = typeof(Control).GetField("_controls", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Mono's Part keeps the controls added to it in a collection of its own that the page
        /// neither runs nor renders; this makes that collection the control's own.
        /// </summary>
        internal static void UseOwnControls(Part part)
        {
            ControlsField.SetValue(part, part.Controls);
        }

        /// <summary>
        /// Called when edited part properties should be kept; the stand-in keeps nothing itself.
        /// </summary>
        public virtual void SetDirty()
        {
        }
    }

    /// <summary>
    /// A zone renders its parts (in Design and Edit mode with their titles, in Edit mode with an
    /// Edit verb that selects the part) and registers with the manager at Init.
    /// </summary>
    public abstract class WebPartZoneBase : Control, IPostBackEventHandler
    {
        public string HeaderText { get; set; }

        public string DisplayTitle { get { return string.IsNullOrEmpty(HeaderText) ? ID : HeaderText; } }

        public List<WebPart> WebParts { get { return Controls.OfType<WebPart>().ToList(); } }

        protected WebPartManager WebPartManager { get { return WebPartManager.GetCurrentWebPartManager(Page); } }

        protected override void OnInit(EventArgs e)
        {
            WebPartManager.Zones.Add(this);
            base.OnInit(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            var mode = WebPartManager.DisplayMode;
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "snWebPartZone");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            foreach (var part in WebParts)
            {
                if (mode != WebPartManager.BrowseDisplayMode)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "snWebPartTitle");
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    // Mono's WebPart.DisplayTitle ignores the Title.
                    writer.WriteEncodedText(string.IsNullOrEmpty(part.Title) ? part.DisplayTitle : part.Title);
                    if (mode == WebPartManager.EditDisplayMode)
                    {
                        writer.Write(" ");
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, "edit:" + part.ID));
                        writer.RenderBeginTag(HtmlTextWriterTag.A);
                        writer.Write("Edit");
                        writer.RenderEndTag();
                    }
                    writer.RenderEndTag();
                }
                part.RenderControl(writer);
            }
            writer.RenderEndTag();
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            var part = WebParts.FirstOrDefault(p => "edit:" + p.ID == eventArgument);
            if (part != null)
                WebPartManager.BeginWebPartEditing(part);
        }
    }

    /// <summary>
    /// A zone whose ZoneTemplate declares its static parts.
    /// </summary>
    [ParseChildren(true)]
    public class WebPartZone : WebPartZoneBase
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate ZoneTemplate { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (ZoneTemplate != null)
                ZoneTemplate.InstantiateIn(this);
            foreach (var part in WebParts)
                WebPartManager.UseOwnControls(part);
        }
    }

    /// <summary>
    /// In Edit mode shows the editor parts of the selected part (an IWebEditable's own, then a
    /// PropertyGridEditorPart for its WebBrowsable properties): hands each its
    /// WebPartToEdit and zone, syncs them when the selection changes, and OK applies them, calls
    /// the manager's SetDirty and ends the editing.
    /// </summary>
    public class EditorZone : CompositeControl
    {
        // Mono's EditorPart keeps its part and zone in fields without setters.
        private static readonly FieldInfo WebPartToEdit = typeof(EditorPart).GetField("webPartToEdit", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo Zone = typeof(EditorPart).GetField("zone", BindingFlags.NonPublic | BindingFlags.Instance);

        private WebPartManager Manager { get { return WebPartManager.GetCurrentWebPartManager(Page); } }

        protected override void OnInit(EventArgs e)
        {
            Manager.SelectedWebPartChanged += delegate
            {
                RecreateChildControls();
                foreach (var editor in Controls.OfType<EditorPart>())
                    editor.SyncChanges();
            };
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            EnsureChildControls();
            base.OnLoad(e);
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            if (Manager.DisplayMode != WebPartManager.EditDisplayMode || Manager.SelectedWebPart == null)
                return;
            // Every part gets the property grid after its own editors, and the OK that ends its editing.
            var editable = Manager.SelectedWebPart as IWebEditable;
            var editors = (editable != null ? editable.CreateEditorParts() : new EditorPartCollection()).Cast<EditorPart>();
            foreach (var editor in editors.Concat(new[] { new PropertyGridEditorPart { ID = "PropertyGridEditorPart1" } }))
            {
                WebPartToEdit.SetValue(editor, Manager.SelectedWebPart);
                Zone.SetValue(editor, this);
                WebPartManager.UseOwnControls(editor);
                Controls.Add(editor);
            }
            var ok = new Button { ID = "OK", Text = "OK" };
            ok.Click += delegate
            {
                foreach (var editor in Controls.OfType<EditorPart>())
                    editor.ApplyChanges();
                Manager.SetDirty();
                Manager.EndWebPartEditing();
            };
            Controls.Add(ok);
        }
    }
}
