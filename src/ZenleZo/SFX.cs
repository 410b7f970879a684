/*
 * Runs as a self-extracting executable. It reopens its own file and finds serialized metadata
 * through an offset stored in the last eight bytes. It then decompresses the deflate data that
 * follows into a new temporary directory and runs the command named in the metadata there, waiting
 * for it to exit. A progress dialog follows the wrapper stream's PositionChanged event, using
 * statics shared between Main and that handler. The temporary directory is deleted afterwards,
 * whether the run succeeds or throws.
 */
using System;
using System.IO;
using System.Reflection;
using System.IO.Compression;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Util = MeldeRix.Util;

// ----------------------------------- //
// This class starts the extract application.
// Extract using the self extracting archive.
// Run the postextract process.
// -----------------------------------

namespace ZenleZo {
    internal class SelfExtractingArchiveEntryPoint {

        #region Private Fields

        /// <summary>
        /// Shared with fileStream_PositionChanged, which closes the dialog and clears this
        /// reference at 100 percent. streamLength is the divisor for that percentage.
        /// </summary>
        private static Util.WindowsProgressDialog progDlg;
        private static SelfExtractingArchiveMetaData metaData;
        private static long streamLength;

        #endregion

        public static void Main() {

            string tempDir = null;

            try {

                string thisExePath = Assembly.GetExecutingAssembly().Location;
		
                using(var fileStream = new Util.ObservableStream(File.Open(thisExePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) {

                    if(SeekToMetaData(fileStream)) {

                        var formatter = new BinaryFormatter() {
                            Binder = new SFXMDSerializationBinder()
                        };
                        metaData = formatter.Deserialize(fileStream) as SelfExtractingArchiveMetaData;

                    } else {
                        throw new InvalidDataException(thisExePath + " is not a self extracting archive");
                    }
				
                    streamLength = fileStream.Length;
                    // Subscribing only after the metadata is read keeps the progress handler away
                    // from the earlier read of the file's last eight bytes, which would count as
                    // 100 percent.
                    fileStream.PositionChanged += fileStream_PositionChanged;

                    // The custom format multiplies by 100, so 0.0 shows as " 0 %" and 0.25 as " 25
                    // %".
                    progDlg = new Util.WindowsProgressDialog(IntPtr.Zero) {
                        Progress = 0,
                        MaxProgress = 100,
                        FirstLine = metaData.DialogText + String.Format(" {0:##0 %}", 0.0),
                        Title = metaData.DialogTitle
                    };
                    progDlg.Show(Util.ProgDlgFlags.NoTime | Util.ProgDlgFlags.NoMinimize | Util.ProgDlgFlags.NoCancel);

                    var tempPath = Path.GetTempPath();
                    tempDir = Path.Combine(tempPath, Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
                    Directory.CreateDirectory(tempDir);

                    // Disposing the DeflateStream also disposes fileStream. The outer using then
                    // disposes it again, which isDisposed turns into a no-op.
                    using(var deflateStream = new DeflateStream(fileStream, CompressionMode.Decompress)) {

                        string file;

                        // Each entry is a length-prefixed UTF-16 relative path followed by a
                        // length-prefixed body. The loop ends when fewer than four bytes remain
                        // where the next path length would be.
                        while((file = ReadString(deflateStream)) != null) {

                            var targetFile = Path.Combine(tempDir, file);

                            var targetDirectory = Path.GetDirectoryName(targetFile);

                            if(!Directory.Exists(targetDirectory)) {
                                Directory.CreateDirectory(targetDirectory);
                            }

                            File.WriteAllBytes(targetFile, ReadData(deflateStream));
                        }
                    }
					
                    RunPostExtractProcess(metaData, tempDir);
			
                    return;
                }

            } catch(Exception e) {
                Trace.WriteLine(e);
                throw;
            } finally {
                // This runs after the post-extract command has exited, or after any failure, and
                // removes everything extracted.
                if(tempDir != null && Directory.Exists(tempDir)) {
                    Directory.Delete(tempDir, true);
                }
            }
        }

        private static void RunPostExtractProcess(SelfExtractingArchiveMetaData metaData, string extractDirectory) {

            var oldCurrentDirectory = Environment.CurrentDirectory;

            //Important: we changed it because the running process is based in this currentDirectory
            Environment.CurrentDirectory = extractDirectory;

            try {
                // Each argument is wrapped in double quotes and joined with spaces, so { "a", "b
                // c" } becomes "a" "b c".
                var process = Process.Start(metaData.PostExtractCommand, "\"" + String.Join("\" \"", metaData.PostExtractCommandArgs) + "\"");
                process.WaitForExit();
            } finally {
                //Important: set the original currentDirectory
                Environment.CurrentDirectory = oldCurrentDirectory;
            }
        }

        private static string ReadString(Stream stream) {
            var data = ReadData(stream);

            if(data == null)
                return null;

            // Encoding.Unicode decodes UTF-16 little-endian. The null end marker from ReadData
            // passes straight through.
            return Encoding.Unicode.GetString(data);
        }

        /// <summary>
        /// Format: a 4-byte little-endian Int32 count, then that many bytes. Fewer than four bytes
        /// left means end of data and returns null. A short body throws. ReadBytes reads on until
        /// each part is complete or the stream ends, as one Read call may return fewer bytes.
        /// </summary>
        private static byte[] ReadData(Stream stream) {
			
            // The reader is left undisposed and keeps the stream open.
            var reader = new BinaryReader(stream, Encoding.Unicode, true);
            var intByteCount = reader.ReadBytes(sizeof(int));
            if(intByteCount.Length < sizeof(int))
                return null;

            var byteCount = BitConverter.ToInt32(intByteCount, 0);

            var buffer = reader.ReadBytes(byteCount);
            if(buffer.Length != byteCount)
                throw new InvalidDataException("Data block size mismatch");
			
            return buffer;
        }

        private static bool SeekToMetaData(Util.ObservableStream fileStream) {
            var offsetBytes = new byte[sizeof(long)];
            fileStream.Seek(-offsetBytes.Length, SeekOrigin.End);
            fileStream.Read(offsetBytes, 0, offsetBytes.Length);
            // The trailing eight bytes hold the metadata's start offset in the machine's byte
            // order. For a 10,000-byte file whose trailer reads 9,500, the stream moves to 9,500
            // and deserialization starts there. An offset at or beyond the length returns false.
            var startOfMetaData = BitConverter.ToInt64(offsetBytes, 0);

            if(fileStream.Length > startOfMetaData) {
                fileStream.Seek(startOfMetaData, SeekOrigin.Begin);
                return true;
            } else {
                return false;
            }
        }

        private static void fileStream_PositionChanged(object sender, Util.StreamPositionEventArgs e) {

            // This is a percentage of the whole file position, truncated toward zero: position
            // 5,000 in a 20,000-byte file gives 25.
            var percentComplete = (int)(100.0 * e.NewPosition / streamLength);

            // The dialog is updated only when the whole-number percentage changes, not on every
            // read.
            if(percentComplete != progDlg.Progress) {
                progDlg.Progress = percentComplete;
                progDlg.FirstLine = metaData.DialogText + String.Format(" {0:##0 %}", percentComplete / 100.0);
            }

            // The dialog is closed once the whole file has been read. The reference is cleared
            // after closing, and the handler is detached so later reads do not use it.
            if(percentComplete == 100) {
                progDlg.Close();
                progDlg = null;
                ((Util.ObservableStream)sender).PositionChanged -= fileStream_PositionChanged;
            }
        }
    }


    /// <summary>
    /// Marked serializable so BinaryFormatter can rebuild it from the bytes stored in the
    /// executable. The dialog strings default to empty.
    /// </summary>
    [Serializable]
    public class SelfExtractingArchiveMetaData {

        public string DialogTitle = "";
        public string DialogText = "";

        public string PostExtractCommand;
        public string[] PostExtractCommandArgs;
    }

}
