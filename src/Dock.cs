///////////////////////////////////////////////////////////////////////////////
//
// The Dock class describes a collection off items (= DockItems).
// The collection can be saved and loaded to/from an xml file. (items.xml)
//
// 2009-07-04
//
///////////////////////////////////////////////////////////////////////////////

using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.IO;

namespace Dock
{
    [Serializable()]
    public class Dock
    {
        #region Events & Event handlers

        public event EventHandler<DockItemEventArgs> OnItemAdded;
        public event EventHandler<DockItemEventArgs> OnItemRemoved;
        public event EventHandler<EventArgs> OnSaveComplete;

        #endregion

        /// <summary>
        /// non serialized private fields
        /// </summary>

        #region non serialized private fields

        // The main items collection
        [NonSerialized()]
        List<DockItem> innerDockItems;

        [NonSerialized()]
        bool isSaving = false;

        #endregion

        /// <summary>
        /// serialized private fields
        /// </summary>

        #region serialized private fields

        // The name of the items file (items.xml)
        string itemsFileName;

        // Maximum number of items in the collection
        int maximumItems;

        // Config -> showPopupDescription
        bool showPopupDescription = true;

        // Config -> alwaysOnTop
        bool alwaysOnTop = true;

        #endregion

        /// <summary>
        /// Public properties
        /// </summary>

        #region Properties

        /// <summary>
        /// Gets a specified DockItem
        /// </summary>
        /// <param name="index">The index of the DockItem in the collection</param>
        /// <returns>DockItem</returns>
        public DockItem this[int index]
        {
            get { return innerDockItems[index]; }
            // Replacing an item here does not update its Index, save the file or raise events.
            set { innerDockItems[index] = value; }
        }

        /// <summary>
        /// Gets a specified DockItem
        /// </summary>
        /// <param name="name">The name of the DockItem</param>
        /// <returns>DockItem</returns>
        public DockItem this[string name]
        {
            get
            {
                int i = this.GetItemIndex(name);
                if (i >= 0)
                    return this[i];
                else
                    return null;
            }
            set
            {
                // An unknown name makes the set do nothing.
                int i = this.GetItemIndex(name);
                if (i >= 0)
                    this[i] = value;
            }
        }

        /// <summary>
        /// The number of DockItem objects inside the collection
        /// </summary>
        public int Count { get { return innerDockItems.Count; } }

        /// <summary>
        /// Returns true is the Dock is being saved asynchronously
        /// </summary>
        public bool IsSaving { get { return isSaving; } private set { isSaving = value; } }

        /// <summary>
        /// The file name of the items file, where all the items are saved.
        /// It is by default Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Dock\items.xml"
        /// Under normal usage it should NOT be changed!
        /// </summary>
        public string ItemsFileName { get { return itemsFileName; } set { itemsFileName = value; } }

        /// <summary>
        /// The maximum number of DockItems allowed in the Dock collection
        /// </summary>
        public int MaximumItems { get { return maximumItems; } set { maximumItems = value; } }

        /// <summary>
        /// The number of DockItems allowed in the Dock collection before it is full
        /// </summary>
        public int RemainingItems { get { return MaximumItems - Count; } }

        /// <summary>
        /// Gets a value indicating if the Dock collection is full
        /// </summary>
        public bool IsFull { get { return Count >= MaximumItems; } }

        /// <summary>
        /// Controls if description on the DockItems should be showed when the cursor is over them
        /// </summary>
        public bool ShowPopupDescription { get { return showPopupDescription; } set { showPopupDescription = value; } }

        /// <summary>
        /// Controls of the Dock window should allways be on top of the other windows
        /// </summary>
        public bool AlwaysOnTop { get { return alwaysOnTop; } set { alwaysOnTop = value; } }

        #endregion

        /// <summary>
        /// Constructors
        /// </summary>

        #region Constructors

        /// <summary>
        /// Constructes a new Dock object
        /// </summary>
        public Dock(int maxItems)
        {
            innerDockItems = new List<DockItem>();
            this.MaximumItems = maxItems;
            // The default path is the application data folder, then Dock, then items.xml.
            ItemsFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dock");
            ItemsFileName = Path.Combine(ItemsFileName, "items.xml");
        }

        #endregion

        /// <summary>
        /// Public methods
        /// </summary>

        #region Methods

        /// <summary>
        /// Adds a new DockItem to the Dock collection and saves the items file
        /// </summary>
        /// <param name="item">DockItem that you want to add to the collection</param>
        /// <returns>The DockItem you just added</returns>
        public DockItem Add(DockItem item)
        {
            // With MaximumItems at 0 or less, every Add throws.
            if (this.Count < this.MaximumItems)
            {
                lock (this.innerDockItems)
                {
                    innerDockItems.Add(item);
                }
                // IndexOf returns the first match, so if the same item was already in the list,
                // Index gets that earlier position rather than Count - 1.
                item.Index = GetItemIndex(item);
                // Save runs before OnItemAdded, so handlers see the file already written. The list
                // lock is released above and Save takes it again.
                Save();
                ItemAdded(item);
                return item;
            }
            else
            {
                throw new DockItemCollectionFullException();
            }
        }
        
        /// <summary>
        /// Removed a specified DockItem from the collection and then saves the items file
        /// </summary>
        /// <param name="item"></param>
        public void Remove(DockItem item)
        {
            // The index is taken before removal so OnItemRemoved reports where the item was. An
            // item not in the list still raises the event, with index -1.
            int index = GetItemIndex(item);
            lock (this.innerDockItems)
            {
                innerDockItems.Remove(item);
            }
            // Unlike Add, handlers here run before the file is written.
            ItemRemoved(index, item);
            Save();
        }

        /// <summary>
        /// Returns the Dock collection enumerator
        /// </summary>
        /// <returns>An enumerator containing all the DockItems objects in the Dock collection</returns>
        public IEnumerator<DockItem> GetEnumerator()
        {
            return innerDockItems.GetEnumerator();
        }

        /// <summary>
        /// Gets the index (in the array) of the specified DockItem
        /// </summary>
        /// <param name="item">The DockItem you want to get the index of</param>
        /// <returns></returns>
        public int GetItemIndex(DockItem item)
        {
            return innerDockItems.IndexOf(item);
        }

        /// <summary>
        /// Gets the index (in the array) of the DockItem with the specified name (case insensitive)
        /// </summary>
        /// <param name="name">The name of the DockItem</param>
        /// <returns>The index, or -1 if no DockItem has that name</returns>
        public int GetItemIndex(string name)
        {
            foreach (DockItem item in innerDockItems)
            {
                // Both sides are upper-cased, so the match ignores case, and the first match wins
                // when names repeat. A null name, or an item with a null Name, throws
                // NullReferenceException.
                if (name.ToUpper() == item.Name.ToUpper())
                    return innerDockItems.IndexOf(item);
            }
            return -1;
        }

        /// <summary>
        /// Saves the items file on a separate thread
        /// </summary>
        public void BackgroundSave()
        {
            // A second save is refused while IsSaving is true.
            if (IsSaving)
                throw new InvalidOperationException("The file is currently being saved");

            System.Diagnostics.Debug.Print(DateTime.Now.ToString() + ": Background saving the items file...");
            // Save, and so OnSaveComplete, runs on this new thread. Handlers that touch the UI
            // must switch threads themselves.
            System.Threading.Thread saveThread = new System.Threading.Thread(new System.Threading.ThreadStart(Save));
            saveThread.Start();
        }

        /// <summary>
        /// Saves the config and all the DockItems to the items file
        /// </summary>
        public void Save()
        {
            // The lock keeps a background save and a change to the list, or two saves, apart.
            lock (this.innerDockItems)
            {
                IsSaving = true;
                try
                {
                    // Only the default folder is created. If ItemsFileName points into another
                    // directory, that directory must already exist.
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dock");
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);

                    // XmlWriter.Create overwrites any existing file. Load reads this same layout:
                    // /dock/config, and /dock/items/item with number and X attributes and a
                    // fileName element.
                    using (XmlWriter writer = XmlWriter.Create(ItemsFileName))
                    {
                        writer.WriteStartDocument();
                        writer.WriteStartElement("dock");

                        writer.WriteStartElement("config");
                        // bool.ToString writes True or False, which bool.TryParse in Load reads
                        // back.
                        writer.WriteElementString("alwaysOnTop", AlwaysOnTop.ToString());
                        writer.WriteElementString("showPopupDescription", ShowPopupDescription.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("items");
                        foreach (DockItem item in innerDockItems)
                        {
                            writer.WriteStartElement("item");
                            writer.WriteAttributeString("number", item.Index.ToString());
                            writer.WriteAttributeString("X", item.PositionX.ToString());
                            writer.WriteElementString("fileName", item.FileName);
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();

                        writer.WriteEndElement();
                        writer.Flush();
                    }

                    System.Diagnostics.Debug.Print(DateTime.Now.ToString() + ": Items file saved");
                    System.Diagnostics.Debug.Print("");

                    if (OnSaveComplete != null)
                        OnSaveComplete(this, new EventArgs());
                }
                finally
                {
                    // Reset in finally so a failed write does not leave IsSaving at true.
                    IsSaving = false;
                }
            }
        }

        /// <summary>
        /// Loads the items file, if it exists
        /// </summary>
        public void Load()
        {
            if (File.Exists(ItemsFileName))
                Load(ItemsFileName);
        }

        /// <summary>
        /// Loads the config and the DockItems from the specified items file
        /// </summary>
        /// <param name="itemsFileName">The items file to load</param>
        public void Load(string itemsFileName)
        {
            // Loading replaces the collection, and cleared items raise no OnItemRemoved. Items
            // come back through Add, so each one raises OnItemAdded and rewrites the items file.
            // Add also sets Index to the list position, so order follows the file, not the number
            // attribute.
            innerDockItems.Clear();

            XmlDocument document = new XmlDocument();
            // With no resolver, external DTDs and entities named in the file are not fetched.
            document.XmlResolver = null;
            document.Load(itemsFileName);

            XmlNode config = document.SelectSingleNode("/dock/config");
            // Without a config element both options fall back to true.
            if (config == null)
            {
                AlwaysOnTop = true;
                ShowPopupDescription = true;
            }
            else
            {
                bool onTop = true;
                if (config["alwaysOnTop"] != null)
                    bool.TryParse(config["alwaysOnTop"].InnerText, out onTop);

                bool popupDescription = true;
                if (config["showPopupDescription"] != null)
                    bool.TryParse(config["showPopupDescription"].InnerText, out popupDescription);

                AlwaysOnTop = onTop;
                ShowPopupDescription = popupDescription;
            }

            XmlNodeList itemNodes = document.SelectNodes("/dock/items/item");
            foreach (XmlNode itemNode in itemNodes)
            {
                // Each item needs a number attribute and a fileName element. A missing one throws
                // NullReferenceException and a non-integer number throws FormatException. Because
                // the list was cleared first, items read before the failure stay loaded.
                int number = int.Parse(itemNode.Attributes["number"].Value);
                int positionX = 0;
                string fileName = itemNode["fileName"].InnerText;
                if (itemNode.Attributes["X"] != null)
                    int.TryParse(itemNode.Attributes["X"].Value, out positionX);

                // Items that no longer fit, as after a change to a narrower screen, are left out.
                if (!IsFull)
                    Add(DockItem.Load(number, fileName, positionX));
            }
        }

        #endregion

        #region Private methods

        private void ItemAdded(DockItem item)
        {
            if (OnItemAdded != null)
            {
                int index = innerDockItems.IndexOf(item);
                OnItemAdded(this, new DockItemEventArgs(index, item));
            }
        }

        private void ItemRemoved(int index, DockItem item)
        {
            if (OnItemRemoved != null)
            {
                OnItemRemoved(this, new DockItemEventArgs(index, item));
            }
        }

        #endregion
    }
}
