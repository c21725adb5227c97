/*
 * These tests run WMAManager against a fresh temporary copy of data/tags.wma. xUnit builds a new
 * instance for each test, so the constructor makes the copy and Dispose deletes it. Tests that
 * edit tags call OpenEditorForSave, make changes, call CloseEditor, then read the file again with
 * ReadTagData or ReadStrings. Indices follow the file's order: Title 0, Author 1, then the
 * extended descriptors from 2 to 9.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using WMAManagerManaged;
using WMT_ATTR_DATATYPE = WMFSDKWrapper.WMT_ATTR_DATATYPE;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test works on a temporary copy of data/tags.wma, which holds Title and Author, then
    /// WM/Genre=Rock, WM/EncodingSettings, WM/Genre=Pop, WM/Year=1999, WM/Composer=Bach,
    /// WM/TrackNumber (DWORD 7), IsVBR (BOOL true) and WM/EncodingTime (QWORD 0x12345678ABCDEF).
    /// </summary>
    public class WMAManagerTests : IDisposable
    {
        private const string PICTURE = "data/cover.png";
        /// <summary>
        /// A new Guid per instance gives each test its own file, so copies never clash.
        /// </summary>
        private readonly string fFilename = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wma");
        private readonly IWMAManager fManager = new WMAManager();

        public WMAManagerTests()
        {
            File.Copy("data/tags.wma", fFilename);
            fManager.Filename = fFilename;
            // The picture tests need this folder because ReadPictures writes its image files
            // there.
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), WMAManager.PictureFolder));
        }

        public void Dispose()
        {
            // Only the WMA copy is removed here; the picture tests delete the image files they
            // read back.
            File.Delete(fFilename);
        }

        /// <summary>
        /// Reads the file again and gives each attribute as "name=string content".
        /// </summary>
        private List<string> ReadStrings()
        {
            var strings = new List<string>();
            int count = fManager.ReadTagData(true);
            for (int i = 0; i < count; i++)
            {
                WMAAttribute attribute = fManager.GetAttributeByIndex(i);
                // StringContent is empty for non-string attributes, which is why the SetWMAAttr
                // test expects "WM/TrackNumber=".
                strings.Add(attribute.AttributeName.TrimEnd('\0') + "=" + attribute.StringContent);
            }
            return strings;
        }

        [Fact]
        public void ReadTagData_GivesEveryAttributeWithItsTypeAndContent()
        {
            // The count is 10: two Content Description fields and eight extended descriptors, so
            // WM/TrackNumber is 7, IsVBR 8 and WM/EncodingTime 9.
            Assert.Equal(10, fManager.ReadTagData(false));
            Assert.Equal(10, fManager.AttributeCount());
            WMAAttribute title = fManager.GetAttributeByIndex(0);
            Assert.Equal("Title\0", title.AttributeName);
            Assert.Equal(WMT_ATTR_DATATYPE.WMT_TYPE_STRING, title.AttributeType);
            Assert.Equal("Test Title", title.StringContent);
            Assert.Equal(new[] { "Title=Test Title", "Author=Test Author", "WM/Genre=Rock" }, ReadStrings().Take(3));
            Assert.Equal(7u, fManager.GetAttributeByIndex(7).IntegerContent);
            Assert.Equal(WMT_ATTR_DATATYPE.WMT_TYPE_BOOL, fManager.GetAttributeByIndex(8).AttributeType);
            Assert.True(fManager.GetAttributeByIndex(8).BooleanContent);
            Assert.Equal(WMT_ATTR_DATATYPE.WMT_TYPE_QWORD, fManager.GetAttributeByIndex(9).AttributeType);
            Assert.Equal(0x12345678ABCDEFUL, fManager.GetAttributeByIndex(9).QWordContent);

            // A missing file gives a count of 0 instead of throwing.
            fManager.Filename = fFilename + ".missing";
            Assert.Equal(0, fManager.ReadTagData(false));
        }

        [Fact]
        public void SetWMAAttr_ReplacesEveryInstanceAndKeepsTheOthers()
        {
            fManager.OpenEditorForSave();
            // Both WM/Genre entries, at 2 and 4, disappear and the single new one is appended
            // last, giving 9 entries.
            fManager.SetWMAAttr(new WMAAttribute()
            {
                AttributeName = "WM/Genre",
                AttributeType = WMT_ATTR_DATATYPE.WMT_TYPE_STRING,
                StringContent = "Jazz"
            });
            fManager.CloseEditor();

            Assert.Equal(new[] { "Title=Test Title", "Author=Test Author", "WM/EncodingSettings=Lavf59.27.100",
                "WM/Year=1999", "WM/Composer=Bach", "WM/TrackNumber=", "IsVBR=", "WM/EncodingTime=", "WM/Genre=Jazz" },
                ReadStrings());
        }

        [Fact]
        public void DeleteAllAttributes_LeavesNoInstanceOfTheName()
        {
            fManager.OpenEditorForSave();
            // Both WM/Genre entries go, so 10 minus 2 leaves 8.
            fManager.DeleteAllAttributes("WM/Genre");
            fManager.CloseEditor();

            Assert.Equal(new[] { "Title=Test Title", "Author=Test Author", "WM/EncodingSettings=Lavf59.27.100",
                "WM/Year=1999", "WM/Composer=Bach" }, ReadStrings().Take(5));
            Assert.Equal(8, fManager.AttributeCount());
        }

        [Fact]
        public void AddPicture_IsReadBackByReadPictures()
        {
            // AddPicture opens the file by name itself, without OpenEditorForSave, and the picture
            // becomes index 10.
            fManager.AddPicture(fFilename, PICTURE, "Front", "image/png", 3);
            fManager.ReadTagData(true);

            Assert.Equal(1, fManager.PictureCount);
            Assert.NotNull(fManager.GetAttributeByIndex(10).Picture);
            // Split on '|', the fields are index, MIME type, data length, picture type,
            // description and written path, as the asserts below check.
            string[] fields = fManager.ReadPictures().TrimEnd().Split('|');
            Assert.Equal(new[] { "10", "image/png" }, fields.Take(2));
            Assert.Equal(new[] { "3", "Front" }, fields.Skip(3).Take(2));
            Assert.EndsWith(".png", fields[5]);
            Assert.Equal(int.Parse(fields[2]), new FileInfo(fields[5]).Length);
            using (var written = Image.FromFile(fields[5]))
            {
                // The written file must decode as an image, and data/cover.png is 4 by 4 pixels.
                Assert.Equal(new Size(4, 4), written.Size);
            }
            File.Delete(fields[5]);
        }

        [Fact]
        public void AddPictureByParam_IsReadBackWithItsDescription()
        {
            fManager.OpenEditorForSave();
            // A null Description comes back as an empty field, as the assert on fields 3 and 4
            // shows.
            fManager.AddPictureByParam(new WMPicture() { MIMEType = "image/png", PictureType = 4, Description = null },
                PICTURE);
            fManager.CloseEditor();
            fManager.ReadTagData(true);

            string[] fields = fManager.ReadPictures().TrimEnd().Split('|');
            Assert.Equal(new[] { "10", "image/png" }, fields.Take(2));
            Assert.Equal(new[] { "4", "" }, fields.Skip(3).Take(2));
            File.Delete(fields[5]);
        }

        [Fact]
        public void WMPicture_LoadFromFile_StandsForTheFile()
        {
            IWMPicture picture = new WMPicture();
            string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");

            picture.LoadFromFile(PICTURE);
            picture.SaveToFile(copy);

            byte[] data = File.ReadAllBytes(PICTURE);
            Assert.Equal((uint)data.Length, picture.DataSize);
            Assert.Equal(data, File.ReadAllBytes(copy));
            File.Delete(copy);
        }

        [Fact]
        public void AddTXXByParam_IsReadBackAsTXXX()
        {
            fManager.OpenEditorForSave();
            fManager.AddTXXByParam(new WMText() { Description = "Mood", Text = "Calm" });
            fManager.CloseEditor();

            // The TXXX attribute is appended after the 10 existing ones, so the count becomes 11
            // and it sits at index 10.
            Assert.Equal(11, fManager.ReadTagData(true));
            WMText text = fManager.GetAttributeByIndex(10).TXXX;
            Assert.Equal("Mood", text.Description);
            Assert.Equal("Calm", text.Text);
        }

        [Fact]
        public void ClearAllTags_LeavesNoAttribute()
        {
            // ClearAllTags returns true and leaves no attributes; for a missing file it returns
            // false.
            Assert.True(fManager.ClearAllTags(fFilename));
            Assert.Equal(0, fManager.ReadTagData(true));

            Assert.False(fManager.ClearAllTags(fFilename + ".missing"));
        }

        [Fact]
        public void FreeAllocatedData_ForcesFullCollections()
        {
            int collections = GC.CollectionCount(GC.MaxGeneration);

            fManager.FreeAllocatedData();

            // The assert requires at least two more full collections after the call than before
            // it.
            Assert.True(GC.CollectionCount(GC.MaxGeneration) >= collections + 2);
        }
    }
}
