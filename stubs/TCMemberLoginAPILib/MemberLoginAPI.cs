// Stand-in for the trading core's member-login COM library TCMemberLoginAPILib (MemberLoginAPI).
// The sign-in service is not rebuilt: it records the connection and grants nothing.
using System.Runtime.InteropServices;

namespace TCMemberLoginAPILib
{
    [ComImport, Guid("2E5B7A90-8C41-4F0D-A6E3-51B9C8D2F047"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMemberLoginAPI
    {
        int Connect(string HostAddress, string SystemName);
    }

    [ComImport, Guid("2E5B7A90-8C41-4F0D-A6E3-51B9C8D2F047"), CoClass(typeof(MemberLoginAPIClass))]
    public interface MemberLoginAPI : IMemberLoginAPI
    {
    }

    [Guid("C83933DE-0770-495C-921F-172E78DDA748"), ClassInterface(ClassInterfaceType.None)]
    public class MemberLoginAPIClass : MemberLoginAPI
    {
        public string HostAddress { get; private set; }

        public string SystemName { get; private set; }

        /// <summary>Records the host and system; 1 means the request was taken.</summary>
        public int Connect(string HostAddress, string SystemName)
        {
            this.HostAddress = HostAddress;
            this.SystemName = SystemName;
            return 1;
        }
    }
}
