/*
 * Reads and writes Windows Media header attributes for COM clients through the Windows Media
 * Format SDK wrapper, and extracts embedded pictures with TagLib#. ReadTagData opens its own
 * editor on Filename, decodes every attribute into fAttributeList and records where the WM/Picture
 * entries sit in picIndex. ReadPictures then pairs TagLib# pictures with those indices by
 * position. Writes share one editor: OpenEditorForSave, then SetWMAAttr, DeleteAllAttributes,
 * AddPictureByParam or AddTXXByParam, then CloseEditor to flush. ClearAllTags and AddPicture
 * instead open, flush and close their own editor on the path they are given.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using WMFSDKWrapper;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Drawing;
using TagLib;
using System.Runtime.CompilerServices;

namespace WMAManagerManaged
{
    [Guid("13FE32AD-4BF8-495f-AB4D-6C61BD463EA4")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("WMAManager.WMAManager")]
    public class WMAManager : IWMAManager, IDisposable
    {
        /// <summary>
        /// Attribute indices of the WM/Picture entries, in the order ReadTagData met them;
        /// ReadPictures takes entry n as the index of the n-th picture that TagLib# returns.
        /// </summary>
        private List<int> picIndex = new List<int>();
        /// <summary>
        /// Decoded attributes from the last successful ReadTagData, in the SDK's index order, so a
        /// list position equals the attribute index stored in picIndex.
        /// </summary>
        private List<WMAAttribute> fAttributeList = new List<WMAAttribute>();
        private const string WM_PICTURE = "WM/Picture";
        private const string WM_TEXT = "WM/Text";

        /// <summary>
        /// The sub-folder of the temp folder that ReadPictures writes to. The client creates it.
        /// </summary>
        public const string PictureFolder = "Helium 11";

        #region Private Members
        
        private bool disposed = false;
        /// <summary>
        /// Set by OpenEditorForSave and used by every write method until CloseEditor. fHeaderInfo3
        /// is the same editor object cast to IWMHeaderInfo3, so both refer to one open file. Before
        /// OpenEditorForSave both are null, and the write methods throw NullReferenceException.
        /// </summary>
        private IWMMetadataEditor fMetadataEditor;
        private IWMHeaderInfo3 fHeaderInfo3;
        private string fFilename;
        
        #endregion

        public string Filename
        {
            get { return fFilename; }
            set { fFilename = value; }
        }

        /// <summary>
        /// Maps a MIME type to a file extension, ignoring case, so "IMAGE/PNG" gives ".png" and
        /// both jpeg spellings give ".jpg". An unknown type such as "image/webp" yields an empty
        /// string, which leaves ReadPictures with a bare GUID file name. A null mime throws on the
        /// first Equals call.
        /// </summary>
        private string getExtensionFromMIME(string mime)
        {

            if (mime.Equals("image/jpeg", StringComparison.CurrentCultureIgnoreCase))
                return ".jpg";
            else if (mime.Equals("image/jpg", StringComparison.CurrentCultureIgnoreCase))
                return ".jpg";
            else if (mime.Equals("image/bmp", StringComparison.CurrentCultureIgnoreCase))
                return ".bmp";
            else if (mime.Equals("image/bitmap", StringComparison.CurrentCultureIgnoreCase))
                return ".bmp";
            else if (mime.Equals("image/png", StringComparison.CurrentCultureIgnoreCase))
                return ".png";
            else if (mime.Equals("image/gif", StringComparison.CurrentCultureIgnoreCase))
                return ".gif";
            else if (mime.Equals("image/ico", StringComparison.CurrentCultureIgnoreCase))
                return ".ico";
            else
                return string.Empty;
            }

        /// <summary>
        /// Opens Filename with a fresh metadata editor, reads every attribute of every stream,
        /// rebuilds fAttributeList and picIndex, then closes the editor. It returns the attribute
        /// count the SDK reported, or 0 if Open throws. In that case both lists keep their previous
        /// contents, because they are cleared only after a successful open. WM/Picture and WM/Text
        /// values are decoded only when readBinaryData is true; other binary attributes get no
        /// content.
        /// </summary>
        public int ReadTagData(bool readBinaryData)
        {
            IWMMetadataEditor mde;
            IWMHeaderInfo3 hi3;
            WMFSDKFunctions.WMCreateEditor(out mde);
            // Stream number 65535 asks the SDK for the attributes of all streams, unlike the
            // file-level stream 0 used by the write methods.
            const ushort WMT_STREAM_NUM_ALL = 65535;
            // Minimum value sizes, in bytes, before string characters are decoded: 4 for values
            // with a byte-order mark, 2 for the others.
            const uint UNICODE_TESTCHARNUM = 4;
            const uint STR_TESTCHARNUM = 2;
            ushort nAttrCount = 0;
            var bSuccess = true;
            const string CPV_UTF16LE = "UTF-16LE BOM";
            const string CPV_UTF16BE = "UTF-16BE BOM";

            try
            {
                mde.Open(fFilename);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                bSuccess = false;
            }

            if (bSuccess)
            {
                //IWMHeaderInfo3検索
                hi3 = (IWMHeaderInfo3)mde;

                hi3.GetAttributeCountEx(WMT_STREAM_NUM_ALL, out nAttrCount);

                picIndex.Clear();
                fAttributeList.Clear();

                for (ushort i = 0; i < nAttrCount; i++)
                {
                    var attributeType = WMT_ATTR_DATATYPE.WMT_TYPE_STRING;
                    string name = null;
                    byte[] value = null;
                    ushort nameLength = 0;
                    ushort streamNumber = 0;
                    uint valueSize = 0;

                    // The first call passes null buffers, so the SDK fills in only nameLength and
                    // valueSize; the second call uses those sizes to fill the buffers.
                    hi3.GetAttributeByIndexEx(WMT_STREAM_NUM_ALL, i, name, ref nameLength,
                            out attributeType, out streamNumber, value, ref valueSize);

                    // nameLength counts the terminating null, so the stored name ends in '\0'.
                    // That is why the name checks here and in PictureCount compare against
                    // WM_PICTURE or WM_TEXT with a '\0' appended.
                    name = new string('\0', nameLength);
                    value = new byte[valueSize];

                    hi3.GetAttributeByIndexEx(WMT_STREAM_NUM_ALL, i, name, ref nameLength,
                                out attributeType, out streamNumber, value, ref valueSize);

                    WMAAttribute a = new WMAAttribute()
                    {
                        AttributeName = name,
                        AttributeType = attributeType,
                    };

                    string str = string.Empty;
                    switch (attributeType)
                    {
                        case WMT_ATTR_DATATYPE.WMT_TYPE_DWORD:
                            //特別な処理はない
                            a.IntegerContent = System.BitConverter.ToUInt32(value, 0);
                            break;
                        case WMT_ATTR_DATATYPE.WMT_TYPE_STRING:
                            /*
                             * 文字列の場合は返される文字列の末尾がNULLになることが
                             * 多いようだ。
                             */
                            if (valueSize == 0)
                            {
                                // An empty value gets a fixed placeholder text instead of an empty
                                // string.
                                str = "***** NULL *****";
                            }
                            else if (255 == value[0] && 254 == value[1])
                            {
                                // Bytes FF FE mark little-endian UTF-16. The result starts with
                                // the label text, followed by one char per 2-byte unit from the
                                // start of the buffer; the last two bytes are left out, which
                                // drops a trailing null terminator.
                                str = CPV_UTF16LE;
                                if (UNICODE_TESTCHARNUM <= valueSize)
                                {
                                    for (int j = 0; j < value.Length - 2; j += 2)
                                    {
                                        str += System.BitConverter.ToChar(value, j);
                                    }
                                }
                            }
                            else if (254 == value[0] && 255 == value[1])
                            {
                                str = CPV_UTF16BE;
                                if (UNICODE_TESTCHARNUM <= valueSize)
                                {
                                    for (int j = 0; j < value.Length - 2; j += 2)
                                    {
                                        // Big-endian units are rebuilt by hand with the high byte
                                        // first, so bytes 00 41 give 'A'.
                                        str += (char)(value[j] << 8 | value[j + 1]);
                                    }
                                }
                            }
                            else
                            {
                                str = "";
                                if (STR_TESTCHARNUM <= valueSize)
                                {
                                    // Without a byte-order mark the bytes are read as
                                    // little-endian UTF-16. Example: "Rock" plus its terminator is
                                    // 10 bytes, so j runs 0, 2, 4, 6 and the final null pair is
                                    // skipped.
                                    for (int j = 0; j < value.Length - 2; j += 2)
                                    {
                                        str += System.BitConverter.ToChar(value, j);
                                    }
                                }
                            }
                            a.StringContent = str;
                            break;
                        case WMT_ATTR_DATATYPE.WMT_TYPE_BOOL:
                            //特別な処理はない
                            a.BooleanContent = System.BitConverter.ToBoolean(value, 0);

                            break;
                        case WMT_ATTR_DATATYPE.WMT_TYPE_QWORD:

                            a.QWordContent = System.BitConverter.ToUInt64(value, 0);

                            break;

                        case WMT_ATTR_DATATYPE.WMT_TYPE_BINARY:

                            if (readBinaryData)
                            {

                                if (a.AttributeName == (WM_PICTURE + "\0"))
                                {
                                    // Only the attribute index is kept for a picture. The
                                    // WMPicture set here stays empty, and ReadPictures later
                                    // extracts the image bytes through TagLib#.
                                    picIndex.Add(i);

                                    a.Picture = new WMPicture();
                                }
                                else if (a.AttributeName == (WM_TEXT + "\0"))
                                {

                                    using (var memStream = new MemoryStream(value))
                                    {
                                        using (BinaryReader binaryReader = new BinaryReader(memStream))
                                        {
                                            a.TXXX = new WMText();

                                            // The value starts with two 32-bit fields, which are
                                            // skipped, so the strings begin at byte 8. A value
                                            // shorter than 8 bytes makes these reads throw
                                            // EndOfStreamException.
                                            binaryReader.ReadUInt32();
                                            binaryReader.ReadUInt32();

                                            int textOffset = (int)memStream.Position;

                                            // Description and then Text are read as
                                            // null-terminated UTF-16 strings; each call moves
                                            // textOffset past the terminator it found.
                                            a.TXXX.Description = readUnicodeString(value, ref textOffset);

                                            a.TXXX.Text = readUnicodeString(value, ref textOffset);

                                            binaryReader.Close();
                                        }

                                        memStream.Close();
                                    }
                                }
                            }

                            break;
                    }

                    // Every attribute is added, including binary ones that were not decoded, so
                    // list positions keep matching the SDK indices.
                    fAttributeList.Add(a);
                }

                mde.Close();

            }

            return nAttrCount;
        }


        /// <summary>
        /// Decodes a null-terminated UTF-16LE string from data at offset and moves offset past its
        /// terminator, both clamped to data.Length. Example: bytes 41 00 00 00 42 00 00 00 from
        /// offset 0 give "A" with offset 4, then "B" with offset 8. With no terminator the scan
        /// runs to the end and decodes the rest, leaving out an odd trailing byte. Once offset
        /// reaches the end, further calls return an empty string.
        /// </summary>
        private static string readUnicodeString(byte[] data, ref int offset)
        {
            int start = Math.Min(offset, data.Length);
            int end = start;
            // Steps two bytes at a time, so only an aligned 00 00 pair ends the string.
            while (end + 1 < data.Length && (data[end] != 0 || data[end + 1] != 0))
                end += 2;
            string s = Encoding.Unicode.GetString(data, start, end - start);
            offset = Math.Min(end + 2, data.Length);
            return s;
        }

        /// <summary>
        /// Writes each picture read by TagLib# to a new GUID-named file in the temp folder's
        /// PictureFolder directory. Returns one line per picture as
        /// "attrIndex|MIME|byteLength|type|description|path". ReadTagData(true) must first run on
        /// the same file, since picIndex supplies the attribute index.
        /// </summary>
        public string ReadPictures()
        {
            var sb = new StringBuilder();

            var file = TagLib.File.Create(this.fFilename);

            var picCount = 0;

            foreach (TagLib.IPicture picture in file.Tag.Pictures)
            {
                string pictureDir = System.IO.Path.GetTempPath();
                pictureDir = Path.Combine(pictureDir, PictureFolder);
                Guid pictureGuid = Guid.NewGuid();

                string extension = getExtensionFromMIME(picture.MimeType);

                string pictureFilename = String.Format("{0}{1}", pictureGuid, extension);

                string fullpath = Path.Combine(pictureDir, pictureFilename);

                using (var stream = new FileStream(fullpath, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (var mem = new MemoryStream(file.Tag.Pictures[picCount].Data.Data))
                    {
                        mem.CopyTo(stream);
                    }
                }

                // This throws ArgumentOutOfRangeException if TagLib# finds more pictures than the
                // last ReadTagData recorded, for example when that call used readBinaryData false.
                int picIndexValue = picIndex[picCount];

                // Example line: "4|image/png|20480|3|Cover|...\Helium 11\<guid>.png", where 3 is
                // the numeric TagLib# picture type.
                sb.AppendLine(String.Format("{0}|{1}|{2}|{3}|{4}|{5}", picIndexValue, picture.MimeType, picture.Data.Data.Length, (int)picture.Type, picture.Description, fullpath));
                picCount++;
            }

            return sb.ToString();

        }

        /// <summary>
        /// Returns the attribute at a position from the last ReadTagData. Valid positions are 0 to
        /// AttributeCount() - 1; any other position throws ArgumentOutOfRangeException.
        /// </summary>
        public WMAAttribute GetAttributeByIndex(int aIndex)
        {
            return fAttributeList[aIndex];
        }

        public int AttributeCount()
        {
            return fAttributeList.Count;
        }

        /// <summary>
        /// Opens aFilename with its own editor and deletes file-level (stream 0) attributes until a
        /// pass no longer changes their count, then flushes and closes. It returns false if any
        /// step outside the per-attribute deletes throws, and true otherwise.
        /// </summary>
        public bool ClearAllTags(string aFilename)
        {
            try
            {
                //Metadataエディタを取得
                IWMMetadataEditor mde;
                WMFSDKFunctions.WMCreateEditor(out mde);
                const ushort WMT_STREAM_NUM_PUBLIC_USER = 0;
                //IWMHeaderInfo3検索
                var hi3 = (IWMHeaderInfo3)mde;
                mde.Open(aFilename);

                ushort AttrCount = 0;
                // Starting the sentinel at 65535 makes the first pass run unless the file reports
                // exactly 65535 attributes.
                ushort previousAttrCount = 65535;

                while (previousAttrCount != AttrCount)
                {
                    hi3.GetAttributeCountEx(WMT_STREAM_NUM_PUBLIC_USER, out AttrCount);
                    if (previousAttrCount != AttrCount)
                    {
                        ushort i = 0;
                        // i advances only when a delete throws, so after a successful delete the
                        // same index is tried again, now holding the next attribute. Example: 5
                        // deletable attributes are all removed at index 0, then 5 failing deletes
                        // move i to 5. The next pass reads a count of 0, which differs from 5,
                        // records it, and the loop ends.
                        while (i < AttrCount)
                        {
                            try
                            {
                                hi3.DeleteAttribute(WMT_STREAM_NUM_PUBLIC_USER, i);
                            }
                            catch (Exception ex)
                            {
                                System.Console.WriteLine(ex.Message);
                                i++;
                            }
                        }
                        previousAttrCount = AttrCount;
                    }
                }

                mde.Flush();
                mde.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds one WM/Picture attribute to aFilename using its own editor, independent of
        /// OpenEditorForSave. The image file is loaded with System.Drawing and turned into bytes by
        /// ImageConverter, while aMIME, aDescription and aPictureType are stored as given.
        /// Exceptions are written to the console and not rethrown.
        /// </summary>
        public void AddPicture(string aFilename, string aPictureFile, string aDescription,
            string aMIME, byte aPictureType)
        {

            try
            {
                IWMMetadataEditor mde;
                WMFSDKFunctions.WMCreateEditor(out mde);
                mde.Open(aFilename);

                //IWMHeaderInfo3検索
                var hi3 = (IWMHeaderInfo3)mde;

                //分からない項目については0を除入力してある
                ushort AttribIndex = 0;
                ushort dwStreamNum = 0;
                string pwszAttributeName = WM_PICTURE;
                WMT_ATTR_DATATYPE AttribType = WMT_ATTR_DATATYPE.WMT_TYPE_BINARY;
                ushort AttribLength = 0;

                //アタッチするファイルの読み込み
                var img = System.Drawing.Image.FromFile(aPictureFile);

                //byte配列にコンバートして
                var converter = new ImageConverter();

                WMFSDKWrapper.WMPicture pic;
                pic = new WMFSDKWrapper.WMPicture();

                // The native picture structure holds pointers, so the strings and image bytes are
                // copied into COM task memory that stays valid while AddAttribute reads it.
                var MIMEbuf = Marshal.StringToCoTaskMemUni(aMIME);
                var Descriptionbuf = Marshal.StringToCoTaskMemUni(aDescription);

                pic.pwszMIMEType = MIMEbuf;
                pic.pwszDescription = Descriptionbuf;

                pic.bPictureType = aPictureType;

                byte[] imagebyte = (byte[])converter.ConvertTo(img, typeof(byte[]));
                img.Dispose();
                pic.dwDataLen = imagebyte.Length;

                pic.pbData = Marshal.AllocCoTaskMem(pic.dwDataLen);

                Marshal.Copy(imagebyte, 0, pic.pbData, pic.dwDataLen);

                // The structure itself is marshaled into its own block; AddAttribute receives that
                // block and its size, not the managed struct.
                var buf = Marshal.AllocCoTaskMem(Marshal.SizeOf(pic));

                Marshal.StructureToPtr(pic, buf, false);

                // Stream 0 makes this a file-level attribute.
                hi3.AddAttribute(dwStreamNum, pwszAttributeName, out AttribIndex, AttribType, AttribLength, buf, (uint)Marshal.SizeOf(pic));

                mde.Flush();
                mde.Close();

                // All four blocks are freed only after Flush and Close have finished with the
                // file.
                Marshal.FreeCoTaskMem(MIMEbuf);
                Marshal.FreeCoTaskMem(Descriptionbuf);
                Marshal.FreeCoTaskMem(pic.pbData);
                Marshal.FreeCoTaskMem(buf);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Counts the WM/Picture entries in fAttributeList, so it reflects the last ReadTagData and
        /// is 0 before one. Names are stored whether or not readBinaryData was set.
        /// </summary>
        public int PictureCount
        {
            get
            {
                int count = 0;

                for (int i = 0; i < fAttributeList.Count; i++)
                {
                    WMAAttribute attribute = fAttributeList[i];

                    if (attribute.AttributeName == (WM_PICTURE + "\0"))
                        count++;
                }

                return count;
            }
        }

        /// <summary>
        /// Replaces all file-level attributes named aAttribute.AttributeName in the editor opened
        /// by OpenEditorForSave. Existing entries are deleted for every type, but a new value is
        /// added only for a string type with non-null StringContent. For any other type the name
        /// ends up removed. Nothing reaches the disk until CloseEditor.
        /// </summary>
        public void SetWMAAttr(WMAAttribute aAttribute)
        {
            const ushort WMT_STREAM_NUM_PUBLIC_USER = 0;
            ushort numattr = 0, index;

            // For these three names the method does nothing: no delete and no add.
            var isDataAttribute = aAttribute.AttributeName != "Signature_Name"
                && aAttribute.AttributeName != "WMFSDKVersion"
                && aAttribute.AttributeName != "WMFSDKNeeded";

            if (isDataAttribute)
            {
                ushort numindex = 0;
                string name = aAttribute.AttributeName;

                // The first call, with a null array, returns only the count; the array is then
                // sized and filled by the second call. A count of 0 skips the delete loop.
                fHeaderInfo3.GetAttributeIndices(WMT_STREAM_NUM_PUBLIC_USER, name, ref numattr, null, ref numindex);
                ushort[] indices = new ushort[numindex];
                fHeaderInfo3.GetAttributeIndices(WMT_STREAM_NUM_PUBLIC_USER, name, ref numattr, indices, ref numindex);

                ushort deleteIndex = 0;
                ushort deleteCount = 0;

                for (int i = 0; i < numindex; i++)
                {
                    // Each delete moves the later attributes down, as in DeleteAllAttributes.
                    deleteIndex = (ushort)(indices[i] - deleteCount);
                    try
                    {
                        this.fHeaderInfo3.DeleteAttribute(WMT_STREAM_NUM_PUBLIC_USER, deleteIndex);
                        deleteCount++;
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine(ex.Message);
                        continue;
                    }

                }

                IntPtr ptr = IntPtr.Zero;
                UInt32 valueSize = 0;

                switch (aAttribute.AttributeType)
                {
                    case WMT_ATTR_DATATYPE.WMT_TYPE_STRING:
                        string stringValue = aAttribute.StringContent;
                        if (stringValue != null)
                        {
                            ptr = Marshal.StringToCoTaskMemUni(stringValue);
                            // The size is two bytes per UTF-16 char plus a two-byte terminator, so
                            // "Rock" gives 4 * 2 + 2 = 10.
                            valueSize = (uint)(stringValue.Length * 2 + 2);
                        }
                        break;
                    default:
                        valueSize = 0;
                        ptr = IntPtr.Zero;
                        break;

                }

                // valueSize stays 0 for non-string types and for null strings, so there is no
                // AddAttribute call and no memory to free.
                if (valueSize > 0)
                {
                    try
                    {
                        this.fHeaderInfo3.AddAttribute(WMT_STREAM_NUM_PUBLIC_USER, name, out index, aAttribute.AttributeType,
                            numattr, ptr, valueSize);
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine(ex.Message);
                    }
                    finally
                    {
                        // The string copy is freed whether or not AddAttribute threw.
                        Marshal.FreeCoTaskMem(ptr);
                    }
                }

            }

        }

        /// <summary>
        /// Creates the shared editor on Filename and keeps it open for the write methods; it must
        /// be followed by CloseEditor for changes to be saved.
        /// </summary>
        public void OpenEditorForSave()
        {
            //Metadataエディタを取得
            WMFSDKFunctions.WMCreateEditor(out fMetadataEditor);
            //書き込み可能に設定
            fMetadataEditor.Open(fFilename);
            //IWMHeaderInfo3検索
            fHeaderInfo3 = (IWMHeaderInfo3)fMetadataEditor;
        }

        /// <summary>
        /// Flush writes every change made since OpenEditorForSave to the file, and Close then
        /// releases the file.
        /// </summary>
        public void CloseEditor()
        {
            //ファイルに反映させ
            fMetadataEditor.Flush();
            //クローズ
            fMetadataEditor.Close();
        }

        /// <summary>
        /// Deletes every attribute named aAttributeName on stream 0, the file-level attributes,
        /// using the editor from OpenEditorForSave.
        /// </summary>
        public void DeleteAllAttributes(string aAttributeName)
        {
            //削除対象を検索
            ushort numattr = 0;
            ushort numindex = 0;
            const ushort WMT_STREAM_NUM_PUBLIC_USER = 0;

            // The first call, with a null array, reports how many entries match; the second fills
            // an array of that size.
            fHeaderInfo3.GetAttributeIndices(WMT_STREAM_NUM_PUBLIC_USER, aAttributeName, ref numattr, null, ref numindex);
            ushort[] indices = new ushort[numindex];
            fHeaderInfo3.GetAttributeIndices(WMT_STREAM_NUM_PUBLIC_USER, aAttributeName, ref numattr, indices, ref numindex);

            //deleteIndexをマイナスしながら削除しないとインデックスが合わず
            //削除不可能な場合がある。

            ushort deleteIndex = 0;
            ushort deleteCount = 0;

            for (int i = 0; i < numindex; i++)
            {
                deleteIndex = indices[i];
                // Example: matches at indices 2, 5 and 7 are deleted as 2, then 4, then 5. A
                // failed delete does not raise deleteCount, so later indices are not shifted for
                // it.
                deleteIndex = (ushort)(deleteIndex - deleteCount);
                try
                {
                    fHeaderInfo3.DeleteAttribute(WMT_STREAM_NUM_PUBLIC_USER, deleteIndex);
                    deleteCount++;
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    continue;
                }
            }
        }

        /// <summary>
        /// Adds one WM/Picture attribute through the shared editor, so it needs OpenEditorForSave
        /// before it and CloseEditor to reach the disk. The image bytes come from aPictureFile via
        /// ImageConverter, while the MIME type, description and picture type come from aPicture.
        /// </summary>
        public void AddPictureByParam(IWMPicture aPicture, string aPictureFile)
        {
            ushort AttribIndex = 0;
            ushort dwStreamNum = 0;
            string pwszAttributeName = WM_PICTURE;
            WMT_ATTR_DATATYPE AttribType = WMT_ATTR_DATATYPE.WMT_TYPE_BINARY;
            ushort AttribLength = 0;

            string mime = aPicture.MIMEType;

            string desc;

            // A null description becomes an empty string, so the structure still points at a valid
            // empty wide string.
            if (aPicture.Description != null)
                desc = aPicture.Description;
            else
                desc = "";

            //アタッチするファイルの読み込み
            var img = System.Drawing.Image.FromFile(aPictureFile);

            //byte配列にコンバートして
            ImageConverter converter = new ImageConverter();

            WMFSDKWrapper.WMPicture pic;
            pic = new WMFSDKWrapper.WMPicture();

            var MIMEbuf = Marshal.StringToCoTaskMemUni(mime);
            var Descriptionbuf = Marshal.StringToCoTaskMemUni(desc);

            pic.pwszMIMEType = MIMEbuf;
            pic.pwszDescription = Descriptionbuf;

            // PictureType is a uint but the native field is one byte; in an unchecked context 259
            // becomes 3.
            pic.bPictureType = (byte)aPicture.PictureType;

            var imagebyte = (byte[])converter.ConvertTo(img, typeof(byte[]));
            img.Dispose();
            pic.dwDataLen = imagebyte.Length;

            pic.pbData = Marshal.AllocCoTaskMem(pic.dwDataLen);

            Marshal.Copy(imagebyte, 0, pic.pbData, pic.dwDataLen);

            var buf = Marshal.AllocCoTaskMem(Marshal.SizeOf(pic));

            Marshal.StructureToPtr(pic, buf, false);
            try
            {
                fHeaderInfo3.AddAttribute(dwStreamNum, pwszAttributeName, out AttribIndex, AttribType, AttribLength, buf , (uint)Marshal.SizeOf(pic));
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            finally
            {
                // All four blocks are freed whether or not AddAttribute threw; its exception is
                // only written to the console.
                Marshal.FreeCoTaskMem(MIMEbuf);
                Marshal.FreeCoTaskMem(Descriptionbuf);
                Marshal.FreeCoTaskMem(pic.pbData);
                Marshal.FreeCoTaskMem(buf);
            }
        }

        /// <summary>
        /// Adds one WM/Text attribute through the shared editor, built from the description and
        /// text of aTXXX. Like the other write methods, it needs OpenEditorForSave before it and
        /// CloseEditor after it.
        /// </summary>
        public void AddTXXByParam(IWMText aTXXX)
        {
            ushort AttribIndex = 0;
            ushort dwStreamNum = 0;
            string pwszAttributeName = WM_TEXT;
            WMT_ATTR_DATATYPE AttribType = WMT_ATTR_DATATYPE.WMT_TYPE_BINARY;
            ushort AttribLength = 0;

            string desc = aTXXX.Description;
            string text = aTXXX.Text;

            WMFSDKWrapper.WMText txxx;
            txxx = new WMFSDKWrapper.WMText();

            var buftext = Marshal.StringToCoTaskMemUni(text);
            var bufdesc = Marshal.StringToCoTaskMemUni(desc);

            txxx.pwszDescription = bufdesc;
            txxx.pwszText = buftext;

            // AddAttribute receives a marshaled structure holding the two string pointers, plus
            // that structure's size.
            var buf = Marshal.AllocCoTaskMem(Marshal.SizeOf(txxx));

            Marshal.StructureToPtr(txxx, buf, false);

            try
            {
                fHeaderInfo3.AddAttribute(dwStreamNum, pwszAttributeName, out AttribIndex, AttribType, AttribLength, buf, (uint)Marshal.SizeOf(txxx));
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            finally
            {
                Marshal.FreeCoTaskMem(buftext);
                Marshal.FreeCoTaskMem(bufdesc);
                Marshal.FreeCoTaskMem(buf);
            }            
        }

        /// <summary>
        /// Forces a full collection, waits for pending finalizers such as WMPicture's, then
        /// collects again so that objects released by those finalizers are reclaimed too.
        /// </summary>
        public void FreeAllocatedData()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

        }

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records that disposal ran; a second call sees the flag and does nothing.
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
