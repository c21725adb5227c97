/*
 * Runs one of two command-line modes and returns 0, or prints usage and returns 2 for any other
 * argument shape. The "flac" mode passes the tool path in args[1] with each later file to
 * TestFLACFile. On a failure it prints the tester's state and error codes. The "wma" mode reads
 * one file's attributes, prints each one's name, type and content, and then prints the
 * ReadPictures output. ContentOf picks which content property to show from the attribute's type.
 */
using System;
using System.IO;
using BelsaRel;
using WMAManagerManaged;
using WMFSDKWrapper;

namespace Example
{
    /// <summary>
    /// Does the COM client's part: creates the libraries' classes and calls them through their
    /// interfaces.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // At least three arguments are needed because args[1] is the tool, so "flac tool" with
            // no file falls through to the usage text.
            if (args.Length >= 3 && args[0] == "flac")
            {
                IBradevexFlacTester tester = new BradevexFlacTester();
                for (int i = 2; i < args.Length; i++)
                {
                    // The codes are read right after a failed call because the tests show the next
                    // TestFLACFile call resets them to empty.
                    if (tester.TestFLACFile(args[1], args[i]))
                        Console.WriteLine("{0}: ok", args[i]);
                    else
                        Console.WriteLine("{0}: failed, state {1}, error {2}", args[i], tester.StateCode(), tester.ErrorCode());
                }
                // Failed files still give 0; only a wrong argument shape gives a nonzero result.
                return 0;
            }
            if (args.Length == 2 && args[0] == "wma")
            {
                IWMAManager manager = new WMAManager();
                manager.Filename = args[1];
                // The return value is the attribute count and bounds the loop; the tests show a
                // missing file gives 0, so nothing is printed.
                int count = manager.ReadTagData(true);
                for (int i = 0; i < count; i++)
                {
                    WMAAttribute attribute = manager.GetAttributeByIndex(i);
                    // Names come back with their terminator, for example "Title\0", which TrimEnd
                    // strips before printing.
                    Console.WriteLine("{0}\t{1}\t{2}", attribute.AttributeName.TrimEnd('\0'), attribute.AttributeType,
                        ContentOf(attribute));
                }
                // ReadPictures writes to this folder but leaves creating it to the client.
                Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), WMAManager.PictureFolder));
                Console.Write(manager.ReadPictures());
                return 0;
            }
            Console.Error.WriteLine("usage: Example.exe flac <flac tool> <file.flac>...");
            Console.Error.WriteLine("       Example.exe wma <file.wma>");
            return 2;
        }

        private static object ContentOf(IWMAAttribute aAttribute)
        {
            // The four scalar types each have their own property; for example, WM/TrackNumber as
            // DWORD 7 prints 7.
            switch (aAttribute.AttributeType)
            {
                case WMT_ATTR_DATATYPE.WMT_TYPE_STRING:
                    return aAttribute.StringContent;
                case WMT_ATTR_DATATYPE.WMT_TYPE_DWORD:
                    return aAttribute.IntegerContent;
                case WMT_ATTR_DATATYPE.WMT_TYPE_BOOL:
                    return aAttribute.BooleanContent;
                case WMT_ATTR_DATATYPE.WMT_TYPE_QWORD:
                    return aAttribute.QWordContent;
                default:
                    // BINARY, WORD and GUID attributes land here: a TXXX pair prints as "TXXX
                    // description=text", a picture as "Picture", and anything else as an empty
                    // string.
                    if (aAttribute.TXXX != null)
                        return string.Format("TXXX {0}={1}", aAttribute.TXXX.Description, aAttribute.TXXX.Text);
                    return aAttribute.Picture != null ? "Picture" : string.Empty;
            }
        }
    }
}
