using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Microsoft.MSEC.BinaryAnalysis;
using ManagedMD;
using ManagedMD.Utils;

namespace Microsoft.MSEC.BinScope.Plugins
{
	/// <summary>
	/// Determines value of a default /GS cookie
	/// </summary>
    [Description("Verifies that the default /GS cookie value is correct")]
    [DisplayName("Default /GS cookie value check")]
	public class DefaultGSCookieCheck: ICheck
	{
		/// <summary>
		/// Initialize
		/// </summary>
		/// <param name="settings">Not used</param>
		/// <returns>true, if the check initialize successfully</returns>
		public bool Initialize(Dictionary<string, string> settings)
		{
			return true;
		}

		/// <summary>
		/// Determines whether the test can be performed on specified executable
		/// </summary>
		/// <param name="item">File to test</param>
		/// <returns>True, if we can</returns>
		public bool CanCheck(BinaryInfo item)
		{
			return	System.IO.File.Exists(item.Path) &&
					item.PE.IsPEFile && 
					!item.IsXBox &&
                    !item.IsPureManaged &&
                    !item.IsResourceOnly;
		}

		/// <summary>
		/// Execute the test
		/// </summary>
		/// <param name="item">file to test</param>
		/// <param name="additionalInfo">Additional info</param>
		/// <returns>Check result</returns>
		public CheckResult Execute(BinaryInfo item, out Dictionary<string, object> additionalInfo)
		{
			// Every path that does not explicitly pass or raise an exception ends as Fail,
			// including a missing load config directory.
			CheckResult result = CheckResult.Fail;
			additionalInfo = new Dictionary<string, object>();

			try
			{
				// Returns the PE file header
				ImageOptionalHeader ioh = item.PE.OptionalHeader;
				if (ioh != null)
				{
					SafePointer sp;
					uint loadConfigSize;
					ImageLoadConfigDirectory32 lc32;
					ImageLoadConfigDirectory64 lc64;

					// Try locating the load config - if there's no load config
					// WACK SCCookieTest CAN'T run and can't produce a result
					sp = (SafePointer)ioh.DirectoryEntries[10].GetField(ImageDataDirectory.Fields.VirtualAddress);
					if (sp.Address == 0)
                    {
						additionalInfo.Add(CommonChecksResources.Information, "LOAD_CONFIG absent. Make sure you use dev11 equivalent linker. " + CommonChecksResources.WACKFailure);
                        return result;
                    }

					loadConfigSize = (uint)ioh.DirectoryEntries[10].GetField(ImageDataDirectory.Fields.Size);

					// The load config is read through its RVA converted to a pointer into the
					// mapped file.
					SafePointer sp2 = item.PE.RVA2VA(sp);

					if (!item.PE.Is64Bit)
					{
						lc32 = new ImageLoadConfigDirectory32(sp2);

						// SecurityCookie is defined in ImageLoadConfigDirectory32 or 64
						uint sc_rva = (uint)lc32.GetField(ImageLoadConfigDirectory32.Fields.SecurityCookie);

						// Preferred image base
						uint imageBase = (uint)item.PE.OptionalHeader.GetField(ImageOptionalHeader.Fields.ImageBase);

						ImageSectionHeader section = null;
						foreach (ImageSectionHeader ish in item.PE.SectionHeaders)
						{
							// Finds the section whose virtual range, shifted by the image base,
							// contains the cookie address.
							if (sc_rva >= (uint)ish.GetField(ImageSectionHeader.Fields.VirtualAddress) + imageBase &&
								sc_rva <  (uint)ish.GetField(ImageSectionHeader.Fields.VirtualAddress) + imageBase +
										  (uint)ish.GetField(ImageSectionHeader.Fields.VirtualSize)) 
							{
								section = ish;
								break;
							}
						}
						if (section == null)
						{
							throw new ApplicationException("Malformed PE file, can't locate the section that contains the default cookie value");
						}

						// Location of the cookie in the section loaded in memory
						uint sectionOffset = sc_rva - imageBase - (uint)section.GetField(ImageSectionHeader.Fields.VirtualAddress);

						// Raw location of the cookie in the file
						uint secureCookieRH = sectionOffset + (uint)section.GetField(ImageSectionHeader.Fields.PointerToRawData);

						SafePointer spo = sp2;
						// The same pointer is moved to an absolute raw file offset, so the 4 bytes
						// are read from the file data rather than relative to the load config.
						spo.Address = (int)secureCookieRH;
						byte[] secureCookieB = spo.GetBytes(4);

						uint securityCookie = BitConverter.ToUInt32(secureCookieB, 0);
						additionalInfo.Add(CommonChecksResources.Information, string.Format("Cookie is {0}.", securityCookie.ToString("X")));

						// Only these fixed values pass. The shorter value passes only on I386
						// images.
						if (securityCookie == 0xbb40e64e ||
							(securityCookie == 0xbb40 && item.Machine == MachineType.I386))
						{
							// Update the result
							result = CheckResult.Pass;
						}
						else
						{
							additionalInfo.Add(CommonChecksResources.Failure, "The default /GS cookie value is incorrect." + CommonChecksResources.WACKFailure);
						}
					}
					else
					{
						lc64 = new ImageLoadConfigDirectory64(sp2);

						// SecurityCookie is defined in ImageLoadConfigDirectory32 or 64
						ulong sc_rva = (ulong)lc64.GetField(ImageLoadConfigDirectory64.Fields.SecurityCookie);

						// Preferred image base
						ulong imageBase = (ulong)item.PE.OptionalHeader.GetField(ImageOptionalHeader.Fields.ImageBase);

						ulong size;
						ulong start_rva = 0;
						ImageSectionHeader section = null;
						foreach (ImageSectionHeader ish in item.PE.SectionHeaders)
						{
							// start_rva keeps the base-adjusted start of the matching section for
							// the offset calculation after the loop.
							start_rva = (uint)ish.GetField(ImageSectionHeader.Fields.VirtualAddress) + imageBase;
							size = (uint)ish.GetField(ImageSectionHeader.Fields.VirtualSize);

							if (sc_rva >= start_rva && sc_rva < start_rva + size)
                            {
								section = ish;
								break;
                            }
						}

						if (section == null)
						{
							throw new ApplicationException("Malformed PE file, can't locate the section that contains the default cookie value");
						}


						// The rva and location of the cookie in the section loaded in memory
						
						ulong sectionOffset = sc_rva - imageBase - (start_rva - imageBase);

						// Raw location of the cookie in the file
						ulong secureCookieRH = sectionOffset + (uint)section.GetField(ImageSectionHeader.Fields.PointerToRawData);

						SafePointer spo = sp2;
						spo.Address = (int)secureCookieRH;
						// On 64-bit images the cookie is 8 bytes wide.
						byte[] secureCookieB = spo.GetBytes(8);

						ulong securityCookie = BitConverter.ToUInt64(secureCookieB, 0);
						additionalInfo.Add(CommonChecksResources.Information, string.Format("Cookie is {0}.", securityCookie.ToString("X")));

						if (securityCookie == 0x0000002B992DDFA232)
						{
							// Update the result
							result = CheckResult.Pass;
						}
						else
						{
							additionalInfo.Add(CommonChecksResources.Failure, "The default /GS cookie value is incorrect." + CommonChecksResources.WACKFailure);
						}

					}
				}
				else
				{
					result = CheckResult.UnableToVerify;
					additionalInfo.Add(CommonChecksResources.Information, CommonChecksResources.NotPE);
				}
			}
			catch (Exception x)
			{
				// unexpected problem, update the result
				result = CheckResult.UnableToVerify;
				additionalInfo.Add(CommonChecksResources.Exception, x.Message);
			}

			return result;
		}
	}
}
