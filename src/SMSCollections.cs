/*
 * Gives access to device collections through a provider connection. It creates unsaved collection
 * objects, fetches one by ID, lists all collections or only top-level ones, and adds or removes
 * parent/child links. Links are separate SMS_CollectToSubCollect instances keyed by parent and
 * child IDs, and a collection with no real parent is linked to the COLLROOT ID. Every query runs
 * at call time, so results reflect the server at that moment and nothing is cached.
 */
using System.Collections;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation {

	public class SMSCollections : IEnumerable {
		#region Member Variables
		SMSProvider m_oProvider = null;
		#endregion
		#region Constructor
		/// <summary>
		/// Use SMSProvider.SMSCollections to reference this SMSCollections class.
		/// </summary>
		internal SMSCollections(SMSProvider oProvider)	{ m_oProvider = oProvider; }
		#endregion
		#region Public Methods and Property
		/// <summary>
		/// Creates a new instance of SMSCollection class, to be added to the site database.
		/// </summary>
		/// <param name="sCollectionName">Name of the new collection.</param>
		/// <returns>Instance of SMSCollection class that can be added to the ConfigMgr site using Save() method.</returns>
		public SMSCollection Create(string sCollectionName) {
			// Only builds a local object; nothing is written to the server until that object is
			// saved.
			return new SMSCollection(m_oProvider, sCollectionName);
		}
		
		/// <summary>
		/// Gets an instance of SMSCollection class that repreents the collection
		/// whose CollectionID=<paramref name="sCollectionID"/>
		/// </summary>
		/// <param name="sCollectionID">CollectionID of the collection in the Database.</param>
		/// <returns>An instance of SMSCollection class that represents the collection.</returns>
		public SMSCollection Get(string sCollectionID) {
			// Builds a keyed object path from the ID, for example XYZ00010 gives
			// SMS_Collection.CollectionID="XYZ00010".
			string sPath = "SMS_Collection.CollectionID=\""+sCollectionID+"\"";
			ManagementObject oObject = m_oProvider.Connection.GetObject(sPath, m_oProvider.Context);
			return new SMSCollection(m_oProvider, oObject, true);
		}
		
		/// <summary>
		/// Gets the list of root level collections in the site as an array of SMSCollection.
		/// </summary>
		public SMSCollection[] RootCollections {
			get {
				// A top-level collection is one linked as a child of COLLROOT; the join selects
				// only SMS_Collection columns, so each row wraps directly as a collection.
				string sQuery = "SELECT col.* FROM SMS_Collection as col"+
					"   INNER JOIN SMS_CollectToSubCollect as ctsc"+
					"   ON col.CollectionID = ctsc.subCollectionID"+
					" WHERE ctsc.parentCollectionID=\"COLLROOT\"";
				ManagementObjectCollection moc = m_oProvider.Connection.ExecuteQuery(sQuery);
				// Rows are gathered in an ArrayList because the count is not known in advance; an
				// empty result gives a zero-length array, never null.
				ArrayList al = new ArrayList();
				foreach(ManagementObject mo in moc) 
					al.Add(new SMSCollection(m_oProvider, mo));
				SMSCollection[] colls = new SMSCollection[al.Count];
				for(int i=0; i<al.Count; i++)
					colls[i] = (SMSCollection)al[i];
				return colls;
			}

		}

		/// <summary>
		/// Deletes the specified collection from the site server.
		/// </summary>
		/// <param name="oCollection">SMSCollection.</param>
		public void Delete(SMSCollection oCollection) { oCollection.Delete(); }

		/// <summary>
		/// Creates a collection link between two collections.
		/// </summary>
		/// <param name="oParentCollection">Parent collection. If null is specified in this parameters, the child collection will be added under the collection root.</param>
		/// <param name="oChildCollection">Child Collection.</param>
		public void CreateCollectionLink(SMSCollection oParentCollection, SMSCollection oChildCollection) {
			// A null parent puts the link under COLLROOT; a null child makes the call return
			// without doing anything or raising an error.
			string sParentCollectionID = "COLLROOT";
			if (oParentCollection != null)
				sParentCollectionID = oParentCollection.CollectionID;
			if (oChildCollection == null)
				return;
			string sChildCollectionID = oChildCollection.CollectionID;

			// Each link is a new SMS_CollectToSubCollect instance written with Put, the same shape
			// that RootCollections joins on.
			ManagementObject oCollObject = m_oProvider.Connection.CreateInstance("SMS_CollectToSubCollect");
			oCollObject.SetPropertyValue("parentCollectionID", sParentCollectionID);
			oCollObject.SetPropertyValue("subCollectionID", sChildCollectionID);
			oCollObject.Put(new PutOptions(m_oProvider.Context));
		}
		/// <summary>
		/// Deletes the collection link between the specified collections.
		/// </summary>
		/// <param name="oParentCollection">Parent collection. If this parameter is null, then link to the collection root will be deleted.</param>
		/// <param name="oChildCollection">Child Collection.</param>
		public void DeleteCollectionLink(SMSCollection oParentCollection, SMSCollection oChildCollection) {
			// Uses the same null handling as CreateCollectionLink, so a null parent targets the
			// link to COLLROOT.
			string sParentCollectionID = "COLLROOT";
			if (oParentCollection != null)
				sParentCollectionID = oParentCollection.CollectionID;
			if (oChildCollection == null)
				return;
			string sChildCollectionID = oChildCollection.CollectionID;

			// The path carries both keys, for example parent COLLROOT and child XYZ00010; only
			// that one link is removed, and the child's other links stay.
			string sLinkPath =  @"SMS_CollectToSubCollect.parentCollectionID=""" + sParentCollectionID +
								 @""",subCollectionID=""" + sChildCollectionID +
								 @"""";			
			m_oProvider.Connection.DeleteObject(sLinkPath, m_oProvider.Context);
		}
		#endregion


		/// <summary>
		/// Gets an enumerator that can be used to iterate through all Collections.
		/// </summary>
		/// <returns>An enumerator that can be used to iterate through all Collections.</returns>
		public IEnumerator GetEnumerator() {
			// Runs a fresh query on every enumeration and copies all collections into a list
			// first, so foreach walks a snapshot.
			ArrayList oCollections = new ArrayList();
			ManagementObjectCollection moc = m_oProvider.Connection.ExecuteQuery("SELECT * FROM SMS_Collection");
			foreach ( ManagementObject mo in moc )
				oCollections.Add(new SMSCollection(m_oProvider,mo));
			return oCollections.GetEnumerator();
		}
	}
}
