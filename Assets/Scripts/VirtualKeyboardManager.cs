/*
 * Starts and closes an on-screen keyboard on Windows. Showing launches a fixed executable, and
 * hiding finds the keyboard window by class name and posts it a close command through user32. Both
 * methods log exceptions instead of throwing.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System;
using System.Diagnostics;

public class VirtualKeyboardManager
{
    //顯示虛擬鍵盤
    public static void ShowVirtualKeyboard()
    {
        try
        {
            //執行鍵盤程式
            ProcessStartInfo vkPSI = new ProcessStartInfo();
            vkPSI.FileName = "C:\\Program Files\\Common Files\\Microsoft Shared\\ink\\tabtip.exe";
            vkPSI.Arguments = null;
            Process vkP = new Process();
            vkP.StartInfo = vkPSI;
            vkP.Start();
            // Dispose frees only this Process object; the launched keyboard keeps running.
            vkP.Dispose();
        }
        catch (Exception _e)
        {
            UnityEngine.Debug.Log(_e);
        }
    }

    //關閉虛擬鍵盤
    public static void HideVirtualKeyboard()
    {
        try
        {
            //用win32api找到keyboard的window
            IntPtr handle = FindWindow("IPTip_Main_Window", null);

            //關閉程式
            UInt32 WM_SYSCOMMAND = 0x112;
            Int32 SC_CLOSE = 0xF060;
            // WM_SYSCOMMAND with SC_CLOSE asks the window to close, as if the user chose Close.
            // PostMessage queues the message and returns without waiting.
            PostMessage(handle, WM_SYSCOMMAND, SC_CLOSE, 0);
        }
        catch (Exception _e)
        {
            UnityEngine.Debug.Log(_e);
        }
    }


    /// <summary>
    /// These are direct bindings to user32 functions, so the class only works on Windows.
    /// </summary>
    [DllImport("user32", EntryPoint = "FindWindow")]
    extern static IntPtr FindWindow(string className, string appName);

    [DllImport("user32", EntryPoint = "PostMessage")]
    extern static bool PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);
}
