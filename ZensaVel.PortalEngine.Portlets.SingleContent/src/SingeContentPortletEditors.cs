using System;

using System.Web;

using System.Web.UI;

using ZensaVel.PortalEngine.Portlets.SingleContent;

using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


namespace ZensaVel.PortalEngine.Portlets.SingleContent {
    /// <summary>
    /// A SingleContent webpart szerkesztő ablakában tartalmaz kezelőobjektumokat.
    /// </summary>
    public class SingeContentPortletEditors : PortletEditorBase {

        #region szerkesztő dobozok


        private DropDownList _contentTypeNameDropDown;

        #endregion

        #region külső felületi eljárások, függvények

        /// <summary>
        /// Létrehozza a komponenst, majd beállítja a tulajdonságokat.
        /// </summary>
        public SingeContentPortletEditors(string[] propertyNames)
            : base(propertyNames) {
        }

        /// <summary>
        /// meghívja a szerkesztőablak metszeteinek létrehozását
        /// </summary>
        protected override void CreateChildControls() {
            // Clearing first keeps the controls from being added twice if child controls are
            // rebuilt.
            Controls.Clear();
            foreach (string propertyName in _propertyNames) CreateControls(propertyName);
        }

        /// <summary>
        /// A szerkesztőablak létrehozásakor metszetet készít
        /// </summary>
        /// <param name="propertyName">A tulajdonság neve</param>
        private void CreateControls(string propertyName) {
            // Names without a case here get no controls; ApplyControlValue and SyncControlValue
            // must handle the same names.
            switch (propertyName) {
                case "UsedContentTypeName":
                    CreateContentTypeList("UsedContentTypeName");
                    break;
            }
        }

        /// <summary>
        /// Metszetet készít a tartalomtípus kiválasztására.
        /// </summary>
        /// <param name="propertyName">A tulajdonság neve</param>
        private void CreateContentTypeList(string propertyName) {
                _contentTypeNameDropDown = new DropDownList();
                FillControlWithContentTypeNames(_contentTypeNameDropDown);
                // The label comes from the property's WebDisplayName attribute and is empty when
                // none matches.
                Controls.Add(new LiteralControl(GetDisplayName(propertyName)));
                Controls.Add(new LiteralControl("<br />"));
                Controls.Add(_contentTypeNameDropDown);
            
        }

        /// <summary>
        /// Kitölti a legördülő listát a tartalomtípusok neveivel
        /// </summary>
        /// <param name="_dropDownControl">A kitöltendő legördülő lista</param>
        private void FillControlWithContentTypeNames(DropDownList _dropDownControl) {
            _dropDownControl.Items.Clear();

            string[] contentTypeNames = ZensaVel.PortalEngine.Content.Content.GetContentTypeNames();
            foreach (string ctName in contentTypeNames){
                // These two type names are never offered, so a web part storing one of them shows
                // no selection when synced.
                if(ctName != "GenericContent" && ctName != "MasterPage")
                _dropDownControl.Items.Add(new ListItem(ctName, ctName));
            }

        }

        /// <summary>
        /// Alkalmazza a szerkesztőablak metszeten elvégzett módosításokat.
        /// </summary>
        /// <returns></returns>
        public override bool ApplyChanges() {
            // ApplyChanges and SyncChanges may run before CreateChildControls, so the drop-down is
            // built here first to avoid a null reference.
            EnsureChildControls();
            ApplyValues();
            // Returning true reports success; exceptions from setting the property propagate
            // instead of returning false.
            return true;
        }

		/// <summary>
		/// Szinkronizálja a változásokat
		/// </summary>
        public override void SyncChanges() {
            EnsureChildControls();
            SyncValues();
        }

		/// <summary>
		/// Saját változók szerint alkalmazza az új tulajdonság értékeket
		/// </summary>
        private void ApplyValues() {
            foreach (string item in _propertyNames) ApplyControlValue(item);
        }

		/// <summary>
		/// A tulajdonságokat módosítja
		/// </summary>
        private void ApplyControlValue(string item) {
            switch (item) {
                case "UsedContentTypeName":
                    // SelectedValue is an empty string when the list has no items or nothing is
                    // selected, and that value is written to the web part.
                    SetPortletProperty("UsedContentTypeName", _contentTypeNameDropDown.SelectedValue);
                    break;
            }
        }

		/// <summary>
		/// Szinkronizálja saját változók szerint a tulajdonságokat
		/// </summary>
        private void SyncValues() {
            foreach (string item in _propertyNames)
                SyncControlValue(item);
        }

        /// <summary>
        /// saját változók szerint szinkronizálja a tulajdonságokat.
        /// </summary>
        private void SyncControlValue(string item) {
            object propertyValue;
            switch (item) {
                case "UsedContentTypeName":
                    propertyValue = GetPortletProperty("UsedContentTypeName");
                    // A stored value missing from the list makes FindByValue return null and
                    // IndexOf return -1, which clears the selection like the null case.
                    if (propertyValue != null)
                        _contentTypeNameDropDown.SelectedIndex = 
                            _contentTypeNameDropDown.Items.IndexOf(
                            _contentTypeNameDropDown.Items.FindByValue((string)propertyValue));
                    else
                        _contentTypeNameDropDown.SelectedIndex = -1;
                    break;
            }
        }
        #endregion
    }
}
