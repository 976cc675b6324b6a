using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace GalleBex
{
	/// <summary>
	/// Accès à la base de registre WinCE.
	/// </summary>
	public class Registry
	{
		public static string NO_STRING_VALUE = "";
		/// <summary>
		/// Sentinels for a missing value. A stored -9999 or empty string reads the same as an
		/// absent one.
		/// </summary>
		public static int NO_INT_VALUE = -9999;

		// ****************
		// * Enums pour les clés
		// ****************

		public enum RegistryHive : uint
		{
			ClassesRoot		= 0x80000000,
			CurrentUser		= 0x80000001,
			LocalMachine	= 0x80000002,
			Users			= 0x80000003
		}

		public enum RegistryValueKind
		{
			String			= 1,
			ExpandString	= 2,
			Binary			= 3,
			DWord			= 4,
			MultiString		= 7
		}

		// Opens the specified key. The function fails if the specified registry key does not exist.
		[DllImport("coredll.dll", SetLastError=true)] 
		private static extern int RegOpenKeyEx (RegistryHive hKey, string lpSubKey, int ulOptions, int samDesired, ref 
			uint phkResult);

		// Creates the specified registry key. If the key already exists, the function opens it.
		[DllImport("coredll.dll", SetLastError=true)] 
		private static extern int RegCreateKeyEx(RegistryHive hKey, string lpSubKey, int lpReserved, string lpClass, int dwOptions, int samDesired, 
			IntPtr lpSecurityAttributes, ref uint phkResult, ref uint lpdwDisposition);

		// Closees a handle to the specified registry key.
		[DllImport("coredll.dll", SetLastError=true)] 
		private static extern int RegCloseKey (uint hKey);

		// Retrieves the type and data for the specified value name associated with an open registry key.
		[DllImport("coredll.dll", SetLastError=true)] 
		private static extern Int32 RegQueryValueEx(uint hKey, string lpValueName, int lpReserved, 
			ref RegistryValueKind lpType, byte[] lpData, ref Int32 lpcbData);

		// Sets the data and type of a specified value under a registry key
		[DllImport("coredll.dll", EntryPoint="RegSetValueExW", SetLastError=true)]
		private static extern Int32 RegSetValueEx(uint hKey, string lpValueName, int lpReserved, RegistryValueKind lpType, byte[] lpData, Int32 lpcbData);
 
		// ****************
		// * Méthodes haut niveau
		// ****************

		public static uint OpenKey(RegistryHive hive, string sk)
		{
			uint adr = 0;
			// The status code is ignored; the returned handle is whatever the call left in adr,
			// which starts at 0.
			RegOpenKeyEx(hive, sk, 0, 0, ref adr);
			return adr;
		}

		public static uint CreateKey(RegistryHive k, string sk)
		{
			uint adr = 0;
			uint dispo = 0;
			RegCreateKeyEx(k, sk, 0, null, 0, 0, 
				IntPtr.Zero, ref adr, ref dispo);
			return adr;
		}

		public static void CloseKey(uint k)
		{
			RegCloseKey(k);
		}

		public static string ReadString(uint k, string n)
		{
			RegistryValueKind t = 0;
			Int32 d = 0;
			// A null buffer asks only for the size, and d receives the byte count.
			Int32 result = RegQueryValueEx(k, n, 0, ref t, null, ref d);
			// Only status 87 maps to the sentinel here; other failures go on to the size check.
			if (result == 87)
				return NO_STRING_VALUE;

			if (d == 0)
				return NO_STRING_VALUE;

			byte[] v = new byte[d];
			result = RegQueryValueEx(k, n, 0, ref t, v, ref d);

			// d counts bytes of UTF-16 text. The stored terminator and any other trailing NULs are
			// trimmed.
			string newString = UnicodeEncoding.Unicode.GetString(v, 0, d);
			char[] charsToTrim = {'\x0'};
			return newString.TrimEnd(charsToTrim);
		}

		public static int ReadInt(uint k, string n)
		{
			RegistryValueKind t = 0;
			Int32 d = 0;
			Int32 result = RegQueryValueEx(k, n, 0, ref t, null, ref d);
			if (result == 87)
				return NO_INT_VALUE;

			if (d == 0)
				return NO_INT_VALUE;

			byte[] v = new byte[d];
			t = RegistryValueKind.DWord;
			result = RegQueryValueEx(k, n, 0, ref t, v, ref d);
			// Reads the first four bytes, so the stored value must be at least four bytes long.
			return BitConverter.ToInt32(v, 0);
		}

		public static void WriteString(uint k, string n, string v)
		{
			// The size includes the terminator: "ab" is stored as 6 bytes.
			byte[] cs = Encoding.Unicode.GetBytes(v + '\x0');
			Int32 d = cs.Length;
			RegSetValueEx(k, n, 0, RegistryValueKind.String, cs, d);
		}

		public static void WriteInt(uint k, string n, int v)
		{
			byte[] cs = BitConverter.GetBytes(v);
			Int32 d = cs.Length;
			RegSetValueEx(k, n, 0, RegistryValueKind.DWord, cs, d);
		}
	}
}
