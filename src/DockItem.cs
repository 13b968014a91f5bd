/*
 * Describes a file placed on the dock and reads what Windows knows about it. A DockItem is built
 * either by Create, which copies the source file into a per-user application data folder and
 * points FileName at the copy, or by Load, which keeps the given path as it is. Both fill name,
 * extension, type description and MIME type once, in the constructor, from the path and the
 * registry. Win32Ex supplies the shell icon and the registry description, and DockItemEventArgs
 * carries an item with its index to event handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Dock
{
    #region DockItem

    [Serializable]
    public class DockItem : IComparer<DockItem>
    {
        /// <summary>
        /// Compare orders items by this value, and the form builds each picture box name from it.
        /// </summary>
        public int Index { get; internal set; }
        public string FileName { get; set; }
        public string Name { get; private set; }
        public string FileExtension { get; private set; }
        public string FileExtensionDesc { get; private set; }
        public string MimeType { get; private set; }
        /// <summary>
        /// Horizontal pixel offset of the item's box on the dock; the form treats 0 as unset and
        /// replaces it with the index-based slot position.
        /// </summary>
        public int PositionX { get; set; }
        /// <summary>
        /// Gives two lines when the registry has a type description, for example "report" and then
        /// the description of .pdf for report.pdf; otherwise gives only the bare name.
        /// </summary>
        public string Tooltip
        {
            get
            {
                if (this.FileExtensionDesc != null)
                {
                    return Path.GetFileNameWithoutExtension(this.Name) + "\n" + this.FileExtensionDesc;
                }
                else
                {
                    return Path.GetFileNameWithoutExtension(this.Name);
                }
            }
        }

        /// <summary>
        /// The registry lookups run here against the path as given. Create later moves FileName to
        /// a copy, but the copy keeps the same file name, so Name, FileExtension and the lookups
        /// stay valid.
        /// </summary>
        private DockItem(int itemNumber, string fileName, int posX)
        {
            this.Index = itemNumber;
            this.FileName = fileName;
            this.PositionX = posX;
            this.Name = Path.GetFileName(fileName);
            this.FileExtension = Path.GetExtension(fileName);
            this.FileExtensionDesc = Win32Ex.GetExtensionDescription(this.FileExtension);
            this.MimeType = GetMimeType(fileName);
        }

        public static DockItem Create(int itemNumber,string fileName, int posX)
        {
            DockItem _item = new DockItem(itemNumber,fileName, posX);
            // The constructor ran on the source path; FileName is now replaced by the path of the
            // copy, which Open, the icon calls and Delete then use.
            _item.FileName = _item.CopyFile(fileName);
            return _item;
        }

        /// <summary>
        /// No copy is made: the path is used as it stands, for an item whose file is already in
        /// place.
        /// </summary>
        public static DockItem Load(int itemNumber,string fileName, int posX)
        {
            return new DockItem(itemNumber,fileName, posX);
        }

        /// <summary>
        /// Orders by Index, and null sorts before any item: Compare(null, a) is -1, Compare(a,
        /// null) is 1, and two nulls compare equal.
        /// </summary>
        public int Compare(DockItem x, DockItem y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (y == null)
                {
                    return 1;
                }
                else
                {
                    return x.Index.CompareTo(y.Index);
                }
            }
        }

        // Windows Shell Library call
        public Icon GetLargeIcon()
        {
            // Null when the file no longer exists; the form then shows a built-in image instead.
            return Win32Ex.GetIcon(this.FileName, SHGFI.Icon);
        }

        // Windows Shell Library call
        public Icon GetSmallIcon()
        {
            return Win32Ex.GetIcon(this.FileName, SHGFI.Icon | SHGFI.SmallIcon);
        }

        public System.Diagnostics.Process Open()
        {
            // Checked first so that a missing file reaches the caller as FileNotFoundException,
            // which the double-click handler shows as a warning.
            if (File.Exists(this.FileName))
            {
                return System.Diagnostics.Process.Start(this.FileName);
            }
            throw new FileNotFoundException("File not found", this.FileName);
        }

        public void Delete()
        {
            // A missing file is ignored. For an item made by Create this deletes the copy in the
            // application data folder, not the dropped source.
            if (File.Exists(this.FileName))
            {
                File.Delete(this.FileName);
            }
        }

        public override string ToString()
        {
            return Path.GetFileNameWithoutExtension(this.Name);
        }

        private string CopyFile(string sourceFile)
        {
            // The destination is the user's application data folder plus the product name, and the
            // folder is created on first use.
            string _destinationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.ProductName);
            if (!Directory.Exists(_destinationPath))
            {
                Directory.CreateDirectory(_destinationPath);
            }
            string _destFileName = Path.Combine(_destinationPath, this.Name);

            // Overwrite is true, so a file of the same name already in that folder is replaced
            // rather than raising an error.
            File.Copy(sourceFile, _destFileName, true);
            return _destFileName;
        }

        /// <summary>
        /// Returns "application/octet-stream" when the extension has no registry key or the key has
        /// no "Content Type" value. The extension is lowercased before the lookup.
        /// </summary>
        public static string GetMimeType(string fileName)
        {
            string mimeType = "application/octet-stream"; 
            string ext = System.IO.Path.GetExtension(fileName).ToLower();
            // The lowercased extension, for example ".jpg", is looked up as a subkey directly
            // under HKEY_CLASSES_ROOT.
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ext);
            if (regKey != null && regKey.GetValue("Content Type") != null)
            {
                mimeType = regKey.GetValue("Content Type").ToString(); // image/jpeg
            }
            // The key is closed whether or not the value was found.
            if (regKey != null)
            {
                regKey.Close();
            }
            return mimeType;
        }
    }

    /// <summary>
    /// Event data for added and removed items; the form multiplies Index by 64 to get the box's
    /// default left edge.
    /// </summary>
    public class DockItemEventArgs : EventArgs
    {
        public int Index { get; private set; }
        public DockItem Item { get; private set; }

        public DockItemEventArgs(int index, DockItem item)
        {
            this.Index = index;
            this.Item = item;
        }
    }

    #endregion

    #region Sys Integration

    /// <summary>
    /// Static wrappers over the shell and the registry, which DockItem uses for icons and type
    /// descriptions.
    /// </summary>
    public class Win32Ex
    {
        [DllImport("Shell32.dll")]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, uint uFlags);

        // Get the icon associated with a specific file, these icons are only associated with a 
        // file and not a specific launch instance
        public static Icon GetIcon(string fileName, SHGFI flags)
        {
            // A missing file yields null without calling the shell.
            if (File.Exists(fileName))
            {
                SHFILEINFO fi = new SHFILEINFO();
                // The flags choose the icon, for example SHGFI.Icon alone for the large one or
                // combined with SHGFI.SmallIcon for the small one, and the handle arrives in
                // fi.hIcon.
                SHGetFileInfo(fileName, 0, ref fi, Marshal.SizeOf(fi), (uint)flags);
                return Icon.FromHandle(fi.hIcon);
            }
            return null;
        }

        public static string GetExtensionDescription(string ext)
        {
            // Uses a two-step lookup. The default value of the extension key names a file type,
            // for example ".txt" to "txtfile". The default value of that type's key is the
            // readable description, such as "Text Document". Any missing key or value gives null,
            // and the tooltip then shows only the name.
            Microsoft.Win32.RegistryKey extensionKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ext);
            if (extensionKey == null)
            {
                return null;
            }
            object typeName = extensionKey.GetValue("");
            // The key is closed before the second lookup because only its value is needed.
            extensionKey.Close();
            if (typeName == null)
            {
                return null;
            }
            Microsoft.Win32.RegistryKey typeKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(typeName.ToString());
            if (typeKey == null)
            {
                return null;
            }
            object description = typeKey.GetValue("");
            typeKey.Close();
            if (description == null)
            {
                return null;
            }
            return description.ToString();
        }

        /// <summary>
        /// The field order and the 260 (MAX_PATH) and 80 character buffer sizes must match the
        /// native structure that SHGetFileInfo fills.
        /// </summary>
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };
    }

    #endregion
}
