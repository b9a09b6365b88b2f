/*
 * Finds a top-level window belonging to a given process by walking all top-level windows with the
 * Win32 EnumWindows call. FindWindowsHandle passes a PID2H record holding the target PID, and
 * HandleReport is called for each window. The first window of that process that is both visible
 * and enabled has its handle written back into the record and stops the walk. If none qualifies,
 * the handle stays 0 and IntPtr.Zero is returned.
 */
using System;
using System.Runtime.InteropServices;

namespace APPManager
{
    class MyProcess2
    {
        //查找窗体 find window
        [DllImport("user32.dll")]
        public static extern int EnumWindows(FindHandleCallBack callPtr, [In, Out] PID2H lPar);

        //注册回掉函数
        public delegate bool FindHandleCallBack(IntPtr hwnd, [In, Out] PID2H lParam);

        //定义返回参数
        [StructLayout(LayoutKind.Sequential)]
        public class PID2H
        {
            public int Handle;
            public int PID;
        }

        //获得窗口所属进程的PID
        //get window process id
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, ref uint lpdwProcessId);

        //判断窗口是否可见
        //check window is visible
        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        //判斷窗口是否可用
        //check window is enabled
        [DllImport("user32.dll")]
        public static extern bool IsWindowEnabled(IntPtr hWnd);

        //判断当前窗口的pid是否和指定的pid相同并且为可见和可用的状态则返回句柄号
        public bool HandleReport(IntPtr hwnd, PID2H lParam)
        {
            uint nPid = 0;
            GetWindowThreadProcessId(hwnd, ref nPid);    //获取窗口的PID

            if (nPid == lParam.PID)  //如果找到PID，进入内部；
            {
                if (IsWindowVisible(hwnd) && IsWindowEnabled(hwnd))
                {
                    lParam.Handle = (int)hwnd;
                    // Returning false ends EnumWindows early, so later windows of the same process
                    // are not examined.
                    return false;  //退出查找；
                }

            }
            return true;
        }

        //获得窗口句柄
        //get window handle
        public IntPtr FindWindowsHandle(int pid)
        {
            IntPtr IntPtr = IntPtr.Zero;

            try
            {
                // The delegate is held in a local for the whole synchronous EnumWindows call, so
                // it stays reachable while native code calls it.
                FindHandleCallBack callPtr = new FindHandleCallBack(HandleReport);
                PID2H pid2h = new PID2H();
                pid2h.PID = pid;
                EnumWindows(callPtr, pid2h);

                IntPtr = new IntPtr(pid2h.Handle);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.ToString());
            }

            return IntPtr;
        }

    }
}
