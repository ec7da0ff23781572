using System.Xml;

namespace PortalExplorer.Presenters.ViewInterfaces
{
    public interface INodeGridView
    {

        XmlDocument DataSource
        {
            get;
            set;
        }

        string SelectedNode
        {
            get;
            set;
        }

        /// <summary>
        /// this is the parent node of selected node, this value is used for automatic load items behavior of grid views
        /// </summary>
        string ParentNodeId
        {
            get;
            set;
        }

        void LoadItemsInAFolder(string nodeId);

        void LoadItemsByQuery(string query);

        /// <summary>
        /// Returns a string instead of loading, unlike LoadItemsInAFolder.
        /// </summary>
        string LoadItemsInAFolderJS(string nodeId);

        void AttachPresenter(NodeGridPresenter presenter);

        /// <summary>
        /// Takes an int id, while the other members pass node ids as strings.
        /// </summary>
        void SetSelectedRow(int nodeId);

        string ControlClientID { get; }
    }
}
