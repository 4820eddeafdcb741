/*
 * Finds the enHORAWeb install folder, stored as the default value of its App Paths key under
 * HKEY_LOCAL_MACHINE, and builds paths below it. Cron and MysqlDB get their tool and data paths
 * this way. GetKey matches a value name exactly and returns null when that value is absent, while
 * SetKey creates or updates a value. Lookup failures are traced and rethrown with messages that
 * name the missing path.
 */
using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;

namespace eHPanel.Core
{
	class RegKeys
	{
		private static TraceSource tracer = new TraceSource("eHPanel.Core.RegKeys");
		
		/// <summary>
		/// If the subkey is missing, OpenSubKey returns null and the loop throws, so the caller
		/// gets an exception. A null result only means the key exists but has no value with that
		/// name.
		/// </summary>
		private static string GetKey(string path, string key)
		{
			try
			{
				RegistryKey hklm = Registry.LocalMachine;
				hklm = hklm.OpenSubKey(path);

				foreach (string valueName in hklm.GetValueNames())
				{
					// The empty string matches the key's default value, which is how EnhoraPath
					// reads the install folder.
					if (valueName == key)
					{
						// The cast only succeeds for string values, and any other value type
						// throws into the catch below.
						string value = (string)hklm.GetValue(valueName);
						hklm.Close();
						return value;
					}
				}
				hklm.Close();
				return null;
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message, ex);
			}
		}
		private static void SetKey(string path, string key, string value)
		{
			// When the value does not exist yet it is created under LocalMachine; when it exists
			// it is opened there too, where GetKey reads it.
			if (GetKey(path, key) == null)
			{
				RegistryKey hklm = Registry.LocalMachine;
				RegistryKey rk = hklm.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree);
				rk.SetValue(key, value);
				rk.Close();
				hklm.Close();
			}
			else
			{
				RegistryKey hklm = Registry.LocalMachine;
				RegistryKey rk = hklm.OpenSubKey(path, true);
				rk.SetValue(key, value);
				rk.Close();
				hklm.Close();
			}
		}

		public static string EnhoraPath()
		{
			try
			{
				return GetKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\enHORAWeb", "");
			}
			catch (Exception ex)
			{
				tracer.TraceEvent(TraceEventType.Error, 90, "eHPanel.Core.RegKeys.EnhoraPath: Error, enHORA Path not found! " + ex.Message);
				throw new Exception("enHORA Path not found", ex);
			}
		}
		public static string EnhoraPath(string folder)
		{
			try
			{
				// For example, EnhoraPath(@"php\php") yields the install folder followed by
				// php\php. A null install folder makes Path.Combine throw, which surfaces as "Path
				// to php\php not found".
				return Path.Combine(EnhoraPath(), folder);
			}
			catch (Exception ex)
			{
				tracer.TraceEvent(TraceEventType.Error, 91, "eHPanel.Core.RegKeys.EnhoraPath({0}): Error, enHORA Path not found! " + ex.Message, folder);
				throw new Exception("Path to " + folder + " not found", ex);
			}
		}
	}
}
