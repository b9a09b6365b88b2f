/*
 * Wraps one shell link COM object, made when the instance is created and optionally loaded from a
 * .lnk file through IPersistFile. Each property reads or writes the object directly through
 * IShellLinkW, and getters copy text back into 1024-character buffers. Save writes the object's
 * current state to a file, so edits take effect only after it is called.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

/// <summary>
/// A Windows shortcut (.lnk), through the shell's IShellLinkW and IPersistFile: made new or read from a file,
/// then saved to a file. Used by the app manager and the updater.
/// </summary>
public class ShellLink
{
    /// <summary>
    /// The getter casts whatever show command is stored, so values other than 1 come back as
    /// unnamed enum values.
    /// </summary>
    public enum LinkDisplayMode
    {
        edmNormal = 1,
    }

    /// <summary>
    /// The field initializer runs before either constructor body, so Load acts on this object.
    /// </summary>
    private readonly IShellLinkW link = (IShellLinkW)new CShellLink();

    public ShellLink()
    {
    }

    /// <summary>
    /// Mode 0 opens the file for reading, and the loaded values replace the new object's empty
    /// ones.
    /// </summary>
    public ShellLink(string linkFile)
    {
        ((IPersistFile)link).Load(linkFile, 0);
    }

    public string Target
    {
        get { StringBuilder text = new StringBuilder(1024); link.GetPath(text, text.Capacity, IntPtr.Zero, 0); return text.ToString(); }
        set { link.SetPath(value); }
    }

    public string Arguments
    {
        get { StringBuilder text = new StringBuilder(1024); link.GetArguments(text, text.Capacity); return text.ToString(); }
        set { link.SetArguments(value); }
    }

    public string WorkingDirectory
    {
        get { StringBuilder text = new StringBuilder(1024); link.GetWorkingDirectory(text, text.Capacity); return text.ToString(); }
        set { link.SetWorkingDirectory(value); }
    }

    public string Description
    {
        get { StringBuilder text = new StringBuilder(1024); link.GetDescription(text, text.Capacity); return text.ToString(); }
        set { link.SetDescription(value); }
    }

    public string IconPath
    {
        // The icon index is read and discarded, and the setter always writes index 0.
        get { StringBuilder text = new StringBuilder(1024); int index; link.GetIconLocation(text, text.Capacity, out index); return text.ToString(); }
        set { link.SetIconLocation(value, 0); }
    }

    public LinkDisplayMode DisplayMode
    {
        get { int showCmd; link.GetShowCmd(out showCmd); return (LinkDisplayMode)showCmd; }
        set { link.SetShowCmd((int)value); }
    }

    /// <summary>
    /// Passing true also makes linkFile the object's current file.
    /// </summary>
    public void Save(string linkFile)
    {
        ((IPersistFile)link).Save(linkFile, true);
    }

    /// <summary>
    /// Creating this ComImport class with new creates the COM object registered under its Guid.
    /// </summary>
    [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
    private class CShellLink
    {
    }

    // The slots in shell order; _VtblGapN_M skips M methods that are not used (ID lists, hot key, relative path and resolve).
    [ComImport, Guid("000214F9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IShellLinkW
    {
        /// <summary>
        /// COM calls these methods by their position in the vtable, not by name, so reordering or
        /// dropping a line makes calls reach the wrong shell method.
        /// </summary>
        void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder file, int size, IntPtr findData, int flags);
        void _VtblGap1_2();
        void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, int size);
        void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string name);
        void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder dir, int size);
        void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string dir);
        void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder args, int size);
        void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string args);
        void _VtblGap2_2();
        void GetShowCmd(out int showCmd);
        void SetShowCmd(int showCmd);
        void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder iconPath, int size, out int index);
        void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string iconPath, int index);
        void _VtblGap3_2();
        void SetPath([MarshalAs(UnmanagedType.LPWStr)] string file);
    }
}
