/*
 * Creates the member-login COM object and connects it to the configured host and system name.
 * GetMemterAPI returns null when creation throws, after printing the message to the console.
 * Connect reads the host (default ".") and system name, adds "_SIM" for a SIM session, and returns
 * 0 for a null API or the API's own connect result otherwise.
 */
using System;
using System.Diagnostics;
using TCMemberLoginAPILib;

namespace TCoreAPI
{
    public class Member
    {
        public static string MemberID = "";
        public static string AE_USER = "";
        public static string User_Request = "";
        public static string User_Approval = "";


        public static MemberLoginAPI GetMemterAPI()
        {
            try
            {
                Type type = Type.GetTypeFromCLSID(new Guid("C83933DE-0770-495C-921F-172E78DDA748"));				//創立MemberLoginAPI物件


                return (MemberLoginAPI)Activator.CreateInstance(type);	
            }
            catch (Exception excpt)
            {
                Console.WriteLine(excpt.Message);
            }

            return null;
        }

        public static int Connect(MemberLoginAPI MemberAPI)
        {

            string _TCHostAddress = I4Framework.Func.GetAppGlobalPermanentData("TCHostAddress", ".").ToString();
            string _TCSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "JALRELOR").ToString();
            string _SessionType = I4Framework.Func.GetAppGlobalPermanentData("SessionType", "").ToString();

            if (_SessionType == "SIM")
            {
                _TCSystemName = _TCSystemName + "_SIM";
            }

            Trace.WriteLine("TCHostAddress = " + _TCHostAddress);
            Trace.WriteLine("TCSystemName = " + _TCSystemName);

            // Settings are read and traced before this check, so a null API still logs the host
            // and system name.
            if (MemberAPI == null) 
            {
                return 0;
            }

            int iret = MemberAPI.Connect(_TCHostAddress, _TCSystemName);
            Trace.WriteLine("MemberAPI connect return = " + iret);

            return iret;
        }
    }
}
