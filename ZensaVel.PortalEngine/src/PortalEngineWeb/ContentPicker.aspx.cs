using System.Web.UI.HtmlControls;
namespace ZensaVel.PortalEngine.PortalEngineWeb
{
    using System;
    using System.Linq;
    using System.Web;
    using ZensaVel.PortalEngine.PortalFileSystem;
    
	/// <summary>
	/// Content Picker for picking dynamic contents for the content 
	/// selector control of the companion page builder. 
	/// </summary>
	public class ContentPicker : System.Web.UI.Page
	{
		/// <summary>
		/// These fields bind by name to server controls in the markup.
		/// </summary>
		protected HtmlForm form1;
		protected HtmlInputHidden SelectedValues;
		protected HtmlGenericControl Picked;
		protected Views.NodeGridView NodeGridView1;

		/// <summary>
		/// The grid starts with the folder at the "path" of the query string, else the root, and
		/// asks this page for the items (?ctl=grid) as in the Portal Explorer. A click on an item
		/// picks it or leaves it out again; a double click opens a folder.
		/// </summary>
	    protected void Page_Load(object sender, EventArgs e)
	    {
	        var presenter = new PortalExplorer.Presenters.NodeGridPresenter(NodeGridView1);
	        presenter.SelectionChangeEvent += (s, args) => Pick(Node.LoadNode(Convert.ToInt32(args.Id)).Path);
	        presenter.DoubleClickEvent += (s, args) =>
	        {
	            var node = Node.LoadNode(Convert.ToInt32(args.Id));
	            if (node is IFolder || node is OrganizationalUnit)
	                NodeGridView1.LoadItemsInAFolder(args.Id);
	        };
	        NodeGridView1.AttachPresenter(presenter);
	        if (Request["ctl"] == "grid")
	            DataSourceHandler.SetGridDataSource(NodeGridView1);
	        else if (!IsPostBack)
	            NodeGridView1.LoadItemsInAFolder(Node.LoadNode(Request.QueryString["path"] ?? Portal.Root.Path).Id.ToString());
	    }

		/// <summary>
		/// SelectedValues holds the picked paths, one a line.
		/// </summary>
	    private void Pick(string path)
	    {
	        var paths = SelectedValues.Value.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
	        if (!paths.Remove(path))
	            paths.Add(path);
	        Picked.InnerText = SelectedValues.Value = string.Join("\n", paths);
	    }
	}
}
