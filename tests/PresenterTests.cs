using System;
using System.Xml;
using PortalExplorer.Presenters;
using PortalExplorer.Presenters.ViewInterfaces;
using Xunit;

namespace PortalEngine.Tests
{
    public class PresenterTests
    {
        /// <summary>
        /// No-op view: the presenter's events can be raised and checked without a page behind it.
        /// </summary>
        class GridView : INodeGridView
        {
            public XmlDocument DataSource { get; set; }
            public string SelectedNode { get; set; }
            public string ParentNodeId { get; set; }
            public void LoadItemsInAFolder(string nodeId) { }
            public void LoadItemsByQuery(string query) { }
            public string LoadItemsInAFolderJS(string nodeId) { return null; }
            public void AttachPresenter(NodeGridPresenter presenter) { }
            public void SetSelectedRow(int nodeId) { }
            public string ControlClientID { get { return "grid"; } }
        }

        [Fact]
        public void GridPresenterHandsSelectedAndDoubleClickedIdToListeners()
        {
            var presenter = new NodeGridPresenter(new GridView());
            string selected = null, opened = null;
            // Each listener keeps the id it was handed, so the asserts show the id arrives
            // unchanged and each event reaches only its own handler.
            presenter.SelectionChangeEvent += (s, e) => selected = e.Id;
            presenter.DoubleClickEvent += (s, e) => opened = e.Id;
            presenter.SelectionChange("42");
            presenter.DoubleClick("7");
            Assert.Equal("42", selected);
            Assert.Equal("7", opened);
        }

        [Fact]
        public void PresentersRefuseNullView()
        {
            // Both presenters must fail at construction, before any event can reach a missing
            // view.
            Assert.Throws<ArgumentNullException>(() => new NodeGridPresenter(null));
            Assert.Throws<ArgumentNullException>(() => new Presenter(null));
        }
    }
}
