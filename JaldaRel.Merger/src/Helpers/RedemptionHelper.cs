/*
 * Opens Outlook PST archives through Redemption RDO sessions and maps folder paths between a
 * source store and a destination store. LogonPstStore tries up to three logon routes in turn
 * (finding the file among the stores of a profile session, opening it directly in a new session,
 * or adding it beside a temporary PST) and falls back to a password dialog loop once a route
 * reports password protection. Folder paths are stripped of their top name by PathWithoutTopName,
 * split on backslashes and walked one level at a time from the IPM root, either just resolving
 * each level (GetFolderFromPath) or adding missing levels (CreateFolder). The instance members
 * share one lazily created session in rdoSession, which CreatePst and GetDefaultPstPath release
 * and reset to null when they finish. COM references are released eagerly through ReleaseComObject
 * as soon as each one is no longer needed.
 */
using Redemption;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using JaldaRel.Logger;
using JaldaRel.Data.CustomExceptions;
using JaldaRel.Data.Classes;
using JaldaRel.Data.Enums;
using JaldaRel.Data.Helpers;

namespace JaldaRel.Merger.Helpers
{
    /// <summary>
    /// Mixes static helpers, which receive the session and stores from the caller (often by ref, so
    /// they can swap the session), with instance members that work through the shared rdoSession
    /// field.
    /// </summary>
    public class RedemptionHelper
    {
        #region Variables

        /// <summary>
        /// Backing field for RdoSession. It is null until the property is first read, and CreatePst
        /// and GetDefaultPstPath set it back to null after releasing it, so the next read builds a
        /// fresh session.
        /// </summary>
        private RDOSession rdoSession;
        
        /// <summary>
        /// Upper bound on the attempts CreateFolder makes to add one missing folder level; a
        /// successful add or an UnauthorizedAccessException ends the attempts sooner.
        /// </summary>
        private const int FolderNameCounter = 30;

        #endregion

        #region Properties

        /// <summary>
        ///     RDO Session
        /// </summary>
        public RDOSession RdoSession
        {
            // Reading the property also assigns the field, which is why CreatePst and
            // GetDefaultPstPath can use rdoSession directly once they have touched RdoSession.
            get { return rdoSession ?? (rdoSession = new RDOSessionClass()); }
            // Assigning null here makes the next read create a new session.
            set { rdoSession = value; }
        }

        #endregion
        
        /// <summary>
        ///     Method for releasing object
        /// </summary>
        /// <param name="obj">Object which should be released</param>
        public static void ReleaseComObject(object obj)
        {
            // Marshal.ReleaseComObject returns the remaining reference count of the runtime
            // wrapper, so looping until it is no longer positive detaches the wrapper completely;
            // after this call obj, and any other variable holding the same wrapper, must not be
            // used again.
            if (obj != null && Marshal.IsComObject(obj))
                while (Marshal.ReleaseComObject(obj) > 0){}
        }
        
        /// <summary>
        ///     Is source folder hidden
        /// </summary>
        /// <param name="rdoFolder">Folder</param>
        /// <returns>Folder is hidden or not</returns>
        public static bool IsFolderHidden(RDOFolder rdoFolder)
        {
            // Nullable so the cast below accepts a null property value; the return statement
            // treats null as not hidden.
            bool? folderHidden;
            // A MAPIUtils instance is created per call and cleaned up and released in the finally
            // block, whatever the outcome.
            MAPIUtils mapiUtils = new MAPIUtilsClass();
            object folderObject = null;
            try
            {
                // HrGetOneProp works on the raw MAPI object, not on the RDO wrapper; keeping it in
                // a variable lets the finally block release it.
                folderObject = rdoFolder.MAPIOBJECT;
                folderHidden = (bool?)mapiUtils.HrGetOneProp(folderObject, DefPropTags.PR_ATTR_HIDDEN);
            }
            catch (Exception)
            {
                // Any exception while reading or casting the property counts as not hidden, so
                // CollectIgnoredFolders still walks into that folder.
                folderHidden = false;
            }
            finally
            {
                // Release order matters: the MAPI object first, then Cleanup on the utilities
                // object before its own wrapper is released.
                ReleaseComObject(folderObject);
                mapiUtils.Cleanup();
                ReleaseComObject(mapiUtils);
            }
            // Only an explicit true counts as hidden; null and false both give false.
            return folderHidden != null && (bool)folderHidden;
        }

        /// <summary>
        /// Get store folders default paths
        /// </summary>
        /// <param name="store">Source Store</param>
        /// <returns>List of paths to default folders</returns>
        public static List<string> GetDefaultFoldersPaths(ref RDOStore store)
        {
            // Starts as null so the finally block has nothing to release if the first lookup
            // fails.
            RDOFolder folder = null;
            List<string> foldersPaths = new List<string>();
            // Tries every value of rdoDefaultFolders; folder kinds the store does not have throw
            // and are skipped, so the list holds only the paths that resolved.
            foreach (rdoDefaultFolders type in Enum.GetValues(typeof(rdoDefaultFolders)))
            {
                try
                {
                    folder = store.GetDefaultFolder(type);
                    // The cast to RDOFolder2 supplies FolderPath; a failing cast is skipped like a
                    // failing lookup.
                    foldersPaths.Add(((RDOFolder2)folder).FolderPath);
                }
                catch
                {
                    // ignored
                }
                finally
                {
                    ReleaseComObject(folder);
                    // Resetting to null matters: if the next GetDefaultFolder throws, folder would
                    // still hold the wrapper released here, and the finally block would release it
                    // again.
                    folder = null;
                }
            }
            return foldersPaths;
        }

        /// <summary>
        /// Check if Outlook Application is running
        /// </summary>
        /// <returns>Is Outlook running or not</returns>
        public static bool IsOutlookRunning()
        {
            // Looks for any running process named outlook; LogonPstStore uses the answer to decide
            // whether searching the profile's stores is worth trying first.
            if (System.Diagnostics.Process.GetProcessesByName("outlook").Length == 0)
                return false;
            return true;
        }

        /// <summary>
        ///     Method that attach content of PST file to default RDO session
        /// </summary>
        /// <param name="session">RDO session</param>
        /// <param name="fullPath">Full path of PST</param>
        public static void ConnectPst(RDOSession session, string fullPath)
        {
            // A missing file is only logged; nothing is attached and the session is left
            // untouched.
            if (File.Exists(fullPath))
            {
                RDOStores stores = null;
                RDOPstStore targetStore = null;


                try
                {
                    // Logs on to the default profile when the session is not yet logged on, so the
                    // PST is added to that profile.
                    if (!session.LoggedOn)
                        session.Logon(Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                    stores = session.Stores;
                    // AddPSTStore attaches the file to the logged-on profile; the returned store
                    // is only released again.
                    targetStore = stores.AddPSTStore(fullPath, Missing.Value, Missing.Value);

                }
                catch (Exception ex)
                {
                    // Failures are logged and not rethrown, so the caller cannot tell from this
                    // call whether the PST was attached.
                    Logger.Logger.Log("Failed to connect PST file to Outlook profile.", LogErrorTypes.Error);
                    Logger.Logger.Log(ex, LogErrorTypes.Error);
                }
                finally
                {
                    // The finally block always logs the session off and fully releases it, even
                    // when it arrived already logged on, so the caller must not use the passed
                    // session again.
                    ReleaseComObject(targetStore);
                    ReleaseComObject(stores);
                    if(session.LoggedOn)
                        session.Logoff();
                    ReleaseComObject(session);
                }
            }
            else
                Logger.Logger.Log("Failed to connect PST file to Outlook profile. File does not exist.", LogErrorTypes.Error);
        }

        /// <summary>
        ///     Unwrap unwraped store, which is wraped
        /// </summary>
        /// <param name="session">Session</param>
        /// <param name="rdoStore">Store</param>
        /// <returns>Unwraped store</returns>
        public static RDOStore GetUnwrappedStore(ref RDOSession session, ref RDOStore rdoStore)
        {
            // Every logon method passes its result through here, so callers receive an unwrapped
            // store or null.
            RDOStores rdoStores = null;
            try
            {
                rdoStores = session.Stores;
                // A null store from a failed logon also reaches this call; whatever UnwrapStore
                // does with it, an exception is turned into a null result.
                return rdoStores.UnwrapStore(rdoStore);
            }
            catch (Exception)
            {
                //ignored because target PST doesn't exist; will be handled later on
                return null;
            }
            finally
            {
                // Only the Stores collection is released; the returned store belongs to the
                // caller.
                ReleaseComObject(rdoStores);
            }
        }

        /// <summary>
        /// Logon to PST store, depending on password status
        /// </summary>
        /// <param name="storeKind">Kind of store (mail, calendar, etc)</param>
        /// <param name="session">Current session</param>
        /// <param name="password">Current password</param>
        /// <param name="displayName">Display name of store</param>
        /// <param name="isSourcePst">Is source PST file</param>
        /// <param name="hasPassword">Has password or not</param>
        /// <param name="fromOutlookProfile">Is PST from Outlook profile</param>
        /// <param name="filePath">Path of PST file</param>
        /// <returns>RDO Store</returns>
        public static RDOStore LogonPstStore(ref RDOSession session, string filePath, TxStoreKind storeKind, object displayName, ref string password, bool isSourcePst, bool hasPassword, bool fromOutlookProfile = false)
        {
            // Stays null unless one of the logon routes succeeds.
            RDOStore store = null;
            // Local copy of hasPassword; the Ex methods update it by ref, and its value decides
            // which route runs next. Example: hasPassword false, Outlook not running,
            // fromOutlookProfile false: the profile search is skipped, Ex2 runs, and if it reports
            // a password the flag becomes true, so Ex3 is skipped and the password block runs.
            bool passwordProtected = hasPassword;
            try
            {
                // Equivalent to no known password and either Outlook running or fromOutlookProfile
                // set; GetStore passes fromOutlookProfile true, so for it the profile search
                // always runs first when no password is known.
                if ((!passwordProtected && IsOutlookRunning()) || (!passwordProtected && fromOutlookProfile))
                {
                    // LogonPstStoreEx only finds a store already present in the profile; when none
                    // matches it returns no store and the next route is tried.
                    store = LogonPstStoreEx(ref session, filePath, ref passwordProtected, storeKind);
                }
                // LogonPstStoreEx2 replaces session with a new RDOSessionClass, and because
                // session is by ref the caller's variable now refers to that new session.
                if (store == null && !passwordProtected)
                {
                    store = LogonPstStoreEx2(ref session, filePath, storeKind, displayName, ref password,
                        ref passwordProtected);
                }
                // The temporary-store route runs only when Ex2 failed for a reason other than a
                // password.
                if (store == null && !passwordProtected)
                {
                    store = LogonPstStoreEx3(ref session, filePath, ref password, ref passwordProtected, storeKind);
                }
                // Reached when no store was obtained and some route flagged the file as password
                // protected, or the caller said it has a password.
                if (store == null && passwordProtected)
                {
                    // The password the caller passed in is tried first, before the user is
                    // prompted.
                    if (!string.IsNullOrEmpty(password))
                    {
                        // The ?? chain runs LogonPstStoreEx3 only when LogonPstStoreEx2 returns
                        // null.
                        store = LogonPstStoreEx2(ref session, filePath, storeKind, displayName, ref password,
                            ref passwordProtected) ?? LogonPstStoreEx3(ref session, filePath, ref password,
                            ref passwordProtected, storeKind);
                    }
                    if (store == null && passwordProtected)
                    {
                        // The dialog gets the file name and whether the file is a source PST; it
                        // repeats while the user answers OK.
                        FormLogon logon = new FormLogon(Path.GetFileName(filePath), isSourcePst);
                        DialogResult result = logon.ShowDialog();

                        // Loop rules: an empty password reopens the dialog without a logon
                        // attempt; a password that still fails with a password error clears the
                        // box and reopens it; anything else leaves the loop. Cancel or any result
                        // other than OK ends with store still null.
                        while (result == DialogResult.OK)
                        {
                            if (!string.IsNullOrEmpty(logon.Password))
                            {
                                // The ref password is overwritten with each attempt, so the caller
                                // gets back the last password tried through the dialog.
                                password = logon.Password;
                                store = LogonPstStoreEx2(ref session, filePath, storeKind, displayName,
                                    ref password, ref passwordProtected) ?? LogonPstStoreEx3(ref session,
                                    filePath, ref password, ref passwordProtected, storeKind);
                                // Leaves the loop when a store was obtained or when the failure no
                                // longer points at a password.
                                if (store == null && passwordProtected)
                                {
                                    logon.TextBoxPass.Text = string.Empty;
                                    result = logon.ShowDialog();
                                }
                                else
                                    break;
                            }
                            else
                                result = logon.ShowDialog();
                        }

                        // The form is disposed only after the loop, because the same instance is
                        // shown repeatedly.
                        logon.Dispose();
                    }
                }
            }
            catch (StoreLogonException ex)
            {
                // StoreLogonException, such as a permission error rethrown by the Ex methods, goes
                // to the caller; every other exception is swallowed and leads to a null or partial
                // result.
                throw ex;
            }
            catch (Exception)
            {
                //ignored
            }
            // The store is unwrapped once more; each Ex method already unwrapped it, and a null
            // store still comes back as null.
            return GetUnwrappedStore(ref session, ref store);
        }

        /// <summary>
        /// Logon to PST store (Outlook running)
        /// </summary>
        /// <param name="session">Current session</param>
        /// <param name="filePath">Path of PST file</param>
        /// <param name="passwordProtected">If PST has password or not</param>
        /// <param name="storeKind">Kind of store (mail, calendar, etc)</param>
        /// <returns>RDO Store</returns>
        public static RDOStore LogonPstStoreEx(ref RDOSession session, string filePath, ref bool passwordProtected, TxStoreKind storeKind)
        {
            // Finds the PST among the stores of the profile the session logs on to, comparing
            // store paths with filePath.
            RDOStore store = null;
            try
            {
                try
                {
                    if (!session.LoggedOn)
                        // ReSharper disable once RedundantArgumentDefaultValue
                        session.Logon(Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                    // The stores collection and its count are read once; each store that does not
                    // match is released.
                    RDOStores stores = session.Stores;
                    int count = stores.Count;

                    // RDO collections are indexed from 1, so i runs from 1 to count inclusive.
                    for (int i = 1; i <= count; i++)
                    {
                        RDOStore storeI = stores[i];
                        // Stores that are not PST-backed give an empty path and are passed over.
                        string storePath = GetStorePath(ref storeI);

                        // Plain string comparison ignoring case, so the same file written with a
                        // different path form (relative path or other separators) does not match.
                        if (!string.IsNullOrEmpty(storePath) && storePath.Equals(filePath, StringComparison.InvariantCultureIgnoreCase))
                        {
                            store = storeI;
                            break;
                        }
                        ReleaseComObject(storeI);
                    }
                    ReleaseComObject(stores);
                }
                catch (Exception ex)
                {
                    // Every failure is wrapped in a StoreLogonException for this file so the
                    // handler below can act on its PasswordProtected and PermissionDenied flags.
                    throw new StoreLogonException(ex.Message, filePath);
                }
            }
            catch (StoreLogonException ex)
            {
                // A password-protected file sets the ref flag to true and returns null, which
                // steers LogonPstStore to its password block.
                if (ex.PasswordProtected)
                {
                    passwordProtected = true;
                    return null;
                }
                // Permission errors are rethrown rather than turned into a null result.
                if (ex.PermissionDenied)
                {
                    throw (ex);
                }
                // Any other failure clears the flag and returns null, so LogonPstStore moves on to
                // the next route.
                passwordProtected = false;
                return null;
            }
            // With no matching store, store is still null here.
            return GetUnwrappedStore(ref session, ref store);
        }
        
        /// <summary>
        /// Logon to PST store (Outlook running)
        /// </summary>
        /// <param name="session">Current session</param>
        /// <param name="filePath">Path of PST file</param>
        /// <param name="storeKind">Kind of store (mail, calendar, etc)</param>
        /// <param name="displayName">Display name of store</param>
        /// <param name="password">Current password</param>
        /// <param name="passwordProtected">If PST has password or not</param>
        /// <returns>RDO Store</returns>
        public static RDOStore LogonPstStoreEx2(ref RDOSession session, string filePath, TxStoreKind storeKind, object displayName, ref string password, ref bool passwordProtected)
        {
            // Whatever state the incoming session is in, it ends logged off, and the ref is then
            // pointed at a new session, so after return the caller holds the new session.
            if (!session.LoggedOn)
                // ReSharper disable once RedundantArgumentDefaultValue
                session.Logon(Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
            if (session.LoggedOn)
                session.Logoff();
            session = new RDOSessionClass();
            RDOPstStore store = null;
            try
            {
                try
                {
                    // An empty or null password is passed to LogonPstStore as null.
                    if (string.IsNullOrEmpty(password))
                    {
                        // storeKind picks the store format: skPstAnsi gives olStoreANSI,
                        // skPstUnicode gives olStoreUnicode, and any other kind gives
                        // olStoreDefault. Example: skPstUnicode with a password opens the file as
                        // olStoreUnicode with that password.
                        switch (storeKind)
                        {
                            case TxStoreKind.skPstAnsi:
                                store = session.LogonPstStore(filePath, rdoStoreType.olStoreANSI, displayName, null, null);
                                break;
                            case TxStoreKind.skPstUnicode:
                                store = session.LogonPstStore(filePath, rdoStoreType.olStoreUnicode, displayName, null, null);
                                break;
                            default:
                                store = session.LogonPstStore(filePath, rdoStoreType.olStoreDefault, displayName, null, null);
                                break;
                        }
                    }
                    else
                    {
                        switch (storeKind)
                        {
                            case TxStoreKind.skPstAnsi:
                                store = session.LogonPstStore(filePath, rdoStoreType.olStoreANSI, displayName, password, null);
                                break;
                            case TxStoreKind.skPstUnicode:
                                store = session.LogonPstStore(filePath, rdoStoreType.olStoreUnicode, displayName, password, null);
                                break;
                            default:
                                store = session.LogonPstStore(filePath, rdoStoreType.olStoreDefault, displayName, password, null);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Same error mapping as LogonPstStoreEx: password error sets the flag and
                    // returns null, permission error is rethrown, anything else clears the flag
                    // and returns null.
                    throw new StoreLogonException(ex.Message, filePath);
                }
            }
            catch (StoreLogonException ex)
            {
                if (ex.PasswordProtected)
                {
                    passwordProtected = true;
                    return null;
                }
                if (ex.PermissionDenied)
                {
                    throw (ex);
                }
                passwordProtected = false;
                return null;
            }
            // The PST store is cast to RDOStore so it can go through GetUnwrappedStore.
            RDOStore rdoStore = (RDOStore)store;
            return GetUnwrappedStore(ref session, ref rdoStore);
        }

        /// <summary>
        /// Logon to PST store (Outlook running)
        /// </summary>
        /// <param name="session">Current session</param>
        /// <param name="filePath">Path of PST file</param>
        /// <param name="password">Current password</param>
        /// <param name="passwordProtected">If PST has password or not</param>
        /// <param name="storeKind">Kind of store (mail, calendar, etc)</param>
        /// <returns>RDO Store</returns>
        public static RDOStore LogonPstStoreEx3(ref RDOSession session, string filePath, ref string password, ref bool passwordProtected, TxStoreKind storeKind)
        {
            // Opens a temporary PST at a random path under the temp directory, then adds the
            // requested file to the same session beside it. Unlike LogonPstStoreEx2, the session
            // object itself is not replaced.
            RDOStore store = null;
            try
            {
                try
                {
                    //Create temporary path to temporary PST
                    string tempFolderPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                    Directory.CreateDirectory(tempFolderPath);

                    //Close all PST files
                    if (session.LoggedOn)
                        session.Logoff();

                    //Create temporary PST file and logon using it
                    string tempPath = Path.Combine(tempFolderPath, Path.GetRandomFileName());
                    // The temporary store is always ANSI; storeKind only affects how the requested
                    // file is added.
                    RDOPstStore targetStore = session.LogonPstStore(tempPath, rdoStoreType.olStoreANSI, Missing.Value, Missing.Value, Missing.Value);

                    // Without a password AddPSTStore is used; with one, skPstUnicode adds the file
                    // as olStoreUnicode and every other kind as olStoreANSI.
                    if (string.IsNullOrEmpty(password))
                    {
                        //Add PST file without password
                        targetStore = targetStore.Session.Stores.AddPSTStore(filePath);
                    }
                    else
                    {
                        //Add PST file with password
                        targetStore = targetStore.Session.Stores.AddPstStoreWithPassword(filePath, storeKind == TxStoreKind.skPstUnicode ? rdoStoreType.olStoreUnicode : rdoStoreType.olStoreANSI, null, password, true);
                    }

                    // The store added last, not the temporary one, is what gets unwrapped and
                    // returned.
                    store = targetStore as RDOStore;
                }
                catch (Exception ex)
                {
                    throw new StoreLogonException(ex.Message, filePath);
                }
            }
            catch (StoreLogonException ex)
            {
                if (ex.PasswordProtected)
                {
                    passwordProtected = true;
                    return null;
                }
                if (ex.PermissionDenied)
                {
                    throw (ex);
                }
                passwordProtected = false;
                return null;
            }
            return GetUnwrappedStore(ref session, ref store);
        }

        /// <summary>
        /// Logon to PST store (Outlook not running)
        /// </summary>
        /// <param name="session">Current session</param>
        /// <param name="filePath">Path of PST file</param>
        /// <param name="displayName">Display name of store</param>
        /// <param name="password">Current password</param>
        /// <param name="passwordProtected">If PST has password or not</param>
        /// <param name="storeKind">Kind of store (mail, calendar, etc)</param>
        /// <returns>RDO Store</returns>
        public static RDOStore LogonPstStoreEx4(ref RDOSession session, string filePath, object displayName, ref string password, ref bool passwordProtected, TxStoreKind storeKind)
        {
            // Adds the PST to a session that is already logged on; on a logged-off session it
            // returns null without touching passwordProtected.
            RDOStore targetStore = null;
            try
            {
                try
                {
                    // Returns before any attempt, so the flag keeps the caller's value.
                    if (!session.LoggedOn)
                        return null;

                    //Add PST file
                    if (string.IsNullOrEmpty(password))
                    {
                        targetStore = (RDOStore)session.Stores.AddPSTStore(filePath);
                    }
                    else
                    {
                        // Same format choice as LogonPstStoreEx3: skPstUnicode gives
                        // olStoreUnicode, anything else olStoreANSI; displayName is passed
                        // through.
                        targetStore = storeKind == TxStoreKind.skPstUnicode ?
                            (RDOStore)session.Stores.AddPstStoreWithPassword(filePath, rdoStoreType.olStoreUnicode, displayName, password, true) :
                            (RDOStore)session.Stores.AddPstStoreWithPassword(filePath, rdoStoreType.olStoreANSI, displayName, password, true);
                    }
                }
                catch (Exception ex)
                {
                    // Same error mapping as the other Ex methods: password error flags and returns
                    // null, permission error is rethrown, anything else clears the flag and
                    // returns null.
                    throw new StoreLogonException(ex.Message, filePath);
                }
            }
            catch (StoreLogonException ex)
            {
                if (ex.PasswordProtected)
                {
                    passwordProtected = true;
                    return null;
                }
                if (ex.PermissionDenied)
                {
                    throw (ex);
                }
                passwordProtected = false;
                return null;
            }
            return GetUnwrappedStore(ref session, ref targetStore);
        }

        /// <summary>
        /// Create folder path
        /// </summary>
        /// <param name="rdoStore">Destination store</param>
        /// <param name="sourceStore">Source store</param>
        /// <param name="destinationFolderPath">Destination folder path</param>
        /// <param name="sourceFolderPath">Source folder path</param>
        /// <param name="folderType">Folder type</param>
        /// <param name="separateStructure">Whether structure separation is enabled or not</param>
        /// <returns>Created target RDO folder</returns>
        public static RDOFolder CreateFolder(ref RDOStore rdoStore, ref RDOStore sourceStore, string destinationFolderPath, string sourceFolderPath, object folderType, bool separateStructure)
        {
            // Walks the destination path from the destination IPM root one level at a time, adding
            // missing levels, while walking the source path in step to learn each level's item
            // type. The returned folder is the deepest destination level.
            RDOFolder destinationFolder = null;
            RDOFolder destinationRootFolder = null;
            RDOFolder tempSourceRootFolder = null;
            RDOFolder tempSourceFolder = null;
            RDOFolders folders = null;
            RDOFolders tempFolders = null;

            try
            {
                // Both paths drop their top name first. Example: a destination path of two
                // backslashes, Merged, Inbox and Projects becomes Inbox\Projects and then the list
                // Inbox, Projects.
                destinationFolderPath = PathWithoutTopName(destinationFolderPath);
                sourceFolderPath = PathWithoutTopName(sourceFolderPath);

                // These two variables are the current parent cursors; after each level they move
                // down to the folders just resolved.
                destinationRootFolder = rdoStore.IPMRootFolder;
                tempSourceRootFolder = sourceStore.IPMRootFolder;

                //Split source and destination path
                List<string> splittedDestinationFolderPathList = new List<string>(destinationFolderPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
                // RemoveEmptyEntries keeps doubled or trailing backslashes from producing empty
                // folder names.
                List<string> splittedSourceFolderPathList = new List<string>(sourceFolderPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));

                for (int i = 0; i < splittedDestinationFolderPathList.Count; i++)
                {
                    bool modifyName = false;
                    string destinationFolderName = splittedDestinationFolderPathList[i];

                    //Check for escape characters
                    destinationFolderName = destinationFolderName.Replace("%25", "%");
                    destinationFolderName = destinationFolderName.Replace("%2F", "/");
                    destinationFolderName = destinationFolderName.Replace("%5C", "\\");

                    string sourceFolderName = string.Empty;
                    if (splittedSourceFolderPathList.Count > 0)
                    {
                        // The source name at the same index, or the last source name where the
                        // destination path has more levels than the source. Example: destination
                        // Inbox, Projects, Extra and source Inbox, Projects: at index 2 the source
                        // name Projects is used.
                        sourceFolderName = splittedSourceFolderPathList[Math.Min(i, splittedSourceFolderPathList.Count - 1)];
                        
                        //Check for escape characters
                        sourceFolderName = sourceFolderName.Replace("%25", "%");
                        sourceFolderName = sourceFolderName.Replace("%2F", "/");
                        sourceFolderName = sourceFolderName.Replace("%5C", "\\");
                    }

                    // The matching source folder is looked up only while a source cursor exists
                    // and a source name was found; the previous level's source folder is released
                    // first.
                    if (tempSourceRootFolder != null && !string.IsNullOrEmpty(sourceFolderName))
                    {
                        tempFolders = tempSourceRootFolder.Folders;
                        ReleaseComObject(tempSourceFolder);
                        tempSourceFolder = tempFolders[sourceFolderName];
                    }

                    object folderTypeInternal;

                    // The last level gets the caller's folderType; earlier levels take the IPF
                    // type derived from the matching source folder's message class, or IPF.Note
                    // when no source folder was found.
                    if (i == splittedDestinationFolderPathList.Count - 1)
                        folderTypeInternal = folderType;
                    else
                        folderTypeInternal = tempSourceFolder != null ? GetRdoFolderTypeFromItemType(tempSourceFolder.DefaultMessageClass) : "IPF.Note";

                    if (destinationRootFolder != null)
                    {
                        folders = destinationRootFolder.Folders;
                        ReleaseComObject(destinationFolder);
                        // Looks up an existing destination folder by its decoded name; the
                        // previous level's folder is released before the variable is reused.
                        destinationFolder = folders[destinationFolderName];

                        //Check if folder types are different
                        if (destinationFolder != null && GetRdoFolderTypeFromItemType(destinationFolder.DefaultMessageClass) != folderTypeInternal && !separateStructure)
                        {
                            ReleaseComObject(destinationFolder);
                            destinationFolder = folders[destinationFolderName + "_" + FolderTypes.ResourceManager.GetString(GetRdoFolderTypeFromItemTypeFriendlyName(tempSourceFolder.DefaultMessageClass))];
                            // Tells the add step below to append a type suffix to the new folder's
                            // name.
                            modifyName = true;
                        }
                    }

                    // Add attempts for this level. A successful add or an existing folder leaves
                    // after one pass, UnauthorizedAccessException stops without a folder, one
                    // specific HRESULT is rethrown, and every other exception tries again. After
                    // FolderNameCounter failures destinationFolder stays null.
                    for (int counter = 0; counter != FolderNameCounter; counter++)
                    {
                        try
                        {
                            if (counter == 0)
                            {
                                // The suffix, for the lookup above and for creation alike, is the
                                // FolderTypes resource string for the friendly name.
                                if (destinationFolder == null && destinationRootFolder != null)
                                    destinationFolder = folders.Add(destinationFolderName + (modifyName ? "_" + FolderTypes.ResourceManager.GetString(GetRdoFolderTypeFromItemTypeFriendlyName(tempSourceFolder.DefaultMessageClass)) : string.Empty), folderTypeInternal);
                            }
                            else
                            {
                                if (destinationFolder == null && destinationRootFolder != null)
                                    destinationFolder = folders.Add(destinationFolderName + (modifyName ? "_" + FolderTypes.ResourceManager.GetString(GetRdoFolderTypeFromItemTypeFriendlyName(tempSourceFolder.DefaultMessageClass)) : string.Empty), folderTypeInternal);
                            }

                            break;
                        }
                        catch (UnauthorizedAccessException)
                        {
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Only this one HRESULT leaves the method; other COM errors lead to
                            // another attempt.
                            if (Marshal.GetHRForException(ex) == -2147221223)
                                throw;
                        }
                    }

                    // The child collections and the previous parent cursors are released before
                    // the cursors move down.
                    ReleaseComObject(folders);
                    ReleaseComObject(tempFolders);

                    ReleaseComObject(destinationRootFolder);
                    ReleaseComObject(tempSourceRootFolder);

                    // The cursors now point at this level's folders, so the next name is looked up
                    // inside them.
                    destinationRootFolder = destinationFolder;
                    tempSourceRootFolder = tempSourceFolder;
                }

                // Null when a level could not be found or added. An empty destination path also
                // gives null: a path holding only the top name becomes an empty list and the loop
                // never runs.
                return destinationFolder;
            }
            finally
            {
                // Only source-side objects and collections are released here; destinationFolder is
                // returned to the caller, who owns it.
                ReleaseComObject(tempSourceFolder);
                ReleaseComObject(tempSourceRootFolder);

                ReleaseComObject(folders);
                ReleaseComObject(tempFolders);
            }
        }

        /// <summary>
        /// Create PST store
        /// </summary>
        /// <param name="path">Path of PST</param>
        public void CreatePst(string path)
        {
            // Logs the shared session on to the PST at path; failures are logged rather than
            // thrown.
            RDOPstStore store = null;
            try
            {
                // Touching RdoSession creates the session when the field is null, so the next line
                // can use the field directly.
                if (RdoSession.LoggedOn)
                    RdoSession.Logoff();
                store = rdoSession.LogonPstStore(path);

            }
            catch (Exception ex)
            {
                Logger.Logger.Log(string.Format(ErrorTexts.WarningFailedToCreatePstFile, path),
                    LogErrorTypes.Error);
                Logger.Logger.Log(ex, LogErrorTypes.Error);
            }
            finally
            {
                // The session is always logged off, released and cleared, so the next RdoSession
                // read creates a new one.
                ReleaseComObject(store);
                if (RdoSession.LoggedOn)
                    RdoSession.Logoff();
                ReleaseComObject(RdoSession);
                rdoSession = null;
            }
        }

        /// <summary>
        /// Retrieve path of PST store
        /// </summary>
        /// <param name="store">Store</param>
        /// <returns>PST path</returns>
        private static string GetStorePath(ref RDOStore store)
        {
            // Used by LogonPstStoreEx to compare each profile store with the requested file.
            RDOPstStore storePst = null;
            try
            {
                // A direct cast on a COM wrapper asks for the interface and throws when it is not
                // supported, so non-PST stores end in the catch.
                storePst = (RDOPstStore)store;
            }
            catch (Exception)
            {
                //ignored
            }
            // Non-PST stores get the empty string, which LogonPstStoreEx skips.
            if (storePst == null)
                return string.Empty;
            return storePst.PstPath;
        }

        /// <summary>
        /// Resolve target folder name from item type
        /// </summary>
        /// <param name="itemType">Item type</param>
        /// <returns>IPF text</returns>
        public static string GetRdoFolderTypeFromItemType(string itemType)
        {

            // Searching from index 4 skips the dot after the IPM or IPF prefix, so the prefix plus
            // its first segment is kept. Example: IPM.Note.SMIME has its next dot at index 8,
            // giving IPM.Note. itemType must be non-null and at least four characters long, or
            // this call throws.
            int indexOfDot = itemType.IndexOf(".", 4, StringComparison.Ordinal);
            // When no further dot exists, the whole string is used, e.g. IPM.Appointment stays as
            // it is.
            string property = indexOfDot > 0 ? itemType.Substring(0, indexOfDot) : itemType;


            // Matching ignores case, so IPM and IPF forms of the same type map to one IPF folder
            // class.
            switch (property.ToLower())
            {
                case "ipm.appointment":
                case "ipf.appointment":
                    return "IPF.Appointment";

                case "ipm.contact":
                case "ipf.contact":
                    return "IPF.Contact";

                // Activity items share the journal folder class.
                case "ipm.activity":
                case "ipm.journal":
                case "ipf.journal":
                    return "IPF.Journal";

                // Post items share the note folder class.
                case "ipm.note":
                case "ipf.note":
                case "ipm.post":
                case "ipf.post":
                    return "IPF.Note";

                case "ipm.stickynote":
                case "ipf.stickynote":
                    return "IPF.StickyNote";

                case "ipm.task":
                case "ipf.task":
                    return "IPF.Task";

                // Unknown classes fall back to IPF.Note. Example: IPM.Schedule.Meeting.Request is
                // cut to IPM.Schedule and maps to IPF.Note.
                default:
                    return "IPF.Note";
            }
        }

        /// <summary>
        /// Resolve target folder name from item type with friendly name
        /// </summary>
        /// <param name="itemType">Item type</param>
        /// <returns>IPF text</returns>
        public static string GetRdoFolderTypeFromItemTypeFriendlyName(string itemType)
        {

            // Same prefix extraction as GetRdoFolderTypeFromItemType; itemType must be non-null
            // and at least four characters long.
            int indexOfDot = itemType.IndexOf(".", 4, StringComparison.Ordinal);
            string property = indexOfDot > 0 ? itemType.Substring(0, indexOfDot) : itemType;


            // Returns a bare type word, which CreateFolder uses as a name suffix and as a
            // FolderTypes resource key.
            switch (property.ToLower())
            {
                case "ipm.appointment":
                    return "Appointment";
                case "ipf.appointment":
                    return "Appointment";

                case "ipm.contact":
                    return "Contact";
                case "ipf.contact":
                    return "Contact";

                // Unlike GetRdoFolderTypeFromItemType, activity items get their own word instead
                // of Journal.
                case "ipm.activity":
                    return "Activity";
                case "ipm.journal":
                    return "Journal";
                case "ipf.journal":
                    return "Journal";

                case "ipm.note":
                    return "Note";
                case "ipf.note":
                    return "Note";
                case "ipm.post":
                    return "Note";
                case "ipf.post":
                    return "Note";

                case "ipm.stickynote":
                    return "StickyNote";
                case "ipf.stickynote":
                    return "StickyNote";

                case "ipm.task":
                    return "Task";
                case "ipf.task":
                    return "Task";

                // Unknown classes give Note.
                default:
                    return "Note";
            }
        }

        /// <summary>
        /// Resolve RDO folder from path
        /// </summary>
        /// <param name="store">RDO store</param>
        /// <param name="folderPath">Current folder path</param>
        /// <returns></returns>
        public static RDOFolder GetFolderFromPath(ref RDOStore store, string folderPath)
        {
            // Walks the path down from the store's IPM root, looking up each decoded name inside
            // the previous level's folder.
            RDOFolder mainRoot = null;
            RDOFolders folders = null;
            RDOFolder folderToReturn = null;

            try
            {
                mainRoot = store.IPMRootFolder;

                // Example: two backslashes, Personal Folders, Inbox and Archive becomes
                // Inbox\Archive.
                folderPath = PathWithoutTopName(folderPath);

                // A path holding only the top name returns the IPM root itself, which the caller
                // then owns.
                if (string.IsNullOrEmpty(folderPath))
                    return mainRoot;

                List<string> path = new List<string>(folderPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));

                for (int i = 0; i < path.Count; i++)
                {
                    string currentFolderPath = path[i];

                    //Check for escape characters
                    currentFolderPath = currentFolderPath.Replace("%25", "%");
                    currentFolderPath = currentFolderPath.Replace("%2F", "/");
                    currentFolderPath = currentFolderPath.Replace("%5C", "\\");

                    // Once a level is missing, mainRoot becomes null, later levels skip the
                    // lookup, and the result is null.
                    if (mainRoot != null)
                    {
                        folders = mainRoot.Folders;
                        ReleaseComObject(folderToReturn);
                        folderToReturn = folders[currentFolderPath];
                    }
                    // The parent and its collection are released before the cursor moves to the
                    // child just found.
                    ReleaseComObject(folders);
                    ReleaseComObject(mainRoot);

                    mainRoot = folderToReturn;
                }

                return folderToReturn;
            }
            catch
            {
                // Any exception releases the partly resolved folder and returns null.
                ReleaseComObject(folderToReturn);
                return null;
            }
            finally
            {
                ReleaseComObject(folders);
            }
        }

        /// <summary>
        ///     Method that gets folder based on input folder path 
        /// </summary>
        /// <param name="destinationStore">RDO Store</param>
        /// <param name="sourceFolderPath">Source folder path</param>
        /// <param name="destinationFolderPath">Destination folder path</param>
        /// <paramref name="sourceStore"/>
        /// <returns>Rdo Folder matching the input folder path</returns>
        public static RDOFolder GetFolderFromPath(ref RDOStore sourceStore, ref RDOStore destinationStore, string sourceFolderPath, string destinationFolderPath)
        {
            // Resolves the destination path like the single-store overload while walking the
            // source path in step. It returns null when a level exists on both sides under the
            // same name but holds different item types.
            RDOFolder destinationRootFolder = null;
            RDOFolders destinationFolders = null;
            RDOFolder destinationFolderToReturn = null;
            RDOFolder sourceRootFolder = null;
            RDOFolders sourceFolders = null;
            RDOFolder sourceFolderToReturn = null;

            try
            {
                destinationRootFolder = destinationStore.IPMRootFolder;
                sourceRootFolder = sourceStore.IPMRootFolder;
                destinationFolderPath = PathWithoutTopName(destinationFolderPath);

                // A destination path holding only the top name returns the destination IPM root.
                if (string.IsNullOrEmpty(destinationFolderPath))
                    return destinationRootFolder;

                List<string> destinationPathList = new List<string>(destinationFolderPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
                sourceFolderPath = PathWithoutTopName(sourceFolderPath);
                List<string> sourcePathList = new List<string>(sourceFolderPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));

                for (int i = 0; i < destinationPathList.Count; i++)
                {
                    string currentDestinationFolderPath = destinationPathList[i];
                    
                    //Check for escape characters
                    currentDestinationFolderPath = currentDestinationFolderPath.Replace("%25", "%");
                    currentDestinationFolderPath = currentDestinationFolderPath.Replace("%2F", "/");
                    currentDestinationFolderPath = currentDestinationFolderPath.Replace("%5C", "\\");

                    string currentSourceFolderPath = string.Empty;
                    if (sourcePathList.Count > 0)
                    {
                        // Same index choice as CreateFolder: the same index, or the last source name
                        // where the destination is deeper.
                        currentSourceFolderPath = sourcePathList[Math.Min(i, sourcePathList.Count - 1)];

                        //Check for escape characters
                        currentSourceFolderPath = currentSourceFolderPath.Replace("%25", "%");
                        currentSourceFolderPath = currentSourceFolderPath.Replace("%2F", "/");
                        currentSourceFolderPath = currentSourceFolderPath.Replace("%5C", "\\");
                    }

                    if (destinationRootFolder != null)
                    {
                        destinationFolders = destinationRootFolder.Folders;
                        ReleaseComObject(destinationFolderToReturn);
                        destinationFolderToReturn = destinationFolders[currentDestinationFolderPath];
                    }
                    // The source side is only walked while a source cursor exists and a source
                    // name is present.
                    if (sourceRootFolder != null && (!string.IsNullOrEmpty(currentSourceFolderPath)))
                    {
                        sourceFolders = sourceRootFolder.Folders;
                        ReleaseComObject(sourceFolderToReturn);
                        sourceFolderToReturn = sourceFolders[currentSourceFolderPath];
                    }

                    // Types are compared only when both sides resolved at this level.
                    if (destinationFolderToReturn != null && sourceFolderToReturn != null)
                    {
                        string defaultMessageClassDestination = GetRdoFolderTypeFromItemType(destinationFolderToReturn.DefaultMessageClass);
                        string defaultMessageClassSource = GetRdoFolderTypeFromItemType(sourceFolderToReturn.DefaultMessageClass);

                        // Example: both sides have a folder named Contacts, but the destination
                        // one holds notes (IPF.Note) and the source one contacts (IPF.Contact), so
                        // null is returned.
                        if (defaultMessageClassDestination != defaultMessageClassSource && currentSourceFolderPath == currentDestinationFolderPath)
                        {
                            ReleaseComObject(destinationFolderToReturn);
                            return null;
                        }
                    }

                    // The previous destination and source parents are released before both cursors
                    // move down one level.
                    ReleaseComObject(destinationFolders);
                    ReleaseComObject(destinationRootFolder);

                    destinationRootFolder = destinationFolderToReturn;

                    ReleaseComObject(sourceFolders);
                    ReleaseComObject(sourceRootFolder);

                    sourceRootFolder = sourceFolderToReturn;
                }
                return destinationFolderToReturn;
            }
            catch
            {
                // Any exception releases the partly resolved destination folder and returns null.
                ReleaseComObject(destinationFolderToReturn);
                return null;
            }
            finally
            {
                // The source-side objects are released on every exit; the returned destination
                // folder belongs to the caller.
                ReleaseComObject(destinationFolders);
                ReleaseComObject(sourceFolderToReturn);
                ReleaseComObject(sourceFolders);
                ReleaseComObject(sourceRootFolder);
            }
        }

        /// <summary>
        /// PST folder path without top folder name
        /// </summary>
        /// <param name="folderPath">PST folder path</param>
        /// <returns>PST path without top name - first level folder</returns>
        public static string PathWithoutTopName(string folderPath)
        {
            // The first two characters are dropped, for a folder path that starts with two
            // backslashes; a string shorter than two characters throws here.
            folderPath = folderPath.Substring(2);
            // The first remaining backslash ends the top name.
            int index = folderPath.IndexOf(@"\", StringComparison.Ordinal);
            // Example: Personal Folders\Inbox\Sub becomes Inbox\Sub.
            if (index >= 0)
                return folderPath.Substring(index + 1);
            if (index != -1)
                return folderPath;
            // A path holding only the top name gives the empty string, which GetFolderFromPath
            // treats as the IPM root.
            return string.Empty;
        }

        /// <summary>
        /// Get RDO store
        /// </summary>
        /// <param name="session"></param>
        /// <param name="storePath"></param>
        /// <param name="password"></param>
        /// <returns>RDO store</returns>
        public KeyValuePair<RDOSession, RDOStore> GetStore(RDOSession session, string storePath, ref string password)
        {
            // Stays null unless LogonPstStore returns a store.
            RDOStore store = null;
            // A missing file returns a pair of two nulls without any logon attempt.
            if (!File.Exists(storePath))
                return new KeyValuePair<RDOSession, RDOStore>(null, null);
            if (session == null)
                session = new RDOSessionClass();
            try
            {
                // Opens the file as skPstUnicode with no display name, as a source PST, with no
                // known password, and with fromOutlookProfile true, so the profile search runs
                // first. session may be replaced inside, and password may be changed by the
                // dialog.
                store = LogonPstStore(ref session, storePath, TxStoreKind.skPstUnicode, null, ref password, true, false, true);
            }
            catch (StoreLogonException ex)
            {
                // Logon errors such as permission denials reach the caller; other exceptions leave
                // store null.
                throw (ex);
            }
            catch (Exception)
            {
                //ignored
            }

            // The pair carries the session that actually holds the store, which the caller must
            // log off and release, as GetDefaultIgnoredFolders does.
            return store == null ? new KeyValuePair<RDOSession, RDOStore>(null, null) : new KeyValuePair<RDOSession, RDOStore>(session, GetUnwrappedStore(ref session, ref store));
        }

        /// <summary>
        /// Get default PST store path
        /// </summary>
        /// <returns>Outlook default PST store path</returns>
        public string GetDefaultPstPath()
        {
            RDOStores stores = null;
            string defaultPstPath = string.Empty;
            try
            {
                // Touching RdoSession creates the shared session if needed, and the logon uses the
                // default profile.
                if (!RdoSession.LoggedOn)
                    RdoSession.Logon(Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                stores = rdoSession.Stores;
                // Returns the full path of the first PST-backed store in the enumeration order of
                // the profile's stores; empty when none exists or on error.
                foreach (RDOStore storeObject in stores)
                {
                    // The as-cast gives null for stores that are not PSTs, and those are released
                    // and passed over.
                    RDOPstStore currentStore = storeObject as RDOPstStore;
                    if (currentStore != null)
                    {
                        defaultPstPath = Path.GetFullPath(currentStore.PstPath);
                        // The current store is released before the break, because the loop no
                        // longer releases it after breaking.
                        ReleaseComObject(storeObject);
                        break;
                    }
                    ReleaseComObject(storeObject);
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Log(ErrorTexts.WarningFailedToGetDefaultPstPath,
                    LogErrorTypes.Error);
                Logger.Logger.Log(ex, LogErrorTypes.Error);
            }
            finally
            {
                // The shared session is released and the field cleared, so the next RdoSession
                // read creates a new session.
                ReleaseComObject(stores);
                ReleaseComObject(RdoSession);
                rdoSession = null;
            }

            return defaultPstPath;
        }

        /// <summary>
        /// Get collection of default ignored folders paths
        /// </summary>
        /// <param name="pstFile">Selected PST file</param>
        /// <returns>List of paths which are ignored</returns>
        public List<string> GetDefaultIgnoredFolders(PstInfo pstFile)
        {
            // Opens the PST with its stored password and lists the FolderPath of every visible
            // folder that should be skipped.
            RDOStore store = null;
            RDOFolder rootFolder = null;
            RDOSession session = null;
            List<string> ignoredFoldersPath = new List<string>();

            try
            {
                // The decrypted stored password is tried before any prompt; GetStore may replace
                // it with one typed into the dialog.
                string pass = pstFile.DecryptedPassword;

                KeyValuePair<RDOSession, RDOStore> getStoreResult = GetStore(null, pstFile.Path,
                    ref pass);

                store = getStoreResult.Value;
                session = getStoreResult.Key;

                // A non-empty password, whether stored or newly entered, is written back
                // encrypted, so the PstInfo carries the password that opened the store.
                if (!string.IsNullOrEmpty(pass))
                {
                    pstFile.EncryptedPassword =
                        PasswordEncryption.Encrypt(pass, "ENCRYPTION_PASSWORD_PLACEHOLDER");
                }
                if (store != null)
                {
                    // Entry IDs of the Outbox and Junk folders, when the store has them.
                    List<string> defaultIgnoredFoldersEntryId = GetDefaultIgnoredFoldersCollection(ref store);

                    rootFolder = store.IPMRootFolder;
                    // Recursive walk from the IPM root that fills ignoredFoldersPath.
                    CollectIgnoredFolders(ref defaultIgnoredFoldersEntryId, ref ignoredFoldersPath, rootFolder);

                }
                else
                {
                    // Thrown inside the try, so the general catch below replaces it with a new
                    // exception carrying the same message and path.
                    throw new SourcePstNotAvailableException(string.Format(ErrorTexts.WarningPstNotAvailable, pstFile.Path), pstFile.Path);
                }
            }
            catch (StoreLogonException ex)
            {
                // Logon errors keep their type; every other failure, including errors during the
                // walk, becomes SourcePstNotAvailableException for this path.
                throw (ex);
            }
            catch (Exception)
            {
                throw new SourcePstNotAvailableException(string.Format(ErrorTexts.WarningPstNotAvailable, pstFile.Path), pstFile.Path);
            }
            finally
            {
                // Releases the root and the store, then logs off and releases the session that
                // GetStore returned.
                ReleaseComObject(rootFolder);
                ReleaseComObject(store);

                if (session != null && session.LoggedOn)
                    session.Logoff();
                ReleaseComObject(session);
            }

            return ignoredFoldersPath;
        }


        /// <summary>
        /// Check if folder should be ignored or not
        /// </summary>
        /// <param name="folder">Current folder</param>
        /// <param name="defaultIgnoredFolders">Collection of default ignored folders entry id</param>
        /// <returns>Check if folder is valid</returns>
        private bool IsFolderIgnored(ref List<string> defaultIgnoredFolders, RDOFolder folder)
        {
            // A folder is ignored when its default message class is not IPM.Note (ignoring case)
            // or when its entry ID is in the default list. Example: a calendar folder with
            // IPM.Appointment is ignored; an inbox with IPM.Note is kept unless its entry ID
            // matches Outbox or Junk.
            return string.Compare(folder.DefaultMessageClass, "ipm.note", StringComparison.OrdinalIgnoreCase) != 0 ||
                   defaultIgnoredFolders.Contains(folder.EntryID);
        }

        /// <summary>
        /// Collect ignored folders
        /// </summary>
        /// <param name="defaultIgnoredFolders">List of default ignored folders from store</param>
        /// <param name="ignoredFolders">Collection of ignored folders</param>
        /// <param name="folder">Current folder</param>
        private void CollectIgnoredFolders(ref List<string> defaultIgnoredFolders, ref List<string> ignoredFolders, RDOFolder folder)
        {
            // Depth-first walk: a hidden folder is skipped together with its whole subtree, while
            // a visible folder is checked and then all of its children are walked, even when the
            // folder itself is ignored.
            RDOFolders folders = null;
            try
            {
                if (!IsFolderHidden(folder))
                {
                    if (IsFolderIgnored(ref defaultIgnoredFolders, folder))
                    {
                        // The path comes from RDOFolder2, so the folder must support that
                        // interface.
                        ignoredFolders.Add(((RDOFolder2)folder).FolderPath);
                    }

                    folders = folder.Folders;
                    foreach (RDOFolder folderInternal in folders)
                    {
                        CollectIgnoredFolders(ref defaultIgnoredFolders, ref ignoredFolders, folderInternal);
                        // Each child is released right after its subtree has been processed.
                        ReleaseComObject(folderInternal);
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                // The child collection is released on every exit, including after an exception.
                ReleaseComObject(folders);
            }
        }

        /// <summary>
        /// Get collection of default ignored entry id
        /// </summary>
        /// <param name="store">Store</param>
        /// <returns>List of entry id from store</returns>
        private List<string> GetDefaultIgnoredFoldersCollection(ref RDOStore store)
        {
            // Looks up the Outbox, then the Junk folder; a folder the store lacks is skipped, so
            // the list holds zero, one or two entry IDs.
            RDOFolder folder = null;
            List<string> defaultIgnoredFoldersEntryId = new List<string>();

            try
            {

                folder = store.GetDefaultFolder(rdoDefaultFolders.olFolderOutbox);
                defaultIgnoredFoldersEntryId.Add(folder.EntryID);
            }
            catch
            {
                // ignored
            }
            finally
            {
                ReleaseComObject(folder);
                // Reset to null so that a failing Junk lookup does not release the Outbox wrapper
                // a second time.
                folder = null;
            }

            try
            {
                folder = store.GetDefaultFolder(rdoDefaultFolders.olFolderJunk);
                defaultIgnoredFoldersEntryId.Add(folder.EntryID);
            }
            catch
            {
                // ignored
            }
            finally
            {
                ReleaseComObject(folder);
            }

            return defaultIgnoredFoldersEntryId;
        }
    }
}
