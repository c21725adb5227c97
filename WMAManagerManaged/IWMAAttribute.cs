/*
 * Declares the late-bound COM view of one header attribute: its name, its data type, and one
 * content property per type, of which only the property matching AttributeType carries a value.
 */
using System;
using System.Runtime.InteropServices;
using WMFSDKWrapper;

namespace WMAManagerManaged
{
    /// <summary>
    /// Dispatch-only interface. Late-bound clients bind by these DispIds, so renumbering them
    /// breaks those clients.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("A1F5799F-2B83-4cb5-B161-62597706C916")]    
    public interface IWMAAttribute
    {
        [DispId(1)]
        string AttributeName { get; set; }

        [DispId(2)]
        WMT_ATTR_DATATYPE AttributeType { get; set; }

        /// <summary>
        /// A zero-length string value reads back as placeholder text, and a value with a UTF-16 BOM
        /// begins with a label naming the byte order.
        /// </summary>
        [DispId(3)]
        string StringContent { get; set; }

        [DispId(4)]
        uint IntegerContent { get; set; }

        [DispId(5)]
        bool BooleanContent { get; set; }

        [DispId(6)]
        ulong QWordContent { get; set; }

        [DispId(7)]
        WMPicture Picture { get; set; }

        [DispId(8)]
        WMText TXXX { get; set; }
    }

}
