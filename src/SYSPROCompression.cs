using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace MelraVio
{
    /// <summary>
    /// Responsible for all compress and decompression actions.
    /// </summary>
    public class SYSPROCompression
    {
        /// <summary>
        /// List of all the paths and filenames to compress into a single family
        /// </summary>
        private List<string> Filenames;

        /// <summary>
        /// Initializer for the class
        /// </summary>
        public SYSPROCompression()
        {
            //Create new list structure
            try { Filenames = new List<string>(); }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Responsible for adding a file to the compression queue
        /// </summary>
        /// <param name="Filename">A String Type containing the IO Filename, or a compound path and filename</param>
        public void AddFile(string Filename)
        {
            //Only queue files that exist
            try
            {
                // Existence is checked only when the file is queued. The same path may be queued
                // more than once and is then written as separate entries. The exception thrown
                // carries no file name.
                if (File.Exists(Filename)) { Filenames.Add(Filename); }
                else { throw new FileNotFoundException(); }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Responsible for saving all the files stored in the queue to a single compressed archive file.
        /// </summary>
        /// <param name="ArchiveFilename">Archive filename and path to store the new archive.</param>
        public void Compress(string ArchiveFilename)
        {
            //Open Stream to the chosen archive
            try
            {
                // FileMode.Create truncates an existing archive. Entries are written in the order
                // AddFile queued them. An empty queue yields an empty file, which Decompress reads
                // as having no entries.
                using (FileStream fileStream = new FileStream(ArchiveFilename, FileMode.Create))
                {
                    foreach (string Filename in Filenames) { CompressionHelper.WriteFileStreamCompressed(fileStream, Filename); }
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Responsible for saving all the files stored in the queue to a single compressed byte array.
        /// </summary>
        public Byte[] Compress()
        {
            //Create reference to the memory stream
            MemoryStream ms = null;
            //Open memory stream to write compressed data
            try 
            {
                ms = new MemoryStream();
                foreach (string Filename in Filenames) { CompressionHelper.WriteFileStreamCompressed(ms, Filename); }
                // ToArray copies the bytes out before the finally block closes the stream.
                return ms.ToArray();
            }
            catch (Exception ex) { throw ex; }
            finally
            {
                if (ms != null) 
                {
                    ms.Close();
                    ms.Dispose();
                }//Endif
            }//End try
        }

        /// <summary>
        /// Decompress the Archive File to a Folder Path specified
        /// </summary>
        /// <param name="ArchiveFilename">Archive name, please provide a relative path</param>
        /// <param name="FolderPath">Folder Location to Save all the extracted files</param>
        public void Decompress(string ArchiveFilename, string FolderPath)
        {
            //Open Stream to the chosen archive to extract
            try
            {
                //Open the stream, closed when done or failed
                using (FileStream fileStream = new FileStream(ArchiveFilename, FileMode.Open))
                {
                    //Unzip the stream to all the files - saving them to folder
                    CompressionHelper.ExtractAndSaveAllFiles(fileStream, FolderPath);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Decompress the Archive File to a Folder 
        /// </summary>
        /// <param name="ArchiveByteArray">Byte array of archive filename to decompress</param>
        /// <param name="FolderPath">Folder Location to Save all the extracted files</param>
        public void Decompress(Byte[] ArchiveByteArray, string FolderPath)
        {
            //Open Stream to the chosen archive to extract
            try
            {
                //Open the stream
                MemoryStream ms = new MemoryStream(ArchiveByteArray);
                //Unzip the stream to all the files - saving them to folder
                CompressionHelper.ExtractAndSaveAllFiles(ms, FolderPath);
                //Close the stream
                ms.Close();
                ms.Dispose();
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Internal Compression Helper Class - Responsible for actual compression and decompression
        /// </summary>
        static class CompressionHelper
        {
            /// <summary>
            /// Write the filestream compressed
            /// </summary>
            /// <param name="stream">Open memory stream</param>
            /// <param name="Filename">Filename to be written to the stream</param>
            public static void WriteFileStreamCompressed(Stream stream, string Filename)
            {
                //Open up SYSPRO Stream Helper
                try
                {
                    // Each entry is written as: uncompressed size (4 bytes), compressed size (4),
                    // MD5 of the compressed bytes (16), DOS time (4), name length (2), the UTF-8
                    // name, and then the GZip data. All integers are little-endian. A 5-byte name
                    // such as "a.txt" gives a 35-byte header. The compressed size and hash are not
                    // known until the data has been compressed, so placeholders are written first
                    // and patched afterwards. The target stream must therefore support Seek.
                    CompressionStreamHelper streamHelper = new CompressionStreamHelper();
                    //Open memory streams
                    MemoryStream memoryStream = new MemoryStream();
                    //Write into new entry, Read only, sequential and filestreams
                    FileStream fileStream = File.OpenRead(Filename);
                    //Set the entry header info
                    CompressionEntryHeader header = new CompressionEntryHeader(Filename);
                    // The full path given to AddFile is stored as the entry name; extraction keeps
                    // only the file-name part.
                    FileInfo fileInfo = new FileInfo(Filename);
                    header.FileTime = fileInfo.LastWriteTime;
                    header.Size = (Int32)fileStream.Length;
                    //Write the header
                    header.WriteHeaderToStream(stream);
                    //Write out the stream
                    GZipStream outZipStream = new GZipStream(memoryStream, CompressionMode.Compress);
                    //Copy filestream to the memory stream
                    Byte[] fileBytes = new Byte[fileStream.Length];
                    fileStream.Read(fileBytes, 0, fileBytes.Length);
                    //write the file bytes
                    outZipStream.Write(fileBytes, 0, fileBytes.Length);
                    //Close the stream
                    outZipStream.Close();
                    //Set the compressed size of the file newly compressed
                    Byte[] newFile = memoryStream.ToArray();
                    //Save buffer back to main stream structure
                    stream.Write(newFile, 0, newFile.Length);
                    //Update the header block values
                    header.CompressedSize = newFile.Length;
                    //CRC
                    MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                    // "CRC" holds the 16-byte MD5 of the compressed bytes, filling the slot the
                    // header constructor reserved.
                    header.CRC = md5.ComputeHash(newFile);
                    //Update the header block for CRC and Length
                    stream.Seek(header.Offset, SeekOrigin.Begin);
                    // Offset points just past the uncompressed-size field, so these two writes
                    // overwrite the compressed-size and hash placeholders in place. The seek to
                    // the end afterwards makes the next entry append after this one.
                    streamHelper.WriteLeInt32(header.CompressedSize, stream);
                    streamHelper.WriteBytes(header.CRC, stream);
                    //Clear offset
                    header.Offset = -1;
                    //Goto end of stream, next header write will occur
                    stream.Seek(0, SeekOrigin.End);
                    //Dispose of the memory and file stream
                    memoryStream.Close();
                    fileStream.Close();
                }
                catch (Exception ex) { throw ex; }
            }

            /// <summary>
            /// Read a compressed stream extracting and saving as a file
            /// </summary>
            /// <param name="CurrentStream">Stream of the compressed archive or other compressed data</param>
            /// <param name="FolderPath">Folder path to save decompressed files</param>
            public static void ExtractAndSaveAllFiles(Stream CurrentStream, string FolderPath)
            {
                // The folder is created if missing and the stream is rewound, so a stream that was
                // just written can be passed in without resetting its position.
                try
                {
                    //Ensure that the FolderPath exists
                    if (!Directory.Exists(FolderPath)) { Directory.CreateDirectory(FolderPath); }
                    //Reset the stream to the beginning
                    CurrentStream.Seek(0, SeekOrigin.Begin);
                    //Test for Ending of stream
                    bool isEndOfStream = false;
                    // The loop ends only when a header read fails with the position at or past the
                    // end of the stream; a failure anywhere else is rethrown. At the end, each
                    // ReadByte gives -1, cast to 255, so the first field reads as -1 and the
                    // header rejects it. A zero-length stream therefore extracts nothing, without
                    // error.
                    while (!isEndOfStream)
                    {
                        //Create new empty header to read stream into
                        CompressionEntryHeader header = null;
                        //Attempt to pull out header info
                        try { header = new CompressionEntryHeader(CurrentStream); }
                        catch (Exception) when (CurrentStream.Position >= CurrentStream.Length) { header = null; isEndOfStream = true; } //End of stream reached
                        //Extract file header and save
                        if(header != null) { ExtractFile(CurrentStream, header, FolderPath); }
                    }
                }
                catch (Exception ex) { throw ex; }
            }

            /// <summary>
            /// Copy a specific item from a Compressed Zip Archive and save to disk
            /// </summary>
            /// <param name="CurrentStream">The Actual Stream of the Zip Archive</param>
            /// <param name="header">SYSPRO CompressionEntryHeader family</param>
            /// <param name="FolderPath">Folder Path to save the specified archived item</param>
            static void ExtractFile(Stream CurrentStream, CompressionEntryHeader header, string FolderPath)
            {
                // Reading exactly CompressedSize bytes leaves the stream at the next entry's
                // header. Only the file-name part of the stored name is used, so two entries with
                // the same file name write to the same path and the later one wins.
                try
                {
                    //Create the new byte buffer to store the temporary data
                    Byte[] fileByteArrayCompressed = new Byte[header.CompressedSize];
                    //Load the compressed bytes into variable
                    CurrentStream.Read(fileByteArrayCompressed, 0, fileByteArrayCompressed.Length);
                    //Check if the CRC matches the actual. 
                    //We should have a match for SYSPRO based on closed environment shouldnt ever change
                    if (CheckCRC(header.CRC, fileByteArrayCompressed))
                    {
                        //Next create a new memory stream from the byte array
                        MemoryStream compressedStream = new MemoryStream();
                        //Push this byte array into it
                        compressedStream.Write(fileByteArrayCompressed, 0, fileByteArrayCompressed.Length);
                        //Seek beginning
                        compressedStream.Seek(0, SeekOrigin.Begin);
                        //Create an uncompressed byte buffer no larger than the header size
                        byte[] fileByteArrayUncompressed = new Byte[Math.Min(header.Size, 81920)];
                        //Create the new decompression stream object to put readable data into
                        GZipStream gzipStream = new GZipStream(compressedStream, CompressionMode.Decompress, true);
                        //Ensure the folder path ends with a separator
                        if (!FolderPath.EndsWith(Path.DirectorySeparatorChar.ToString())) { FolderPath += Path.DirectorySeparatorChar; }
                        //Get the filename and create the file stream
                        FileStream uncompressedStream = new FileStream(FolderPath + Path.GetFileName(header.Name), FileMode.Create);
                        //Extract compressed bytes as uncompressed bytes, up to the header size
                        int remaining = header.Size;
                        int bytesRead;
                        // Reading stops after header.Size bytes or when GZip has no more data,
                        // whichever comes first. The buffer holds at most 81920 bytes, so a
                        // 200000-byte file takes at least three reads. A Size of 0 leaves the loop
                        // at once and creates an empty file.
                        while (remaining > 0 && (bytesRead = gzipStream.Read(fileByteArrayUncompressed, 0, Math.Min(fileByteArrayUncompressed.Length, remaining))) > 0)
                        {
                            //Write the entities bits to the file
                            uncompressedStream.Write(fileByteArrayUncompressed, 0, bytesRead);
                            remaining -= bytesRead;
                        }
                        //Close out the stream
                        uncompressedStream.Close();
                        //Flush and close the rest
                        gzipStream.Flush();
                        // The GZip stream was opened with leaveOpen set to true, so
                        // compressedStream must be closed separately below.
                        gzipStream.Close();
                        //Close the compressed stream
                        compressedStream.Close();
                        compressedStream.Dispose();
                    }
                    else { throw new Exception("The CRC could not be matched during decompression of file \"" + Path.GetFileName(header.Name) + "\""); }
                }
                catch (Exception ex) { throw ex; }
            }

            /// <summary>
            /// Checks the CRC of a compressed item and returns status of matching or not matching.  Useful for checking valid items.
            /// </summary>
            /// <param name="data">Byte Array of a compressed item</param>
            /// <param name="crc">Byte Array with the item CRC</param>
            /// <returns>True if matches, False if doesnt match</returns>
            static bool CheckCRC(byte[] crc, byte[] data)
            {
                try
                {
                    MD5CryptoServiceProvider check = new MD5CryptoServiceProvider();
                    byte[] crc_check = check.ComputeHash(data);
                    // The crc argument is always the 16 bytes read from the header, which is the
                    // MD5 length, so crc_check is indexed within range.
                    for (int i = 0; i < crc.Length; i++)
                    {
                        if (crc[i] != crc_check[i]) { return false; }
                    }
                    return true;
                }
                catch (Exception ex) { throw ex; }
            }
        }

        /// <summary>
        /// Internal Compression Stream Helper Class - Responsible for compression and decompression data & stream helpers
        /// </summary>
        class CompressionStreamHelper
        {
            /// <summary>
            /// Read given number of bytes from a stream
            /// </summary>
            /// <param name="outBuf">byte buffer</param>
            /// <param name="length">number of bytes to read</param>
            /// <param name="stream">stream to read from</param>
            /// <returns>number of bytes read</returns>
            public int ReadBuf(Byte[] outBuf, int length, Stream stream)
            {
                try { return stream.Read(outBuf, 0, length); }
                catch (Exception ex) { throw ex; }
            }

            /// <summary>
            /// Write all bytes to a stream.
            /// </summary>
            /// <param name="value">data source</param>
            public void WriteBytes(Byte[] value, Stream stream)
            {
                try { foreach (Byte item in value) { stream.WriteByte(item); } }
                catch (Exception ex) { throw ex; }
            }

            /// <summary>
            /// Write an Int16 in little endian byte order
            /// </summary>
            /// <param name="value">the value to write</param>
            public void WriteLeInt16(Int16 value, Stream stream)
            {
                try
                {
                    stream.WriteByte((byte)value);
                    // The low byte is written first. The value is cast to ushort before the shift
                    // so a negative value does not bring in sign bits. For example, 0x1234 writes
                    // 34 then 12.
                    stream.WriteByte((byte)((ushort)value >> 8));
                }
                catch (Exception ex) { throw ex; }
            }

            /// <summary>
            /// Write an Int32 in little endian byte order.
            /// </summary>
            /// <param name="value">the value to write.</param>
            public void WriteLeInt32(Int32 value, Stream stream)
            {
                try
                {
                    WriteLeInt16((short)value, stream);
                    // The low half is written before the high half, so 0x12345678 writes 78 56 34
                    // 12.
                    WriteLeInt16((short)((uint)value >> 16), stream);
                }
                catch (Exception ex) { throw ex; }
            }

            /// <summary>
            /// Read a byte from a stream discarding end of stream
            /// </summary>
            /// <returns>The byte read</returns>
            public byte ReadLeByte(Stream stream)
            {
                // At the end of the stream ReadByte returns -1, which becomes 255 here rather than
                // raising an error.
                try { return (byte)stream.ReadByte(); }
                catch (Exception ex) { throw ex; }
            }

            /// <summary>
            /// Read an Int16 in little endian byte order
            /// </summary>
            /// <returns>The Int16 read</returns>
            public short ReadLeInt16(Stream stream)
            {
                try { return (short)(ReadLeByte(stream) | (ReadLeByte(stream) << 8)); }
                catch (Exception ex) { throw ex; }
            }

            /// <summary>
            /// Read an Int32 in little endian byte order
            /// </summary>
            /// <returns>The Int32 read</returns>
            public Int32 ReadLeInt32(Stream stream)
            {
                // Each half is cast to ushort so a negative short contributes 0xFFFF rather than
                // sign-extending over the high half. For example, bytes 78 56 34 12 read back as
                // 0x12345678.
                try { return (ushort)ReadLeInt16(stream) | (ushort)ReadLeInt16(stream) << 16; }
                catch (Exception ex) { throw ex; }
            }
        }

        /// <summary>
        /// Internal Compression Entry Header Class - Responsible for a header block for an archived file.
        /// </summary>
        class CompressionEntryHeader
        {
            #region Variable Declaration

            /// <summary>
            /// Holder for Name of file, or directory
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// File CRC / byte array
            /// </summary>
            public Byte[] CRC { get; set; }

            /// <summary>
            /// Holder for file uncompressed size
            /// </summary>
            public int Size { get; set; }

            /// <summary>
            /// Holder for file compressed size
            /// </summary>
            public int CompressedSize { get; set; }

            /// <summary>
            /// Holder for file offset in the stream
            /// </summary>
            public long Offset { get; set; }

            /// <summary>
            /// Packed MS-DOS date/time: bits 0-4 hold seconds/2, 5-10 minutes, 11-15 hours, 16-20
            /// day, 21-24 month, and 25-31 years since 1980.
            /// </summary>
            private int DosTime;

            /// <summary>
            /// Returns a date time of the local filetime
            /// </summary>
            public DateTime FileTime
            {
                get
                {
                    //Process the rest of the variables - uncompress and re-set to real number
                    try
                    {
                        Int32 sec = 2 * (DosTime & 0x1F);
                        Int32 min = (DosTime >> 5) & 0x3F;
                        Int32 hrs = (DosTime >> 11) & 0x1F;
                        Int32 day = (DosTime >> 16) & 0x1F;
                        Int32 mon = ((DosTime >> 21) & 0xF);
                        Int32 year = ((DosTime >> 25) & 0x7F) + 1980; // since 1980
                        // A DosTime with month or day 0, such as the value 0 itself, makes the
                        // DateTime constructor throw.
                        return new DateTime(year, mon, day, hrs, min, sec);
                    }
                    catch (Exception ex) { throw ex; }
                }
                set
                {
                    // Seconds are halved on the way in, so odd seconds are lost: 10:15:31 reads
                    // back as 10:15:30. The 7-bit year field covers 1980 to 2107.
                    try { DosTime = ((value.Year - 1980) & 0x7F) << 25 | (value.Month) << 21 |
                                     (value.Day) << 16 | (value.Hour) << 11 | (value.Minute) << 5 | (value.Second) >> 1; }
                    catch (Exception ex) { throw ex; }
                }
            }
            #endregion

            #region Private Helper Methods

            /// <summary>
            /// Converts a String to an array of bytes
            /// </summary>
            /// <param name="name">The string to convert</param>
            /// <returns>The UTF-8 bytes of the string</returns>
            private Byte[] ConvertToArray(string name)
            {
                // UTF-8 is used for both writing and reading, so names with non-ASCII characters
                // come back unchanged.
                try { return System.Text.Encoding.UTF8.GetBytes(name); }
                catch (Exception ex) { throw ex; }
            }

            /// <summary>
            /// Converts back an array of bytes to a string
            /// </summary>
            /// <param name="data">The UTF-8 bytes to convert</param>
            /// <returns>The decoded string</returns>
            private string ConvertToString(Byte[] data)
            {
                try { return System.Text.Encoding.UTF8.GetString(data, 0, data.Length); }
                catch (Exception ex) { throw ex; }
            }
            #endregion

            #region Constructors

            /// <summary>
            /// Create a new header given a filename
            /// </summary>
            /// <param name="Name">The filename of the entry</param>
            public CompressionEntryHeader(string Name)
            {
                //Otherwise set as normal
                try
                {
                    this.Name = Name;
                    // This is a placeholder time; WriteFileStreamCompressed replaces it with the
                    // file's LastWriteTime.
                    FileTime = DateTime.Now;
                    Size = 0;
                    CompressedSize = 0;
                    // Sixteen zero bytes reserve the hash slot until the real MD5 is patched in.
                    CRC = new Byte[16];
                }
                catch (Exception ex) { throw ex; }
            }

            /// <summary>
            /// Creates a header from an existing stream
            /// </summary>
            /// <param name="stream">The stream to read the header from</param>
            public CompressionEntryHeader(Stream stream)
            {
                //Get the stream reader
                try
                {
                    //Create helper for the stream
                    CompressionStreamHelper streamHelper = new CompressionStreamHelper();
                    //Read the header start sequence & validate
                    int sequence = streamHelper.ReadLeInt32(stream);
                    // The first field is the uncompressed size and also acts as the start marker.
                    // A negative value, including the -1 read at the end of the stream, means no
                    // valid header.
                    if (sequence < 0) { throw new Exception("Error reading Zip Header"); }
                    //Read the header in
                    int compressedSize = streamHelper.ReadLeInt32(stream);
                    //Read the Crc
                    byte[] crc = new byte[16];
                    streamHelper.ReadBuf(crc, crc.Length, stream);
                    //Read the dostime
                    int dosTime = streamHelper.ReadLeInt32(stream);
                    //Process the name internally
                    short length = streamHelper.ReadLeInt16(stream);
                    // The name length and compressed size are checked against the bytes left in
                    // the stream. A header claiming more bytes than remain is rejected before any
                    // buffer is allocated or read.
                    if (length < 0 || length > stream.Length - stream.Position) { throw new Exception("Error reading Zip Header"); }
                    byte[] name = new byte[length];
                    streamHelper.ReadBuf(name, length, stream);
                    if (compressedSize < 0 || compressedSize > stream.Length - stream.Position) { throw new Exception("Error reading Zip Header"); }
                    Name = ConvertToString(name);
                    DosTime = dosTime;
                    CRC = crc;
                    CompressedSize = compressedSize;
                    // The uncompressed size is the value read first as the start marker.
                    Size = sequence;
                }
                catch (Exception ex) { throw ex; }
            }
            #endregion

            /// <summary>
            /// Method to Write the Header from current position into a file to/from disk (long binary)
            /// </summary>
            /// <param name="stream">stream to write header to</param>
            public void WriteHeaderToStream(Stream stream)
            {
                //Save stream pos and write header
                try
                {
                    //Create helper for the stream
                    CompressionStreamHelper streamHelper = new CompressionStreamHelper();
                    //Write the size sequence to validate
                    streamHelper.WriteLeInt32(Size, stream);
                    //Write the compressed data to the stream
                    Offset = stream.Position;
                    // Offset marks where the compressed size and hash begin, so both can be
                    // rewritten once compression is done.
                    streamHelper.WriteLeInt32(CompressedSize, stream);
                    //Write CRC
                    streamHelper.WriteBytes(CRC, stream);
                    //Write Last Date Modified
                    streamHelper.WriteLeInt32(DosTime, stream);
                    //Get the name buffer, process its length and write out
                    byte[] nameBuffer = ConvertToArray(Name);
                    short length = (short)nameBuffer.Length;
                    if ((ushort)length > 0xffff) { throw new System.ArgumentOutOfRangeException(); }
                    streamHelper.WriteLeInt16(length, stream);
                    // No terminator follows the name; the length written just before it tells the
                    // reader how many bytes to take.
                    stream.Write(nameBuffer, 0, nameBuffer.Length);
                }
                catch (Exception ex) { throw ex; }
            }
        }
    }
}
