/*
 * Wraps the saved queries held by the management server. SMSQueries is the entry point: Create and
 * the name-taking constructor write a new SMS_Query instance at once and read it back, Get fetches
 * one by its QueryID key, and enumeration runs a WQL query and wraps every result. SMSQuery copies
 * the stored properties into plain fields through Load, which also turns the target class name and
 * the collection-limit string into the two enums. Save fetches the instance again, writes the
 * fields back using the reverse mappings and puts it. Every server call goes through the owning
 * SMSProvider's Connection and Context.
 */
using System.Collections;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation {
	/// <summary>
	/// Represents a query object type supported by a Configuration Manager query.
	/// </summary>
	public enum QueryObjectTypes
	{
		/// <summary>
		/// Advertisement
		/// </summary>
		Advertisement = 1,
		/// <summary>
		/// Collection
		/// </summary>
		Collection = 5,
		/// <summary>
		/// Package
		/// </summary>
		Package = 2097157,
		/// <summary>
		/// Program
		/// </summary>
		Program = 2097158,
		/// <summary>
		/// Site
		/// </summary>
		Site = 2,
		/// <summary>
		/// Software Metering rule
		/// </summary>
		SoftwareMeteringRule = 2097159,
		/// <summary>
		/// Software product compliance information
		/// </summary>
		SoftwareProductCompliance = 2097168,
		/// <summary>
		/// System resource
		/// </summary>
		SystemResource = 4,
		/// <summary>
		/// Unspecified
		/// </summary>
		Unspecified = 0,
		/// <summary>
		/// User group resource
		/// </summary>
		UserGroupResource = 15,
		/// <summary>
		/// User resource
		/// </summary>
		UserResource = 14
	}

	/// <summary>
	/// Represents a collection limiting type supported by a Configuration Manager query.
	/// </summary>
	public enum CollectionLimitingTypes
	{
		/// <summary>
		/// The query limits the scope of its results to a specific collection.
		/// </summary>
		LimitToCollection = 2,
		/// <summary>
		/// The query results are limited to the collection specified when the query is run, or a user may enter a collection when the query is run.
		/// </summary>
		Prompt = 1,
		/// <summary>
		/// The query results are not limited to a specific collection.
		/// </summary>
		NoLimit = 0,
	}

	/// <summary>
	/// Represents a collection of Configuration Manager queries.
	/// </summary>
	/// <remarks>
	/// <para>Queries are collected on the SMSProvider object under Queries. To access the query collection, use the SMSProvider.Queries property.</para>
	/// </remarks>
	public class SMSQueries :IEnumerable
	{
		/// <summary>
		/// Set once by the internal constructor and passed to every SMSQuery this collection
		/// builds, so all of them share the provider's connection and context.
		/// </summary>
		private SMSProvider m_oProvider=null;

		/// <summary>
		/// Constructs a new instance of an SMSQueries, which is a collection of Configuration Manager queries.
		/// </summary>
		/// <param name="oProvider">The SMSProvider object the new SMSQueries collection is associated with.</param>
		/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSQuery"/>
		/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSQueries"/>
		internal SMSQueries(SMSProvider oProvider)
		{
			m_oProvider=oProvider;
		}
		/// <summary>
		/// Creates a new query.
		/// </summary>
		/// <param name="sName">The name of the new query.</param>
		/// <returns>An SMSQuery object representing the new query.</returns>
		/// <remarks>
		/// <para>After creating a query, be sure to call <see cref="Microsoft.SystemsManagementServer.Automation.SMSQuery.Save"/> on the query object in order to make the new query persist in Configuration Manager.</para>
		/// </remarks>
		public SMSQuery Create(string sName)
		{
			// The SMSQuery constructor used here already puts the new instance on the server
			// holding just the name, so the query exists before Save is called. Save then writes
			// the comment, expression, target class and collection limit.
			return new SMSQuery(m_oProvider, sName);
		}
		/// <summary>
		/// Retrieves a specified Configuration Manager query.
		/// </summary>
		/// <param name="sQueryID">The QueryID of the query to retrieve. To discover QueryIDs, iterate over the collection using a For-Each loop.</param>
		/// <returns>An SMSQuery object representing the specified Configuration Manager query.</returns>
		public SMSQuery Get(string sQueryID)
		{
			string sInstancePath;
			ManagementObject oQuery;
			// Builds a WMI object path keyed by the string QueryID in double quotes; for an ID X1
			// the path is SMS_Query.QueryID="X1".
			sInstancePath="SMS_Query.QueryID=\"" + sQueryID + "\"";
			// Each call makes one round trip and returns a new SMSQuery. Two Gets for the same ID
			// therefore give independent copies, and their Save calls overwrite one another in the
			// order they are made.
			oQuery=m_oProvider.Connection.GetObject(sInstancePath, m_oProvider.Context);
			return new SMSQuery(m_oProvider, oQuery);
		}
		/// <summary>
		/// Deletes the specifed Configuration Manager query
		/// </summary>
		/// <param name="oQuery">An SMSQuery object representing the Configuration Manager query to delete.</param>
		public void Delete(SMSQuery oQuery)
		{
			// Delegates to the query's own Delete, which removes the server instance by QueryID.
			// The SMSQuery object keeps its fields but no longer matches a stored query.
			oQuery.Delete();
		}
		/// <summary>
		/// Returns a IEnumerator object used to enumerate all the queries in the collection. Do not call this method directly; instead, iterate over the collection using a For Each loop.
		/// </summary>
		/// <returns>An IEnumerator used to enumerate all the queries in the collection.</returns>
		public IEnumerator GetEnumerator()
		{
			// Each enumeration queries the server afresh and copies every result into a list
			// before returning, so the loop sees a snapshot. Queries created or deleted during the
			// loop do not show up, and two enumerations cost two round trips.
			ArrayList alQueries=new ArrayList(); 
			ManagementObjectCollection oMOs=m_oProvider.Connection.ExecuteQuery("SELECT * FROM SMS_Query");
			foreach (ManagementObject oMO in oMOs)
			{
				alQueries.Add(new SMSQuery(m_oProvider, oMO));
			}
			return alQueries.GetEnumerator();
		}
	}

	/// <summary>
	/// Represents a Configuration Manager query.
	/// </summary>
	/// <remarks>
	/// <para>Queries are not instantiated directly. The preferred method for creating a query is invoking the <see cref="Microsoft.SystemsManagementServer.Automation.SMSQueries.Create"/>  method on the SMSQueries collection or the <see cref="Microsoft.SystemsManagementServer.Automation.SMSProvider.CreateQuery(string)"/>  method on the SMSProvider object. Alternatively, you can retrieve an existing Configuration Manager query by using the <see cref="Microsoft.SystemsManagementServer.Automation.SMSQueries.Get(string)"/> method on the SMSQueries collection or the <see cref="Microsoft.SystemsManagementServer.Automation.SMSProvider.GetQuery(string)"/> method on the SMSProvider object.</para>
	/// <para>You may inspect and modify the properties of a query as needed once it is created or retrieved. To save changes made to a query object and persist them in Configuration Manager, invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSQuery.Save"/> method of the SMSQuery object. To delete a query, invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSQueries.Delete"/> method of the SMSQueries collection or invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSQuery.Delete"/> method of an SMSQuery object representing the query you wish to delete.</para>
	/// </remarks>
	/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSQueries"/>
	/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSProvider"/>
	/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSReport"/>
	/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSReports"/>
	public class SMSQuery
	{
		/// <summary>
		/// These fields are shared by Load, Save and Delete. m_sQueryID is the key that Save and
		/// Delete use to find the stored instance again, and only Load sets it; m_oSecurity stays
		/// null until Security is first read.
		/// </summary>
		private SMSProvider m_oProvider=null;
		private SMSQueryInstancePermissions m_oSecurity=null;
		private string m_sQueryID;
		/// <summary>
		/// Gets the SMSProvider instance to which the query is attached.
		/// </summary>
		public SMSProvider Provider
		{
			get
			{
				return m_oProvider;
			}
		}
		/// <summary>
		/// Gets the name of the query.
		/// </summary>
		public string Name;
		/// <summary>
		/// Gets or sets a descriptive comment for the query.
		/// </summary>
		public string Comment;

		/// <summary>
		/// Gets the Configuration Manager unique ID for the query.
		/// </summary>
		public string QueryID
		{
			get
			{
				return m_sQueryID;
			}
		}
		/// <summary>
		/// Gets or sets a values specifying the Configuration Manager objects the query references.
		/// </summary>
		public QueryObjectTypes ObjectType;
		/// <summary>
		/// Gets or sets the SQL fragment of the query
		/// </summary>
		public string SQLExpression;
		/// <summary>
		/// Gets or sets values specifying what kind of collection limit, if any, is assigned to the query.
		/// </summary>
		public CollectionLimitingTypes CollectionLimit;
		/// <summary>
		/// Gets the collection ID if <see cref="CollectionLimit"/> is set to LimitToCollection.
		/// </summary>
		public string LimitToCollectionID;

		/// <summary>
		/// Retrieves an SMSQueryInstancePermissions object representing the permissions assigned to the query.
		/// </summary>
		public SMSQueryInstancePermissions Security
		{
			get
			{
				// Built on first read from the QueryID held at that moment and then cached, so
				// every later read returns the same permissions object.
				if (m_oSecurity==null)
					m_oSecurity=new SMSQueryInstancePermissions(m_oProvider, m_sQueryID);
				return m_oSecurity;
			}
		}

		/// <summary>
		/// Constructs a new instance of an SMSQuery, which represents a Configuration Manager query.
		/// </summary>
		/// <param name="sName">The name of the query.</param>
		/// <param name="oProvider">The SMSProvider instance to which the query belongs.</param>
		/// <remarks>
		/// <para>Queries are not instantiated directly. The preferred method for creating a query is invoking the <see cref="Microsoft.SystemsManagementServer.Automation.SMSQueries.Create"/>  method on the SMSQueries collection or the <see cref="Microsoft.SystemsManagementServer.Automation.SMSProvider.CreateQuery(string)"/>  method of the SMSProvider object. Alternatively, you can retrieve an existing Configuration Manager query by using the <see cref="Microsoft.SystemsManagementServer.Automation.SMSQueries.Get(string)"/> method of the SMSQueries collection or the <see cref="Microsoft.SystemsManagementServer.Automation.SMSProvider.GetQuery(string)"/> method of the SMSProvider object.</para>
		/// <para>You may inspect and modify the properties of a query as needed once it is created or retrieved. To save changes made to an query object and persist them in Configuration Manager, invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSQuery.Save"/> method of the SMSQuery object. To delete a query, invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSQueries.Delete"/> method of the SMSQueries collection or invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSQuery.Delete"/> method of an SMSQuery object representing the query you wish to delete.</para>
		/// </remarks>
		/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSQueries"/>
		/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSProvider"/>
		internal SMSQuery(SMSProvider oProvider, string sName)
		{
			ManagementObject oQuery;
			m_oProvider=oProvider;
			// Creates an empty SMS_Query instance, sets only Name and puts it straight away, and
			// the server assigns the QueryID. The relative path returned by Put is used to fetch
			// the stored copy, so Load can read that ID and any other values the stored instance
			// holds.
			oQuery=m_oProvider.Connection.CreateInstance("SMS_Query");
			oQuery.SetPropertyValue("Name", sName);
			string sInstancePath=oQuery.Put(new PutOptions(m_oProvider.Context)).RelativePath;
			oQuery=m_oProvider.Connection.GetObject(sInstancePath, m_oProvider.Context);
			Load(oQuery);
		}
		/// <summary>
		/// Constructs a new instance of an SMSQuery, which represents a Configuration Manager query.
		/// </summary>
		/// <param name="oProvider">The SMSProvider instance to which the query belongs.</param>
		/// <param name="oQuery">The management object representing the Configuration Manager query.</param>
		/// <remarks>
		/// <para>Queries are not instantiated directly. The preferred method for creating a query is invoking the <see cref="Microsoft.SystemsManagementServer.Automation.SMSQueries.Create"/>  method on the SMSQueries collection or the <see cref="Microsoft.SystemsManagementServer.Automation.SMSProvider.CreateQuery(string)"/>  method of the SMSProvider object. Alternatively, you can retrieve an existing Configuration Manager query by using the <see cref="Microsoft.SystemsManagementServer.Automation.SMSQueries.Get(string)"/> method of the SMSQueries collection or the <see cref="Microsoft.SystemsManagementServer.Automation.SMSProvider.GetQuery(string)"/> method of the SMSProvider object.</para>
		/// <para>You may inspect and modify the properties of a query as needed once it is created or retrieved. To save changes made to an query object and persist them in Configuration Manager, invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSQuery.Save"/> method of the SMSQuery object. To delete a query, invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSQueries.Delete"/> method of the SMSQueries collection or invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSQuery.Delete"/> method of an SMSQuery object representing the query you wish to delete.</para>
		/// </remarks>
		/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSQueries"/>
		/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSProvider"/>
		internal SMSQuery(SMSProvider oProvider, ManagementObject oQuery)
		{
			// Wraps an instance that has already been fetched, as Get and enumeration do, so no
			// extra server call is made.
			m_oProvider=oProvider;
			Load(oQuery);
		}
		private void Load(ManagementObject oQuery)
		{
			// Copies the stored properties into the public fields. The server's Comments and
			// Expression properties feed Comment and SQLExpression, and QueryID becomes the key
			// used by Save and Delete.
			Name=(string)oQuery.GetPropertyValue("Name");
			Comment=(string)oQuery.GetPropertyValue("Comments");
			SQLExpression=(string)oQuery.GetPropertyValue("Expression");
			m_sQueryID=(string)oQuery.GetPropertyValue("QueryID");
			string sClassName=(string)oQuery.GetPropertyValue("TargetClassName");
			// Maps the stored target class name to QueryObjectTypes. Save holds the reverse table,
			// so both switches must be changed together when a type is added. For example,
			// SMS_R_User loads as UserResource and is written back as SMS_R_User.
			switch (sClassName)
			{
				case "SMS_Advertisement":
					ObjectType=QueryObjectTypes.Advertisement;
					break;
				case "SMS_Collection":
					ObjectType=QueryObjectTypes.Collection;
					break;
				case "SMS_Package":
					ObjectType=QueryObjectTypes.Package;
					break;
				case "SMS_Program":
					ObjectType=QueryObjectTypes.Program;
					break;
				case "SMS_Site":
					ObjectType=QueryObjectTypes.Site;
					break;
				case "SMS_MeteredProductRule":
					ObjectType=QueryObjectTypes.SoftwareMeteringRule;
					break;
				case "SMS_SoftwareProductCompliance":
					ObjectType=QueryObjectTypes.SoftwareProductCompliance;
					break;
				case "SMS_R_System":
					ObjectType=QueryObjectTypes.SystemResource;
					break;
				case "SMS_R_UserGroup":
					ObjectType=QueryObjectTypes.UserGroupResource;
					break;
				case "SMS_R_User":
					ObjectType=QueryObjectTypes.UserResource;
					break;
				default:
					// A class name missing from the table, or a null one, yields Unspecified, and
					// Save then writes an empty TargetClassName for it.
					ObjectType=QueryObjectTypes.Unspecified;
					break;
			}
			string sCollectionID=(string)oQuery.GetPropertyValue("LimitToCollectionID");
			// Cleared first so that only the LimitToCollection branch leaves a value in it; the
			// stored property encodes all three kinds of limit in one string.
			LimitToCollectionID="";
			// The literal <Prompt> means the collection is chosen when the query runs, an empty
			// or null string means no limit, and any other text is a collection ID. For instance,
			// a stored value X1 gives LimitToCollection with LimitToCollectionID set to X1.
			if (sCollectionID=="<Prompt>")
				CollectionLimit=CollectionLimitingTypes.Prompt;
			else if (sCollectionID==null || sCollectionID.Length==0)
				CollectionLimit=CollectionLimitingTypes.NoLimit;
			else
			{
				CollectionLimit=CollectionLimitingTypes.LimitToCollection;
				LimitToCollectionID=sCollectionID;
			}
		}

		/// <summary>
		/// Saves changes made to the query and persists them to Configuration Manager.
		/// </summary>
		public void Save()
		{
			string sInstancePath;
			ManagementObject oQuery;
			// Save starts from a fresh copy of the stored instance found by QueryID, so properties
			// this class does not track keep their stored values and only the fields set below are
			// replaced.
			sInstancePath="SMS_Query.QueryID=\"" + m_sQueryID + "\"";
			oQuery=m_oProvider.Connection.GetObject(sInstancePath, m_oProvider.Context);
			oQuery.SetPropertyValue("Name", Name);
			oQuery.SetPropertyValue("Comments", Comment);
			oQuery.SetPropertyValue("Expression", SQLExpression);
			// Starts empty, so Unspecified, which has no case below, writes an empty target class.
			string sClass="";
			switch (ObjectType)
			{
				case QueryObjectTypes.Advertisement:
					sClass="SMS_Advertisement";
					break;
				case QueryObjectTypes.Collection:
					sClass="SMS_Collection";
					break;
				case QueryObjectTypes.Package:
					sClass="SMS_Package";
					break;
				case QueryObjectTypes.Program:
					sClass="SMS_Program";
					break;
				case QueryObjectTypes.Site:
					sClass="SMS_Site";
					break;
				case QueryObjectTypes.SoftwareMeteringRule:
					sClass="SMS_MeteredProductRule";
					break;
				case QueryObjectTypes.SoftwareProductCompliance:
					sClass="SMS_SoftwareProductCompliance";
					break;
				case QueryObjectTypes.SystemResource:
					sClass="SMS_R_System";
					break;
				case QueryObjectTypes.UserGroupResource:
					sClass="SMS_R_UserGroup";
					break;
				case QueryObjectTypes.UserResource:
					sClass="SMS_R_User";
					break;
			}
			oQuery.SetPropertyValue("TargetClassName", sClass);
			// This reverses the decoding in Load: NoLimit has no case and writes the empty string,
			// Prompt writes <Prompt>, and LimitToCollection writes LimitToCollectionID as it
			// stands. Setting LimitToCollectionID alone therefore has no effect unless
			// CollectionLimit is LimitToCollection.
			string sLimitingID="";
			switch (CollectionLimit)
			{
				case CollectionLimitingTypes.LimitToCollection:
					sLimitingID=LimitToCollectionID;
					break;
				case CollectionLimitingTypes.Prompt:
					sLimitingID="<Prompt>";
					break;
			}
			oQuery.SetPropertyValue("LimitToCollectionID", sLimitingID);
			// Nothing reaches the server until this Put, and the local fields are not refreshed
			// from the server afterwards.
			oQuery.Put(new PutOptions(m_oProvider.Context));
		}

		/// <summary>
		/// Deletes the query and removes it from Configuration Manager.
		/// </summary>
		public void Delete()
		{
			string sInstancePath;
			// Deletes by the same QueryID path that Get and Save use; the fields of this object
			// are left as they were.
			sInstancePath="SMS_Query.QueryID=\"" + m_sQueryID + "\"";
			m_oProvider.Connection.DeleteObject(sInstancePath, m_oProvider.Context);
		}
	}
}
