using System;

namespace Dock
{
    /// <summary>
    /// Bit flags meant to be combined with |. The high values choose what to retrieve, and the low
    /// values adjust how the icon is returned.
    /// </summary>
    [Flags]
    public enum SHGFI : int
    {
         Icon = 0x000000100,            // get icon
         DisplayName = 0x000000200,     // get display name
         TypeName = 0x000000400,        // get type name
         Attributes = 0x000000800,      // get attributes
         IconLocation = 0x000001000,    // get icon location
         ExeType = 0x000002000,         // return exe type
         SysIconIndex = 0x000004000,    // get system icon index
         LinkOverlay = 0x000008000,     // put a link overlay on icon
         Selected = 0x000010000,        // show icon in selected state
         Attr_Specified = 0x000020000,  // get only specified attributes
         /// <summary>
         /// Zero, so a large icon is the result whenever SmallIcon is not set.
         /// </summary>
         LargeIcon = 0x000000000,       // get large icon
         SmallIcon = 0x000000001,       // get small icon
         OpenIcon = 0x000000002,        // get open icon
         ShellIconSize = 0x000000004,   // get shell size icon
         PIDL = 0x000000008,            // pszPath is a pidl
         UseFileAttributes = 0x000000010, // use passed dwFileAttribute
         AddOverlays = 0x000000020,      // apply the appropriate overlays
         OverlayIndex = 0x000000040,     // Get the index of the overlay
    }
}
