/*
 * xUnit tests that check the dock's behaviour through the real FormDock and the items.xml it keeps
 * in the shared application-data Dock folder. The constructor wipes that folder, so every test
 * starts with no saved items. A test may seed items.xml, then shows a form or runs Program.Main.
 * It then calls the form's private handlers by reflection with built event arguments, and reads
 * items.xml back with XPath to check what was saved. Files to drop are first written to a per-test
 * temporary source folder, so the dock's copies in DockFolder can be told apart from the
 * originals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace Dock.Tests
{
    /// <summary>
    /// Drives the real FormDock and its Dock on the private HOME that dock.sh sets, so items.xml
    /// and the copies are real files in the application-data folder. The form's event handlers
    /// are called as Windows Forms calls them.
    /// </summary>
    public class DockTests : IDisposable
    {
        /// <summary>
        /// Shared by all tests and not per instance, so the constructor has to clear it before each
        /// test; otherwise an items.xml saved by one test would be loaded by the next.
        /// </summary>
        static readonly string DockFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dock");
        static readonly string ItemsFile = Path.Combine(DockFolder, "items.xml");
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each test instance gets its own
        /// source folder.
        /// </summary>
        readonly string sourceFolder = Path.Combine(Path.GetTempPath(), "dock-source-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every form that Start or RunProgram brings up, kept so that Dispose can release it.
        /// </summary>
        readonly List<Form> forms = new List<Form>();
        /// <summary>
        /// Both flags start True, so a single menu click in a test turns a flag to False and the
        /// change is visible in the saved file.
        /// </summary>
        const string BothSettingsOn = "<dock><config><alwaysOnTop>True</alwaysOnTop><showPopupDescription>True</showPopupDescription></config><items/></dock>";

        public DockTests()
        {
            // Recursive delete removes items.xml and any copied files left by an earlier test.
            if (Directory.Exists(DockFolder))
            {
                Directory.Delete(DockFolder, true);
            }
            Directory.CreateDirectory(sourceFolder);
        }

        public void Dispose()
        {
            // Forms are disposed before the source folder is deleted.
            foreach (Form form in this.forms)
            {
                form.Dispose();
            }
            Directory.Delete(this.sourceFolder, true);
        }

        #region Features

        [Fact]
        public void StartShowsTheBarAlongTheBottomWithTrayIcon()
        {
            this.RunProgram(form =>
            {
                Rectangle area = Screen.PrimaryScreen.WorkingArea;
                Assert.True(form.Visible);
                // The bar is expected to fill the full width of the working area and sit flush
                // against its bottom edge.
                Assert.Equal(new Rectangle(area.Left, area.Bottom - form.Height, area.Width, form.Height), form.Bounds);
                Assert.True(form.Height >= 64);
                Assert.Equal(Color.Black, form.BackColor);
                NotifyIcon icon = Get<NotifyIcon>(form, "notifyIconDock");
                Assert.True(icon.Visible);
                Assert.Equal("Dock", icon.Text);
            });
        }

        [Fact]
        public void RestoresItemsAtSavedOrSlotPositionsWithTooltipsAndSettings()
        {
            string kept = this.NewFile("kept.txt", "kept");
            FormDock form = this.Start("<dock><config><alwaysOnTop>False</alwaysOnTop><showPopupDescription>True</showPopupDescription></config><items>"
                + "<item number=\"0\" X=\"0\"><fileName>" + kept + "</fileName></item>"
                + "<item number=\"1\" X=\"300\"><fileName>/nonexistent/gone.txt</fileName></item>"
                + "<item number=\"2\"><fileName>/nonexistent/third.txt</fileName></item></items></dock>");

            List<PictureBox> boxes = Boxes(form);
            // The first two items keep their saved X (0 and 300). The third has no X attribute, so
            // it is expected at its slot: number 2 × 64 = 128.
            Assert.Equal(new[] { 0, 300, 128 }, boxes.Select(pb => pb.Left));
            // The tooltip is the file name without its extension, and this holds for missing files
            // too.
            Assert.Equal(new[] { "kept", "gone", "third" }, boxes.Select(pb => Get<ToolTip>(form, "toolTipImages").GetToolTip(pb)));
            Assert.False(Get<ToolStripMenuItem>(form, "menuDockAlwaysOnTop").Checked);
            Assert.False(form.TopMost);
            Assert.True(Get<ToolStripMenuItem>(form, "menuDockShowPopup").Checked);

            // Items with the same Index compare as equal.
            DockItem gone = (DockItem)boxes[1].Tag;
            // Compare returns 0 here although the file names differ, because both items have Index
            // 1.
            Assert.Equal(0, gone.Compare(gone, DockItem.Load(1, "/nonexistent/other.txt", 0)));
        }

        [Fact]
        public void DroppedFilesAreCopiedShownWhereDroppedAndSaved()
        {
            FormDock form = this.Start();

            // DragEnter is offered Copy | Link, and Link is the effect it is expected to choose
            // for files.
            Assert.Equal(DragDropEffects.Link, this.DropFiles(form, 200, "a.txt", "b.txt"));

            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(DockFolder, "a.txt")));
            // Both boxes land at the drop x of 200 rather than being spread into slots.
            Assert.Equal(new[] { 200, 200 }, Boxes(form).Select(pb => pb.Left));
            Assert.Equal(new[] { Path.Combine(DockFolder, "a.txt"), Path.Combine(DockFolder, "b.txt") }, SavedFileNames());
        }

        [Fact]
        public void DoubleClickOpensTheCopyThroughTheSystem()
        {
            // $0 is the path of the running script, so opening the copy in DockFolder creates the
            // marker beside the copy and not beside the original.
            string script = this.NewFile("open.sh", "#!/bin/sh\ntouch \"$0.opened\"\n");
            // The execute bit lets the system run the copied script when it is opened.
            Process.Start("chmod", "+x " + script).WaitForExit();
            FormDock form = this.Start();
            this.Drop(form, 0, script);

            Call(form, "picBox_DoubleClick", Boxes(form).Single(), EventArgs.Empty);

            string opened = Path.Combine(DockFolder, "open.sh.opened");
            // Opening happens in another process, so the test polls up to 100 × 100 ms, which is
            // 10 seconds, for the marker.
            for (int i = 0; i < 100 && !File.Exists(opened); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(opened));
        }

        [Fact]
        public void DraggedIconSnapsBackIntoTheBarAndItsPositionIsSaved()
        {
            FormDock form = this.Start();
            this.DropFiles(form, 100, "a.txt");
            PictureBox box = Boxes(form).Single();

            Drag(form, box, 200, 20);

            // The icon dropped at x 100 and moved by (200, 20) ends at x 300 with its top back at
            // 0.
            Assert.Equal(new Point(300, 0), box.Location);
            Assert.Equal("300", SavedX("a.txt"));
        }

        [Fact]
        public void IconDraggedUpOffTheBarIsRemovedWithItsCopy()
        {
            FormDock form = this.Start();
            this.DropFiles(form, 0, "a.txt", "b.txt");
            List<int> removedIndexes = new List<int>();
            // Records each Index that the dock reports as it removes items.
            Get<Dock>(form, "innerDock").OnItemRemoved += (s, e) => removedIndexes.Add(e.Index);

            // A dy of -80 is more than the bar's height of at least 64, so the icon leaves the bar
            // upward.
            Drag(form, Box(form, "a.txt"), 0, -80);

            Assert.Equal(new[] { "b.txt" }, Boxes(form).Select(pb => ((DockItem)pb.Tag).Name));
            Assert.False(File.Exists(Path.Combine(DockFolder, "a.txt")));
            Assert.Equal(new[] { Path.Combine(DockFolder, "b.txt") }, SavedFileNames());

            // After a removal, a new item can get the Index (and box name) of an older one.
            this.DropFiles(form, 0, "c.txt");
            // The removed Indexes recorded are 0 for a.txt and 1 for c.txt, and b.txt stays after
            // c.txt is removed.
            Drag(form, Box(form, "c.txt"), 0, -80);

            Assert.Equal(new[] { "b.txt" }, Boxes(form).Select(pb => ((DockItem)pb.Tag).Name));
            Assert.Equal(new[] { Path.Combine(DockFolder, "b.txt") }, SavedFileNames());
            Assert.Equal(new[] { 0, 1 }, removedIndexes);
        }

        [Fact]
        public void TooltipIsTheNameAndTheRegisteredFileTypeDescription()
        {
            // Registers the .docktest extension under a type whose default value is its
            // description; the tooltip code is expected to read that description.
            using (RegistryKey ext = Registry.ClassesRoot.CreateSubKey(".docktest"))
            {
                ext.SetValue("", "DockTest.File");
            }
            using (RegistryKey type = Registry.ClassesRoot.CreateSubKey("DockTest.File"))
            {
                type.SetValue("", "Dock test file");
            }
            FormDock form = this.Start();

            // The .unknownext extension has no registered type, so only the name is expected in
            // its tooltip.
            this.DropFiles(form, 0, "note.docktest", "plain.unknownext");

            ToolTip toolTip = Get<ToolTip>(form, "toolTipImages");
            Assert.Equal("note\nDock test file", toolTip.GetToolTip(Box(form, "note.docktest")));
            Assert.Equal("plain", toolTip.GetToolTip(Box(form, "plain.unknownext")));
        }

        [Fact]
        public void ShowPopupDescriptionTogglesTooltipsAndIsKept()
        {
            FormDock form = this.Start(BothSettingsOn);
            ToolStripMenuItem menu = Get<ToolStripMenuItem>(form, "menuDockShowPopup");

            menu.PerformClick();
            Assert.False(menu.Checked);
            Assert.False(Get<ToolTip>(form, "toolTipImages").Active);
            // Closing the form saves the settings, and the asserts that follow read them from
            // items.xml.
            form.Close();

            Assert.Equal("False", SavedConfig("showPopupDescription"));
            // No XML is passed, so the new form loads the items.xml that the closed form saved.
            form = this.Start();
            Assert.False(Get<ToolStripMenuItem>(form, "menuDockShowPopup").Checked);
            Assert.False(Get<ToolTip>(form, "toolTipImages").Active);
        }

        [Fact]
        public void AlwaysOnTopTogglesTopMostAndIsKept()
        {
            FormDock form = this.Start(BothSettingsOn);
            ToolStripMenuItem menu = Get<ToolStripMenuItem>(form, "menuDockAlwaysOnTop");

            menu.PerformClick();
            Assert.False(menu.Checked);
            Assert.False(form.TopMost);
            form.Close();

            Assert.Equal("False", SavedConfig("alwaysOnTop"));
            form = this.Start();
            Assert.False(Get<ToolStripMenuItem>(form, "menuDockAlwaysOnTop").Checked);
            Assert.False(form.TopMost);
        }

        [Fact]
        public void ExitSavesSettingsAndItemsAndEndsTheProgram()
        {
            // Program.Main creates the form itself, so the file has to be written before the
            // program is run.
            WriteItems(BothSettingsOn);
            bool trayIconDisposed = false;
            this.RunProgram(form =>
            {
                this.DropFiles(form, 0, "a.txt");
                Get<ToolStripMenuItem>(form, "menuDockAlwaysOnTop").PerformClick();
                // The tray icon's Disposed event shows that Exit has torn down the icon before
                // Main returns.
                Get<NotifyIcon>(form, "notifyIconDock").Disposed += (s, e) => trayIconDisposed = true;
            });

            Assert.True(trayIconDisposed);
            Assert.Equal("False", SavedConfig("alwaysOnTop"));
            Assert.Equal(new[] { Path.Combine(DockFolder, "a.txt") }, SavedFileNames());
        }

        #endregion

        #region Rules

        [Fact]
        public void DropThatIsNotFilesIsRefused()
        {
            FormDock form = this.Start();

            // DragEnter leaves the effect at None for text data, so DragDrop is never called.
            Assert.Equal(DragDropEffects.None, this.Drop(form, 0, new DataObject(DataFormats.Text, "text")));
            Assert.Empty(Boxes(form));
        }

        [Fact]
        public void FullDockShowsOneMessageForEachFileThatDoesNotFit()
        {
            // Each slot is 64 px wide; on a 1920-px working area that gives 30 slots.
            int slots = Screen.PrimaryScreen.WorkingArea.Width / 64;
            Func<int, string> items = count => "<dock><items>" + string.Concat(Enumerable.Range(0, count).Select(i =>
                "<item number=\"" + i + "\"><fileName>/nonexistent/" + i + ".txt</fileName></item>")) + "</items></dock>";
            // With one slot free, a.txt fits, and b.txt and c.txt each raise one message, which
            // makes two in total.
            FormDock form = this.Start(items(slots - 1));

            List<string> messages = MessageBoxes(() => this.DropFiles(form, 0, "a.txt", "b.txt", "c.txt"));

            Assert.Equal(2, messages.Count);
            Assert.All(messages, m => Assert.Equal("Dock: The dock is full, no further icons can be added", m));
            Assert.Equal(slots, Boxes(form).Count);
            Assert.False(File.Exists(Path.Combine(DockFolder, "b.txt")));

            // An items file with more items than fit, as after a change to a narrower screen.
            Assert.Equal(slots, Boxes(this.Start(items(slots + 1))).Count);
        }

        [Fact]
        public void MissingFileShowsThePlaceholderAndWarnsOnOpen()
        {
            FormDock form = this.Start("<dock><items><item number=\"0\"><fileName>/nonexistent/gone.txt</fileName></item></items></dock>");
            PictureBox box = Boxes(form).Single();
            // The placeholder image is read from the same resource the form uses, so the two can
            // be compared pixel by pixel.
            Bitmap placeholder = (Bitmap)new System.Resources.ResourceManager("Dock.Properties.Resources", typeof(FormDock).Assembly).GetObject("image_web_layout_32");

            // The pixel at (16, 16), the centre of a 32-px image, is enough to tell the
            // placeholder apart.
            Assert.Equal(placeholder.GetPixel(16, 16), ((Bitmap)box.Image).GetPixel(16, 16));
            Assert.Equal(new[] { "Dock: File not found" }, MessageBoxes(() => Call(form, "picBox_DoubleClick", box, EventArgs.Empty)));
        }

        [Fact]
        public void FirstStartAndItemsFileWithoutConfigTurnBothSettingsOn()
        {
            // The constructor deleted the folder, so this is a start with no items.xml at all.
            FormDock form = this.Start();
            Assert.True(Get<ToolStripMenuItem>(form, "menuDockAlwaysOnTop").Checked);
            Assert.True(Get<ToolStripMenuItem>(form, "menuDockShowPopup").Checked);
            form.Close();
            Assert.Equal(new[] { "True", "True" }, new[] { SavedConfig("alwaysOnTop"), SavedConfig("showPopupDescription") });

            // An items file with no config element is expected to turn both settings on as well.
            form = this.Start("<dock><items/></dock>");
            Assert.True(Get<ToolStripMenuItem>(form, "menuDockAlwaysOnTop").Checked);
            Assert.True(Get<ToolStripMenuItem>(form, "menuDockShowPopup").Checked);
        }

        [Fact]
        public void SaveAfterAToggleKeepsWhatTheMenuShows()
        {
            FormDock form = this.Start(BothSettingsOn);
            Get<ToolStripMenuItem>(form, "menuDockShowPopup").PerformClick();
            Get<ToolStripMenuItem>(form, "menuDockAlwaysOnTop").PerformClick();

            // The drop triggers a save, and that save must write the toggled values rather than
            // the ones loaded at start.
            this.DropFiles(form, 0, "a.txt");

            Assert.Equal(new[] { "False", "False" }, new[] { SavedConfig("alwaysOnTop"), SavedConfig("showPopupDescription") });
        }

        [Fact]
        public void RightClickOnTheBarOpensItsMenu()
        {
            FormDock form = this.Start();

            // The click point (100, 10) is in form coordinates inside the bar.
            Call(form, "FormDock_MouseClick", form, new MouseEventArgs(MouseButtons.Right, 1, 100, 10, 0));

            Assert.True(Get<ContextMenuStrip>(form, "contextMenuStripDock").Visible);
        }

        [Fact]
        public void IconDraggedPastAScreenEdgeIsSavedWhereItIsLeft()
        {
            // On a 1920-px working area this is 1856. The first drag asks for 1756 + 300 = 2056
            // and is clamped to 1856; the second asks for 1856 - 1956 = -100 and is clamped to 0.
            int maximumLeft = Screen.PrimaryScreen.WorkingArea.Width - 64;
            FormDock form = this.Start();
            this.DropFiles(form, maximumLeft - 100, "a.txt");
            PictureBox box = Boxes(form).Single();

            Drag(form, box, 300, 0);
            Assert.Equal(maximumLeft, box.Left);
            Assert.Equal(maximumLeft.ToString(), SavedX("a.txt"));

            Drag(form, box, -maximumLeft - 100, 0);
            Assert.Equal(0, box.Left);
            Assert.Equal("0", SavedX("a.txt"));
        }

        #endregion

        #region Helpers

        /// <summary>
        /// With null, whatever items.xml already exists is used, or none if the folder was wiped.
        /// </summary>
        FormDock Start(string itemsXml = null)
        {
            if (itemsXml != null)
            {
                WriteItems(itemsXml);
            }
            FormDock form = new FormDock();
            this.forms.Add(form);
            form.Show();
            return form;
        }

        static void WriteItems(string itemsXml)
        {
            // The folder may not exist, because the constructor deletes it.
            Directory.CreateDirectory(DockFolder);
            File.WriteAllText(ItemsFile, itemsXml);
        }

        // Runs Program.Main; once the form is up, whileRunning gets it, then the menu's Exit is clicked.
        void RunProgram(Action<FormDock> whileRunning)
        {
            // The tick runs inside Main's message loop, where an exception would not reach the
            // test. It is captured here and rethrown once Main returns.
            ExceptionDispatchInfo failure = null;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    // Exactly one FormDock is expected to be open; Single throws otherwise.
                    FormDock form = Application.OpenForms.OfType<FormDock>().Single();
                    this.forms.Add(form);
                    try
                    {
                        whileRunning(form);
                    }
                    catch (Exception ex)
                    {
                        failure = ExceptionDispatchInfo.Capture(ex);
                    }
                    // Exit is clicked even after a failure, so that Main returns instead of
                    // leaving the test hanging.
                    Get<ToolStripMenuItem>(form, "menuDockExit").PerformClick();
                };
                timer.Start();
                // Main is non-public and static. Passing null arguments works only while it takes
                // no parameters.
                typeof(FormDock).Assembly.GetType("Dock.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            // Rethrowing through ExceptionDispatchInfo keeps the original stack trace.
            failure?.Throw();
        }

        string NewFile(string name, string text)
        {
            string path = Path.Combine(this.sourceFolder, name);
            File.WriteAllText(path, text);
            return path;
        }

        DragDropEffects Drop(FormDock form, int x, params string[] files)
        {
            return this.Drop(form, x, new DataObject(DataFormats.FileDrop, files));
        }

        DragDropEffects DropFiles(FormDock form, int x, params string[] names)
        {
            // Each file's content is its own name, which is how the tests recognise copies, for
            // example "a.txt" inside a.txt.
            return this.Drop(form, x, names.Select(name => this.NewFile(name, name)).ToArray());
        }

        // As Windows Forms does: DragEnter chooses the effect, and DragDrop follows unless it is None.
        DragDropEffects Drop(FormDock form, int x, IDataObject data)
        {
            // Key state 0, x from the caller and y 32 px below the form's top, which places the
            // drop point within the bar's height. Copy and Link are allowed, and the effect starts
            // at None.
            DragEventArgs e = new DragEventArgs(data, 0, x, form.Top + 32, DragDropEffects.Copy | DragDropEffects.Link, DragDropEffects.None);
            Call(form, "FormDock_DragEnter", form, e);
            if (e.Effect != DragDropEffects.None)
            {
                Call(form, "FormDock_DragDrop", form, e);
            }
            return e.Effect;
        }

        // Presses the mouse on the icon, moves it by (dx, dy) and lets go; waits for the save that follows.
        static void Drag(FormDock form, PictureBox box, int dx, int dy)
        {
            using (ManualResetEventSlim saved = new ManualResetEventSlim())
            {
                // The save signal is hooked before the mouse events are sent, so a save that ends
                // quickly is not missed.
                Get<Dock>(form, "innerDock").OnSaveComplete += (s, e) => saved.Set();
                // The mouse goes down at (10, 10) on the box, and the move and release points are
                // offset by (dx, dy), so the icon moves by exactly that delta.
                Call(form, "picBox_MouseDown", box, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                Call(form, "picBox_MouseMove", box, new MouseEventArgs(MouseButtons.Left, 0, 10 + dx, 10 + dy, 0));
                Call(form, "picBox_MouseUp", box, new MouseEventArgs(MouseButtons.Left, 1, 10 + dx, 10 + dy, 0));
                // The drag fails if no save completes within 5 seconds.
                Assert.True(saved.Wait(5000));
            }
        }

        // Closes each message box that the action shows and returns "caption: text" for each.
        static List<string> MessageBoxes(Action action)
        {
            List<string> messages = new List<string>();
            // A modal message box runs its own message loop, which still fires this timer, so the
            // tick can close the box while action is blocked.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList takes a snapshot, because closing a box changes
                    // Application.OpenForms.
                    foreach (Form box in Application.OpenForms.OfType<Form>().Where(f => f.Modal).ToList())
                    {
                        // The caption comes from the box's Text, and the message from the private
                        // msgbox_text field read by reflection.
                        messages.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.Close();
                    }
                };
                timer.Start();
                action();
            }
            return messages;
        }

        static List<PictureBox> Boxes(FormDock form)
        {
            // Boxes come back in the order of the form's Controls collection.
            return form.Controls.OfType<PictureBox>().ToList();
        }

        static PictureBox Box(FormDock form, string name)
        {
            // Single throws if no box, or more than one box, holds an item of that name.
            return Boxes(form).Single(pb => ((DockItem)pb.Tag).Name == name);
        }

        static T Get<T>(object target, string field)
        {
            // Looks up a non-public instance field on the runtime type. If the field does not
            // exist, GetField returns null and the call throws.
            return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        static void Call(object target, string method, params object[] args)
        {
            // Invoke wraps any exception from the handler in a TargetInvocationException.
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        static XmlDocument Saved()
        {
            XmlDocument document = new XmlDocument();
            // The file is re-read on every call, so each assert sees the latest save.
            document.Load(ItemsFile);
            return document;
        }

        static string SavedConfig(string name)
        {
            // If the config element is missing, SelectSingleNode returns null and InnerText
            // throws.
            return Saved().SelectSingleNode("/dock/config/" + name).InnerText;
        }

        static string[] SavedFileNames()
        {
            return Saved().SelectNodes("/dock/items/item/fileName").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        static string SavedX(string name)
        {
            // Finds the saved item by the full path of its copy in DockFolder and returns its X
            // attribute.
            return Saved().SelectSingleNode("/dock/items/item[fileName='" + Path.Combine(DockFolder, name) + "']/@X").Value;
        }

        #endregion
    }
}
