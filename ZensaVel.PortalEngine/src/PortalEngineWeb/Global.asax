<%@ Application Language="C#" %>
<script runat="server">
    // Fills the in-memory repository when the application starts.
    void Application_Start(object sender, EventArgs e)
    {
        var siteUrl = System.Configuration.ConfigurationManager.AppSettings["SiteUrl"];
        if (string.IsNullOrEmpty(siteUrl))
            siteUrl = "localhost:" + (Environment.GetEnvironmentVariable("PORT") ?? "8080");
        ZensaVel.PortalEngine.InitialContent.Install(siteUrl);
    }

    // The Portal Explorer also answers under the repository path the Portal Remote Control opens,
    // with the preview data its script asks for beside it.
    void Application_BeginRequest(object sender, EventArgs e)
    {
        if (string.Equals(Request.Path, "/Root/PE/default.aspx", StringComparison.OrdinalIgnoreCase))
            Context.RewritePath("~/Default.aspx", false);
        else if (string.Equals(Request.Path, "/Root/PE/GetPreviewContents.aspx", StringComparison.OrdinalIgnoreCase))
            Context.RewritePath("~/GetPreviewContents.aspx", false);
        // A 401 (the Portal Explorer's answer to the visitor) stays a 401: forms authentication
        // would redirect it to the sign-in after the page has sent it.
        Response.SuppressFormsAuthenticationRedirect = true;
    }
</script>
