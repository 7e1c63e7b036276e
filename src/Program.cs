/*
 * Generates a batch of 16-byte IDs and writes each as hyphenated hex to the console and to
 * UIDLIST.txt. Each ID starts as 8 bytes: a maker code, a 40-bit sequence number and two random
 * bytes. UIDGEN appends the first 8 bytes of the SHA-256 hash of those 8 bytes, then encrypts the
 * 16 bytes with Rijndael in CBC mode, using the key and iv shared from Program. VerifyUID reverses
 * this and returns the original 8 bytes only when the embedded hash matches.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace UIDGEN {
	class Program {
		/// <summary>
		/// Both GeterateUID and VerifyUID use this key through UIDGEN's copy of the reference, so
		/// it must stay 16 bytes to match KeySize 128.
		/// </summary>
		internal static byte[] key = {   0x00, 0x00, 0x00, 0x00,
						0x00, 0x00, 0x00, 0x00,
						0x00, 0x00, 0x00, 0x00,
						0x00, 0x00, 0x00, 0x00 };
		internal static byte[] iv =  {	0x58, 0xA3, 0x2F, 0xAA,
						0xC7, 0xA6, 0x56, 0x1A,
						0xE1, 0x5E, 0xAF, 0x47,
						0xF1, 0xD3, 0x79, 0xB1 };

		internal static byte MAKER_CODE = 5;
		/// <summary>
		/// Item i uses INITIAL_ID + i, and only the low 40 bits are kept. For example, 270582944308
		/// is 0x3F00001234, which is stored as bytes 3F 00 00 12 34.
		/// </summary>
		internal static long INITIAL_ID = 270582944308; // 最も若い番号をカウントアップして指定しよう
		internal static int LIST_ITEMS = 30; // 30セットぐらいつくるよね

		private static RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

		private static int Main(string[] args) {
			FileStream fs = new FileStream("UIDLIST.txt", FileMode.Create);
			TextWriter tw = new StreamWriter(fs);

			byte[] uid;
			int i;
			for (i = 0; i < LIST_ITEMS; i++) {
				uid = UIDGEN.GeterateUID(CreateTemporaryId(MAKER_CODE, INITIAL_ID + i));
				Console.WriteLine(BitConverter.ToString(uid));
				tw.WriteLine(BitConverter.ToString(uid));
			}

			tw.Flush();
			tw.Dispose();
			fs.Close();
			fs.Dispose();

			return 0;
		}

		private static byte[] CreateTemporaryId(byte makerCode, long sequentialId) {
			byte[] tmp = new byte[8];

			// All 8 bytes are filled randomly first, and then bytes 0 to 5 are overwritten, so
			// only bytes 6 and 7 stay random.
			rng.GetBytes(tmp);
			tmp[0] = makerCode;
			// The sequence is stored big-endian from bit 32 down, so any bits above 39 are
			// dropped.
			tmp[1] = (byte)(sequentialId >> 32 & 0xff);
			tmp[2] = (byte)(sequentialId >> 24 & 0xff);
			tmp[3] = (byte)(sequentialId >> 16 & 0xff);
			tmp[4] = (byte)(sequentialId >> 8 & 0xff);
			tmp[5] = (byte)(sequentialId & 0xff);

			return tmp;
		}
	}

	class UIDGEN {
		static byte[] key = Program.key;
		static byte[] iv = Program.iv;

		internal static byte[] GeterateUID(byte[] input) {
			// The target layout reads input[0] through input[7], and 8 input bytes plus 8 hash
			// bytes make exactly one 16-byte block.
			if (input.Length != 8) {
				throw new Exception( "GenerateUID に指定するデータはかならず8byteでお願いします" );
			}

			SHA256Managed sha = new SHA256Managed();
			byte[] hashdata;
			hashdata = sha.ComputeHash( input , 0 , input.Length );
			sha.Clear();

			byte[] target =
			{
				input[0] , input[1] , input[2] , input[3] ,
				input[4] , input[5] , input[6] , input[7] ,
				hashdata[0] , hashdata[1] , hashdata[2] , hashdata[3] ,
				hashdata[4] , hashdata[5] , hashdata[6] , hashdata[7] 
			};

			RijndaelManaged rij = new RijndaelManaged();
			rij.Mode = CipherMode.CBC;	// モードをCBCに
			// With no padding, the 16-byte input encrypts to exactly 16 bytes.
			rij.Padding = PaddingMode.None;	// パディング付けない
			rij.KeySize = 128;	// 鍵は128bit
			rij.Key = key;	// 鍵
			rij.IV = iv;	// 初期化ベクタ

			ICryptoTransform ict = rij.CreateEncryptor( rij.Key , rij.IV );	// 暗号化作る

			MemoryStream enc_ms = new MemoryStream();

			CryptoStream enc_cs = new CryptoStream( enc_ms , ict , CryptoStreamMode.Write );
			enc_cs.Write( target , 0 , target.Length );
			enc_cs.FlushFinalBlock();

			byte[] encrypted = enc_ms.ToArray();

			enc_cs.Close();
			ict.Dispose();
			enc_ms.Close();

			return encrypted;
		}

		/// <summary>
		/// A hash mismatch returns an empty array instead of throwing.
		/// </summary>
		internal static byte[] VerifyUID(byte[] input) {
			if (input.Length != 16) {
				throw new Exception( "VerifyUID に指定するデータはかならず16byteでお願いします" );
			}

			RijndaelManaged rij = new RijndaelManaged();
			rij.Mode = CipherMode.CBC;	// モードをCBCに
			rij.Padding = PaddingMode.None;	// パディング付けない
			rij.KeySize = 128;	// 鍵は128bit
			rij.Key = key;	// 鍵
			rij.IV = iv;	// 初期化ベクタ

			ICryptoTransform ict = rij.CreateDecryptor( rij.Key , rij.IV );	// 復号化作る

			MemoryStream enc_ms = new MemoryStream();

			CryptoStream enc_cs = new CryptoStream( enc_ms , ict , CryptoStreamMode.Write );
			enc_cs.Write( input , 0 , input.Length );
			enc_cs.FlushFinalBlock();

			byte[] decrypted = enc_ms.ToArray();

			enc_ms.Close();

			SHA256Managed sha = new SHA256Managed();
			byte[] hashdata;
			// Only the first 8 bytes are hashed, the same as in GeterateUID, and the result is
			// compared with decrypted bytes 8 to 15.
			hashdata = sha.ComputeHash( decrypted , 0 , 8 );
			sha.Clear();

			for (int i = 0 ; i < 8 ; i++) {
				if (hashdata[i] != decrypted[ 8 + i ]) {
					return new byte[] {};
				}
			}

			byte[] ret = new byte[ 8 ];
			Array.Copy( decrypted , ret , 8 );
			return ret;
		}
	}
}
