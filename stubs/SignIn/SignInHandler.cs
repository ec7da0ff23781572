// Stand-in for the sign-in service, which is not rebuilt: it signs in any existing user by name,
// with no password, by issuing the forms authentication ticket.
using System.Linq;
using System.Web;
using System.Web.Security;
using ZensaVel.PortalEngine.PortalFileSystem;
using ZensaVel.PortalEngine.PortalFileSystem.Search;

namespace ZensaVel.Stubs
{
    /// <summary>
    /// signin.ashx?user=Admin[&amp;ReturnUrl=/path]: signs in the user and redirects; without an
    /// existing user name it shows a form asking for one.
    /// </summary>
    public class SignInHandler : IHttpHandler
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            var name = context.Request["user"];
            var query = new NodeQuery();
            query.Add(new TypeExpression(ActiveSchema.NodeTypes[ZensaVel.PortalEngine.User.NodeTypeName]));
            query.Add(new StringExpression(StringAttribute.Name, StringOperator.Equal, name ?? string.Empty));
            var user = query.Execute().FirstOrDefault();
            if (user != null)
            {
                FormsAuthentication.SetAuthCookie(user.Name, false);
                var returnUrl = context.Request["ReturnUrl"];
                context.Response.Redirect(string.IsNullOrEmpty(returnUrl) || !returnUrl.StartsWith("/") ? "~/" : returnUrl, false);
                return;
            }
            context.Response.ContentType = "text/html";
            context.Response.Write("<html><body><form method=\"get\">User name: <input name=\"user\" /> <input type=\"hidden\" name=\"ReturnUrl\" value=\""
                + HttpUtility.HtmlAttributeEncode(context.Request["ReturnUrl"]) + "\" /><input type=\"submit\" value=\"Sign in\" /></form></body></html>");
        }
    }
}
