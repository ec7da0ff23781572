using System;
using System.Linq;
using System.Diagnostics;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace ZensaVel.PortalEngine.UI.PortalExplorer
{
	internal sealed class Common
	{
		#region constructor

		private Common()// prevent from create instance
		{
		}

		#endregion constructor


		/// <summary>
		/// Convert a string into an integer, suppress format exception if operation failed
		/// </summary>
		/// <param name="number">value</param>
		/// <returns>if failed returns -1</returns>
		public static int SafeInt(object number)
		{
			// Only FormatException is caught; a value too large for an int throws
			// OverflowException to the caller, and null returns 0, not -1.
			try
            {
            	return Convert.ToInt32(number);
            }
            catch(FormatException e)
            {
            	Trace.Write(e.Message);
            	// -1 is also a valid parse result, so callers cannot tell "-1" from a failure.
            	return -1;
            }
		}



	}
}
