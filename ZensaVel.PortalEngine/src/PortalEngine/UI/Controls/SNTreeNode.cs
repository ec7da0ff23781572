namespace ZensaVel.PortalEngine.UI.Controls
{
    /// <summary>
    /// One node of the data an SNTree sends to the client.
    /// </summary>
    public class SNTreeNode
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string IconCls { get; set; }
    }
}
