/*
 * A horizontal radio list with Allow, Deny and NonDefined for one named permission, drawn under
 * the permission name in bold. The constructor selects the item that matches the given
 * PermissionValue and records that index. Callers can then compare OriginalSelectedEntryValue with
 * SelectedEntryValue to see whether the user changed the setting.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using ZensaVel.PortalEngine.PortalFileSystem.Security;


namespace ZensaVel.PortalEngine.PortalEngineWeb
{
	public class SecurityEntryControl : RadioButtonList
	{
		#region member fields

		private string _permissionTypeName;
		private int _originalSelectedIndex;
		
		#endregion

		#region properties
		public int OriginalSelectedIndex
		{
			get { return _originalSelectedIndex; }
			set { _originalSelectedIndex = value; }
		}
		/// <summary>
		/// Index 0 maps to Allow and 1 to Deny; any other index, including -1 when nothing was
		/// selected, maps to NonDefined.
		/// </summary>
		public PermissionValue OriginalSelectedEntryValue
		{
			get
			{
				if (_originalSelectedIndex == 0)
					return PermissionValue.Allow;
				if (_originalSelectedIndex == 1)
					return PermissionValue.Deny;
				return PermissionValue.NonDefined;
			}
		}
		public PermissionValue SelectedEntryValue
		{
			get
			{
				// This reads the selected item's value text; with no selection it returns
				// NonDefined.
				if (this.SelectedValue == "Allow") return PermissionValue.Allow;
				if (this.SelectedValue == "Deny") return PermissionValue.Deny;
				return PermissionValue.NonDefined;
			}
		}
		#endregion

		#region constructor
		public SecurityEntryControl(string permissionTypeName, PermissionValue value)
		{
			if (permissionTypeName == null)
				throw new ArgumentNullException("permissionTypeName");
			if (permissionTypeName.Length == 0)
				throw new ArgumentOutOfRangeException("permissionTypeName");

			_permissionTypeName = permissionTypeName;

			this.Items.Add(new ListItem("Allow", "Allow"));
			this.Items.Add(new ListItem("Deny", "Deny"));
			this.Items.Add(new ListItem("NonDefined", "NonDefined"));

			// A value other than these three leaves nothing selected, so the recorded original
			// index is -1.
			if (value == PermissionValue.Allow)
				this.SelectedIndex = 0;
			if (value == PermissionValue.Deny)
				this.SelectedIndex = 1;
			if (value == PermissionValue.NonDefined)
				this.SelectedIndex = 2;

			_originalSelectedIndex = this.SelectedIndex;

			RepeatDirection = RepeatDirection.Horizontal;
			CellPadding = 5;

			// The ID comes from the permission name, so two entries with the same name in one
			// naming container would get the same ID.
			this.ID = _permissionTypeName + "_settings";
		}
		#endregion

		#region protected methods

		protected override void Render(HtmlTextWriter writer)
		{
			LiteralControl titleControl = new LiteralControl(string.Format("<strong>{0}</strong>", _permissionTypeName));
			titleControl.RenderControl(writer);

			base.Render(writer);
		}

		#endregion
	}
}
