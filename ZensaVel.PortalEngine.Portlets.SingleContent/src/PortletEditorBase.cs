using System;

using System.Reflection;

using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;

namespace ZensaVel.PortalEngine.Portlets.SingleContent {
	/// <summary>
	/// Base for editor parts that edit a fixed list of web part properties by name through
	/// reflection; subclasses build one control set per name.
	/// </summary>
	public abstract class PortletEditorBase : EditorPart {
        protected string[] _propertyNames;

        private string _string = "test checkin";

        /// <summary>
		/// Létrehozza a komponenst, majd beállítja a propertyNames belső, csak olvasható változót
		/// </summary>
		/// <param name="propertyNames">a szerkesztőablak kezelés tulajdonságainak nevei</param>
        public PortletEditorBase(string[] propertyNames) {
            // At least one name is required because the first name forms the control ID.
            if (propertyNames == null) throw new ArgumentNullException("propertyNames");
            if (propertyNames.Length == 0) throw new ArgumentOutOfRangeException("propertyNames");
            _propertyNames = propertyNames;
            // With names { "UsedContentTypeName" } the ID becomes
            // "UsedContentTypeName_EditorPart", so two editors on one web part must start with
            // different names.
            ID = propertyNames[0] + "_EditorPart";
        }

		/// <summary>
		/// A previewToEdit objektum reflectionnel visszaadott megadott tulajdonságának beállítása
		/// </summary>
		/// <param name="propertyName">a tulajdonság neve, amit be szeretnénk állítani</param>
		/// <param name="value">a beállítandó értéket tartalmazó object</param>

		protected void SetPortletProperty(string propertyName, object value) {
            Type type = WebPartToEdit.GetType();
			PropertyInfo piPropertyToSet = null;
			MethodInfo method = null;

			try {
				// The lookup is by exact, case-sensitive public property name on the runtime type
				// of the edited web part; an unknown name yields null and the next line throws
				// NullReferenceException.
				piPropertyToSet = type.GetProperty(propertyName);
				// A read-only property has no public setter, so Invoke is then called on null and
				// throws.
				method = piPropertyToSet.GetSetMethod();
				method.Invoke(WebPartToEdit, new object[] { value });
			} catch (Exception) {
				throw;
			}
		}

		/// <summary>
		/// Visszaadja a previewToEdit reflectionnel visszaadott megadott tulajdonság értékét object-ben.
		/// Csak akkor lesznek a rendszerben használható tulajdonságok reflectionnel, ha már checkin-eltük az osztályt, amik benne lnnak.
		/// </summary>
		/// <param name="propertyName">a tulajdonság neve, aminek az értékét szeretnénk lekérni</param>
		/// <returns></returns>
		protected object GetPortletProperty(string propertyName) {
			// Throws the same way as SetPortletProperty when the name is unknown or the property
			// has no public getter.
			Type type = WebPartToEdit.GetType();
			PropertyInfo piPropertyToGet = null;
			MethodInfo method = null;

			try {
				piPropertyToGet = type.GetProperty(propertyName);
				method = piPropertyToGet.GetGetMethod();
				return method.Invoke(WebPartToEdit, null);
			} catch (Exception) {
				throw;
			}
		}

		/// <summary>
		/// Visszaadja a szerkesztő ablakban megjelenítendő tulajdonság megjelenő nevét
		/// </summary>
		/// <param name="propertyName">a tulajdonság neve, aminek a megjelenő nevét szeretnénk lekérni</param>
		/// <returns></returns>
		protected string GetDisplayName(string propertyName) {
			// The filter keeps only descriptors that match WebBrowsableAttribute.No, so properties
			// marked WebBrowsable(true) are not searched here.
			Attribute[] attributes = new System.Attribute[] { WebBrowsableAttribute.No };
			PropertyDescriptorCollection webProperties = TypeDescriptor.GetProperties(WebPartToEdit, attributes);

			foreach (PropertyDescriptor pd in webProperties) {
				WebDisplayNameAttribute dscpAttr = pd.Attributes[typeof(WebDisplayNameAttribute)] as WebDisplayNameAttribute;
				// An absent or empty display name falls through to the empty string, so the caller
				// shows no label rather than failing.
				if (dscpAttr != null && !string.IsNullOrEmpty(dscpAttr.DisplayName) && pd.Name == propertyName) return dscpAttr.DisplayName;
			}
			return string.Empty;
		}

		/// <summary>
		/// Visszaadja a szerkesztő ablakban a tulajdonság mellett megjelenítendő leírást
		/// </summary>
		/// <param name="propertyName">a tulajdonság neve, aminek a megjelenő nevét szeretnénk lekérni</param>
		/// <returns></returns>
		protected string GetDescriptionName(string propertyName) {
			// Same filter and fallback as GetDisplayName, reading WebDescriptionAttribute instead.
			Attribute[] attributes = new System.Attribute[] { WebBrowsableAttribute.No };
			PropertyDescriptorCollection webProperties = TypeDescriptor.GetProperties(WebPartToEdit, attributes);

			foreach (PropertyDescriptor pd in webProperties) {
				WebDescriptionAttribute dscpAttr = pd.Attributes[typeof(WebDescriptionAttribute)] as WebDescriptionAttribute;
				if (dscpAttr != null && !string.IsNullOrEmpty(dscpAttr.Description) && pd.Name == propertyName) return dscpAttr.Description;
			}
			return string.Empty;
		}
	}
}
