/*
 * Holds one decoded header attribute for COM clients. WMAManager.ReadTagData sets the name and SDK
 * data type, then fills the content field that matches that type. Only one of StringContent,
 * IntegerContent, BooleanContent and QWordContent is set per attribute, and the others keep their
 * defaults. Picture is set only for WM/Picture and TXXX only for WM/Text, and both only when
 * binary data was requested.
 */
using System;
using WMFSDKWrapper;
using System.Runtime.InteropServices;

namespace WMAManagerManaged
{
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("WMAManager.WMAAttribute")]
    [Guid("2807B6DC-3E1A-4bf0-BE83-CD8FAAF9BCDD")]
    public class WMAAttribute : IWMAAttribute, IDisposable
    {
        #region Private Member
        
        private bool disposed = false;
        /// <summary>
        /// Names filled in by ReadTagData end with a '\0' character, because the SDK's name length
        /// counts the terminator.
        /// </summary>
        private string fAttributeName;
        private string fStringContent;
        private uint fIntegerContent;
        private bool fBooleanContent;        
        private ulong fQWordContent;        
        private WMPicture fPicture;
        private WMText fTXXX;
        private WMT_ATTR_DATATYPE fAttributeType;

        #endregion

        #region Properties

        public string AttributeName
        {
            get { return fAttributeName; }
            set { fAttributeName = value; }
        }

        /// <summary>
        /// Picks which content field holds the value; SetWMAAttr writes a value back only when this
        /// is WMT_TYPE_STRING.
        /// </summary>
        public WMT_ATTR_DATATYPE AttributeType
        {
            get { return fAttributeType; }
            set { fAttributeType = value; }
        }

        public string StringContent
        {
            get { return fStringContent; }
            set { fStringContent = value; }
        }

        public uint IntegerContent
        {
            get { return fIntegerContent; }
            set { fIntegerContent = value; }
        }

        public bool BooleanContent
        {
            get { return fBooleanContent; }
            set { fBooleanContent = value; }
        }

        public ulong QWordContent
        {
            get { return fQWordContent; }
            set { this.fQWordContent = value; }
        }
        
        public WMPicture Picture
        {
            get { return this.fPicture; }
            set { this.fPicture = value; }
        }


        public WMText TXXX
        {
            get { return this.fTXXX; }
            set { this.fTXXX = value; }
        }

        #endregion
   
        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sets the disposed flag on the first call; later calls do nothing, and no field is
        /// cleared.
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
    }   
}
