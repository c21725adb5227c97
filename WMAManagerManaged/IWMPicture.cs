/*
 * Dispatch-only COM interface for picture metadata with file-based load and save; WMPicture
 * implements it and AddPictureByParam reads its MIME type, type and description.
 */
using System;
using System.Runtime.InteropServices;

namespace WMAManagerManaged
{
    [Guid("21F5B67A-876D-4cc1-8AB3-582ACFCE574F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWMPicture
    {
        string MIMEType { get; set; }

        uint PictureType { get; set; }

        string Description { get; set; }

        uint DataSize { get; set; }

        void SaveToFile(string aFilename);

        void LoadFromFile(string aFilename);

        string Filename { get; set; }

    }
}
