/*
 * Moves text and connection entries to and from the general macOS pasteboard. Strings go through a
 * legacy path, which only writes the text, or a secure path. The secure path arms
 * CurrentClearClipboardDelay, which the Application.Tick handler counts down until it clears the
 * pasteboard. Meanwhile a ClipboardEventDisabler rewrites the copied value every half second,
 * until EnableClipboard stops it. Connections are serialized as one RDMExport XML document stored
 * under both the plain string type and a custom type, and Paste imports from the custom type.
 * Every pasteboard access is marshalled to the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using AppKit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.UI;
using Daldevel.Utils;
using Foundation;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ClipboardManager
    {
        /// <summary>
        /// While alive, it keeps the pasteboard holding the string it saw when it was created. If
        /// another copy replaces it, the string and its transient and concealed markers are written
        /// back within half a second.
        /// </summary>
        private sealed class ClipboardEventDisabler : IDisposable
        {
            private readonly string pasteboardValue;
            private readonly NSTimer timer;

            public ClipboardEventDisabler()
            {
                pasteboardValue = NSPasteboard.GeneralPasteboard.GetStringForType(stringPasteboardType);
                var isConcealed = NSPasteboard.GeneralPasteboard.Types.Contains(concealedPasteboardType);
                var isTranscient = NSPasteboard.GeneralPasteboard.Types.Contains(transientPasteboardType);
                // The lambda's parameter hides the field name, so the field is reached through
                // this.timer. After Dispose invalidates the timer, IsValid is false and a pending
                // callback writes nothing.
                timer = NSTimer.CreateRepeatingScheduledTimer(0.5, timer =>
                {
                    if (this.timer.IsValid)
                        SetText(pasteboardValue, isTranscient, isConcealed);
                });
            }

            public void Dispose()
            {
                timer.Invalidate();
                timer.Dispose();
            }
        }

        private const string RDMFormat = "RDMXmlFormat";

        /// <summary>
        /// Holds at most one live disabler. DisableClipboard replaces it and EnableClipboard
        /// disposes it.
        /// </summary>
        private static ClipboardEventDisabler disabler;
        private static readonly ExtendedPasteboard extendedPasteboard = new ExtendedPasteboard();

        /// <summary>
        /// Custom type that CanPaste and Paste look for. Only Copy(Connection[]...) writes it.
        /// </summary>
        private static readonly string rdmXmlPasteboardType = "com.daldevel.rdmxmlpboardtype";
        private static readonly string stringPasteboardType = "NSStringPboardType";
        /// <summary>
        /// Marker types declared alongside the text, following the convention that clipboard
        /// history tools use to skip or hide an entry.
        /// </summary>
        private static readonly string transientPasteboardType = "org.nspasteboard.TransientType";
        private static readonly string concealedPasteboardType = "org.nspasteboard.ConcealedType";

        /// <summary>
        /// -1 is the idle state, in which Tick only releases any disabler. Subscribing here means
        /// the countdown runs once the class is first touched.
        /// </summary>
        static ClipboardManager()
        {
            CurrentClearClipboardDelay = -1;
            Application.Tick += Tick;
        }

        public static int CurrentClearClipboardDelay { get; private set; }

        public static int DefaultClearClipboardDelay => OptionManager.Options.ClearClipboardDelay;

        /// <summary>
        /// The countdown is counted in ticks. For example, CopySecure sets it to 3: ticks go 3→2,
        /// 2→1, 1→0, and the fourth tick sees 0, goes back to -1 and clears. A negative default
        /// never clears, and a default of 0 clears on the next tick.
        /// </summary>
        public static void Tick()
        {
            if (CurrentClearClipboardDelay < 0)
            {
                // This runs on every idle tick, so a disabler left alive without a countdown is
                // stopped here.
                EnableClipboard();
            }
            else if (CurrentClearClipboardDelay == 0)
            {
                CurrentClearClipboardDelay = -1;
                Clear();
            }
            else
            {
                CurrentClearClipboardDelay--;
            }
        }

        /// <summary>
        /// Only the custom XML type is checked, so plain text from other applications never counts
        /// as pasteable.
        /// </summary>
        public static bool CanPaste
        {
            get
            {
                NSData data = null;

                UIService.Invoke(() => data = NSPasteboard.GeneralPasteboard.GetDataForType(rdmXmlPasteboardType));

                if (data == null)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Each connection is cloned with the requested ID and sub-connection options and then
        /// round-tripped through XML, so later edits work on detached objects. Copies that fail to
        /// deserialize are dropped.
        /// </summary>
        public static void Copy(Connection[] connections, Connection[] currentSelection, ConnectionCopyParameters copyParameters)
        {
            List<Connection> connectionsCopy = new List<Connection>();
            // Sensitive values and passwords are resolved on the source objects before cloning, so
            // the copies carry them.
            ActionManager.ResolveSensitivesAndPasswords(connections);
            foreach (Connection connection in connections)
            {
                Connection entryCopy = SerializationManager.LoadObjectFromString(SerializationManager.SaveObjectToString(connection.Clone(changeId: copyParameters.ChangeID, includeSubConnection: copyParameters.IncludeSubConnections)), typeof(Connection), true, null) as Connection;
                if (entryCopy != null)
                {
                    connectionsCopy.Add(entryCopy);
                }
            }
            if (copyParameters.ResolveVariables)
            {
                for (int i = 0; i < connectionsCopy.Count; i++)
                {
                    connectionsCopy[i] = VariableManager.ApplyVariables(false, false, connectionsCopy[i], 0);
                }
            }

            if (!copyParameters.IncludePasswordHistory)
            {
                foreach (Connection conn in connectionsCopy)
                {
                    conn.ClearPasswordHistory();
                }
            }

            // On a hub data source, role and view overrides, offline permission and permission
            // lists are reset on the copies.
            if (DataSourceManager.IsHub)
            {
                foreach (Connection conn in connectionsCopy)
                {
                    conn.Security.RoleOverride = SecurityRoleOverride.Null;
                    conn.Security.ViewOverride = SecurityRoleOverride.Null;
                    conn.Security.AllowOffline = AllowOffline.Null;
                    conn.Security.Permissions = Array.Empty<ConnectionPermission>();
                }
            }

            GroupConnectionTypeManager.TrimGroupsFromSelection(connectionsCopy.ToArray(), connectionsCopy.ToArray());

            RDMExport export = new RDMExport();
            export.Version = 2;
            export.Connections = connectionsCopy.ToArray();
            export.DatabaseID = DataSourceManager.DBID;

            string xml = SerializationManager.SaveObjectToString(export);
            NSData data = NSData.FromString(xml);

            // The parameters are remembered in the options as the last ones used for copying.
            OptionManager.Options.CopyOptionParameters = copyParameters;

            UIService.Invoke(() =>
            {
                // The same XML is stored under both types: the string type lets other applications
                // paste it as text, and the custom type marks it as entries this class can import.
                NSPasteboard.GeneralPasteboard.DeclareTypes(new[] { stringPasteboardType, rdmXmlPasteboardType }, null);
                NSPasteboard.GeneralPasteboard.SetDataForType(data, stringPasteboardType);
                NSPasteboard.GeneralPasteboard.SetDataForType(data, rdmXmlPasteboardType);
            });
        }

        /// <summary>
        /// ClipboardCopyMethod.Default takes the method from the options. Only Legacy takes the
        /// legacy path, and every other value takes the secure path. showEmptyMessage is passed on
        /// but neither private method reads it.
        /// </summary>
        public static bool Copy(string value, bool isSensitive = false, bool showEmptyMessage = false,
            ClipboardCopyMethod forceMethod = ClipboardCopyMethod.Default , bool isConcealed = false
            )
        {
            if (forceMethod == ClipboardCopyMethod.Default)
            {
                forceMethod = OptionManager.Options.ClipboardCopy;
            }

            if (forceMethod == ClipboardCopyMethod.Legacy)
            {
                return CopyLegacy(value, isSensitive, showEmptyMessage, isConcealed);
            }

            return CopySecure(value, isSensitive, showEmptyMessage, isConcealed);
        }

        /// <summary>
        /// This overload always takes the secure paste-once path, whatever ClipboardCopy is set to
        /// in the options.
        /// </summary>
        public static bool Copy((string value, bool isSensitive)[] properties, bool showEmptyMessage = false, bool isConcealed = false)
        {
            return CopySecure(properties, showEmptyMessage, isConcealed);
        }

        /// <summary>
        /// InvokeOnMainThread runs the block synchronously, so the read has finished before
        /// returning. The result is null when the pasteboard holds no string.
        /// </summary>
        public static string GetText()
        {
            string text = string.Empty;
            new NSObject().InvokeOnMainThread(() =>
            {
                text = NSPasteboard.GeneralPasteboard.GetStringForType(stringPasteboardType);
            });
            return text;
        }

        public static Connection[] Paste(string currentGroup, ConnectionCopyParameters copyParameters = null)
        {
            if (CanPaste == false)
                return null;

            NSData data = null;
            // The data is read again after CanPaste; null is still handled, in case the pasteboard
            // changed in between.
            UIService.Invoke(() => data = NSPasteboard.GeneralPasteboard.GetDataForType(rdmXmlPasteboardType));

            if (data == null)
                return null;

            NSString xml = NSString.FromData(data, NSStringEncoding.UTF8);
            if (xml == null)
                return null;

            string objString = xml.ToString();
            // Entries are imported into currentGroup. A null result stops the paste before any
            // status is shown.
            ImportResult result = ImportExportManager.ImportFromRDMString(currentGroup, objString);

            if (result == null)
                return null;

            // With ChangeID set, the imported connections are copied back onto the pasteboard with
            // the same parameters, replacing what was just pasted.
            if (copyParameters != null && copyParameters.ChangeID)
                Copy(result.Connections, result.Connections, copyParameters);

            ImportExportManager.ShowImportStatus(result, ImportMode.Quick);
            
            // Only the entries the import reports as added are returned.
            return result.Added;
        }

        /// <summary>
        /// DeclareTypes empties the pasteboard and lists the string type plus any requested marker
        /// types. The same text is then written under each declared type. The return value reflects
        /// only the write to the string type.
        /// </summary>
        public static bool SetText(string text, bool transientType = false, bool concealedType = false)
        {
            var set = false;
            var types = new List<string>();
            types.Add(stringPasteboardType);
            if (transientType)
            {
                types.Add(transientPasteboardType);
            }
            if (concealedType)
            {
                types.Add(concealedPasteboardType);
            }

            new NSObject().InvokeOnMainThread(() =>
            {
                NSPasteboard.GeneralPasteboard.DeclareTypes(types.ToArray(), null);
                set = NSPasteboard.GeneralPasteboard.SetStringForType(text, stringPasteboardType);

                if (transientType)
                {
                    NSPasteboard.GeneralPasteboard.SetStringForType(text, transientPasteboardType);
                }

                if (concealedType)
                {
                    NSPasteboard.GeneralPasteboard.SetStringForType(text, concealedPasteboardType);
                }
            });

            return set;
        }

        private static bool Clear()
        {
            // The disabler is released first; otherwise its timer would write the value back
            // within half a second of clearing.
            EnableClipboard();
            bool cleared = false;
            new NSObject().InvokeOnMainThread(() =>
            {
                // ClearContents returns the pasteboard's change count, which is positive after a
                // successful clear.
                cleared = NSPasteboard.GeneralPasteboard.ClearContents() > 0;
            });
            return cleared;
        }

        /// <summary>
        /// No clear countdown and no disabler are used here, so the text stays on the pasteboard
        /// until replaced.
        /// </summary>
        private static bool CopyLegacy(string value, bool isSensitive, bool showEmptyMessage, bool isConcealed = false)
        {
            if (string.IsNullOrEmpty(value))
            {
                UIService.ShowMessage(MsgResources.NothingToCopyToTtheClipboard);
                return false;
            }

            if (OptionManager.Options.HideApplicationOnCopy)
            {
                HideApplication();
            }

            value = ActionManager.ResolveSensitiveOrPassword(value, isSensitive, null);
            return SetText(value, concealedType: isConcealed);
        }

        private static bool CopySecure((string value, bool isSensitive)[] properties, bool showEmptyMessage, bool isConcealed = false)
        {
            // Only the first entry's value is tested for emptiness; later empty values are still
            // resolved and passed on.
            if (ArrayUtils.IsNullOrEmpty(properties) || string.IsNullOrEmpty(properties[0].value))
            {
                UIService.ShowMessage(MsgResources.NothingToCopyToTtheClipboard);
                return false;
            }

            var values = properties.Select(p => ActionManager.ResolveSensitiveOrPassword(p.value, p.isSensitive, null))
                .ToArray();

            if (OptionManager.Options.HideApplicationOnCopy)
            {
                HideApplication();
            }

            // Both the delay and the handling of the values are left to the ExtendedPasteboard.
            // This path never touches CurrentClearClipboardDelay or the disabler.
            extendedPasteboard.SetPasteOnceClipboardData(values, OptionManager.Options.ClipboardSecureCopyDelay);
            return true;
        }

        private static bool CopySecure(string value, bool isSensitive = false, bool showEmptyMessage = false, bool isConcealed = false)
        {
            if (string.IsNullOrEmpty(value))
            {
                // An empty value produces a status tooltip here, whereas the legacy path shows a
                // message box.
                TrayNotifierManager.ShowStatusToolTip(MsgResources.ClipboardNotification, MsgResources.NothingToCopyToTtheClipboard);
                return false;
            }

            value = ActionManager.ResolveSensitiveOrPassword(value, isSensitive, null);
            // The countdown is set before the write, so it is armed even when SetText fails.
            CurrentClearClipboardDelay = DefaultClearClipboardDelay;
            if (SetText(value, concealedType:isConcealed))
            {
                if (OptionManager.Options.HideApplicationOnCopy)
                {
                    HideApplication();
                }

                // The disabler is created after the write, so it captures the newly copied value,
                // not the previous one.
                DisableClipboard();
                return true;
            }

            return false;
        }

        private static void DisableClipboard()
        {
            // The previous disabler is disposed first, so only one timer ever rewrites the
            // pasteboard.
            disabler?.Dispose();
            disabler = new ClipboardEventDisabler();
        }

        private static void EnableClipboard()
        {
            disabler?.Dispose();
            disabler = null;
        }

        private static void HideApplication()
        {
            // Every running instance that shares this bundle identifier is hidden, not just the
            // current process.
            foreach (var app in NSRunningApplication.GetRunningApplications(NSBundle.MainBundle.BundleIdentifier))
            {
                app.Hide();
            }
        }
    }
}
