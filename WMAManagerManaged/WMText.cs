/*
 * Holds the description and text of a WM/Text attribute for COM clients. ReadTagData fills it from
 * the binary value, and AddTXXByParam reads it through IWMText to write a new one.
 */
using System;
using System.Runtime.InteropServices;

namespace WMAManagerManaged
{
    [Guid("C7BFBF83-7667-480e-88D0-67EA550BA8BA")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("WMAManager.WMAPicture")]
    public class WMText : IWMText
    {
        #region Private Members
        private string fDescription;
        private string fText;
        #endregion

        [DispId(1)]
        public string Description
        {
            get { return this.fDescription; }
            set { this.fDescription = value; }
        }

        [DispId(2)]
        public string Text
        {
            get { return this.fText; }
            set { this.fText = value; }
        }
    }
}
