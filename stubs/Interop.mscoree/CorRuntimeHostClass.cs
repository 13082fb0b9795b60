// Stand-in for the Interop.mscoree COM interop assembly (the unmanaged .NET runtime host).
// Mono has no COM: this class enumerates the one application domain of the process, the
// current one, and is not a COM object, so Marshal.ReleaseComObject refuses it.
using System;

namespace mscoree
{
    public class CorRuntimeHostClass
    {
        public void EnumDomains(out IntPtr enumHandle)
        {
            enumHandle = new IntPtr(1);
        }

        public void NextDomain(IntPtr enumHandle, out object appDomain)
        {
            appDomain = enumHandle == new IntPtr(1) && !m_listed ? AppDomain.CurrentDomain : null;
            m_listed = true;
        }

        public void CloseEnum(IntPtr enumHandle)
        {
        }

        private bool m_listed;
    }
}
