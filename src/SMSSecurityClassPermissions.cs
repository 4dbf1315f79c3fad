/*
 * Reads and changes the per-user default permissions for a whole class of secured objects. These
 * are stored as SMS_UserClassPermissions entries keyed by ObjectKey and UserName. The base class
 * reads the class's AvailableClassPermissions mask from SMS_SecuredObject once, at construction,
 * and masks every write with it. Each derived class fixes one SecurityObjectKeys value, exposes
 * the internal base methods publicly with a typed permissions class, and adds GetAllPermissions to
 * read every user's mask in one query. All instances share the provider they were built with and
 * use its connection and context for every call.
 */
using System;
using System.Management;
using System.Collections;
using System.Collections.Specialized;

namespace Microsoft.SystemsManagementServer.Automation {
	/// <summary>
	/// Contains methods to access the Default class security for a given class of instances (such as reports or packages)
	/// </summary>
	public class SMSSecurityClassPermissions {
		/// <summary>
		/// A variable to store the provider that permissions for this object is being represented for.
		/// Used so we can touch the database via the WMI objects stored there, we use this provider versus
		/// other object variables so that the object can work independently while all referring to the same context 
		/// (in case the provider used to create the object is thrown out or goes away).
		/// </summary>
		internal SMSProvider m_oProvider;

		/// <summary>
		/// The key for this class as defined in the SecurityObjectKeys enumeration:
		/// Some of these keys might represent which version of SMS WMI SDK the object is based off of, not
		/// an SMS version itself (Some classes such as queries exist in both SMS 2.0 and SMS 2003, yet they have different keys since
		/// they're based off of the different versions of the WMI SDK; SMS 2003 didn't change the permissions structure).
		/// </summary>
		internal SecurityObjectKeys m_eObjectKey;

		/// <summary>
		/// The instance permissions available to add to this class default
		/// </summary>
		internal int m_iAvailableClassPermissions;

		/// <summary>
		/// Gets the object reference and figures out what object it is based on the provider and object key information being used.
		/// </summary>
		/// <param name="oProvider">The provider in which this object, and all future dependancies of this object, will use to retrive any objects necessary</param>
		/// <param name="eObjectKey">The object key of the object type we're trying to create</param>
		internal SMSSecurityClassPermissions(SMSProvider oProvider, SecurityObjectKeys eObjectKey) {

			// Store the variables
			m_oProvider = oProvider;
			// The key is fixed for the life of the object, and every path and query below is built
			// from its integer value.
			m_eObjectKey = eObjectKey;

			// The available mask is read only in this constructor, so a later change to
			// AvailableClassPermissions on the server is not seen until a new object is built.
			ManagementObject oObject;

			// Query for this object's WMI object:
			oObject = m_oProvider.Connection.GetObject("SMS_SecuredObject.ObjectKey=" + (int) m_eObjectKey);

			// Get available permissions to this instance
			m_iAvailableClassPermissions = Convert.ToInt32(oObject.GetPropertyValue("AvailableClassPermissions"));
		}

		/// <summary>
		/// Sets security for a particular user on this object.
		/// </summary>
		/// <remarks>Provides default access security base implementation, modified for each object type</remarks>
		/// <param name="sUser">User to apply security on</param>
		/// <param name="oPermissions">Permissions to use while applying security</param>
		internal void SetUserPermissions(string sUser, SMSSecurityPermissions oPermissions) {
			
			// Example: with an available mask of 0x0F and requested bits 0x31, only 0x01 is
			// written. A masked result of 0 is still written as an entry.
			int iObjectPermissions;
			ManagementObject oNewReferenceObject;

			// Truncate the permissions based upon the scope of this object, to avoid unneccessarily medling with permissions that are not valid for this object
			iObjectPermissions = m_iAvailableClassPermissions & oPermissions.m_iPermissions;

			// Create a new reference object
			oNewReferenceObject = m_oProvider.Connection.CreateInstance("SMS_UserClassPermissions");
			// ClassPermissions, ObjectKey and UserName make up the whole entry. ObjectKey and
			// UserName are the same pair that GetUserPermissions and DeleteUserPermissions use to
			// find it.
			oNewReferenceObject.SetPropertyValue("ClassPermissions", iObjectPermissions);
			oNewReferenceObject.SetPropertyValue("ObjectKey", (int) m_eObjectKey);
			oNewReferenceObject.SetPropertyValue("UserName", sUser);
			// PutOptions receives only the provider's context, so its PutType stays at the default
			// UpdateOrCreate, and an existing entry for this user and key is replaced rather than
			// duplicated.
			oNewReferenceObject.Put(new PutOptions(m_oProvider.Context));
		}

		/// <summary>
		/// Returns the permissions (defaults) for this object type on the specified user
		/// </summary>
		/// <remarks>Provides default access security base implementation, modified for each object type</remarks>
		/// <param name="sUser">User associated with the desired permissions</param>
		/// <returns>Permissions to use for the specified user</returns>
		internal SMSSecurityPermissions GetUserPermissions(string sUser) {
			// Any ManagementException inside this block, including the one for a missing entry, is
			// answered with permissions 0 rather than rethrown.
			try {
				string sPath;
				ManagementObject oUserClassPermissions;
				int iPermissions;

				sPath = "SMS_UserClassPermissions.ObjectKey=" + (int) m_eObjectKey + ",UserName=\"" + SDKHelper.EscapeWMIString(sUser) + "\"";
				oUserClassPermissions = m_oProvider.Connection.GetObject(sPath);

				// Convert.ToInt32 turns a null ClassPermissions value into 0.
				iPermissions = Convert.ToInt32(oUserClassPermissions.GetPropertyValue("ClassPermissions"));
				return new SMSSecurityPermissions(iPermissions);
			} catch (ManagementException) {
				// Object not found, you have no permissions on it.
				return new SMSSecurityPermissions(0);
			}
		}

		/// <summary>
		/// Removes security on this object type from a specific user.
		/// </summary>
		/// <remarks>Provides default access security base implementation, modified for each object type</remarks>
		/// <param name="sUser">The user to remove security on</param>
		internal void DeleteUserPermissions(string sUser) {
			string sPath;

			// Uses the same ObjectKey and UserName path as GetUserPermissions, so a delete always
			// addresses the entry a read would find.
			sPath = "SMS_UserClassPermissions.ObjectKey=" + (int) m_eObjectKey + ",UserName=\"" + SDKHelper.EscapeWMIString(sUser) + "\"";
			// Nothing here catches a failure from DeleteObject, so how a missing entry is reported
			// depends on that call.
			m_oProvider.Connection.DeleteObject(sPath, m_oProvider.Context);
		}

		/// <summary>
		/// Gets all users with permissions on the specified object type.
		/// </summary>
		/// <remarks>Provides default access security base implementation, modified for each object type</remarks>
		/// <returns></returns>
		internal StringCollection GetAllUsers() {
			string sWql;
			ManagementObjectCollection oCol;
			
			// Only UserName is selected and the only filter is the integer key, so every user with
			// a default entry for this class is returned.
			sWql = "SELECT UserName FROM SMS_UserClassPermissions WHERE ObjectKey=" + (int) m_eObjectKey;
			oCol = m_oProvider.Connection.ExecuteQuery(sWql);

			StringCollection scUsers;
			string sUser;

			scUsers = new StringCollection();

			// Names are added in the order the query returns them, and a query with no rows gives
			// an empty collection.
			foreach(ManagementObject oReferenceObject in oCol) {
				sUser = (string) oReferenceObject.GetPropertyValue("UserName");
				scUsers.Add(sUser);
			}

			return scUsers;
		}
	}

	/// <summary>
	/// Provides Access to Package permissions
	/// </summary>
	public class SMSPackageClassPermissions : SMSSecurityClassPermissions {
		/// <summary>
		/// Initializes SECURED_OBJECT ObjectKey variable to reference this object.
		/// </summary>
		/// <param name="oProvider">The provider context to use to read the internal objects off of in the future, this becomes a part 
		/// of this objects internal structures so that this object can be referenced even in the case the provider it was created from
		/// no longer exists (disposed of etc).
		/// </param>
		internal SMSPackageClassPermissions(SMSProvider oProvider) : base(oProvider, SecurityObjectKeys.Packages) {
		}

		/// <summary>
		/// Sets permissions for a user on the current object.
		/// </summary>
		/// <param name="sUser">Which user to set permissions for, if they already have permissions, this command overwrites their previous permissions configuration.</param>
		/// <param name="oPermissions">The permissions that will be assigned to the user selected.</param>
		public void SetUserPermissions(string sUser, SMSPackagePermissions oPermissions) {
			// Passes the typed permissions where the base expects SMSSecurityPermissions. The base
			// masks them with the package class mask before writing, so bits that are not valid
			// for packages are dropped.
			base.SetUserPermissions(sUser, oPermissions);
		}

		/// <summary>
		/// Gets permissions on the current object for a specific user.
		/// </summary>
		/// <param name="sUser">The user to retrieve this information on.</param>
		/// <returns>The permissions the user has with this object.</returns>
		public SMSPackagePermissions GetUserPermissions(string sUser) {
			// Wraps the base answer in the package permissions type; that answer is 0 when the
			// lookup fails.
			return new SMSPackagePermissions(base.GetUserPermissions(sUser));
		}

		/// <summary>
		/// Removes permissions from a user on the current object.
		/// </summary>
		/// <param name="sUser">The user to remove the permissions from.</param>
		public void DeleteUserPermissions(string sUser) {
			// Removes only this user's package default, leaving entries under other object keys
			// untouched.
			base.DeleteUserPermissions (sUser);
		}

		/// <summary>
		/// Returns a list of all users with permissions to the current object.
		/// </summary>
		/// <returns>All defined users with permissions on the current object</returns>
		public StringCollection GetAllUsers() {
			// Returns the same list as the base method, filtered to the Packages key.
			return base.GetAllUsers();
		}

		/// <summary>
		/// Creates a hashtable of users and permissions for each user.
		/// </summary>
		/// <returns>Hashtable with key as user and value as permissions of that user</returns>
		public Hashtable GetAllPermissions() {
			string sWQL;
			ManagementObjectCollection oCol;
			
			// One query returns both columns for every user with a package default, which avoids a
			// GetUserPermissions call per user.
			sWQL = "SELECT UserName, ClassPermissions FROM SMS_UserClassPermissions WHERE ObjectKey=" + (int) m_eObjectKey;
			oCol = m_oProvider.Connection.ExecuteQuery(sWQL);

			Hashtable htUsers;
			string sUser;
			int iPermissions;

			htUsers = new Hashtable();

			// Hashtable.Add throws on a repeated name, but entries are keyed by ObjectKey and
			// UserName, so one key's rows name each user once. Lookups in the default Hashtable
			// are case-sensitive, so callers must use names exactly as returned.
			foreach(ManagementObject oReferenceObject in oCol) {
				sUser = (string) oReferenceObject.GetPropertyValue("UserName");
				iPermissions = Convert.ToInt32(oReferenceObject.GetPropertyValue("ClassPermissions"));
				// Each value is the stored ClassPermissions as read, with no mask applied.
				htUsers.Add(sUser, new SMSPackagePermissions(iPermissions));
			}

			// Returns an empty table when no user has a package default.
			return htUsers;
		}
	}
	
	/// <summary>
	/// Provides Access to Collection permissions
	/// </summary>
	public class SMSCollectionClassPermissions : SMSSecurityClassPermissions {
		/// <summary>
		/// Initializes SECURED_OBJECT ObjectKey variable to reference this object.
		/// </summary>
		/// <param name="oProvider">The provider context to use to read the internal objects off of in the future, this becomes a part 
		/// of this objects internal structures so that this object can be referenced even in the case the provider it was created from
		/// no longer exists (disposed of etc).
		/// </param>
		internal SMSCollectionClassPermissions(SMSProvider oProvider) : base(oProvider, SecurityObjectKeys.Collections) {
		}

		/// <summary>
		/// Sets permissions for a user on the current object.
		/// </summary>
		/// <param name="sUser">Which user to set permissions for, if they already have permissions, this command overwrites their previous permissions configuration.</param>
		/// <param name="oPermissions">The permissions that will be assigned to the user selected.</param>
		public void SetUserPermissions(string sUser, SMSCollectionPermissions oPermissions) {
			// Writing through the base masks the collection permissions with the class mask read
			// at construction.
			base.SetUserPermissions(sUser, oPermissions);
		}

		/// <summary>
		/// Gets permissions on the current object for a specific user.
		/// </summary>
		/// <param name="sUser">The user to retrieve this information on.</param>
		/// <returns>The permissions the user has with this object.</returns>
		public SMSCollectionPermissions GetUserPermissions(string sUser) {
			// A user with no collection default, or any lookup error, comes back as collection
			// permissions built from 0.
			return new SMSCollectionPermissions(base.GetUserPermissions(sUser));
		}

		/// <summary>
		/// Removes permissions from a user on the current object.
		/// </summary>
		/// <param name="sUser">The user to remove the permissions from.</param>
		public void DeleteUserPermissions(string sUser) {
			// Deletes the single entry addressed by the Collections key and this user name.
			base.DeleteUserPermissions (sUser);
		}

		/// <summary>
		/// Returns a list of all users with permissions to the current object.
		/// </summary>
		/// <returns>All defined users with permissions on the current object</returns>
		public StringCollection GetAllUsers() {
			return base.GetAllUsers();
		}

		/// <summary>
		/// Creates a hashtable of users and permissions for each user.
		/// </summary>
		/// <returns>Hashtable with key as user and value as permissions of that user</returns>
		public Hashtable GetAllPermissions() {
			string sWQL;
			ManagementObjectCollection oCol;
			
			// This query matches the one in the other GetAllPermissions methods, apart from the
			// key value inherited from the base.
			sWQL = "SELECT UserName, ClassPermissions FROM SMS_UserClassPermissions WHERE ObjectKey=" + (int) m_eObjectKey;
			oCol = m_oProvider.Connection.ExecuteQuery(sWQL);

			Hashtable htUsers;
			string sUser;
			int iPermissions;

			htUsers = new Hashtable();

			foreach(ManagementObject oReferenceObject in oCol) {
				sUser = (string) oReferenceObject.GetPropertyValue("UserName");
				iPermissions = Convert.ToInt32(oReferenceObject.GetPropertyValue("ClassPermissions"));
				// Each stored mask becomes a new SMSCollectionPermissions, keyed by the user name
				// exactly as the server returns it.
				htUsers.Add(sUser, new SMSCollectionPermissions(iPermissions));
			}

			// Each call builds a fresh table, so later changes on the server are not reflected in
			// a table already returned.
			return htUsers;
		}
	}
	
	///<summary>
	///Provides Access to Advertisement Permissions
	///</summary>
	public class SMSAdvertisementClassPermissions : SMSSecurityClassPermissions {
		/// <summary>
		/// Initializes SECURED_OBJECT ObjectKey variable to reference this object.
		/// </summary>
		/// <param name="oProvider">The provider context to use to read the internal objects off of in the future, this becomes a part 
		/// of this objects internal structures so that this object can be referenced even in the case the provider it was created from
		/// no longer exists (disposed of etc).
		/// </param>
		internal SMSAdvertisementClassPermissions(SMSProvider oProvider) : base(oProvider, SecurityObjectKeys.Advertisements) {
		}

		/// <summary>
		/// Sets permissions for a user on the current object.
		/// </summary>
		/// <param name="sUser">Which user to set permissions for, if they already have permissions, this command overwrites their previous permissions configuration.</param>
		/// <param name="oPermissions">The permissions that will be assigned to the user selected.</param>
		public void SetUserPermissions(string sUser, SMSAdvertisementPermissions oPermissions) {
			// The base clears bits outside the advertisement class mask before the entry is
			// written.
			base.SetUserPermissions(sUser, oPermissions);
		}

		/// <summary>
		/// Gets permissions on the current object for a specific user.
		/// </summary>
		/// <param name="sUser">The user to retrieve this information on.</param>
		/// <returns>The permissions the user has with this object.</returns>
		public SMSAdvertisementPermissions GetUserPermissions(string sUser) {
			// Wraps the base result, so a missing entry yields advertisement permissions with no
			// bits set.
			return new SMSAdvertisementPermissions(base.GetUserPermissions(sUser));
		}

		/// <summary>
		/// Removes permissions from a user on the current object.
		/// </summary>
		/// <param name="sUser">The user to remove the permissions from.</param>
		public void DeleteUserPermissions(string sUser) {
			// Removes the entry for this user under the Advertisements key only.
			base.DeleteUserPermissions (sUser);
		}

		/// <summary>
		/// Returns a list of all users with permissions to the current object.
		/// </summary>
		/// <returns>All defined users with permissions on the current object</returns>
		public StringCollection GetAllUsers() {
			return base.GetAllUsers();
		}

		/// <summary>
		/// Creates a hashtable of users and permissions for each user.
		/// </summary>
		/// <returns>Hashtable with key as user and value as permissions of that user</returns>
		public Hashtable GetAllPermissions() {
			string sWQL;
			ManagementObjectCollection oCol;
			
			// Here m_eObjectKey holds SecurityObjectKeys.Advertisements, which the constructor set
			// once.
			sWQL = "SELECT UserName, ClassPermissions FROM SMS_UserClassPermissions WHERE ObjectKey=" + (int) m_eObjectKey;
			oCol = m_oProvider.Connection.ExecuteQuery(sWQL);

			Hashtable htUsers;
			string sUser;
			int iPermissions;

			htUsers = new Hashtable();

			// Rows are read in query order, and a null ClassPermissions converts to 0.
			foreach(ManagementObject oReferenceObject in oCol) {
				sUser = (string) oReferenceObject.GetPropertyValue("UserName");
				iPermissions = Convert.ToInt32(oReferenceObject.GetPropertyValue("ClassPermissions"));
				htUsers.Add(sUser, new SMSAdvertisementPermissions(iPermissions));
			}

			// Each call queries the server again and builds a new table.
			return htUsers;
		}
	}
	
	/// <summary>
	/// Provides Access to Site Permissions
	/// </summary>
	public class SMSSiteClassPermissions : SMSSecurityClassPermissions {
		/// <summary>
		/// Initializes SECURED_OBJECT ObjectKey variable to reference this object.
		/// </summary>
		/// <param name="oProvider">The provider context to use to read the internal objects off of in the future, this becomes a part 
		/// of this objects internal structures so that this object can be referenced even in the case the provider it was created from
		/// no longer exists (disposed of etc).
		/// </param>
		internal SMSSiteClassPermissions(SMSProvider oProvider) : base(oProvider, SecurityObjectKeys.Sites) {
		}

		/// <summary>
		/// Sets permissions for a user on the current object.
		/// </summary>
		/// <param name="sUser">Which user to set permissions for, if they already have permissions, this command overwrites their previous permissions configuration.</param>
		/// <param name="oPermissions">The permissions that will be assigned to the user selected.</param>
		public void SetUserPermissions(string sUser, SMSSitePermissions oPermissions) {
			// The site permissions are masked with the site class mask; if the result is 0, an
			// entry with no permissions is still stored.
			base.SetUserPermissions(sUser, oPermissions);
		}

		/// <summary>
		/// Gets permissions on the current object for a specific user.
		/// </summary>
		/// <param name="sUser">The user to retrieve this information on.</param>
		/// <returns>The permissions the user has with this object.</returns>
		public SMSSitePermissions GetUserPermissions(string sUser) {
			// Builds site permissions from the base result, which is 0 when the lookup fails.
			return new SMSSitePermissions(base.GetUserPermissions(sUser));
		}

		/// <summary>
		/// Removes permissions from a user on the current object.
		/// </summary>
		/// <param name="sUser">The user to remove the permissions from.</param>
		public void DeleteUserPermissions(string sUser) {
			// Deletion goes through the provider's connection and context held by the base.
			base.DeleteUserPermissions (sUser);
		}

		/// <summary>
		/// Returns a list of all users with permissions to the current object.
		/// </summary>
		/// <returns>All defined users with permissions on the current object</returns>
		public StringCollection GetAllUsers() {
			return base.GetAllUsers();
		}

		/// <summary>
		/// Creates a hashtable of users and permissions for each user.
		/// </summary>
		/// <returns>Hashtable with key as user and value as permissions of that user</returns>
		public Hashtable GetAllPermissions() {
			string sWQL;
			ManagementObjectCollection oCol;
			
			// Reads only the rows for the Sites key; the ObjectKey filter excludes defaults for
			// other object types.
			sWQL = "SELECT UserName, ClassPermissions FROM SMS_UserClassPermissions WHERE ObjectKey=" + (int) m_eObjectKey;
			oCol = m_oProvider.Connection.ExecuteQuery(sWQL);

			Hashtable htUsers;
			string sUser;
			int iPermissions;

			htUsers = new Hashtable();

			foreach(ManagementObject oReferenceObject in oCol) {
				sUser = (string) oReferenceObject.GetPropertyValue("UserName");
				iPermissions = Convert.ToInt32(oReferenceObject.GetPropertyValue("ClassPermissions"));
				// Hashtable.Add rejects a second row with the same name by throwing
				// ArgumentException.
				htUsers.Add(sUser, new SMSSitePermissions(iPermissions));
			}

			return htUsers;
		}
	}
	
	/// <summary>
	/// Provides Access to Query Permissions
	/// </summary>
	public class SMSQueryClassPermissions : SMSSecurityClassPermissions {
		/// <summary>
		/// Initializes SECURED_OBJECT ObjectKey variable to reference this object.
		/// </summary>
		/// <param name="oProvider">The provider context to use to read the internal objects off of in the future, this becomes a part 
		/// of this objects internal structures so that this object can be referenced even in the case the provider it was created from
		/// no longer exists (disposed of etc).
		/// </param>
		internal SMSQueryClassPermissions(SMSProvider oProvider) : base(oProvider, SecurityObjectKeys.Queries) {
		}

		/// <summary>
		/// Sets permissions for a user on the current object.
		/// </summary>
		/// <param name="sUser">Which user to set permissions for, if they already have permissions, this command overwrites their previous permissions configuration.</param>
		/// <param name="oPermissions">The permissions that will be assigned to the user selected.</param>
		public void SetUserPermissions(string sUser, SMSQueryPermissions oPermissions) {
			// Queries share the base masking and write path; only the key and the permissions type
			// differ.
			base.SetUserPermissions(sUser, oPermissions);
		}

		/// <summary>
		/// Gets permissions on the current object for a specific user.
		/// </summary>
		/// <param name="sUser">The user to retrieve this information on.</param>
		/// <returns>The permissions the user has with this object.</returns>
		public SMSQueryPermissions GetUserPermissions(string sUser) {
			// A missing query default is reported as SMSQueryPermissions built from 0.
			return new SMSQueryPermissions(base.GetUserPermissions(sUser));
		}

		/// <summary>
		/// Removes permissions from a user on the current object.
		/// </summary>
		/// <param name="sUser">The user to remove the permissions from.</param>
		public void DeleteUserPermissions(string sUser) {
			// Removes the user's entry for the Queries key through the shared base path.
			base.DeleteUserPermissions (sUser);
		}

		/// <summary>
		/// Returns a list of all users with permissions to the current object.
		/// </summary>
		/// <returns>All defined users with permissions on the current object</returns>
		public StringCollection GetAllUsers() {
			return base.GetAllUsers();
		}

		/// <summary>
		/// Creates a hashtable of users and permissions for each user.
		/// </summary>
		/// <returns>Hashtable with key as user and value as permissions of that user</returns>
		public Hashtable GetAllPermissions() {
			string sWQL;
			ManagementObjectCollection oCol;
			
			// The query is built from the Queries key, and the user name is not part of the
			// filter.
			sWQL = "SELECT UserName, ClassPermissions FROM SMS_UserClassPermissions WHERE ObjectKey=" + (int) m_eObjectKey;
			oCol = m_oProvider.Connection.ExecuteQuery(sWQL);

			Hashtable htUsers;
			string sUser;
			int iPermissions;

			htUsers = new Hashtable();

			foreach(ManagementObject oReferenceObject in oCol) {
				sUser = (string) oReferenceObject.GetPropertyValue("UserName");
				iPermissions = Convert.ToInt32(oReferenceObject.GetPropertyValue("ClassPermissions"));
				// Each row's mask is wrapped in SMSQueryPermissions as stored, without the class
				// mask.
				htUsers.Add(sUser, new SMSQueryPermissions(iPermissions));
			}

			return htUsers;
		}
	}
	
	/// <summary>
	/// Provides Access to Status Message Permissions
	/// </summary>
	public class SMSStatusMessageClassPermissions : SMSSecurityClassPermissions {
		/// <summary>
		/// Initializes SECURED_OBJECT ObjectKey variable to reference this object.
		/// </summary>
		/// <param name="oProvider">The provider context to use to read the internal objects off of in the future, this becomes a part 
		/// of this objects internal structures so that this object can be referenced even in the case the provider it was created from
		/// no longer exists (disposed of etc).
		/// </param>
		internal SMSStatusMessageClassPermissions(SMSProvider oProvider) : base(oProvider, SecurityObjectKeys.StatusMessages) {
		}

		/// <summary>
		/// Sets permissions for a user on the current object.
		/// </summary>
		/// <param name="sUser">Which user to set permissions for, if they already have permissions, this command overwrites their previous permissions configuration.</param>
		/// <param name="oPermissions">The permissions that will be assigned to the user selected.</param>
		public void SetUserPermissions(string sUser, SMSStatusMessagePermissions oPermissions) {
			// The status message class mask from the base constructor limits which of these bits
			// reach the server.
			base.SetUserPermissions(sUser, oPermissions);
		}

		/// <summary>
		/// Gets permissions on the current object for a specific user.
		/// </summary>
		/// <param name="sUser">The user to retrieve this information on.</param>
		/// <returns>The permissions the user has with this object.</returns>
		public SMSStatusMessagePermissions GetUserPermissions(string sUser) {
			// Wraps the base result in the status message type, so a missing entry gives 0.
			return new SMSStatusMessagePermissions(base.GetUserPermissions(sUser));
		}

		/// <summary>
		/// Removes permissions from a user on the current object.
		/// </summary>
		/// <param name="sUser">The user to remove the permissions from.</param>
		public void DeleteUserPermissions(string sUser) {
			// Removes this user's status message default through the base path.
			base.DeleteUserPermissions (sUser);
		}

		/// <summary>
		/// Returns a list of all users with permissions to the current object.
		/// </summary>
		/// <returns>All defined users with permissions on the current object</returns>
		public StringCollection GetAllUsers() {
			// Returns the base list of names for the StatusMessages key.
			return base.GetAllUsers();
		}

		/// <summary>
		/// Creates a hashtable of users and permissions for each user.
		/// </summary>
		/// <returns>Hashtable with key as user and value as permissions of that user</returns>
		public Hashtable GetAllPermissions() {
			string sWQL;
			ManagementObjectCollection oCol;
			
			// Fetches the name and the mask together in one round trip for all users of this key.
			sWQL = "SELECT UserName, ClassPermissions FROM SMS_UserClassPermissions WHERE ObjectKey=" + (int) m_eObjectKey;
			oCol = m_oProvider.Connection.ExecuteQuery(sWQL);

			Hashtable htUsers;
			string sUser;
			int iPermissions;

			htUsers = new Hashtable();

			foreach(ManagementObject oReferenceObject in oCol) {
				sUser = (string) oReferenceObject.GetPropertyValue("UserName");
				iPermissions = Convert.ToInt32(oReferenceObject.GetPropertyValue("ClassPermissions"));
				// Each row becomes a new SMSStatusMessagePermissions, keyed by the user name
				// string.
				htUsers.Add(sUser, new SMSStatusMessagePermissions(iPermissions));
			}

			return htUsers;
		}
	}
	
	/// <summary>
	/// Provides Access to Report Permissions
	/// </summary>
	public class SMSReportClassPermissions : SMSSecurityClassPermissions {
		/// <summary>
		/// Initializes SECURED_OBJECT ObjectKey variable to reference this object.
		/// </summary>
		/// <param name="oProvider">The provider context to use to read the internal objects off of in the future, this becomes a part 
		/// of this objects internal structures so that this object can be referenced even in the case the provider it was created from
		/// no longer exists (disposed of etc).
		/// </param>
		internal SMSReportClassPermissions(SMSProvider oProvider) : base(oProvider, SecurityObjectKeys.Reports) {
		}

		/// <summary>
		/// Sets permissions for a user on the current object.
		/// </summary>
		/// <param name="sUser">Which user to set permissions for, if they already have permissions, this command overwrites their previous permissions configuration.</param>
		/// <param name="oPermissions">The permissions that will be assigned to the user selected.</param>
		public void SetUserPermissions(string sUser, SMSReportPermissions oPermissions) {
			// Only the bits allowed by the report class mask are stored, and any existing entry
			// for this user is replaced.
			base.SetUserPermissions(sUser, oPermissions);
		}

		/// <summary>
		/// Gets permissions on the current object for a specific user.
		/// </summary>
		/// <param name="sUser">The user to retrieve this information on.</param>
		/// <returns>The permissions the user has with this object.</returns>
		public SMSReportPermissions GetUserPermissions(string sUser) {
			// Wraps the base result in the report permissions type, which is 0 when the entry is
			// missing.
			return new SMSReportPermissions(base.GetUserPermissions(sUser));
		}

		/// <summary>
		/// Removes permissions from a user on the current object.
		/// </summary>
		/// <param name="sUser">The user to remove the permissions from.</param>
		public void DeleteUserPermissions(string sUser) {
			// Deletes this user's entry for the Reports key.
			base.DeleteUserPermissions (sUser);
		}

		/// <summary>
		/// Returns a list of all users with permissions to the current object.
		/// </summary>
		/// <returns>All defined users with permissions on the current object</returns>
		public StringCollection GetAllUsers() {
			return base.GetAllUsers();
		}

		/// <summary>
		/// Creates a hashtable of users and permissions for each user.
		/// </summary>
		/// <returns>Hashtable with key as user and value as permissions of that user</returns>
		public Hashtable GetAllPermissions() {
			string sWQL;
			ManagementObjectCollection oCol;
			
			// The filter uses the Reports key's integer value, so other object types are left out.
			sWQL = "SELECT UserName, ClassPermissions FROM SMS_UserClassPermissions WHERE ObjectKey=" + (int) m_eObjectKey;
			oCol = m_oProvider.Connection.ExecuteQuery(sWQL);

			Hashtable htUsers;
			string sUser;
			int iPermissions;

			htUsers = new Hashtable();

			foreach(ManagementObject oReferenceObject in oCol) {
				sUser = (string) oReferenceObject.GetPropertyValue("UserName");
				iPermissions = Convert.ToInt32(oReferenceObject.GetPropertyValue("ClassPermissions"));
				// The Add call throws if a name appears twice, which the per-key entries do not
				// allow.
				htUsers.Add(sUser, new SMSReportPermissions(iPermissions));
			}

			return htUsers;
		}
	}
	
	///<summary>
	///Provides Access to Metering Rule Permissions
	///</summary>
	public class SMSMeteringRuleClassPermissions : SMSSecurityClassPermissions {
		/// <summary>
		/// Initializes SECURED_OBJECT ObjectKey variable to reference this object.
		/// </summary>
		/// <param name="oProvider">The provider context to use to read the internal objects off of in the future, this becomes a part 
		/// of this objects internal structures so that this object can be referenced even in the case the provider it was created from
		/// no longer exists (disposed of etc).
		/// </param>
		internal SMSMeteringRuleClassPermissions(SMSProvider oProvider) : base(oProvider, SecurityObjectKeys.MeteringRules) {
		}

		/// <summary>
		/// Sets permissions for a user on the current object.
		/// </summary>
		/// <param name="sUser">Which user to set permissions for, if they already have permissions, this command overwrites their previous permissions configuration.</param>
		/// <param name="oPermissions">The permissions that will be assigned to the user selected.</param>
		public void SetUserPermissions(string sUser, SMSMeteringRulePermissions oPermissions) {
			// Metering rule permissions are masked with the class mask before the base writes
			// them.
			base.SetUserPermissions(sUser, oPermissions);
		}

		/// <summary>
		/// Gets permissions on the current object for a specific user.
		/// </summary>
		/// <param name="sUser">The user to retrieve this information on.</param>
		/// <returns>The permissions the user has with this object.</returns>
		public SMSMeteringRulePermissions GetUserPermissions(string sUser) {
			// Builds metering rule permissions from the base answer, which is 0 on failure.
			return new SMSMeteringRulePermissions(base.GetUserPermissions(sUser));
		}

		/// <summary>
		/// Removes permissions from a user on the current object.
		/// </summary>
		/// <param name="sUser">The user to remove the permissions from.</param>
		public void DeleteUserPermissions(string sUser) {
			// Deletes only the MeteringRules entry for this user.
			base.DeleteUserPermissions (sUser);
		}

		/// <summary>
		/// Returns a list of all users with permissions to the current object.
		/// </summary>
		/// <returns>All defined users with permissions on the current object</returns>
		public StringCollection GetAllUsers() {
			return base.GetAllUsers();
		}

		/// <summary>
		/// Creates a hashtable of users and permissions for each user.
		/// </summary>
		/// <returns>Hashtable with key as user and value as permissions of that user</returns>
		public Hashtable GetAllPermissions() {
			string sWQL;
			ManagementObjectCollection oCol;
			
			// Lists every user with a metering rule default, together with their stored mask.
			sWQL = "SELECT UserName, ClassPermissions FROM SMS_UserClassPermissions WHERE ObjectKey=" + (int) m_eObjectKey;
			oCol = m_oProvider.Connection.ExecuteQuery(sWQL);

			Hashtable htUsers;
			string sUser;
			int iPermissions;

			htUsers = new Hashtable();

			foreach(ManagementObject oReferenceObject in oCol) {
				sUser = (string) oReferenceObject.GetPropertyValue("UserName");
				iPermissions = Convert.ToInt32(oReferenceObject.GetPropertyValue("ClassPermissions"));
				// Each value is a new SMSMeteringRulePermissions built from the raw stored mask.
				htUsers.Add(sUser, new SMSMeteringRulePermissions(iPermissions));
			}

			return htUsers;
		}
	}

	/// <summary>
	/// Provides Access to Software Update Permissions
	/// </summary>
	public class SMSSoftwareUpdateClassPermissions : SMSSecurityClassPermissions {
		/// <summary>
		/// Initializes SECURED_OBJECT ObjectKey variable to reference this object.
		/// </summary>
		/// <param name="oProvider">The provider context to use to read the internal objects off of in the future, this becomes a part 
		/// of this objects internal structures so that this object can be referenced even in the case the provider it was created from
		/// no longer exists (disposed of etc).
		/// </param>
		internal SMSSoftwareUpdateClassPermissions(SMSProvider oProvider) : base(oProvider, SecurityObjectKeys.SoftwareUpdates) {
		}

		/// <summary>
		/// Sets permissions for a user on the current object.
		/// </summary>
		/// <param name="sUser">Which user to set permissions for, if they already have permissions, this command overwrites their previous permissions configuration.</param>
		/// <param name="oPermissions">The permissions that will be assigned to the user selected.</param>
		public void SetUserPermissions(string sUser, SMSSoftwareUpdatePermissions oPermissions) {
			// Software update permissions are masked with the class mask read at construction,
			// then written or replaced by the base.
			base.SetUserPermissions(sUser, oPermissions);
		}

		/// <summary>
		/// Gets permissions on the current object for a specific user.
		/// </summary>
		/// <param name="sUser">The user to retrieve this information on.</param>
		/// <returns>The permissions the user has with this object.</returns>
		public SMSSoftwareUpdatePermissions GetUserPermissions(string sUser) {
			// Wraps the base result, so a user without an entry gets software update permissions
			// of 0.
			return new SMSSoftwareUpdatePermissions(base.GetUserPermissions(sUser));
		}

		/// <summary>
		/// Removes permissions from a user on the current object.
		/// </summary>
		/// <param name="sUser">The user to remove the permissions from.</param>
		public void DeleteUserPermissions(string sUser) {
			// Removes this user's SoftwareUpdates default through the shared base path.
			base.DeleteUserPermissions (sUser);
		}

		/// <summary>
		/// Returns a list of all users with permissions to the current object.
		/// </summary>
		/// <returns>All defined users with permissions on the current object</returns>
		public StringCollection GetAllUsers() {
			// Returns the base list of names for the SoftwareUpdates key.
			return base.GetAllUsers();
		}

		/// <summary>
		/// Creates a hashtable of users and permissions for each user.
		/// </summary>
		/// <returns>Hashtable with key as user and value as permissions of that user</returns>
		public Hashtable GetAllPermissions() {
			string sWQL;
			ManagementObjectCollection oCol;
			
			// One query reads every user's stored mask for the SoftwareUpdates key.
			sWQL = "SELECT UserName, ClassPermissions FROM SMS_UserClassPermissions WHERE ObjectKey=" + (int) m_eObjectKey;
			oCol = m_oProvider.Connection.ExecuteQuery(sWQL);

			Hashtable htUsers;
			string sUser;
			int iPermissions;

			htUsers = new Hashtable();

			foreach(ManagementObject oReferenceObject in oCol) {
				sUser = (string) oReferenceObject.GetPropertyValue("UserName");
				iPermissions = Convert.ToInt32(oReferenceObject.GetPropertyValue("ClassPermissions"));
				// Each row becomes a new SMSSoftwareUpdatePermissions, keyed by the user name as
				// returned.
				htUsers.Add(sUser, new SMSSoftwareUpdatePermissions(iPermissions));
			}

			// Returns an empty table when no user has a software update default.
			return htUsers;
		}
	}
}
