using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace The_Last_Of_Us_1._00_Debug_enabler
{
    class Program
    {
        public static readonly byte[] TLOFUFind = new byte[] //Bytes to find
       {
                                                            0x80, 0xB9, 0x87, 0x2E, 0x00, 0x00, 0x00, 0x0F, 0x85, 0x1F, 0x0D, 0x00,
                                                            0x00, 0x80, 0xB9, 0x81, 0x2E, 0x00, 0x00, 0x00, 0x0F, 0x84, 0x12, 0x0D,
                                                            0x00, 0x00, 0x89, 0xC0
       };

        public static readonly byte[] TLOFUReplaces = new byte[] //Replacement bytes
        {
                                                            0x80, 0xB9, 0x87, 0x2E, 0x00, 0x00, 0x00, 0x0F, 0x85, 0x1F, 0x0D, 0x00,
                                                            0x00, 0xC6, 0x81, 0x81, 0x2E, 0x00, 0x00, 0x01, 0xEB, 0x04, 0x12, 0x0D,
                                                            0x00, 0x00, 0x89, 0xC0
        };

        static bool TLOFUDetectretail(Byte[] sequence, int position) //This function detect the byte pattern we want to replace
        {
            // Near the end of the file the pattern cannot fit, so this stops the read past the
            // array.
            if (position + TLOFUFind.Length > sequence.Length)
            {
                return false;
            }
            for (int i = 0; i < TLOFUFind.Length; i++)
            {
                if (TLOFUFind[i] != sequence[position + i])
                {
                    return false;
                }
            }
            return true;
        }

        static void TLOFUPatchFile(String originalFile, String patchedFile) //Main patch function
        {
            String path = Path.GetDirectoryName(patchedFile);
            
            // For a root path GetDirectoryName returns null, and nothing is read or written.
            if (path != null)
            {
               
                Byte[] base_array = File.ReadAllBytes(originalFile);

                for (int i = 0; i < base_array.Length; i++)
                {
                    // The replacement is the same 28 bytes long as the pattern, so offsets stay
                    // valid and the file size never changes.
                    if (TLOFUDetectretail(base_array, i))
                    {
                       for (int j = 0; j < TLOFUFind.Length; j++)
                        {
                            base_array[i + j] = TLOFUReplaces[j];

                        }

                    }


                }

                File.WriteAllBytes(patchedFile, base_array);


            }

        }
        protected static string GetMD5HashFromFile(string fileName) //Function to generate md5 hash of the patched/original files
        {
            FileStream file = new FileStream(fileName, FileMode.Open);
            var hash = new MD5CryptoServiceProvider();
            byte[] hashBytes = hash.ComputeHash(file);
            file.Close();



            StringBuilder md5 = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                // Each byte gives two lowercase hex digits, so 16 bytes give a 32-character
                // string.
                md5.Append(hashBytes[i].ToString("x2"));
            }
            return md5.ToString();


        }
        static void Main(string[] args)
        {
            // Only eboot.bak in the current directory is checked, not a backup next to each
            // argument.
            if (File.Exists("eboot.bak"))
            {
                Console.WriteLine("Already ran");
                Console.WriteLine("aborting....");

                Environment.Exit(255);
            }

            Console.WriteLine("Usage: The_Last_Of_Us_1.00_Debug_enabler.exe \"eboot.bin\"");

       
            foreach (string file in args)
            {
                // Replace swaps every ".bin" in the path. File.Copy throws if the backup already
                // exists, or if the name has no ".bin" and so names the source itself. Either way
                // the run is refused with exit code 255 and the file is left unpatched.
                try
                {
                    File.Copy(file,file.Replace(".bin", ".bak"));
                }
                catch (IOException e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine("aborting....");

                    Environment.Exit(255);
                }

                // The whole file is read into memory before being overwritten in place.
                TLOFUPatchFile(file, file);
            }


            if (args.Length > 0)
            {
                // Only the first argument is hashed, written to the current directory.
                File.WriteAllText("eboot.hash", GetMD5HashFromFile(args[0]));
            }
          
        }
    }
}
