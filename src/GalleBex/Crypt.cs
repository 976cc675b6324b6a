using System;

namespace GalleBex
{
	/// <summary>
	/// Stockage des mot de passe
	/// </summary>
	public class KeyHasher
	{
		// ********************************************
		// ********************************************
		// *** Crypting
		// ********************************************
		// ********************************************

		// calcul du hashage de la cle
		public static string ComputeHashKey(string s)
		{
			// Lower-casing first makes the hash case-insensitive.
			string sm = s.ToLower();
			int r1 = 0;

			// première partie du calcul
			for (int i = 0, n = sm.Length; i < n; i++)
			{
				// The cast keeps only the low 8 bits of each character.
				byte b = (byte)sm[i];
				r1 = r1 + 7*b;
				if (i == 0)
				{
					// modif des premieres lettres
					r1 = r1 + 487;
				}
			}

			// conversion en texte decimal
			ushort r2 = (ushort)r1;
			// The ushort cast takes the sum mod 65536, and the result is written as up to five
			// decimal digits. For "a": 7 × 97 + 487 = 1166, padded to "01166", then encoded to ten
			// hex characters.
			string r2s = r2.ToString();

			if (r2s.Length == 5)
				return HexXorCodec.EncodeHex(r2s);

			// padding to 5
			string pad = "00000";
			string r2sp = pad.Substring(0, 5 - r2s.Length) + r2s;

			// deuxième partie du calcul
			return HexXorCodec.EncodeHex(r2sp);
		}
	}


	// algorithme tordu permettant de stocker un mot de passe dans un fichier non lisible
	public class HexXorCodec
	{
		// transforme une chaine en chaine encryptée non lisible
		public static string EncodeHex(string s)
		{
			// Each XORed character becomes two lowercase hex digits. DecodeHex reads fixed pairs,
			// so the round trip works only while every XORed character stays below 0x100.
			string r = XorWithKey(s);

			int n = r.Length;
			string sm = "";

			for (int i = 0; i < n; i++)
			{
				// caractere convertit
				char c = r[i];

				// le code ascii
				int c2 = Convert.ToInt32(c);

				// le code en hexa
				string c3 = Convert.ToString(c2, 16);

				// on pad à deux
				for (; c3.Length < 2; c3 = "0" + c3)
				{
				}

				// Concaténation
				sm = sm + c3;
			}

			return sm;
		}

		// décrypting a string by xoring, and return the original XORED chars concatened
		public static string DecodeHex(string s)
		{
			string ss = "";
			// The input length must be even; a single trailing character makes Substring throw.
			for (int n = s.Length, i = 0; i < n; i += 2)
			{
				// la chaine codée sous hexa
				string cs = s.Substring(i, 2);

				// le code ascii
				int ci = Convert.ToInt32(cs, 16);

				// le caractere
				char cc = Convert.ToChar(ci);

				// ajout à la chaine
				ss = ss + Convert.ToString(cc);
			}

			// décodage
			return XorWithKey(ss);
		}

		// XORing with the constant string
		private static string XorWithKey(string s)
		{
			int n = s.Length;
			string ks = "XOR_KEY_PLACEHOLDER";

			// boucle sur les caracteres
			char[] sc = s.ToCharArray();
			char[] kc = ks.ToCharArray();

			for (int i = 0; i < n; i++)
			{
				// getting the character
				int c = sc[i];

				// XORing avec la clé
				int ik = i % 10;
				// Only the first ten key characters are used, repeating every ten positions. XOR
				// with the same key twice restores the input, so encoding and decoding share this
				// method.
				int ki = (int)(kc[ik]);

				sc[i] = (char)(c ^ ki);
			}

			return new string(sc);
		}
	}
}
