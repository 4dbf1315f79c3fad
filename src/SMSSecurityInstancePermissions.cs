/*
 * Reads and changes per-user permissions on one secured instance, identified by an object key and
 * an instance key. These are stored as SMS_UserInstancePermissions entries. Like the class-level
 * counterpart, it reads a mask from SMS_SecuredObject once at construction, here
 * AvailableInstancePermissions, and applies it to every write. All paths and queries combine the
 * instance key with the integer object key, and single-user calls add the escaped user name. The
 * provider's connection and context are used for every call.
 */
using System;
using System.Management;
using System.Collections.Specialized;

namespace Microsoft.SystemsManagementServer.Automation {
	/// <summary>
	/// Contains methods to access the security for a given instance in a class of instances (such as a single
	/// report, query, package, site, or other object).
	/// </summary>
	public class SMSSecurityInstancePermissions {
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
		/// The key of the instance this object represents
		/// </summary>
		internal string m_sInstanceKey;

		/// <summary>
		/// The instance permissions available to add to this class default
		/// </summary>
		internal int m_iAvailableInstancePermissions;

		/// <summary>
		/// Gets the object reference and figures out what object it is based on the provider, object key, and instance key information being used.
		/// </summary>
		/// <param name="oProvider">The provider in which this object, and all future dependancies of this object, will use to retrive any objects necessary</param>
		/// <param name="eObjectKey">The object key of the object type we're trying to create</param>
		/// <param name="sInstanceKey">The instance key of the object we're trying to create</param>
		/// <exception cref="System.Management.ManagementException">
		/// <see cref="IWbemServices.GetObject(string, int, IWbemContext, out IWbemClassObject, out IWbemCallResult)" /> </exception>
		internal SMSSecurityInstancePermissions(SMSProvider oProvider, SecurityObjectKeys eObjectKey, string sInstanceKey) {

			// Store the variables
			m_oProvider = oProvider;
			// Both keys are fixed for the life of the object, and every later path or query
			// combines them.
			m_eObjectKey = eObjectKey;
			m_sInstanceKey = sInstanceKey;

			// The mask comes from the SMS_SecuredObject entry for the type, not for the instance,
			// so all instances of one type share it, and it is read only here.
			ManagementObject oObject;

			// Query for this object's WMI object:
			oObject = m_oProvider.Connection.GetObject("SMS_SecuredObject.ObjectKey=" + (int) m_eObjectKey);

			// Get available permissions to this instance
			m_iAvailableInstancePermissions = Convert.ToInt32(oObject.GetPropertyValue("AvailableInstancePermissions"));
		}

		/// <summary>
		/// Sets security for a particular user on this object.
		/// </summary>
		/// <remarks>Provides default access security base implementation, modified for each object type</remarks>
		/// <param name="sUser">User to apply security on</param>
		/// <param name="oPermissions">Permissions to use while applying security</param>
		/// <exception cref="System.Management.ManagementException">
		/// <see cref="IWbemServices.PutInstance(IWbemClassObject, int, IWbemContext, out IWbemCallResult)" />,
		/// <see cref="IWbemClassObject.Put(string, int, ref object, CimType)" />,
		/// <see cref="IWbemServices.SpawnInstance(int, out IWbemClassObject)" /> </exception>
		internal void SetUserPermissions(string sUser, SMSSecurityPermissions oPermissions) {
			
			// Truncate the permissions based upon the scope of this object, to avoid unneccessarily medling with permissions that are not valid for this object
			int iObjectPermissions = m_iAvailableInstancePermissions & oPermissions.m_iPermissions;
			// Example: a mask of 0x07 and requested bits 0x0C give 0x04 as the stored
			// InstancePermissions; a result of 0 is still written.
			ManagementObject oNewReferenceObject;

			// Create a new reference object
			oNewReferenceObject = m_oProvider.Connection.CreateInstance("SMS_UserInstancePermissions");
			// The four properties match the keys in the path that GetUserPermissions and
			// DeleteUserPermissions build, so those methods find this entry.
			oNewReferenceObject.SetPropertyValue("InstancePermissions", iObjectPermissions);
			oNewReferenceObject.SetPropertyValue("ObjectKey", (int) m_eObjectKey);
			oNewReferenceObject.SetPropertyValue("InstanceKey", m_sInstanceKey);
			oNewReferenceObject.SetPropertyValue("UserName", sUser);
			// The default PutType, UpdateOrCreate, replaces an existing entry for the same
			// instance, key and user instead of adding a second one.
			oNewReferenceObject.Put(new PutOptions(m_oProvider.Context));
		}

		/// <summary>
		/// Returns the permissions for this object type on the specified user
		/// </summary>
		/// <remarks>Provides default access security base implementation, modified for each object type</remarks>
		/// <param name="sUser">User associated with the desired permissions</param>
		/// <returns>Permissions to use for the specified user</returns>
		/// <exception cref="System.Management.ManagementException">
		/// <see cref="IWbemServices.GetObject(string, int, IWbemContext, out IWbemClassObject, out IWbemCallResult)" />,
		/// <see cref="IEnumWbemClassObject.Next(int, uint, IWbemClassObject[], out uint)" /> </exception>
		internal SMSSecurityPermissions GetUserPermissions(string sUser) {
			// Every ManagementException in this block, including the one for a missing entry, is
			// answered with permissions 0.
			try {
				string sPath;
				ManagementObject oUserInstancePermissions;
				int iPermissions;

				sPath = "SMS_UserInstancePermissions.InstanceKey=\"" + m_sInstanceKey + "\",ObjectKey=" + (int) m_eObjectKey + ",UserName=\"" + SDKHelper.EscapeWMIString(sUser) + "\"";
				oUserInstancePermissions = m_oProvider.Connection.GetObject(sPath);

				// A null InstancePermissions value converts to 0.
				iPermissions = Convert.ToInt32(oUserInstancePermissions.GetPropertyValue("InstancePermissions"));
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
		/// <exception cref="System.Management.ManagementException">
		/// <see cref="IWbemServices.DeleteInstance(string, int, IWbemContext, out IWbemCallResult)" /> </exception>
		internal void DeleteUserPermissions(string sUser) {
			string sPath;

			// Built exactly like the path in GetUserPermissions, so a delete addresses the same
			// entry a read would find.
			sPath = "SMS_UserInstancePermissions.InstanceKey=\"" + m_sInstanceKey + "\",ObjectKey=" + (int) m_eObjectKey + ",UserName=\"" + SDKHelper.EscapeWMIString(sUser) + "\"";
			m_oProvider.Connection.DeleteObject(sPath, m_oProvider.Context);
		}

		/// <summary>
		/// Gets all users with permissions on the specified object type.
		/// </summary>
		/// <remarks>Provides default access security base implementation, modified for each object type</remarks>
		/// <returns>Strings representing all users with permissions on this object type</returns>
		/// <exception cref="System.Management.ManagementException">
		/// <see cref="IWbemServices.ExecQuery(string, string, int, IWbemContext, out IEnumWbemClassObject)" />,
		/// <see cref="IEnumWbemClassObject.Next(int, uint, IWbemClassObject[], out uint)" />,
		/// <see cref="IWbemClassObject.Get(string, int, out object, out CimType, out int)" /> </exception>
		internal StringCollection GetAllUsers() {
			
			string sWqlQuery;
			ManagementObjectCollection oReferenceObjects;
			
			// Filters on the instance key and the object key together, so users whose entries are
			// only on other instances or types are excluded.
			sWqlQuery = "SELECT UserName FROM SMS_UserInstancePermissions WHERE InstanceKey=\"" + m_sInstanceKey + "\" AND ObjectKey=" + (int) m_eObjectKey;

			// First, invoke a query for all the reference objects:
			oReferenceObjects = m_oProvider.Connection.ExecuteQuery(sWqlQuery);

			StringCollection scUsers;
			string sUser;

			scUsers = new StringCollection();

			// Names are collected in query order, and no matches give an empty collection.
			foreach(ManagementObject oReferenceObject in oReferenceObjects) {
				sUser = (string) oReferenceObject.GetPropertyValue("UserName");
				scUsers.Add(sUser);
			}

			return scUsers;
		}
	}
}
