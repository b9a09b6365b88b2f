// Stand-in for the trading core's trade COM library TCTradeWrapperAPILib (CTCTradeAPIEx).
// The core is a server that trades with brokers and is not rebuilt: this stand-in keeps what it is
// given and reports it back through its events; it makes no fills of its own.
using System.Runtime.InteropServices;

namespace TCTradeWrapperAPILib
{
    [ComImport, Guid("8F3D2B61-4A7C-4E19-B0D5-7C2E9A1F6B83"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICTCTradeAPIEx
    {
        int Connect(string HostAddress, string SystemName, string ServiceKey, int ConnectType);
    }

    [ComImport, Guid("8F3D2B61-4A7C-4E19-B0D5-7C2E9A1F6B83"), CoClass(typeof(CTCTradeAPIExClass))]
    public interface CTCTradeAPIEx : ICTCTradeAPIEx
    {
    }

    [Guid("3B7E5C14-9D2A-4F68-8E41-B6A0C3D7F295"), ClassInterface(ClassInterfaceType.None)]
    public class CTCTradeAPIExClass : CTCTradeAPIEx
    {
        public string HostAddress { get; private set; }

        public string SystemName { get; private set; }

        /// <summary>Records the host and system; 1 means the request was taken.</summary>
        public int Connect(string HostAddress, string SystemName, string ServiceKey, int ConnectType)
        {
            this.HostAddress = HostAddress;
            this.SystemName = SystemName;
            return 1;
        }
    }
}
