/*
 * Exposes WMAManager to COM clients through late binding (IDispatch), with fixed dispatch ids so
 * that scripts call members by number. Writes follow OpenEditorForSave, then the edit calls, then
 * CloseEditor. ReadPictures depends on picture indices recorded by an earlier ReadTagData(true) on
 * the same file.
 */
using System;
using System.Runtime.InteropServices;
using WMFSDKWrapper;

namespace WMAManagerManaged
{    
    [Guid("D6F88E95-8A27-4ae6-B6DE-0542A0FC7039")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWMAManager
    {

        [DispId(1)]
        string Filename { get; set; }

        /// <summary>
        /// Returns the number of attributes the SDK reported, or 0 when the file cannot be opened.
        /// </summary>
        [DispId(2)]
        int ReadTagData(bool readBinaryData);

        [DispId(3)]
        WMAAttribute GetAttributeByIndex(int aIndex);

        [DispId(4)]
        int AttributeCount();

        [DispId(5)]
        bool ClearAllTags(string aFilename);

        [DispId(6)]
        void AddPicture(string aFilename, string aPictureFile, string aDescription, string aMIME, byte aPictureType);
       
        [DispId(7)]
        int PictureCount { get; }

        [DispId(8)]
        void SetWMAAttr(WMAAttribute aAttribute);
    
        [DispId(9)]
        void OpenEditorForSave();

        [DispId(10)]
        void CloseEditor();

        [DispId(11)]
        void DeleteAllAttributes(string aAttributeName);

        [DispId(12)]
        void AddPictureByParam(IWMPicture aPicture, string aPictureFile);

        [DispId(13)]
        void AddTXXByParam(IWMText aTXXX);

        [DispId(14)]
        void FreeAllocatedData();

        [DispId(15)]
        String ReadPictures();
    }

}
