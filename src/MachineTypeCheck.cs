/*
 * Classifies the host machine and reports the result as a process exit code. Main first checks a
 * WMI setting, then whether the BIOS looks virtual, then whether the OS is a server product,
 * printing one decoded line and returning 4, 3, 1, 2 or 0. Each helper swallows exceptions and
 * returns false, so a failed query makes Main fall through toward the physical, non-server result
 * of 0. Text output and string matching go through StringResolver and EnvironmentHelper.
 */
using System;
using System.Runtime.InteropServices;
using System.Management;

namespace Lorvevo.Free
{
    public class MachineTypeCheck
    {
        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms724385(v=VS.85).aspx
        /// </summary>
        private struct OsVersionInfo
		{ 
            /// <summary>
            /// Must hold the struct's own byte size before GetVersionEx is called; IsServer sets it
            /// with Marshal.SizeOf.
            /// </summary>
            public int InfoSize;
            public uint MajorVersion;  // The major version number of the operating system.
            public uint MinorVersion;  // The minor version number of the operating system.
            public uint BuildNumber;  // The build number of the operating system.
            public uint PlatformId;  // The operating system platform. 
            /// <summary>
            /// Marshalled inline as a fixed 128-character buffer so that the fields after it land
            /// at the offsets the native call writes to.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string CsdVersion; 
            public UInt16 ServicePackMajor; 
            public UInt16 ServicePackMinor; 
            public UInt16 SuiteMask; 
            public byte ProductType; 
            public byte Reserved; 
        }
	    /// <summary>
	    /// Fills the struct in place through the ref parameter; IsServer ignores the returned flag.
	    /// </summary>
	    [DllImport("kernel32", EntryPoint = "GetVersionEx")] static extern bool GetVersionEx(ref OsVersionInfo info);

        private static int Main(string[] args)
		{ 
			EnvironmentHelper.WriteText(StringResolver.DecodeString(630327709), 150, 190);

			// When the first argument matches either decoded string, a blank line and six decoded
			// lines are written and 0 is returned without running any check.
			if (args.Length > 0 &&
				(StringResolver.IsMatch(args[0], StringResolver.DecodeString(630327708), 65, 17) ||
				 StringResolver.IsMatch(args[0], StringResolver.DecodeString(630327711), 479, 399)))
			{ 
				StringResolver.WriteBlankLine(546, 614);
				EnvironmentHelper.WriteText(StringResolver.DecodeString(630327710), 434, 410);
				EnvironmentHelper.WriteText(StringResolver.DecodeString(630327705), 806, 782);
				EnvironmentHelper.WriteText(StringResolver.DecodeString(630327704), 984, 1008);
				EnvironmentHelper.WriteText(StringResolver.DecodeString(630327707), 769, 809);
				EnvironmentHelper.WriteText(StringResolver.DecodeString(630327706), 702, 662);
				EnvironmentHelper.WriteText(StringResolver.DecodeString(630327701), 973, 997);
				return 0;
			}

			EnvironmentHelper.WriteText(StringResolver.DecodeString(630327700), 720, 761);

			// This check takes precedence over the others: a match returns 4 even on a virtual
			// machine or a server.
			if (MatchesWmiSetting())
			{ 
				Console.WriteLine(StringResolver.DecodeString(630327703));
				return 4;
			}

			// Virtual and server gives 3; virtual alone gives 1.
			if (IsVirtualMachine())
			{ 
				if (IsServer())
				{ 
					Console.WriteLine(StringResolver.DecodeString(630327702));
					return 3;
				}

				Console.WriteLine(StringResolver.DecodeString(630327697));
				return 1;
			}

			// A physical server gives 2, and anything else falls through to 0.
			if (IsServer())
			{ 
				Console.WriteLine(StringResolver.DecodeString(630327696));
				return 2;
			}

			Console.WriteLine(StringResolver.DecodeString(630327699));
			return 0;
        }

        /// <summary>
        /// This method checks the BIOS vendor and version for signs of a virtualized host.
        /// </summary>
        /// <returns></returns>
		private static bool IsVirtualMachine()
		{ 
			try
			{ 
				// Both stay null when the query returns no rows, and are then replaced with "NULL"
				// below.
				string vendor = null, version = null;
				ManagementScope scope = new ManagementScope(@"root\cimv2");

				ObjectQuery query = new ObjectQuery("SELECT Vendor, Version FROM Win32_BIOS");  
                
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
				using (ManagementObjectCollection results = searcher.Get())
				{ 
					foreach (ManagementObject item in results)   
					{   
						vendor = item["Vendor"] as string;  
						version = item["Version"] as string; 
						// Only the first BIOS row is read.
						break;
					}
				}
                
				if (EnvironmentHelper.IsEmptyText(vendor, 902, 1011))
					vendor = "NULL";
                
                if (EnvironmentHelper.IsEmptyText(version, 108, 25))
					version = "NULL";

                // Vendor BIOS virtualization tags
                vendor = vendor.ToLower();  
                // Both values are lowercased before matching, so the decoded patterns are compared
                // against lowercase text.
                version = version.ToLower();
			
				// The first three tests require vendor and version to match together, while the
				// last two accept a vendor match alone.
				if (StringResolver.IsMatch(vendor, StringResolver.DecodeString(630327689), 213, 132) &&
					StringResolver.IsMatch(version, StringResolver.DecodeString(630327688), 764, 685))
					return true;

				if (StringResolver.IsMatch(vendor, StringResolver.DecodeString(630327691), 231, 182) &&
					StringResolver.IsMatch(version, StringResolver.DecodeString(630327690), 906, 987))
					return true;

				if (vendor.Contains(StringResolver.DecodeString(630327685)) &&
					version.Contains(StringResolver.DecodeString(630327684)))
					return true;

				if (vendor.Contains(StringResolver.DecodeString(630327687)))
					return true;

				if (vendor.Contains(StringResolver.DecodeString(630327686)))
					return true;
			}
			catch(Exception)
			{ 
			}

			// Reached when nothing matched, or when any step threw, for example if WMI is
			// unavailable.
			return false;
			
		}

        /// <summary>
        /// Method queries WMI and checks a setting whose property and threshold depend on the Windows version.
        /// </summary>
        /// <returns></returns>
		private static bool MatchesWmiSetting()
		{   
			ManagementScope scope = null;

			try
			{
				// Windows major version 6 or later reads a different namespace and property than
				// older systems, and uses a different threshold.
				if (Environment.OSVersion.Version.Major >= 6)
				{ 
					scope = new ManagementScope(StringResolver.DecodeString(630327681)); 
				}
				else
				{ 
					scope = new ManagementScope(@"root\cimv2"); 
				}
            
				ObjectQuery query = new ObjectQuery(StringResolver.DecodeString(630327680));

				ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

				try
				{ 
					ManagementObjectCollection results = searcher.Get();

					try
					{ 
						foreach (ManagementObject item in results)    
						{                          
							if (Environment.OSVersion.Version.Major >= 6)
							{ 
								int newSetting = StringResolver.ConvertToInt(item[StringResolver.DecodeString(630327682)], 594, 595);

								// A value of 2 or more on any returned row counts, so 3 returns
								// true and 1 does not.
								if (newSetting >= 2)
								{ 
									return true; 
								} 
							}       
							else
							{ 
								int oldSetting = StringResolver.ConvertToInt(item[StringResolver.DecodeString(630327683)], 40, 41);

								// On older systems only an exact value of 1 counts.
								if (oldSetting == 1)
								{ 
									return true; 
								} 
							}             
						} 
					}
					finally
					{ 
						// Runs even when a matching row returns early from the loop, so the
						// collection and the searcher are disposed once they have been created.
						if (results != null)
							results.Dispose();    
					} 
				}
				finally
				{ 
					if (searcher != null)
						searcher.Dispose(); 
				} 
			}
			catch (Exception)
			{ 
			}

			return false;
		}

        /// <summary>
        /// Method evaluates whether the operating system is a server product.
        /// </summary>
        /// <returns></returns>
		private static bool IsServer()
		{ 
			try
			{ 
				OsVersionInfo info = default(OsVersionInfo);
				info.InfoSize = Marshal.SizeOf(info);
				GetVersionEx(ref info);
                
                // In the Windows version structure, 1 marks a workstation, so any larger value (a
                // domain controller or a server) is treated as a server.
                if (info.ProductType > 1)
				{  
					return true; 
				} 
			}
			catch (Exception)
			{ 
			}

			// Also returned when the native call or the marshalling throws.
			return false;
		}
	}
}
