// Stand-in for the program that builds archives from the SFX stub, which is not in this
// repository. It writes what src/ZenleZo/SFX.cs reads: the stub's bytes, the serialized metadata,
// the deflated entries, and last the metadata's offset as a little-endian Int64.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using ZenleZo;

namespace Packer {
    public static class Program {

        /// <summary>
        /// Packer STUB OUTPUT FOLDER TITLE TEXT COMMAND [ARG...]
        /// </summary>
        public static int Main(string[] args) {
            if(args.Length < 6) {
                Console.Error.WriteLine("usage: Packer STUB OUTPUT FOLDER TITLE TEXT COMMAND [ARG...]");
                return 2;
            }

            var metaData = new SelfExtractingArchiveMetaData {
                DialogTitle = args[3],
                DialogText = args[4],
                PostExtractCommand = args[5],
                PostExtractCommandArgs = args.Skip(6).ToArray()
            };
            Pack(args[0], args[1], metaData, args[2]);
            return 0;
        }

        public static void Pack(string stubPath, string outputPath, object metaData, string folder) {
            using(var output = File.Create(outputPath)) {
                var stub = File.ReadAllBytes(stubPath);
                output.Write(stub, 0, stub.Length);

                var startOfMetaData = output.Position;
                new BinaryFormatter().Serialize(output, metaData);

                using(var deflateStream = new DeflateStream(output, CompressionMode.Compress, true)) {
                    foreach(var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories)) {
                        WriteData(deflateStream, Encoding.Unicode.GetBytes(file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar)));
                        WriteData(deflateStream, File.ReadAllBytes(file));
                    }
                }

                var offset = BitConverter.GetBytes(startOfMetaData);
                output.Write(offset, 0, offset.Length);
            }
        }

        private static void WriteData(Stream stream, byte[] data) {
            var count = BitConverter.GetBytes(data.Length);
            stream.Write(count, 0, count.Length);
            stream.Write(data, 0, data.Length);
        }
    }
}
