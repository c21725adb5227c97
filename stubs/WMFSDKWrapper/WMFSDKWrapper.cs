// Stand-in for the managed wrapper of the Windows Media Format SDK (namespace WMFSDKWrapper),
// which runs only on Windows. It holds only the members that WMAManager calls, in the forms it
// calls them, and does the work with TagLib#'s ASF classes. The attributes are the file-level
// ones: the Content Description fields that are set, then every Extended Content Description
// descriptor in file order.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using TagLib;
using TagLib.Asf;

namespace WMFSDKWrapper
{
    /// <summary>
    /// The SDK's numbers, which COM clients see through IWMAAttribute.AttributeType.
    /// </summary>
    public enum WMT_ATTR_DATATYPE
    {
        WMT_TYPE_DWORD = 0,
        WMT_TYPE_STRING = 1,
        WMT_TYPE_BINARY = 2,
        WMT_TYPE_BOOL = 3,
        WMT_TYPE_QWORD = 4,
        WMT_TYPE_WORD = 5,
        WMT_TYPE_GUID = 6
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WMPicture
    {
        public IntPtr pwszMIMEType;
        public byte bPictureType;
        public IntPtr pwszDescription;
        public int dwDataLen;
        public IntPtr pbData;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WMText
    {
        public IntPtr pwszDescription;
        public IntPtr pwszText;
    }

    public interface IWMMetadataEditor
    {
        void Open(string pwszFilename);

        void Close();

        void Flush();
    }

    /// <summary>
    /// Stream 0 and 65535 give the same list, but DeleteAttribute takes stream 0 only. An index is
    /// an attribute's place in that list, so a delete moves the later ones down.
    /// </summary>
    public interface IWMHeaderInfo3
    {
        void GetAttributeCountEx(ushort wStreamNum, out ushort pcAttributes);

        void GetAttributeIndices(ushort wStreamNum, string pwszName, ref ushort pwLangIndex,
            ushort[] pwIndices, ref ushort pwCount);

        void GetAttributeByIndexEx(ushort wStreamNum, ushort wIndex, string pwszName, ref ushort pwNameLen,
            out WMT_ATTR_DATATYPE pType, out ushort pwLangIndex, byte[] pValue, ref uint pdwDataLength);

        void AddAttribute(ushort wStreamNum, string pszName, out ushort pwIndex, WMT_ATTR_DATATYPE Type,
            ushort wLangIndex, IntPtr pValue, uint dwLength);

        void DeleteAttribute(ushort wStreamNum, ushort wIndex);
    }

    public static class WMFSDKFunctions
    {
        /// <summary>
        /// The editor is both IWMMetadataEditor and IWMHeaderInfo3.
        /// </summary>
        public static void WMCreateEditor(out IWMMetadataEditor ppMetadataEditor)
        {
            ppMetadataEditor = new MetadataEditor();
        }
    }

    internal class MetadataEditor : IWMMetadataEditor, IWMHeaderInfo3
    {
        #region Private Members

        private const string WM_PICTURE = "WM/Picture";
        private const string WM_TEXT = "WM/Text";

        /// <summary>
        /// The attribute names of the Content Description fields.
        /// </summary>
        private static readonly string[] fDescriptionNames = { "Title", "Author", "Copyright", "Description", "Rating" };

        /// <summary>
        /// Indexed by TagLib#'s DataType: Unicode, Bytes, Bool, DWord, QWord, Word, Guid.
        /// </summary>
        private static readonly WMT_ATTR_DATATYPE[] fTypes =
        {
            WMT_ATTR_DATATYPE.WMT_TYPE_STRING, WMT_ATTR_DATATYPE.WMT_TYPE_BINARY, WMT_ATTR_DATATYPE.WMT_TYPE_BOOL,
            WMT_ATTR_DATATYPE.WMT_TYPE_DWORD, WMT_ATTR_DATATYPE.WMT_TYPE_QWORD, WMT_ATTR_DATATYPE.WMT_TYPE_WORD,
            WMT_ATTR_DATATYPE.WMT_TYPE_GUID
        };

        private TagLib.Asf.File fFile;
        private List<ContentDescriptor> fAttributes;

        #endregion

        #region IWMMetadataEditor

        /// <summary>
        /// Throws for a missing or non-ASF file.
        /// </summary>
        public void Open(string pwszFilename)
        {
            fFile = new TagLib.Asf.File(pwszFilename);
            ContentDescriptionObject description = AsfTag.ContentDescriptionObject;
            string[] values = { description.Title, description.Author, description.Copyright,
                description.Description, description.Rating };

            fAttributes = new List<ContentDescriptor>();
            for (int i = 0; i < values.Length; i++)
            {
                if (!string.IsNullOrEmpty(values[i]))
                    fAttributes.Add(new ContentDescriptor(fDescriptionNames[i], values[i]));
            }
            fAttributes.AddRange(AsfTag.ExtendedContentDescriptionObject);
        }

        public void Close()
        {
            fFile.Dispose();
            fFile = null;
        }

        /// <summary>
        /// Writes the attribute list back: the Content Description names to their fields, every
        /// other attribute, in list order, as an Extended Content Description descriptor.
        /// </summary>
        public void Flush()
        {
            ContentDescriptionObject description = AsfTag.ContentDescriptionObject;
            description.Title = DescriptionField("Title");
            description.Author = DescriptionField("Author");
            description.Copyright = DescriptionField("Copyright");
            description.Description = DescriptionField("Description");
            description.Rating = DescriptionField("Rating");

            ExtendedContentDescriptionObject extended = AsfTag.ExtendedContentDescriptionObject;
            foreach (ContentDescriptor descriptor in new List<ContentDescriptor>(extended))
                extended.RemoveDescriptors(descriptor.Name);
            foreach (ContentDescriptor descriptor in fAttributes)
            {
                if (Array.IndexOf(fDescriptionNames, descriptor.Name) < 0)
                    extended.AddDescriptor(descriptor);
            }
            fFile.Save();
        }

        #endregion

        #region IWMHeaderInfo3

        public void GetAttributeCountEx(ushort wStreamNum, out ushort pcAttributes)
        {
            pcAttributes = (ushort)fAttributes.Count;
        }

        /// <summary>
        /// With null pwIndices only the count is returned; otherwise the indices are filled in
        /// ascending order.
        /// </summary>
        public void GetAttributeIndices(ushort wStreamNum, string pwszName, ref ushort pwLangIndex,
            ushort[] pwIndices, ref ushort pwCount)
        {
            var indices = new List<ushort>();
            for (int i = 0; i < fAttributes.Count; i++)
            {
                if (fAttributes[i].Name == pwszName)
                    indices.Add((ushort)i);
            }
            if (pwIndices != null)
                indices.CopyTo(pwIndices);
            pwCount = (ushort)indices.Count;
        }

        /// <summary>
        /// With null buffers only the name length, in characters with the terminator, and the value
        /// size in bytes are returned. Otherwise the name is written into pwszName in place, as the
        /// SDK fills the caller's buffer, and the value into pValue.
        /// </summary>
        public unsafe void GetAttributeByIndexEx(ushort wStreamNum, ushort wIndex, string pwszName,
            ref ushort pwNameLen, out WMT_ATTR_DATATYPE pType, out ushort pwLangIndex, byte[] pValue,
            ref uint pdwDataLength)
        {
            ContentDescriptor descriptor = fAttributes[wIndex];
            byte[] value = ValueOf(descriptor);

            if (pwszName != null)
            {
                fixed (char* name = pwszName)
                {
                    for (int i = 0; i < descriptor.Name.Length && i < pwszName.Length; i++)
                        name[i] = descriptor.Name[i];
                }
            }
            if (pValue != null)
                Array.Copy(value, pValue, value.Length);

            pwNameLen = (ushort)(descriptor.Name.Length + 1);
            pdwDataLength = (uint)value.Length;
            pType = fTypes[(int)descriptor.Type];
            pwLangIndex = 0;
        }

        /// <summary>
        /// Appends a STRING from the UTF-16 string at pValue, or a BINARY WM/Picture or WM/Text from
        /// the WMPicture or WMText structure at pValue.
        /// </summary>
        public void AddAttribute(ushort wStreamNum, string pszName, out ushort pwIndex, WMT_ATTR_DATATYPE Type,
            ushort wLangIndex, IntPtr pValue, uint dwLength)
        {
            ContentDescriptor descriptor;
            if (Type == WMT_ATTR_DATATYPE.WMT_TYPE_STRING)
            {
                descriptor = new ContentDescriptor(pszName, Marshal.PtrToStringUni(pValue));
            }
            else if (Type == WMT_ATTR_DATATYPE.WMT_TYPE_BINARY && pszName == WM_PICTURE)
            {
                // The ASF WM/Picture layout: type, data length, MIME type, description, data.
                var picture = (WMPicture)Marshal.PtrToStructure(pValue, typeof(WMPicture));
                var image = new byte[picture.dwDataLen];
                Marshal.Copy(picture.pbData, image, 0, picture.dwDataLen);
                var data = new ByteVector(picture.bPictureType);
                data.Add(ByteVector.FromInt(picture.dwDataLen, false));
                data.Add(UnicodeString(picture.pwszMIMEType));
                data.Add(UnicodeString(picture.pwszDescription));
                data.Add(image);
                descriptor = new ContentDescriptor(pszName, data);
            }
            else if (Type == WMT_ATTR_DATATYPE.WMT_TYPE_BINARY && pszName == WM_TEXT)
            {
                var text = (WMText)Marshal.PtrToStructure(pValue, typeof(WMText));
                var data = new ByteVector(UnicodeString(text.pwszDescription));
                data.Add(UnicodeString(text.pwszText));
                descriptor = new ContentDescriptor(pszName, data);
            }
            else
            {
                throw new NotSupportedException(string.Format("{0} of type {1}", pszName, Type));
            }

            fAttributes.Add(descriptor);
            pwIndex = (ushort)(fAttributes.Count - 1);
        }

        /// <summary>
        /// A stream other than 0, as the SDK's all-streams number 65535, or an index out of range
        /// throws.
        /// </summary>
        public void DeleteAttribute(ushort wStreamNum, ushort wIndex)
        {
            if (wStreamNum != 0)
                throw new ArgumentException("No attributes to delete on stream " + wStreamNum);
            fAttributes.RemoveAt(wIndex);
        }

        #endregion

        #region Private Methods

        private TagLib.Asf.Tag AsfTag
        {
            get { return (TagLib.Asf.Tag)fFile.GetTag(TagTypes.Asf); }
        }

        /// <summary>
        /// The first string attribute of a Content Description name, or null.
        /// </summary>
        private string DescriptionField(string name)
        {
            ContentDescriptor field = fAttributes.Find(d => d.Name == name && d.Type == DataType.Unicode);
            return field == null ? null : field.ToString();
        }

        /// <summary>
        /// The value as the SDK hands it over, little-endian: STRING as UTF-16 with its terminator,
        /// DWORD and BOOL in 4 bytes, QWORD in 8, WORD in 2, BINARY raw, but WM/Text after the 8
        /// bytes of its structure.
        /// </summary>
        private static byte[] ValueOf(ContentDescriptor descriptor)
        {
            switch (descriptor.Type)
            {
                case DataType.Unicode:
                    return Encoding.Unicode.GetBytes(descriptor.ToString() + "\0");
                case DataType.Bool:
                    return BitConverter.GetBytes(descriptor.ToBool() ? 1u : 0u);
                case DataType.DWord:
                    return BitConverter.GetBytes(descriptor.ToDWord());
                case DataType.QWord:
                    return BitConverter.GetBytes(descriptor.ToQWord());
                case DataType.Word:
                    return BitConverter.GetBytes(descriptor.ToWord());
                default:
                    var data = new ByteVector();
                    if (descriptor.Name == WM_TEXT)
                        data.Add(new byte[8]);
                    data.Add(descriptor.ToByteVector());
                    return data.Data;
            }
        }

        /// <summary>
        /// The string at the pointer as null-terminated UTF-16LE; a null pointer gives the
        /// terminator alone.
        /// </summary>
        private static byte[] UnicodeString(IntPtr pointer)
        {
            return Encoding.Unicode.GetBytes(Marshal.PtrToStringUni(pointer) + "\0");
        }

        #endregion
    }
}
