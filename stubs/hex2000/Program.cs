// A plain stand-in for hex2000.exe, the outside converter that Get Firmware (MainForm.Buttons.cs,
// generate_file_button_Click) runs as "hex2000.exe <name>.out -gpio16 -a". Only the first argument
// is used; the options are ignored. It writes <name>.a00 and <name>.a10 next to the input, as the
// text images ProcessProgramArchive (MainForm.cs) and ProcessDataArchive (MainForm.Uploading.cs) read:
// a "$A" + six hex digits + "," line opens each section, then lines of bytes in hex, one space apart.
//
// How the input becomes the images:
// - The input's bytes, paired low byte first (an odd last byte padded with 0), are the program
//   words, at most 0x4000 of them (the rest is dropped).
// - The version is the first program word, i.e. the 16-bit value in bytes 0-1 of the input, low byte
//   first (3401 is shown as 3.401).
// - .a00: section 0x3F0000 = the program words; section 0x3F4006 = the entry, a long branch to
//   0x3F0000 (0x007F, 0x0000).
// - .a10: section 0x3EC000 = the version; section 0x3EE000 = the number of program words and their
//   16-bit sum.
// - Both files write each word as two bytes, high byte first, as both readers pair them.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace hex2000
{
    class Program
    {
        static int Main(string[] args)
        {
            byte[] input = File.ReadAllBytes(args[0]);
            string name = args[0].Substring(0, args[0].LastIndexOf('.'));

            List<ushort> program = new List<ushort>();
            for (int i = 0; i < input.Length && program.Count < 0x4000; i += 2)
                program.Add((ushort)(input[i] | (i + 1 < input.Length ? input[i + 1] << 8 : 0)));
            ushort sum = 0;
            foreach (ushort word in program)
                sum += word;
            ushort version = program.Count > 0 ? program[0] : (ushort)0;

            StringBuilder a00 = new StringBuilder();
            Write_Section(a00, 0x3F0000, program);
            Write_Section(a00, 0x3F4006, new List<ushort> { 0x007F, 0x0000 });
            File.WriteAllText(name + ".a00", a00.ToString());

            StringBuilder a10 = new StringBuilder();
            Write_Section(a10, 0x3EC000, new List<ushort> { version });
            Write_Section(a10, 0x3EE000, new List<ushort> { (ushort)program.Count, sum });
            File.WriteAllText(name + ".a10", a10.ToString());
            return 0;
        }

        /// <summary>
        /// Appends one section: the address line, then eight words a line, each word as two bytes,
        /// high byte first.
        /// </summary>
        static void Write_Section(StringBuilder text, uint address, List<ushort> words)
        {
            text.Append("$A" + address.ToString("X6") + ",\r\n");
            for (int i = 0; i < words.Count; i += 8)
            {
                List<string> bytes = new List<string>();
                for (int j = i; j < words.Count && j < i + 8; j++)
                    bytes.Add((words[j] >> 8).ToString("X2") + " " + (words[j] & 0xFF).ToString("X2"));
                text.Append(string.Join(" ", bytes) + "\r\n");
            }
        }
    }
}
