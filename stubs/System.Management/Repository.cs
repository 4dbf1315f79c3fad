/*
 * STAND-IN: the in-memory repository behind the System.Management stand-in. It plays the site
 * server's WMI provider: one per process, loaded once from the embedded site.json (schema and
 * seed), guarded by one lock. It stores, finds, keys and returns what the library writes, and
 * does no systems management. The site's own server rules are in Provider.cs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace System.Management
{
	/// <summary>
	/// Loads class definitions and seed instances from the embedded JSON once into a single shared
	/// instance, then hands it to Provider; Get, Put, Delete and Query take its Lock. LoadClass
	/// resolves each base first, copying its keys, properties, defaults, generated key and stamped
	/// times before the class's own entries are added. Values are converted to the declared CIM
	/// type, Put stores a copy, and Get and Query return copies. Instances are matched by an
	/// identity string built from the key-bearing root class and the key values, while Provider
	/// decides what a session sees and how puts and deletes land.
	/// </summary>
	internal class PropDef
	{
		public string Name;
		/// <summary>CIM type: string, uint8, uint32, sint32, boolean, datetime or object; IsArray for arrays.</summary>
		public string Type;
		public bool IsArray;
	}

	internal class ClassDef
	{
		public string Name;
		public ClassDef Base;
		public List<string> Keys = new List<string>();
		public Dictionary<string, PropDef> Props = new Dictionary<string, PropDef>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, object> Defaults = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, JsonElement> Methods = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
		/// <summary>The key the server assigns on the first Put, or null.</summary>
		public string Generated;
		/// <summary>Times the server stamps on the first Put.</summary>
		public List<string> Stamped = new List<string>();

		public PropDef Property(string sName)
		{
			PropDef oProp;
			if (sName == null || !Props.TryGetValue(sName, out oProp))
				throw new ManagementException("Not found: property " + sName + " of " + Name);
			return oProp;
		}

		public bool IsA(string sClassName)
		{
			for (ClassDef oClass = this; oClass != null; oClass = oClass.Base)
				if (string.Equals(oClass.Name, sClassName, StringComparison.OrdinalIgnoreCase))
					return true;
			return false;
		}
	}

	internal class Repository
	{
		public static readonly Repository Instance = new Repository();
		public readonly object Lock = new object();
		public Dictionary<string, ClassDef> Classes = new Dictionary<string, ClassDef>(StringComparer.OrdinalIgnoreCase);
		/// <summary>The committed instances of each namespace.</summary>
		public Dictionary<string, List<ManagementBaseObject>> Namespaces = new Dictionary<string, List<ManagementBaseObject>>(StringComparer.OrdinalIgnoreCase);

		private Repository()
		{
			using (Stream oStream = typeof(Repository).Assembly.GetManifestResourceStream("site.json"))
			using (JsonDocument oDoc = JsonDocument.Parse(oStream, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }))
			{
				JsonElement oClasses = oDoc.RootElement.GetProperty("classes");
				foreach (JsonProperty oClass in oClasses.EnumerateObject())
					LoadClass(oClasses, oClass.Name);
				foreach (JsonProperty oNamespace in oDoc.RootElement.GetProperty("namespaces").EnumerateObject())
				{
					List<ManagementBaseObject> oInstances = new List<ManagementBaseObject>();
					foreach (JsonElement oSeed in oNamespace.Value.EnumerateArray())
						oInstances.Add(FromJson(oSeed));
					Namespaces[oNamespace.Name] = oInstances;
				}
			}
			Provider.Seeded(this);
		}

		private ClassDef LoadClass(JsonElement oClasses, string sName)
		{
			ClassDef oClass;
			if (Classes.TryGetValue(sName, out oClass))
				return oClass;
			JsonElement oJson = oClasses.GetProperty(sName);
			oClass = new ClassDef();
			oClass.Name = sName;
			JsonElement oValue;
			if (oJson.TryGetProperty("base", out oValue))
			{
				oClass.Base = LoadClass(oClasses, oValue.GetString());
				oClass.Keys.AddRange(oClass.Base.Keys);
				foreach (KeyValuePair<string, PropDef> oPair in oClass.Base.Props)
					oClass.Props[oPair.Key] = oPair.Value;
				foreach (KeyValuePair<string, object> oPair in oClass.Base.Defaults)
					oClass.Defaults[oPair.Key] = oPair.Value;
				oClass.Generated = oClass.Base.Generated;
				oClass.Stamped.AddRange(oClass.Base.Stamped);
			}
			if (oJson.TryGetProperty("keys", out oValue))
				foreach (JsonElement oKey in oValue.EnumerateArray())
					oClass.Keys.Add(oKey.GetString());
			if (oJson.TryGetProperty("properties", out oValue))
				foreach (JsonProperty oProp in oValue.EnumerateObject())
					oClass.Props[oProp.Name] = NewProp(oProp.Name, oProp.Value.GetString());
			if (oJson.TryGetProperty("generated", out oValue))
				oClass.Generated = oValue.GetString();
			if (oJson.TryGetProperty("stamped", out oValue))
				foreach (JsonElement oStamp in oValue.EnumerateArray())
					oClass.Stamped.Add(oStamp.GetString());
			if (oJson.TryGetProperty("methods", out oValue))
				foreach (JsonProperty oMethod in oValue.EnumerateObject())
					oClass.Methods[oMethod.Name] = oMethod.Value.Clone();
			Classes[sName] = oClass;
			if (oJson.TryGetProperty("defaults", out oValue))
				foreach (JsonProperty oDefault in oValue.EnumerateObject())
					oClass.Defaults[oDefault.Name] = Convert(FromJson(oDefault.Value, oClass.Property(oDefault.Name)), oClass.Property(oDefault.Name));
			return oClass;
		}

		private static PropDef NewProp(string sName, string sType)
		{
			PropDef oProp = new PropDef();
			oProp.Name = sName;
			oProp.IsArray = sType.EndsWith("[]");
			oProp.Type = oProp.IsArray ? sType.Substring(0, sType.Length - 2) : sType;
			return oProp;
		}

		private ManagementBaseObject FromJson(JsonElement oJson)
		{
			ManagementBaseObject oObject = new ManagementBaseObject(Class(oJson.GetProperty("class").GetString()));
			foreach (JsonProperty oValue in oJson.EnumerateObject())
				if (oValue.Name != "class")
					oObject.SetPropertyValue(oValue.Name, FromJson(oValue.Value, oObject.m_oClass.Property(oValue.Name)));
			return oObject;
		}

		private object FromJson(JsonElement oJson, PropDef oProp)
		{
			switch (oJson.ValueKind)
			{
				case JsonValueKind.Null: return null;
				case JsonValueKind.String: return oJson.GetString();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Number: return oJson.GetInt64();
				case JsonValueKind.Object: return FromJson(oJson);
			}
			ArrayList alValues = new ArrayList();
			foreach (JsonElement oItem in oJson.EnumerateArray())
				alValues.Add(FromJson(oItem, oProp));
			return Convert(alValues, oProp);
		}

		public ClassDef Class(string sName)
		{
			ClassDef oClass;
			if (sName == null || !Classes.TryGetValue(sName, out oClass))
				throw new ManagementException("Invalid class " + sName);
			return oClass;
		}

		/// <summary>
		/// Converts a value to the declared CIM type of a property, as WMI does on a write.
		/// </summary>
		public static object Convert(object oValue, PropDef oProp)
		{
			if (oValue == null)
				return null;
			if (!oProp.IsArray)
				return ConvertScalar(oValue, oProp.Type);
			if (!(oValue is IEnumerable) || oValue is string)
				throw new ManagementException("Type mismatch: " + oProp.Name + " is an array");
			ArrayList alItems = new ArrayList();
			foreach (object oItem in (IEnumerable)oValue)
				alItems.Add(ConvertScalar(oItem, oProp.Type));
			return alItems.ToArray(ScalarType(oProp.Type));
		}

		private static Type ScalarType(string sType)
		{
			switch (sType)
			{
				case "uint8": return typeof(byte);
				case "uint32": return typeof(uint);
				case "sint32": return typeof(int);
				case "boolean": return typeof(bool);
				case "object": return typeof(ManagementBaseObject);
			}
			return typeof(string);
		}

		private static object ConvertScalar(object oValue, string sType)
		{
			if (oValue == null)
				return null;
			if (sType == "object")
			{
				if (!(oValue is ManagementBaseObject))
					throw new ManagementException("Type mismatch: an embedded object is expected");
				return Copy(oValue);
			}
			if (oValue is Enum)
				oValue = System.Convert.ToInt64(oValue);
			if (oValue is string && sType != "string" && sType != "datetime" && sType != "boolean")
				oValue = long.Parse((string)oValue, CultureInfo.InvariantCulture);
			switch (sType)
			{
				case "uint8": return unchecked((byte)System.Convert.ToInt64(oValue));
				case "uint32": return unchecked((uint)System.Convert.ToInt64(oValue));
				case "sint32": return unchecked((int)System.Convert.ToInt64(oValue));
				case "boolean": return System.Convert.ToBoolean(oValue, CultureInfo.InvariantCulture);
			}
			return System.Convert.ToString(oValue, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A deep copy of a stored value: arrays and embedded objects are copied, the rest is immutable.
		/// </summary>
		public static object Copy(object oValue)
		{
			if (oValue is ManagementBaseObject)
				return ((ManagementBaseObject)oValue).CopyTo(new ManagementBaseObject());
			if (oValue is Array)
			{
				Array aCopy = (Array)((Array)oValue).Clone();
				for (int i = 0; i < aCopy.Length; i++)
					aCopy.SetValue(Copy(aCopy.GetValue(i)), i);
				return aCopy;
			}
			return oValue;
		}

		/// <summary>
		/// Takes the namespace out of a scope path \\MACHINE\namespace; only this machine answers.
		/// </summary>
		public static string ParseScope(string sPath)
		{
			if (!sPath.StartsWith("\\\\"))
				return sPath;
			int iSlash = sPath.IndexOf('\\', 2);
			string sMachine = iSlash < 0 ? sPath.Substring(2) : sPath.Substring(2, iSlash - 2);
			// Any machine other than ".", "localhost" or this computer's name throws here, whereas
			// the real library connects to the WMI service on a remote machine.
			if (sMachine != "." && !sMachine.Equals("localhost", StringComparison.OrdinalIgnoreCase)
				&& !sMachine.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
				throw new System.Runtime.InteropServices.COMException("The RPC server is unavailable: " + sMachine);
			return iSlash < 0 ? "" : sPath.Substring(iSlash + 1);
		}

		public void CheckNamespace(string sNamespace)
		{
			if (!Namespaces.ContainsKey(sNamespace))
				throw new ManagementException("Invalid namespace " + sNamespace);
		}

		/// <summary>
		/// Parses Class.K1=12,K2="text" (key order free) or a bare class name.
		/// </summary>
		public static void ParsePath(string sPath, out string sClassName, out Dictionary<string, object> oKeys)
		{
			int iDot = sPath.IndexOf('.');
			oKeys = null;
			sClassName = iDot < 0 ? sPath : sPath.Substring(0, iDot);
			if (iDot < 0)
				return;
			oKeys = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			Wql oReader = new Wql(sPath.Substring(iDot + 1));
			do
			{
				string sKey = oReader.Next();
				oReader.Expect("=");
				oKeys[sKey] = oReader.Literal();
			}
			while (oReader.Accept(","));
			oReader.Expect(null);
		}

		/// <summary>
		/// The canonical relative path: keys sorted by name, strings quoted and escaped.
		/// </summary>
		public static string FormatPath(string sClassName, Dictionary<string, object> oKeys)
		{
			List<string> alNames = new List<string>(oKeys.Keys);
			alNames.Sort(StringComparer.OrdinalIgnoreCase);
			StringBuilder sb = new StringBuilder(sClassName);
			for (int i = 0; i < alNames.Count; i++)
			{
				object oValue = oKeys[alNames[i]];
				sb.Append(i == 0 ? "." : ",").Append(alNames[i]).Append('=');
				if (oValue is string || oValue == null)
					sb.Append('"').Append(((string)oValue ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"');
				else
					sb.Append(System.Convert.ToString(oValue, CultureInfo.InvariantCulture));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Identity of an instance: its class and key values (strings without case, numbers by value).
		/// </summary>
		public static string Identity(ClassDef oClass, Dictionary<string, object> oKeys)
		{
			StringBuilder sb = new StringBuilder(Root(oClass).Name.ToUpperInvariant());
			foreach (string sKey in oClass.Keys)
			{
				object oValue;
				oKeys.TryGetValue(sKey, out oValue);
				sb.Append('|').Append(oValue is string ? "s" + ((string)oValue).ToUpperInvariant()
					: oValue == null ? "-" : "n" + System.Convert.ToDecimal(oValue));
			}
			return sb.ToString();
		}

		private static ClassDef Root(ClassDef oClass)
		{
			while (oClass.Base != null && oClass.Base.Keys.Count > 0)
				oClass = oClass.Base;
			return oClass;
		}

		public static string Identity(ManagementBaseObject oObject)
		{
			return Identity(oObject.m_oClass, oObject.Keys());
		}

		public ManagementBaseObject Find(List<ManagementBaseObject> oInstances, string sIdentity)
		{
			foreach (ManagementBaseObject oObject in oInstances)
				if (Identity(oObject) == sIdentity)
					return oObject;
			return null;
		}

		public ManagementBaseObject Get(string sNamespace, ManagementPath oPath, string sSession)
		{
			lock (Lock)
			{
				CheckNamespace(sNamespace);
				ClassDef oClass = Class(oPath.ClassName);
				ManagementBaseObject oFound = oPath.m_oKeys == null ? null
					: Find(Provider.View(this, sNamespace, sSession), Identity(oClass, oPath.m_oKeys));
				// A path without keys is reported as not found here, while the real library binds
				// such a class path to the class definition.
				if (oFound == null || !oFound.m_oClass.IsA(oClass.Name))
					throw new ManagementException("Not found: " + oPath.RelativePath);
				return oFound.CopyTo(new ManagementBaseObject());
			}
		}

		public ManagementPath Put(string sNamespace, ManagementBaseObject oObject, string sSession)
		{
			lock (Lock)
			{
				CheckNamespace(sNamespace);
				ManagementBaseObject oStored = oObject.CopyTo(new ManagementBaseObject());
				Provider.BeforePut(this, sNamespace, oStored, sSession);
				Provider.Store(this, sNamespace, oStored, sSession);
				return new ManagementPath(oStored.m_oClass.Name, oStored.Keys());
			}
		}

		public void Delete(string sNamespace, ManagementPath oPath, string sSession)
		{
			lock (Lock)
			{
				ManagementBaseObject oFound = Get(sNamespace, oPath, sSession);
				Provider.Remove(this, sNamespace, oFound, sSession);
			}
		}

		public ManagementBaseObject MethodParameters(string sClassName, string sMethodName)
		{
			JsonElement oMethod;
			if (!Class(sClassName).Methods.TryGetValue(sMethodName, out oMethod))
				throw new ManagementException("Invalid method " + sMethodName + " of " + sClassName);
			return Parameters(oMethod, "in");
		}

		public ManagementBaseObject Parameters(JsonElement oMethod, string sDirection)
		{
			ClassDef oParams = new ClassDef();
			oParams.Name = "__PARAMETERS";
			JsonElement oList;
			if (oMethod.TryGetProperty(sDirection, out oList))
				foreach (JsonProperty oProp in oList.EnumerateObject())
					oParams.Props[oProp.Name] = NewProp(oProp.Name, oProp.Value.GetString());
			return new ManagementBaseObject(oParams);
		}

		public List<ManagementObject> Query(ManagementScope oScope, string sQuery, string sSession)
		{
			lock (Lock)
			{
				CheckNamespace(oScope.m_sNamespace);
				List<ManagementObject> oResults = new List<ManagementObject>();
				foreach (ManagementBaseObject oFound in new Wql(sQuery).Select(this, oScope.m_sNamespace, sSession))
				{
					ManagementObject oResult = oFound.CopyTo(new ManagementObject());
					oResult.Scope = oScope;
					oResult.Path = new ManagementPath(oResult.m_oClass.Name, oResult.Keys());
					oResults.Add(oResult);
				}
				return oResults;
			}
		}
	}
}
