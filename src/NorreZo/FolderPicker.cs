/*
 * Shows a folder chooser and returns the chosen path, or null. On Mono it uses the WinForms
 * FolderBrowserDialog. Elsewhere it creates a COM file dialog by CLSID, sets folder options,
 * title, button label and starting folder, shows it modally and reads the result back as a
 * display-name string. COM failures are reported in a message box and also give null, and the
 * dialog object is released in finally on every path through the try.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NorreZo
{
    /// <summary>
    /// The Vista folder dialog (IFileDialog with FOS_PICKFOLDERS). Returns the chosen folder, or
    /// null when the user cancels.
    /// </summary>
    public static class FolderPicker
    {
        public static string Pick(IWin32Window owner, string title, string initialFolder)
        {
            // Mono has no COM: creating the Vista dialog there aborts the process, so the
            // framework's folder browser stands in.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // An initial folder that does not exist starts the browser at an empty path, and
                // any result other than OK gives null.
                using (var browser = new FolderBrowserDialog { Description = title, SelectedPath = Directory.Exists(initialFolder) ? initialFolder : "" })
                    return browser.ShowDialog(owner) == DialogResult.OK ? browser.SelectedPath : null;
            }
            // Declared outside the try so finally can release the COM object even when a later
            // step throws.
            object dialog = null;
            try
            {
                // Activation throws when the class cannot be created, and that exception is
                // handled by the catch below.
                Type t = Type.GetTypeFromCLSID(new Guid("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7"));
                dialog = Activator.CreateInstance(t);
                // The cast goes through QueryInterface for the IID declared on IFileDialog below,
                // and throws InvalidCastException if the object does not support it.
                IFileDialog d = (IFileDialog)dialog;
                // FOS_PICKFOLDERS | FOS_PATHMUSTEXIST
                d.SetOptions(0x820u);
                d.SetTitle(title);
                d.SetOkButtonLabel("Select Folder");
                if (Directory.Exists(initialFolder))
                {
                    // This is the same IID as the IShellItem interface declared below, so the
                    // shell hands back that interface.
                    var iid = new Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE");
                    IShellItem current;
                    // With PreserveSig = false, a failing HRESULT becomes an exception. A folder
                    // the shell cannot parse therefore ends in the catch, and the dialog is never
                    // shown.
                    SHCreateItemFromParsingName(initialFolder, IntPtr.Zero, ref iid, out current);
                    d.SetFolder(current);
                    // This method owns the reference it received, so it releases it once SetFolder
                    // has been called.
                    Marshal.ReleaseComObject(current);
                }
                // Show returns 0 only when the user confirms. Cancelling returns an error code, and
                // Pick returns null.
                if (d.Show(owner == null ? IntPtr.Zero : owner.Handle) == 0)
                {
                    IShellItem result; d.GetResult(out result);
                    // The flag value selects the display-name form. The returned string is
                    // allocated by COM, and the caller must free it.
                    IntPtr p; result.GetDisplayName(0x80058000u, out p);
                    string picked = Marshal.PtrToStringUni(p);
                    // Freed only after PtrToStringUni has copied it into a managed string.
                    Marshal.FreeCoTaskMem(p);
                    Marshal.ReleaseComObject(result);
                    return picked;
                }
            }
            catch (Exception ex)
            {
                // No fallback folder browser; surface the real error instead.
                MessageBox.Show("Windows folder picker could not open: " + ex.Message, title);
            }
            finally { if (dialog != null && Marshal.IsComObject(dialog)) Marshal.ReleaseComObject(dialog); }
            // Reached after a cancel or after a caught error.
            return null;
        }
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateItemFromParsingName(string path, IntPtr bind, ref Guid riid, out IShellItem item);
        /// <summary>
        /// In an IUnknown-based COM import, members map to vtable slots in declaration order. None
        /// of them may be removed or reordered, even though Pick calls only a few.
        /// </summary>
        [ComImport, Guid("42f85136-db7e-439c-85f1-e4075d135fc8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IFileDialog
        {
            /// <summary>
            /// PreserveSig keeps the HRESULT as the return value instead of throwing, so Pick can
            /// treat a cancel as an ordinary non-zero result.
            /// </summary>
            [PreserveSig] int Show(IntPtr parent);
            void SetFileTypes(uint c, [MarshalAs(UnmanagedType.LPArray)] object[] f);
            void SetFileTypeIndex(uint i);
            void GetFileTypeIndex(out uint i);
            void Advise(IntPtr e, out uint c);
            void Unadvise(uint c);
            void SetOptions(uint o);
            void GetOptions(out uint o);
            void SetDefaultFolder(IShellItem i);
            void SetFolder(IShellItem i);
            void GetFolder(out IShellItem i);
            void GetCurrentSelection(out IShellItem i);
            void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string n);
            void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string n);
            void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string t);
            void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string t);
            void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string t);
            void GetResult(out IShellItem i);
            void AddPlace(IShellItem i, int p);
            void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string e);
            void Close(int hr);
            void SetClientGuid(ref Guid g);
            void ClearClientData();
            void SetFilter(IntPtr f);
        }
        /// <summary>
        /// The same slot-order rule applies here, although only GetDisplayName is called.
        /// </summary>
        [ComImport, Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItem
        {
            void BindToHandler(IntPtr p, ref Guid bhid, ref Guid riid, out IntPtr ppv);
            void GetParent(out IShellItem p);
            void GetDisplayName(uint sigdn, out IntPtr name);
            void GetAttributes(uint mask, out uint attrs);
            void Compare(IShellItem other, uint hint, out int order);
        }
    }
}
