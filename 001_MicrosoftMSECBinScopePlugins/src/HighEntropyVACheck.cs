/*
 * Reports whether a 64-bit PE image is marked for high-entropy ASLR by testing header flags in a
 * fixed order: DynamicBase and HighEntropyVa in the optional header's DllCharacteristics, then
 * LargeAddressAware in the file header's Characteristics. Only an image with all three bits set
 * passes. A missing optional header or any thrown exception yields UnableToVerify.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Microsoft.MSEC.BinaryAnalysis;
using ManagedMD;
using ManagedMD.Utils;

namespace Microsoft.MSEC.BinScope.Plugins
{
    [Description("Verifies that the x64 image is linked with /HIGHENTROPYVA and /LARGEADDRESSAWARE, allowing for better ASLR")]
    [DisplayName("/HIGHENTROPYVA and /LARGEADDRESSAWARE check")]
	public class HighEntropyVACheck : ICheck
	{
		public bool Initialize(Dictionary<string, string> settings)
		{
			return true;
		}

		/// <summary>
		/// Images that are 32-bit or kernel mode are filtered out here, so Execute assumes a 64-bit
		/// user-mode image.
		/// </summary>
		public bool CanCheck(BinaryInfo item)
		{
			return File.Exists(item.Path) &&
					item.PE.IsPEFile && 
					item.PE.Is64Bit &&
					!item.IsKernelMode;
		}

		public CheckResult Execute(BinaryInfo item, out Dictionary<string, object> additionalInfo)
		{
			CheckResult res = CheckResult.Fail;
			additionalInfo = new Dictionary<string, object>();

			try
			{
				ImageOptionalHeader oh = item.PE.OptionalHeader;
				if (oh != null)
				{
					ushort DllCharacteristics = (ushort)oh.GetField(ImageOptionalHeader.Fields.DllCharacteristics);

					if ((DllCharacteristics & (ushort)ImageOptionalHeader.DllCharacteristics.DynamicBase) != 0)
					{
						additionalInfo.Add("Information", "Image is marked as Dynamic Base compatible");
						// Each stage that passes adds a note under its own key, because
						// Dictionary.Add throws on a duplicate key.
						if ((DllCharacteristics & (ushort)ImageOptionalHeader.DllCharacteristics.HighEntropyVa) != 0)
						{
							additionalInfo.Add("Information2", "Image is marked with /HIGHENTROPYVA");

							ImageFileHeader fh = item.PE.FileHeader;
							ushort Characteristics = (ushort)fh.GetField(ImageFileHeader.Fields.Characteristics);
							if ((Characteristics & (ushort)ImageFileHeader.Characteristics.LargeAddressAware) != 0)
							{
								res = CheckResult.Pass;
								additionalInfo.Add("Passed", "Image is x64, has DYNAMICBASE and HIGHENTROPYVA");
							}
						}
					}
				}
				else
				{
					res = CheckResult.UnableToVerify;
					additionalInfo.Add("Information", "Not a Windows PE file (Optional Header is missing)");
				}
			}
			catch (Exception x)
			{
				res = CheckResult.UnableToVerify;
				additionalInfo.Add("Exception", x.Message);
			}

			// A missing bit at any stage leaves Fail. The UnableToVerify paths skip this note.
			if (res == CheckResult.Fail)
			{
				additionalInfo.Add("Failure", "Image is x64 and has DYNAMICBASE, but lacks either or both HIGHENTROPYVA and LARGEADDRESSAWARE");
			}

			return res;
		}
	}
}
