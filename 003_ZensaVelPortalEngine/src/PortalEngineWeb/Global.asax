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

    // The Portal Explorer also answers under the repository path the Portal Remote Control opens.
    void Application_BeginRequest(object sender, EventArgs e)
    {
        if (string.Equals(Request.Path, "/Root/PE/default.aspx", StringComparison.OrdinalIgnoreCase))
            Context.RewritePath("~/Default.aspx", false);
    }
</script>
