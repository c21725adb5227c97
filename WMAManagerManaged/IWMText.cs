/*
 * Dispatch-only COM interface for a description and text pair, implemented by WMText.
 */
using System;
using System.Runtime.InteropServices;

namespace WMAManagerManaged
{
    [Guid("DC96F6A1-58D3-46d2-9728-8CF95077C817")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWMText
    {
        string Description { get; set; }
        
        string Text { get; set; }
    }
}
