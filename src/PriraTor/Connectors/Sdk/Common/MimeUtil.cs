/*
 * Maps between MIME types and file extensions, first through a small built-in table of PDF, TIFF
 * and ZIP variants and then through the Windows registry under HKEY_CLASSES_ROOT. The two methods
 * report a miss differently: the extension lookup returns null, and the MIME type lookup returns
 * an empty string.
 */
namespace PriraTor.Connectors.Sdk.Common
{
	using System;
	using System.Collections.Generic;

	using Microsoft.Win32;

	// ReSharper disable once InconsistentNaming
	public static class MimeUtil
	{
		static MimeUtil()
		{
			// Keys are lowercase to match the ToLower call in the lookup, so "IMAGE/X-PDF"
			// resolves to ".pdf".
			_commonTypes = new Dictionary<string, string>
			{
				{ "image/pdf", ".pdf" },
				{ "image/x-pdf", ".pdf" },
				{ "image/acrobat", ".pdf" },
				{ "image/tif", ".tif" },
				{ "image/x-tif", ".tif" },
				{ "image/tiff", ".tiff" },
				{ "application/x-zip", ".zip" },
			};
		}

		private static Dictionary<string, string> _commonTypes;

		/// <summary>
		/// 	Tries to get the extension from the specified mime type.
		/// </summary>
		/// <returns>the extension, or null if none was found</returns>
		public static string GetExtensionFromMimeType(string mime_type)
		{
			if(String.IsNullOrEmpty(mime_type)) return null;

			if(_commonTypes.ContainsKey(mime_type.ToLower()))
			{
				return _commonTypes[mime_type.ToLower()];
			}

			// Only types absent from the table reach this registry query, which uses the type as
			// passed rather than lowercased.
			var lookup_path = String.Format(@"MIME\Database\Content Type\{0}", mime_type);

			using(var sub_key = Registry.ClassesRoot.OpenSubKey(lookup_path, false))
			{
				if(sub_key != null)
				{
					return (String) sub_key.GetValue("Extension", null);
				}
			}

			return null;
		}

		public static string GetMimeTypeFromExtension(string extension)
		{
			if (!String.IsNullOrEmpty(extension))
			{
				// Normalises the input so "pdf", ".pdf" and "..pdf" all become ".pdf" before the
				// registry key is opened.
				extension = "." + extension.TrimStart('.');

				using (var key = Registry.ClassesRoot.OpenSubKey(extension))
				{
					if (key != null)
					{
						var val = key.GetValue("Content Type");

						if (val != null)
						{
							return val.ToString();
						}
					}
				}
			}
			return "";
		}

	}
}
