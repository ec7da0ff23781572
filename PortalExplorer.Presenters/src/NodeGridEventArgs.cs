using System;


namespace PortalExplorer.Presenters
{
	public class NodeGridEventArgs: EventArgs
	{
		//====================================================================
		//Properties
		
		public string Id
		{
			get { return _id; }
			set { _id = value; }
		}//end property		
		private string _id = string.Empty;
		
		
		public string OldParentId
		{
			get { return _oldParentId; }
			set { _oldParentId = value; }
		}//end property		
		private string _oldParentId = string.Empty;



		public string NewParentId
		{
			get { return _newParentId; }
			set { _newParentId = value; }
		}//end property		
		private string _newParentId = string.Empty;		
				
		
		//====================================================================
		//Methods
		
		/// <summary>
		/// Constructor
		/// </summary>
		public NodeGridEventArgs(string id)
		{
			// Parent ids stay empty here; a null id is stored as given.
			this._id = id;
		}//end constructor			
		
	    
		/// <summary>
		/// Constructor
		/// </summary>
		public NodeGridEventArgs(string id, string newId, string oldId)
		{
			this._id = id;
			// Arguments arrive as new parent before old parent, the reverse of the property order;
			// swapped call sites reverse the move without error.
			this._newParentId = newId;
			this._oldParentId = oldId;
		}//end constructor					
	
	}//end class

}//end namespace
