/*
 * STAND-IN: a small replacement of the System.Management API, for machines without WMI.
 * Only the members the library calls are here. Every call goes to the in-memory Repository,
 * which plays the site server's WMI provider (see Repository.cs and Provider.cs).
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
	/// <summary>
	/// Thrown for a missing object, property, class or namespace, as WMI does.
	/// </summary>
	public class ManagementException : SystemException
	{
		public ManagementException(string sMessage) : base(sMessage) {}
	}

	public class ConnectionOptions
	{
		// Accepted and not checked: sign-in is not rebuilt.
		public string Username;
		public string Password;
	}

	public class ManagementScope
	{
		internal string m_sNamespace;

		public ManagementScope(string sPath) : this(sPath, null) {}

		/// <summary>
		/// The options are dropped and no Options property is kept, unlike the library's
		/// ManagementScope, which holds them for the connection.
		/// </summary>
		public ManagementScope(string sPath, ConnectionOptions oOptions)
		{
			m_sNamespace = Repository.ParseScope(sPath);
		}

		public void Connect()
		{
			Repository.Instance.CheckNamespace(m_sNamespace);
		}
	}

	public class ManagementPath
	{
		private string m_sClassName;
		internal Dictionary<string, object> m_oKeys;

		public ManagementPath(string sPath)
		{
			Repository.ParsePath(sPath, out m_sClassName, out m_oKeys);
		}

		internal ManagementPath(string sClassName, Dictionary<string, object> oKeys)
		{
			m_sClassName = sClassName;
			m_oKeys = oKeys;
		}

		public string ClassName
		{
			get { return m_sClassName; }
		}

		public string RelativePath
		{
			get { return m_oKeys == null ? m_sClassName : Repository.FormatPath(m_sClassName, m_oKeys); }
		}
	}

	public class ManagementNamedValueCollection
	{
		internal Dictionary<string, object> m_oValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public void Add(string sName, object oValue)
		{
			m_oValues[sName] = oValue;
		}

		public ManagementNamedValueCollection Clone()
		{
			ManagementNamedValueCollection oClone = new ManagementNamedValueCollection();
			foreach (KeyValuePair<string, object> oPair in m_oValues)
				oClone.m_oValues[oPair.Key] = oPair.Value;
			return oClone;
		}

		internal string SessionHandle
		{
			get
			{
				object oHandle;
				return m_oValues.TryGetValue("SessionHandle", out oHandle) ? oHandle as string : null;
			}
		}
	}

	public class ManagementOptions
	{
		public static readonly TimeSpan InfiniteTimeout = TimeSpan.MaxValue;
		public ManagementNamedValueCollection Context;

		internal static string Session(ManagementOptions oOptions)
		{
			return oOptions == null || oOptions.Context == null ? null : oOptions.Context.SessionHandle;
		}
	}

	public class ObjectGetOptions : ManagementOptions
	{
		public ObjectGetOptions() {}
		public ObjectGetOptions(ManagementNamedValueCollection oContext) { Context = oContext; }
	}

	public class PutOptions : ManagementOptions
	{
		public PutOptions(ManagementNamedValueCollection oContext) { Context = oContext; }
	}

	public class DeleteOptions : ManagementOptions
	{
		public DeleteOptions() {}
		/// <summary>
		/// The timeout is ignored in this stub, unlike the library, where it sets the Timeout of
		/// the options.
		/// </summary>
		public DeleteOptions(ManagementNamedValueCollection oContext, TimeSpan tsTimeout) { Context = oContext; }
	}

	public class EnumerationOptions : ManagementOptions
	{
	}

	public class InvokeMethodOptions : ManagementOptions
	{
		/// <summary>
		/// As with DeleteOptions, the timeout is ignored here, while the library's
		/// InvokeMethodOptions keeps it as Timeout.
		/// </summary>
		public InvokeMethodOptions(ManagementNamedValueCollection oContext, TimeSpan tsTimeout) { Context = oContext; }
	}

	public class ObjectQuery
	{
		internal string m_sQuery;

		public ObjectQuery(string sQuery)
		{
			m_sQuery = sQuery;
		}
	}

	/// <summary>
	/// An object of a declared class: its values are typed by the class schema.
	/// </summary>
	public class ManagementBaseObject
	{
		internal ClassDef m_oClass;
		internal Dictionary<string, object> m_oValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		internal ManagementBaseObject() {}

		internal ManagementBaseObject(ClassDef oClass)
		{
			m_oClass = oClass;
			foreach (KeyValuePair<string, object> oPair in oClass.Defaults)
				m_oValues[oPair.Key] = Repository.Copy(oPair.Value);
		}

		public ManagementPath ClassPath
		{
			get { return new ManagementPath(m_oClass.Name, null); }
		}

		public object GetPropertyValue(string sName)
		{
			m_oClass.Property(sName);
			object oValue;
			return m_oValues.TryGetValue(sName, out oValue) ? oValue : null;
		}

		public void SetPropertyValue(string sName, object oValue)
		{
			PropDef oProp = m_oClass.Property(sName);
			m_oValues[oProp.Name] = Repository.Convert(oValue, oProp);
		}

		/// <summary>
		/// A deep copy of the values, as WMI gives a fresh object on every read or write.
		/// </summary>
		internal T CopyTo<T>(T oCopy) where T : ManagementBaseObject
		{
			oCopy.m_oClass = m_oClass;
			foreach (KeyValuePair<string, object> oPair in m_oValues)
				oCopy.m_oValues[oPair.Key] = Repository.Copy(oPair.Value);
			return oCopy;
		}

		internal Dictionary<string, object> Keys()
		{
			Dictionary<string, object> oKeys = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			foreach (string sKey in m_oClass.Keys)
				oKeys[sKey] = m_oValues.ContainsKey(sKey) ? m_oValues[sKey] : null;
			return oKeys;
		}
	}

	public class ManagementObject : ManagementBaseObject
	{
		private ManagementScope m_oScope;
		private ManagementPath m_oPath;
		private ObjectGetOptions m_oOptions;

		internal ManagementObject() {}

		internal ManagementObject(ManagementScope oScope, ClassDef oClass) : base(oClass)
		{
			m_oScope = oScope;
		}

		public ManagementObject(ManagementScope oScope, ManagementPath oPath, ObjectGetOptions oOptions)
		{
			m_oScope = oScope;
			m_oPath = oPath;
			m_oOptions = oOptions;
		}

		public ManagementScope Scope
		{
			get { return m_oScope; }
			internal set { m_oScope = value; }
		}

		public ManagementPath Path
		{
			get { return m_oPath; }
			internal set { m_oPath = value; }
		}

		public void Get()
		{
			ManagementBaseObject oStored = Repository.Instance.Get(m_oScope.m_sNamespace, m_oPath, ManagementOptions.Session(m_oOptions));
			m_oValues.Clear();
			oStored.CopyTo(this);
			m_oPath = new ManagementPath(m_oClass.Name, Keys());
		}

		public ManagementPath Put(PutOptions oOptions)
		{
			m_oPath = Repository.Instance.Put(m_oScope.m_sNamespace, this, ManagementOptions.Session(oOptions));
			return m_oPath;
		}

		public void Delete()
		{
			Delete(null);
		}

		public void Delete(DeleteOptions oOptions)
		{
			Repository.Instance.Delete(m_oScope.m_sNamespace, m_oPath ?? new ManagementPath(m_oClass.Name, Keys()), ManagementOptions.Session(oOptions));
		}

		public ManagementBaseObject GetMethodParameters(string sMethodName)
		{
			return Repository.Instance.MethodParameters(m_oClass.Name, sMethodName);
		}

		public ManagementBaseObject InvokeMethod(string sMethodName, ManagementBaseObject oInParams, InvokeMethodOptions oOptions)
		{
			return Provider.Invoke(m_oScope.m_sNamespace, m_oClass.Name, this, sMethodName, oInParams, oOptions == null ? null : oOptions.Context);
		}
	}

	public class MethodData
	{
		private ManagementBaseObject m_oInParameters;

		internal MethodData(ManagementBaseObject oInParameters)
		{
			m_oInParameters = oInParameters;
		}

		public ManagementBaseObject InParameters
		{
			get { return m_oInParameters; }
		}
	}

	public class MethodDataCollection
	{
		private string m_sClassName;

		internal MethodDataCollection(string sClassName)
		{
			m_sClassName = sClassName;
		}

		public MethodData this[string sMethodName]
		{
			get { return new MethodData(Repository.Instance.MethodParameters(m_sClassName, sMethodName)); }
		}
	}

	public class ManagementClass : ManagementObject
	{
		private string m_sClassName;

		/// <summary>
		/// No scope is set here, so Scope stays null, and CreateInstance passes that null scope on
		/// to the instance it creates; the library's ManagementClass takes a default scope when
		/// none is given.
		/// </summary>
		public ManagementClass(string sClassName)
		{
			m_sClassName = new ManagementPath(sClassName).ClassName;
		}

		/// <summary>
		/// The options are ignored and the class is not read until it is used, unlike the library,
		/// which applies the options when it fetches the class.
		/// </summary>
		public ManagementClass(ManagementScope oScope, ManagementPath oPath, ObjectGetOptions oOptions)
		{
			m_sClassName = oPath.ClassName;
			Scope = oScope;
		}

		public new ManagementScope Scope
		{
			get { return base.Scope; }
			set { base.Scope = value; }
		}

		public MethodDataCollection Methods
		{
			get { return new MethodDataCollection(Repository.Instance.Class(m_sClassName).Name); }
		}

		public ManagementObject CreateInstance()
		{
			return new ManagementObject(Scope, Repository.Instance.Class(m_sClassName));
		}

		public new ManagementBaseObject InvokeMethod(string sMethodName, ManagementBaseObject oInParams, InvokeMethodOptions oOptions)
		{
			return Provider.Invoke(Scope.m_sNamespace, Repository.Instance.Class(m_sClassName).Name, null, sMethodName, oInParams, oOptions == null ? null : oOptions.Context);
		}
	}

	public class ManagementObjectCollection : IEnumerable
	{
		private List<ManagementObject> m_oItems;

		internal ManagementObjectCollection(List<ManagementObject> oItems)
		{
			m_oItems = oItems;
		}

		public IEnumerator GetEnumerator()
		{
			return m_oItems.GetEnumerator();
		}
	}

	public class ManagementObjectSearcher
	{
		private ManagementScope m_oScope;
		private ObjectQuery m_oQuery;
		private EnumerationOptions m_oOptions;

		public ManagementObjectSearcher(ManagementScope oScope, ObjectQuery oQuery) : this(oScope, oQuery, null) {}

		public ManagementObjectSearcher(ManagementScope oScope, ObjectQuery oQuery, EnumerationOptions oOptions)
		{
			m_oScope = oScope;
			m_oQuery = oQuery;
			m_oOptions = oOptions;
		}

		public ManagementObjectCollection Get()
		{
			return new ManagementObjectCollection(Repository.Instance.Query(m_oScope, m_oQuery.m_sQuery, ManagementOptions.Session(m_oOptions)));
		}
	}
}
