/*
 * Holds four integer limits for attached files: zip pattern size, per-file size, file count and
 * upload timeout. The constructor takes them in a different order from the field declarations.
 */
namespace TrackerData
{
    using System;

    public class clsAttachedFilesParameters
    {
        public Int32 MaxAttachedFile;
        public Int32 AttachedFileMaxSize;
        public Int32 ZipFilePatternMaxSize;
        public Int32 UploadTimeout;

        public clsAttachedFilesParameters(Int32 zipFilePatternMaxSize, Int32 attachedFileMaxSize, Int32 maxAttachedFiles, Int32 uploadTimeout)
        {
            ZipFilePatternMaxSize = zipFilePatternMaxSize;
            AttachedFileMaxSize = attachedFileMaxSize;
            MaxAttachedFile = maxAttachedFiles;
            UploadTimeout = uploadTimeout;
        }
    }
}
