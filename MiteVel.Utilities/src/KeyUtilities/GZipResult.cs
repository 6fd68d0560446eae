using System;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// GZipResult is the structure to store the result of gzip files
    /// </summary>
    public class GZipResult
    {
        /// <summary>
        /// The GZipFileInfo array.
        /// </summary>
        private GZipFileInfo[] Files;

        /// <summary>
        /// The number of files being zipped.
        /// </summary>
        private Int32 FileCount;

        /// <summary>
        /// The total size of the files being zipped.
        /// </summary>
        private Int64 TempFileSize;

        /// <summary>
        /// The total size of the resulting zip file.
        /// </summary>
        private Int64 ZipFileSize;

        /// <summary>
        /// The percentage of compression achieved.
        /// </summary>
        private Int32 CompressionPercent;

        /// <summary>
        /// The temporary file which will be used to zip all the files into a single file
        /// </summary>
        private String TempFile;

        /// <summary>
        /// The result zip file
        /// </summary>
        private String ZipFile;

        /// <summary>
        /// indicates whether the temporary file is deleted
        /// </summary>
        private Boolean TempFileDeleted;

        /// <summary>
        /// indicates whether any errors occured during the gzip process
        /// </summary>
        private Boolean Errors;


        /// <summary>
        /// The GZipFileInfo array.
        /// </summary>
        public GZipFileInfo[] FileInfoValue
        {
            // Holder for the result of compressing files; setters store values as given, with no
            // checks. The array is stored by reference, so a caller's changes to it show through
            // this property.
            get { return Files; }
            set { Files = value; }
        }

        /// <summary>
        /// FileCount
        /// </summary>
        public Int32 FileCountValue
        {
            // Kept separately from the array; nothing here keeps it equal to the length of
            // FileInfoValue.
            get { return FileCount; }
            set { FileCount = value; }
        }

        /// <summary>
        /// TempFileSize
        /// </summary>
        public Int64 TempFileSizeValue
        {
            // 64-bit sizes so files over 2 GB fit.
            get { return TempFileSize; }
            set { TempFileSize = value; }
        }

        /// <summary>
        /// ZipFileSize
        /// </summary>
        public Int64 ZipFileSizeValue
        {
            get { return ZipFileSize; }
            set { ZipFileSize = value; }
        }

        /// <summary>
        /// CompressionPercent
        /// </summary>
        public Int32 CompressionPercentValue
        {
            // Stored as given; this class does not derive it from the two sizes.
            get { return CompressionPercent; }
            set { CompressionPercent = value; }
        }

        /// <summary>
        /// TempFileName
        /// </summary>
        public String TempFileName
        {
            get { return TempFile; }
            set { TempFile = value; }
        }

        /// <summary>
        /// ZipFileName
        /// </summary>
        public String ZipFileName
        {
            get { return ZipFile; }
            set { ZipFile = value; }
        }

        /// <summary>
        /// indicates whether the temporary file is deleted
        /// </summary>
        public Boolean TempFileDeletedValue
        {
            get { return TempFileDeleted; }
            set { TempFileDeleted = value; }
        }

        /// <summary>
        /// ErrorValue
        /// </summary>
        public Boolean ErrorValue
        {
            get { return Errors; }
            set { Errors = value; }
        }
    }
}
