using System;
using System.IO;
using System.Linq;
using Xunit;

namespace UIDGEN {
	public class UIDGENTests {
		[Fact]
		public void MainWritesListThatVerifiesToSerials() {
			// Each run gets its own random temporary directory, because Main reads and writes
			// UIDLIST.txt relative to the current directory.
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			string oldDir = Directory.GetCurrentDirectory();
			TextWriter oldOut = Console.Out;
			StringWriter console = new StringWriter();
			try {
				Directory.SetCurrentDirectory(dir);
				// The seed file holds five more lines than LIST_ITEMS, so the later length check
				// shows that Main replaces the list rather than appending to it.
				File.WriteAllLines("UIDLIST.txt", Enumerable.Repeat(new string('0', 64), Program.LIST_ITEMS + 5));
				Console.SetOut(console);

				object ret = typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });

				Assert.Equal(0, ret);
				string[] lines = File.ReadAllLines("UIDLIST.txt");
				Assert.Equal(Program.LIST_ITEMS, lines.Length);
				// Console output must repeat the file line for line.
				Assert.Equal(lines, console.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
				for (int i = 0; i < lines.Length; i++) {
					byte[] id = UIDGEN.VerifyUID(Convert.FromHexString(lines[i].Replace("-", "")));
					Assert.Equal(8, id.Length);
					Assert.Equal(Program.MAKER_CODE, id[0]);
					long serial = 0;
					// Bytes 1 to 5 are read big-endian as a 40-bit serial; for example 00 00 00 01
					// 02 gives 258.
					for (int b = 1; b <= 5; b++) {
						serial = serial << 8 | id[b];
					}
					Assert.Equal(Program.INITIAL_ID + i, serial);
				}
			} finally {
				Console.SetOut(oldOut);
				// The working directory is restored before the directory is deleted, so the delete
				// does not target the current directory.
				Directory.SetCurrentDirectory(oldDir);
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void VerifyUIDUndoesGeterateUIDAndRejectsBadInput() {
			byte[] id = { 0x05, 0x3F, 0x00, 0x12, 0xAB, 0xCD, 0x77, 0x88 };
			byte[] uid = UIDGEN.GeterateUID(id);

			Assert.Equal(16, uid.Length);
			Assert.Equal(id, UIDGEN.VerifyUID(uid));

			// Flipping one bit must make VerifyUID return an empty array, not throw.
			uid[3] ^= 0x01;
			Assert.Empty(UIDGEN.VerifyUID(uid));

			Assert.ThrowsAny<Exception>(() => UIDGEN.VerifyUID(new byte[15]));
			Assert.ThrowsAny<Exception>(() => UIDGEN.GeterateUID(new byte[9]));
		}
	}
}
