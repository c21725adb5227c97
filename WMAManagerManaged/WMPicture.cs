/*
 * Describes one picture for COM clients by MIME type, picture type, description and the path of a
 * file holding the image bytes, rather than the bytes themselves. LoadFromFile records the path
 * and reads the file length into DataSize, and SaveToFile copies that file to a new path.
 * ReadTagData creates empty instances of this class as picture placeholders.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace WMAManagerManaged
{
    [Guid("184F4371-0AB7-4d98-9925-1E62816BDBA1")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("WMAManager.WMAPicture")]
    public class WMPicture : IWMPicture, IDisposable
    {    
        #region Private Members

        private bool disposed = false;
        private string fMIMEType;
        private uint fPictureType;
        private string fDescription;
        private uint fDataSize;
        private string filename;

        #endregion

        [DispId(1)]
        public string MIMEType
        {
            get { return this.fMIMEType; }
            set { this.fMIMEType = value; }
        }

        [DispId(2)]
        public uint PictureType
        {
            get { return this.fPictureType; }
            set { this.fPictureType = value; }
        }

        [DispId(3)]
        public string Description
        {
            get { return this.fDescription; }
            set { this.fDescription = value; }
        }


        [DispId(4)]
        public uint DataSize
        {
            get { return this.fDataSize; }
            set { this.fDataSize = value; }
        }

        [DispId(5)]
        public void SaveToFile(string aFilename)
        {
            // File.Copy without overwrite throws if aFilename already exists, and it needs
            // Filename to be set first.
            File.Copy(this.Filename, aFilename);
        }

        [DispId(6)]
        public void LoadFromFile(string aFilename)
        {
            this.Filename = aFilename;
            // The long file length is cast to uint, so in an unchecked context a size above 4 GiB
            // would wrap.
            this.DataSize = (uint)new FileInfo(aFilename).Length;
        }

        [DispId(7)]
        public string Filename
        {
            get { return this.filename; }
            set { this.filename = value; }
        }

        public void FreeData()
        {
            Dispose();
        }

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called by Dispose, FreeData and the finalizer; it sets the flag once and releases
        /// nothing else.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                this.disposed = true;                
            }
        }
        #endregion

        #region Destructor
        ~WMPicture()
        {
            Dispose(false);
        }
        #endregion
    }
}
