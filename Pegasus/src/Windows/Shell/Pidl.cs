/*
 * Holds a pointer to a shell item identifier list allocated with the COM task allocator, and frees
 * it with Marshal.FreeCoTaskMem on Dispose. An implicit conversion hands the raw pointer to native
 * calls, and GetSpecialFolder gets a pointer for a special folder from SHGetSpecialFolderLocation.
 */
using System;
using System.Runtime.InteropServices;

namespace Pegasus.Windows.Shell
{
    /// <summary>
    /// Provides an encapsulation of the Pidl ITEMIDLIST API structure.
    /// </summary>
    public class Pidl : IDisposable
    {
        private IntPtr m_ipPidl = IntPtr.Zero;

        /// <summary>
        /// Initializes a new <see cref="Pidl"/> instance.
        /// </summary>
        public Pidl()
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Pidl"/> instance.
        /// </summary>
        /// <param name="ipPidl">The pointer to the ITEMIDLIST.</param>
        public Pidl(IntPtr ipPidl)
        {
            // The instance takes ownership: Dispose will free this pointer, so pass only COM task
            // allocator memory and free it nowhere else.
            m_ipPidl = ipPidl;
        }

        /// <summary>
        /// Returns the inner <see cref="IntPtr"/> of the <see cref="Pidl"/> instance.
        /// </summary>
        /// <param name="pidl">The <see cref="Pidl"/> instance.</param>
        public static implicit operator IntPtr(Pidl pidl)
        {
            // The pointer is returned without transferring ownership and becomes invalid once
            // Dispose has run. A null Pidl throws NullReferenceException here.
            return pidl.m_ipPidl;
        }


        /// <summary>
        /// Disposes of unmanaged resources, including the inner pidl.
        /// </summary>
        public void Dispose()
        {
            if (m_ipPidl != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_ipPidl);
                // Zeroing the field makes a second Dispose call do nothing.
                m_ipPidl = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Retrieves the Pidl for the specified special folder.
        /// </summary>
        /// <param name="folder">The special folder.</param>
        /// <returns>The <see cref="Pidl"/> for the given special folder.</returns>
        public static Pidl GetSpecialFolder(API.Enumerations.CSIDL folder)
        {
            IntPtr ptr = IntPtr.Zero;
            // If ptr is left at zero, the returned Pidl wraps zero and its Dispose frees nothing.
            API.Shell32.SHGetSpecialFolderLocation(IntPtr.Zero, folder, out ptr);
            return new Pidl(ptr);
        }
    }
}
