/*
 * Describes the operating systems a software package may run on as fixed records of a name, a
 * processor-architecture string and a minimum and maximum version string, and gathers them in an
 * ordered list. The static properties are ready-made records, and each read builds a new instance,
 * so two reads of the same property never yield the same object. SMSSupportedPlatformCollection
 * keeps records in insertion order. Its Contains method finds an equal record by comparing all
 * four strings without regard to case, while Remove and the indexer work on object identity and
 * position.
 */
using System.Collections;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation 
{
	/// <summary>
	/// Represents an operating system platform supported by a package.
	/// </summary>
	public class SMSSupportedPlatform
	{
		/// <summary>
		/// The four fields are assigned once in the constructor and have no setters, so a record
		/// never changes after it is built; a different range needs a new instance.
		/// </summary>
		private string m_sMaxVersion;
		private string m_sMinVersion;
		private string m_sName;
		private string m_sPlatform;

		/// <summary>
		/// Gets a string denoting the maximum version of the specified platform, or "99.99.9999.9999" if the maximum version is unspecified.
		/// </summary>
		public string MaxVersion
		{
			get
			{
				return m_sMaxVersion;
			}
		}

		/// <summary>
		/// Gets a string denoting the mingimum version of the specified platform, or "0.00.0000.0" if the minimum version is unspecified
		/// </summary>
		public string MinVersion
		{
			get
			{
				return m_sMinVersion;
			}
		}
		/// <summary>
		/// Gets the name of the specified platform.
		/// </summary>
		public string Name
		{
			get
			{
				return m_sName;
			}
		}
		/// <summary>
		/// Gets the processor architecture of the specified platform.
		/// </summary>
		public string Platform
		{
			get
			{
				return m_sPlatform;
			}
		}
		/// <summary>
		/// Creates a new instance of a SMSSupportedPlatform object, identifying a compatible operating system
		/// for a package.
		/// </summary>
		/// <param name="sName">A System.String representing the name of the operating system.</param>
		/// <param name="sPlatform">A System.String representing the processor architecture to which the operating system applies.</param>
		/// <param name="sMinVersion">A System.String representing the minimum version of the operating system.</param>
		/// <param name="sMaxVersion">A System.String representing the maximum version of the operating system.</param>
		public SMSSupportedPlatform(string sMaxVersion, string sMinVersion, string sName, string sPlatform)
		{
			// The constructor takes the maximum version first and the minimum second, then the
			// name and the architecture, which differs from the order of the parameter
			// descriptions above. For example, new SMSSupportedPlatform("4.10.9999.9999",
			// "4.10.1998.0", "Win 9x", "I386") is the AllWin98 record, with 4.10.1998.0 as its
			// lower bound. No value is checked, so null or empty strings are stored as given.
			m_sMaxVersion=sMaxVersion;
			m_sMinVersion=sMinVersion;
			m_sName=sName;
			m_sPlatform=sPlatform;
		}

		/// <summary>
		/// Gets a SMSSupportedPlatform object representing any version of 16-bit Windows.
		/// </summary>
		public static SMSSupportedPlatform AllWin16
		{
			get
			{
				// Each read of this or any other ready-made property runs new, so the caller owns
				// the returned object. The pair "0.00.0000.0" to "99.99.9999.9999" is the range
				// used throughout for an unspecified lower and upper bound, so only the name and
				// the architecture narrow this record.
				return new SMSSupportedPlatform("99.99.9999.9999", "0.00.0000.0", "Win 16", "I386");
			}
		}

		/// <summary>
		/// Gets a SMSSupportedPlatform object representing any version of x86 32-bit Windows NT.
		/// </summary>
		public static SMSSupportedPlatform x86WinNT
		{
			get
			{
				// Win NT records differ from one another only in architecture and version range;
				// this one and AlphaWinNT share the name and the open range, and only the I386 and
				// Alpha strings tell them apart.
				return new SMSSupportedPlatform("99.99.9999.9999", "0.00.0000.0", "Win NT", "I386");
			}
		}

		/// <summary>
		/// Gets a SMSSupportedPlatform object representing any version of DEC Alpha 32-bit Windows NT.
		/// </summary>
		public static SMSSupportedPlatform AlphaWinNT
		{
			get
			{
				return new SMSSupportedPlatform("99.99.9999.9999", "0.00.0000.0", "Win NT", "Alpha");
			}
		}

		/// <summary>
		/// Gets a SMSSupportedPlatform object representing any version of Windows 95, Windows 98, or Windows Me.
		/// </summary>
		public static SMSSupportedPlatform AllWin9x
		{
			get
			{
				return new SMSSupportedPlatform("99.99.9999.9999", "0.00.0000.0", "Win 9x", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing any version of Windows 95.
		/// </summary>
		public static SMSSupportedPlatform AllWin95
		{
			get
			{
				// Unlike AllWin9x, this record keeps the open lower bound but ends the range at
				// 4.00.9999.9999, so it stops below the 4.10 and 4.90 ranges given for Windows 98
				// and Me further down.
				return new SMSSupportedPlatform("4.00.9999.9999", "0.00.0000.0", "Win 9x", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Windows 95 Gold.
		/// </summary>
		public static SMSSupportedPlatform AllWin95Vanilla
		{
			get
			{
				// Records for a single release set the minimum and the maximum to the same string,
				// so the range holds exactly one version; every Vanilla and service-pack property
				// below follows this pattern.
				return new SMSSupportedPlatform("4.00.0950.0", "4.00.0950.0", "Win 9x", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Windows 95 OSR2.
		/// </summary>
		public static SMSSupportedPlatform AllWin95OSR2
		{
			get
			{
				return new SMSSupportedPlatform("4.00.1111.2", "4.00.1111.2", "Win 9x", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Windows 98.
		/// </summary>
		public static SMSSupportedPlatform AllWin98
		{
			get
			{
				// Release-wide records such as this one pair a concrete lower bound with an upper
				// bound whose last two parts are 9999.9999, so the range spans every build that
				// shares the first two version parts, here 4.10.
				return new SMSSupportedPlatform("4.10.9999.9999", "4.10.1998.0", "Win 9x", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Windows Millennium Edition.
		/// </summary>
		public static SMSSupportedPlatform AllWinME
		{
			get
			{
				return new SMSSupportedPlatform("4.90.9999.9999", "4.90.3000.0", "Win 9x", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing any version of x86 Windows NT 3.51.
		/// </summary>
		public static SMSSupportedPlatform x86WinNT351
		{
			get
			{
				// The NT 3.51 ranges run from 3.51.0000.0 to 3.51.9999.9999, with one x86 copy and
				// one Alpha copy; the single-release properties that follow use the same pairing
				// with equal bounds.
				return new SMSSupportedPlatform("3.51.9999.9999", "3.51.0000.0", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing any version of Alpha Windows NT 3.51.
		/// </summary>
		public static SMSSupportedPlatform AlphaWinNT351
		{
			get
			{
				return new SMSSupportedPlatform("3.51.9999.9999", "3.51.0000.0", "Win NT", "Alpha");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing x86 Windows NT 3.51 Gold.
		/// </summary>
		public static SMSSupportedPlatform x86WinNT351Vanilla
		{
			get
			{
				return new SMSSupportedPlatform("3.51.1057.0", "3.51.1057.0", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Alpha Windows NT 3.51 Gold.
		/// </summary>
		public static SMSSupportedPlatform AlphaWinNT351Vanilla
		{
			get
			{
				return new SMSSupportedPlatform("3.51.1057.0", "3.51.1057.0", "Win NT", "Alpha");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing x86 Windows NT 3.51 Service Pack 1.
		/// </summary>
		public static SMSSupportedPlatform x86WinNT351SP1
		{
			get
			{
				// Service-pack records keep the third part of the Gold record and change only the
				// last part, so SP1 here is 3.51.1057.1 against 3.51.1057.0 for Gold. The NT 4.0,
				// Windows 2000 and Windows XP groups below follow the same scheme.
				return new SMSSupportedPlatform("3.51.1057.1", "3.51.1057.1", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Alpha Windows NT 3.51 Service Pack 1.
		/// </summary>
		public static SMSSupportedPlatform AlphaWinNT351SP1
		{
			get
			{
				return new SMSSupportedPlatform("3.51.1057.1", "3.51.1057.1", "Win NT", "Alpha");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing x86 Windows NT 3.51 Service Pack 2.
		/// </summary>
		public static SMSSupportedPlatform x86WinNT351SP2
		{
			get
			{
				return new SMSSupportedPlatform("3.51.1057.2", "3.51.1057.2", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Alpha Windows NT 3.51 Service Pack 2.
		/// </summary>
		public static SMSSupportedPlatform AlphaWinNT351SP2
		{
			get
			{
				return new SMSSupportedPlatform("3.51.1057.2", "3.51.1057.2", "Win NT", "Alpha");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing x86 Windows NT 3.51 Service Pack 3.
		/// </summary>
		public static SMSSupportedPlatform x86WinNT351SP3
		{
			get
			{
				return new SMSSupportedPlatform("3.51.1057.3", "3.51.1057.3", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Alpha Windows NT 3.51 Service Pack 3.
		/// </summary>
		public static SMSSupportedPlatform AlphaWinNT351SP3
		{
			get
			{
				return new SMSSupportedPlatform("3.51.1057.3", "3.51.1057.3", "Win NT", "Alpha");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing x86 Windows NT 3.51 Service Pack 4.
		/// </summary>
		public static SMSSupportedPlatform x86WinNT351SP4
		{
			get
			{
				return new SMSSupportedPlatform("3.51.1057.4", "3.51.1057.4", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Alpha Windows NT 3.51 Service Pack 4.
		/// </summary>
		public static SMSSupportedPlatform AlphaWinNT351SP4
		{
			get
			{
				return new SMSSupportedPlatform("3.51.1057.4", "3.51.1057.4", "Win NT", "Alpha");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing x86 Windows NT 3.51 Service Pack 5.
		/// </summary>
		public static SMSSupportedPlatform x86WinNT351SP5
		{
			get
			{
				return new SMSSupportedPlatform("3.51.1057.5", "3.51.1057.5", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Alpha Windows NT 3.51 Service Pack 5.
		/// </summary>
		public static SMSSupportedPlatform AlphaWinNT351SP5
		{
			get
			{
				return new SMSSupportedPlatform("3.51.1057.5", "3.51.1057.5", "Win NT", "Alpha");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing any version of x86 Windows NT 4.0.
		/// </summary>
		public static SMSSupportedPlatform x86WinNT4
		{
			get
			{
				return new SMSSupportedPlatform("4.00.9999.9999", "4.00.0000.0", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing any version of Alpha Windows NT 4.0.
		/// </summary>
		public static SMSSupportedPlatform AlphaWinNT4
		{
			get
			{
				return new SMSSupportedPlatform("4.00.9999.9999", "4.00.0000.0", "Win NT", "Alpha");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing x86 Windows NT 4.0 Gold.
		/// </summary>
		public static SMSSupportedPlatform x86WinNT4Vanilla
		{
			get
			{
				return new SMSSupportedPlatform("4.00.1381.0", "4.00.1381.0", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Alpha Windows NT 4.0 Gold.
		/// </summary>
		public static SMSSupportedPlatform AlphaWinNT4Vanilla
		{
			get
			{
				return new SMSSupportedPlatform("4.00.1381.0", "4.00.1381.0", "Win NT", "Alpha");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing x86 Windows NT 4.0 Service Pack 1.
		/// </summary>
		public static SMSSupportedPlatform x86WinNT4SP1
		{
			get
			{
				return new SMSSupportedPlatform("4.00.1381.1", "4.00.1381.1", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Alpha Windows NT 4.0 Service Pack 1.
		/// </summary>
		public static SMSSupportedPlatform AlphaWinNT4SP1
		{
			get
			{
				return new SMSSupportedPlatform("4.00.1381.1", "4.00.1381.1", "Win NT", "Alpha");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing x86 Windows NT 4.0 Service Pack 2.
		/// </summary>
		public static SMSSupportedPlatform x86WinNT4SP2
		{
			get
			{
				return new SMSSupportedPlatform("4.00.1381.2", "4.00.1381.2", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Alpha Windows NT 4.0 Service Pack 2.
		/// </summary>
		public static SMSSupportedPlatform AlphaWinNT4SP2
		{
			get
			{
				return new SMSSupportedPlatform("4.00.1381.2", "4.00.1381.2", "Win NT", "Alpha");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing x86 Windows NT 4.0 Service Pack 3.
		/// </summary>
		public static SMSSupportedPlatform x86WinNT4SP3
		{
			get
			{
				return new SMSSupportedPlatform("4.00.1381.3", "4.00.1381.3", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Alpha Windows NT 4.0 Service Pack 3.
		/// </summary>
		public static SMSSupportedPlatform AlphaWinNT4SP3
		{
			get
			{
				return new SMSSupportedPlatform("4.00.1381.3", "4.00.1381.3", "Win NT", "Alpha");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing x86 Windows NT 4.0 Service Pack 4.
		/// </summary>
		public static SMSSupportedPlatform x86WinNT4SP4
		{
			get
			{
				return new SMSSupportedPlatform("4.00.1381.4", "4.00.1381.4", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Alpha Windows NT 4.0 Service Pack 4.
		/// </summary>
		public static SMSSupportedPlatform AlphaWinNT4SP4
		{
			get
			{
				return new SMSSupportedPlatform("4.00.1381.4", "4.00.1381.4", "Win NT", "Alpha");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing x86 Windows NT 4.0 Service Pack 5.
		/// </summary>
		public static SMSSupportedPlatform x86WinNT4SP5
		{
			get
			{
				return new SMSSupportedPlatform("4.00.1381.5", "4.00.1381.5", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Alpha Windows NT 4.0 Service Pack 5.
		/// </summary>
		public static SMSSupportedPlatform AlphaWinNT4SP5
		{
			get
			{
				return new SMSSupportedPlatform("4.00.1381.5", "4.00.1381.5", "Win NT", "Alpha");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing x86 Windows NT 4.0 Service Pack 6.
		/// </summary>
		public static SMSSupportedPlatform x86WinNT4SP6
		{
			get
			{
				return new SMSSupportedPlatform("4.00.1381.6", "4.00.1381.6", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Alpha Windows NT 4.0 Service Pack 6.
		/// </summary>
		public static SMSSupportedPlatform AlphaWinNT4SP6
		{
			get
			{
				return new SMSSupportedPlatform("4.00.1381.6", "4.00.1381.6", "Win NT", "Alpha");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing any version of Windows 2000.
		/// </summary>
		public static SMSSupportedPlatform AllWin2000
		{
			get
			{
				// From Windows 2000 onward only I386 records are offered; there are no Alpha
				// counterparts for 2000, XP or 2003.
				return new SMSSupportedPlatform("5.00.9999.9999", "5.00.0000.0", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Windows 2000 Gold.
		/// </summary>
		public static SMSSupportedPlatform AllWin2000Vanilla
		{
			get
			{
				return new SMSSupportedPlatform("5.00.2195.0", "5.00.2195.0", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Windows 2000 Service Pack 1.
		/// </summary>
		public static SMSSupportedPlatform AllWin2000SP1
		{
			get
			{
				return new SMSSupportedPlatform("5.00.2195.1", "5.00.2195.1", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Windows 2000 Service Pack 2.
		/// </summary>
		public static SMSSupportedPlatform AllWin2000SP2
		{
			get
			{
				return new SMSSupportedPlatform("5.00.2195.2", "5.00.2195.2", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Windows 2000 Service Pack 3.
		/// </summary>
		public static SMSSupportedPlatform AllWin2000SP3
		{
			get
			{
				return new SMSSupportedPlatform("5.00.2195.3", "5.00.2195.3", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Windows 2000 Service Pack 4.
		/// </summary>
		public static SMSSupportedPlatform AllWin2000SP4
		{
			get
			{
				return new SMSSupportedPlatform("5.00.2195.4", "5.00.2195.4", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing any version of Windows XP.
		/// </summary>
		public static SMSSupportedPlatform AllWinXP
		{
			get
			{
				return new SMSSupportedPlatform("5.10.9999.9999", "5.10.0000.0", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Windows XP Gold.
		/// </summary>
		public static SMSSupportedPlatform AllWinXPVanilla
		{
			get
			{
				return new SMSSupportedPlatform("5.10.2600.0", "5.10.2600.0", "Win NT", "I386");
			}
		}
		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Windows XP Service Pack 1.
		/// </summary>
		public static SMSSupportedPlatform AllWinXPSP1
		{
			get
			{
				return new SMSSupportedPlatform("5.10.2600.1", "5.10.2600.1", "Win NT", "I386");
			}
		}

		/// <summary>
		/// Gets a SMSSupportedPlatform object representing Windows XP Service Pack 2.
		/// </summary>
		public static SMSSupportedPlatform AllWinXPSP2
		{
			get
			{
				return new SMSSupportedPlatform("5.10.2600.2", "5.10.2600.2", "Win NT", "I386");
			}
		}

		/// <summary>
		/// Gets a SMSSupportedPlatform object representing any version of Windows 2003.
		/// </summary>
		public static SMSSupportedPlatform AllWin2003
		{
			get
			{
				// This is the last ready-made record; an operating system or architecture not
				// listed here has to be built with the public constructor.
				return new SMSSupportedPlatform("5.20.9999.9999", "5.20.0000.0", "Win NT", "I386");
			}
		}
	}

	/// <summary>
	/// Represents a collection of operating system platforms supported by a package.
	/// </summary>
	public class SMSSupportedPlatformCollection :IEnumerable
	{
		/// <summary>
		/// The backing store, kept in insertion order. It is created with the collection and is
		/// never replaced, only changed by the methods below. The list is untyped, so every read
		/// casts back to SMSSupportedPlatform.
		/// </summary>
		private ArrayList m_alPlatforms=new ArrayList();

		/// <summary>
		/// The constructor is internal, so code outside this assembly cannot create a collection
		/// and only receives instances that the library builds.
		/// </summary>
		internal SMSSupportedPlatformCollection()
		{
		}

		/// <summary>
		/// Gets the number of platforms in the collection.
		/// </summary>
		public int Count
		{
			get
			{
				return m_alPlatforms.Count;
			}
		}

		/// <summary>
		/// Determines whether the collection holds a platform with the same name, processor architecture and version range, compared without regard to case.
		/// </summary>
		/// <param name="oPlatform">The platform to look for.</param>
		/// <returns>true if a matching platform is in the collection; otherwise, false.</returns>
		public bool Contains(SMSSupportedPlatform oPlatform)
		{
			// A linear scan compares all four strings of each stored record after lowercasing both
			// sides, so its cost grows with Count and the first match ends the loop. Example: a
			// record built with "win nt", "i386" and the open range matches a stored x86WinNT,
			// even though the two are different objects. The argument and every stored record need
			// non-null strings, since ToLower is called on each one.
			foreach (SMSSupportedPlatform oCurrent in m_alPlatforms)
			{
				if (oPlatform.MaxVersion.ToLower()==oCurrent.MaxVersion.ToLower()
					&& oPlatform.MinVersion.ToLower()==oCurrent.MinVersion.ToLower()
					&& oPlatform.Name.ToLower()==oCurrent.Name.ToLower()
					&& oPlatform.Platform.ToLower()==oCurrent.Platform.ToLower())
					return true;
			}
			// This is also the result for an empty collection, where the loop body never runs.
			return false;
		}

		/// <summary>
		/// Removes all platforms from the collection.
		/// </summary>
		public void Clear()
		{
			m_alPlatforms.Clear();
		}

		/// <summary>
		/// Adds a platform to the end of the collection.
		/// </summary>
		/// <param name="oPlatform">The platform to add.</param>
		public void Add(SMSSupportedPlatform oPlatform)
		{
			// Appends without checking for an equal record, so adding x86WinNT twice leaves two
			// entries and raises Count by two; call Contains first where duplicates are unwanted.
			m_alPlatforms.Add(oPlatform);
		}

		/// <summary>
		/// Inserts a platform into the collection at the specified index.
		/// </summary>
		/// <param name="oPlatform">The platform to insert.</param>
		/// <param name="iIndex">The zero-based index at which to insert the platform.</param>
		public void Insert(SMSSupportedPlatform oPlatform, int iIndex)
		{
			// The argument order here is record then index, the reverse of ArrayList.Insert.
			// iIndex may range from 0 to Count, where Count appends; later entries shift up by
			// one, and an index outside that range throws ArgumentOutOfRangeException.
			m_alPlatforms.Insert(iIndex, oPlatform);
		}

		/// <summary>
		/// Removes the specified platform from the collection.
		/// </summary>
		/// <param name="oPlatform">The platform to remove.</param>
		public void Remove(SMSSupportedPlatform oPlatform)
		{
			// ArrayList.Remove finds the entry through Equals, which this class does not override,
			// so only the very same object is removed. Because each ready-made property builds a
			// new object, Remove(SMSSupportedPlatform.AllWin95) after
			// Add(SMSSupportedPlatform.AllWin95) removes nothing and raises no error. To remove
			// it, keep the added reference or use RemoveAt.
			m_alPlatforms.Remove(oPlatform);
		}

		/// <summary>
		/// Removes the platform at the specified index from the collection.
		/// </summary>
		/// <param name="iIndex">The zero-based index of the platform to remove.</param>
		public void RemoveAt(int iIndex)
		{
			// Entries after iIndex move down one place, so a forward loop that removes by index
			// skips the element that slides into the freed slot.
			m_alPlatforms.RemoveAt(iIndex);
		}

		/// <summary>
		/// Gets the platform at the specified index.
		/// </summary>
		public SMSSupportedPlatform this[int iIndex]
		{
			get
			{
				// This is a read-only indexer; an index below 0, or at or above Count, throws
				// ArgumentOutOfRangeException from the list.
				return (SMSSupportedPlatform)m_alPlatforms[iIndex];
			}
		}

		/// <summary>
		/// Returns an IEnumerator object used to enumerate all the platforms in the collection.
		/// </summary>
		/// <returns>An IEnumerator used to enumerate all the platforms in the collection.</returns>
		public IEnumerator GetEnumerator()
		{
			// Returns the list's own enumerator, so adding or removing entries while a foreach is
			// running makes the next step throw InvalidOperationException.
			return m_alPlatforms.GetEnumerator();
		}
	}
}
