/*
 * Defines the dispatch-only COM interface for the tester: call TestFLACFile first, then read
 * StateCode and ErrorCode.
 */
using System;
using System.Runtime.InteropServices;

namespace BelsaRel
{
    [Guid("D94C949A-0C4F-4d71-8931-EEFAA35DDD57")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IBradevexFlacTester
    {
        [DispId(1)]
        bool TestFLACFile(string flacPath, string filename);
        [DispId(2)]
        string StateCode();
        [DispId(3)]
        string ErrorCode();
    }
}
