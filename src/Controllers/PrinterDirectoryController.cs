/*
 * Serves the printer folder tree over HTTP and stores it in a LiteDB collection where each
 * document is a top-level folder carrying its nested Children. Folders are addressed by an integer
 * Key. GeneratePath turns a key into the chain of keys leading down to it, and the first entry
 * picks the stored document that FindNode, AddSubNode or UpdateNode then walk. Changes below the
 * top level are made in memory on that object graph and saved by updating the whole document.
 * Deleting folders first moves their printers through
 * PrinterController.RedirectPrinterToFolderKey, and the HTTP actions log a start step and turn
 * exceptions into a logged default result.
 */
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using LiteDB;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace AIOTV2.Controllers
{
    /// <summary>
    /// Actions are served under api/PrinterDirectory, and the POST actions add a literal segment
    /// such as CreatePrinterDir.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class PrinterDirectoryController : Controller
    {
        public PrinterDirectoryController()
        {
        }

        /// <summary>
        /// Returns every stored top-level folder sorted by OrderPos, each with its nested Children;
        /// subfolders are not sorted here. An empty collection calls UpsertDefaultDir, so the first
        /// call on a fresh database seeds and returns the default root folder.
        /// </summary>
        [HttpGetAttribute]
        public List<PrinterDirectory> GetPrinterDir()
        {
            List<PrinterDirectory> returnListPrinterDir = new List<PrinterDirectory>();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{nameof(PrinterDirectoryController)}: GetPrinterDir");
                // Find with an always-true predicate, skip 0 and limit int.MaxValue reads every
                // document, just as FindAll does.
                returnListPrinterDir = LiteDBHelper.PrinterDirectoryCollection.Find(PrinterDir => true, 0, int.MaxValue).OrderBy(x => x.OrderPos).ToList();

                if (returnListPrinterDir.Count == 0)
                {
                    returnListPrinterDir = UpsertDefaultDir();
                }
                LoggingUtil.EventLogging("Step", "Completed", $"{nameof(PrinterDirectoryController)}: GetPrinterDir");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), $"{nameof(PrinterDirectoryController)}: GetPrinterDir");
            }
            return returnListPrinterDir;
        }

        /// <summary>
        /// The single path segment after the controller route is bound to folderKey.
        /// </summary>
        [HttpGetAttribute("{folderKey}")]
        public PrinterDirectory GetPrinterDir(string folderKey)
        {
            // A non-numeric key, or a key found nowhere in the tree, leaves this blank instance as
            // the result, so callers get an empty folder rather than null.
            var printerDirectory = new PrinterDirectory();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{nameof(PrinterDirectoryController)}: GetPrinterDir");
                // The whole tree is loaded because the key may belong to a folder nested at any
                // depth inside a stored document.
                var printerDirectoryList = LiteDBHelper.PrinterDirectoryCollection.FindAll().ToList();

                if (int.TryParse(folderKey, out var pathId))
                {
                    // Example: if stored folder 1 has child 4, which has child 7, key 7 gives
                    // ["1", "4", "7"]. An unknown key gives an empty list, pathList[0] below
                    // throws, and the catch returns the blank folder.
                    var pathList = GeneratePath(printerDirectoryList, pathId);

                    //First index will contain the Root Node
                    //Find target root node
                    printerDirectory = printerDirectoryList.Find(dirFolder => dirFolder.Key.Equals(int.Parse(pathList[0])));

                    //Find target child folder
                    printerDirectory = FindNode(printerDirectory, pathId);
                    LoggingUtil.EventLogging("Step", "Completed", $"{nameof(PrinterDirectoryController)}: GetPrinterDir");
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), $"{nameof(PrinterDirectoryController)}: GetPrinterDir");
            }
            return printerDirectory;
        }

        /// <summary>
        /// Seeds or repairs the default root folder and returns all stored folders, re-read after
        /// any change. With no documents it inserts the root with Key 1, OrderPos 1 and the fixed
        /// title and color shown. If the first document is titled "Home" and has Key 1, it is
        /// renamed to that default title. Any other state is left as it is.
        /// </summary>
        public List<PrinterDirectory> UpsertDefaultDir()
        {
            List<PrinterDirectory> returnListPrinterDir = LiteDBHelper.PrinterDirectoryCollection.FindAll().ToList();

            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{nameof(PrinterDirectoryController)}: UpsertDefaultDir");
                // no existing PrinterDirectory collection
                if (returnListPrinterDir.Count == 0)
                {
                    // Insert Root Node
                    var dirFolder = new PrinterDirectory() { Title = "M2611", FolderColor = "818589", Key = 1, OrderPos = 1, Droppable = true };

                    LiteDBHelper.PrinterDirectoryCollection.Insert(dirFolder);
                }
                else
                {
                    // Only the first document in collection order is checked, and its Title has to
                    // be non-null for Equals to run.
                    if (returnListPrinterDir[0].Title.Equals("Home"))
                    {
                        if (returnListPrinterDir[0].Key.Equals(1))
                        {
                            returnListPrinterDir[0].Title = "M2611";
                            // Update is given the whole loaded list, so every document is written
                            // back, including the renamed one.
                            LiteDBHelper.PrinterDirectoryCollection.Update(returnListPrinterDir);
                        }
                    }
                }

                // get existing PrinterDirectory dir
                returnListPrinterDir = LiteDBHelper.PrinterDirectoryCollection.FindAll().ToList();
                LoggingUtil.EventLogging("Step", "Completed", $"{nameof(PrinterDirectoryController)}: UpsertDefaultDir");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), $"{nameof(PrinterDirectoryController)}: UpsertDefaultDir");
            }
            return returnListPrinterDir;
        }


        /// <summary>
        /// Adds a folder under the first entry of SelectedKeys and returns true only when something
        /// was stored. Key "1" stores the new folder as its own top-level document after the
        /// current highest top-level OrderPos. Any other key nests it in the matching folder's
        /// Children and saves the whole containing document. An empty or null SelectedKeys, an
        /// empty collection or an unknown parent key throws, and the method returns false.
        /// </summary>
        [HttpPost("CreatePrinterDir")]
        public bool CreatePrinterDir([FromBody] PrinterDirectory printerDir)
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{nameof(PrinterDirectoryController)}: CreatePrinterDir");

                var dirFolder = new PrinterDirectory();
                var insertSuccess = false;
                var printerDirectoryList = LiteDBHelper.PrinterDirectoryCollection.FindAll().ToList();

                // generate unique Key
                var nestedList = printerDirectoryList;
                var flattenList = FlattenList(nestedList);
                // The new key is the highest key anywhere in the tree plus one, nested folders
                // included: keys 1 and 2 plus a nested 5 give 6.
                var generateId = flattenList.Max(obj => obj.Key) + 1;

                var targetFolderKey = printerDir.SelectedKeys.First();
                if (targetFolderKey == "1")
                {
                    dirFolder.Key = generateId;
                    dirFolder.Title = printerDir.Title;
                    dirFolder.FolderColor = printerDir.FolderColor;
                    // Only top-level OrderPos values are compared here; positions inside Children
                    // are set by AddSubNode.
                    dirFolder.OrderPos = printerDirectoryList.Max(obj => obj.OrderPos) + 1;
                    dirFolder.Droppable = true;

                    LiteDBHelper.PrinterDirectoryCollection.Insert(dirFolder);
                    insertSuccess = true;
                }
                else
                {
                    // A non-numeric key skips the nested branch and leaves insertSuccess false.
                    if (int.TryParse(targetFolderKey, out var pathId))
                    {
                        var pathList = GeneratePath(printerDirectoryList, pathId);

                        //First index will contain the Root Node
                        //Find target root node
                        dirFolder = printerDirectoryList.Find(dirFolder => dirFolder.Key.Equals(int.Parse(pathList[0])));

                        //Find target child folder
                        var isPathIdExist = AddSubNode(dirFolder, pathId, printerDir.Title, printerDir.FolderColor, generateId);

                        //Update entire collections, since LiteDB identify different "Key"
                        if (LiteDBHelper.PrinterDirectoryCollection.Update(isPathIdExist))
                        {
                            insertSuccess = true;
                        }
                    }
                }
                // With nothing stored the method falls through to false without a completion log.
                if (insertSuccess)
                {
                    LoggingUtil.EventLogging("Step", "Completed", $"{nameof(PrinterDirectoryController)}: CreatePrinterDir");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), nameof(CreatePrinterDir));
            }
            return false;
        }

        /// <summary>
        /// Depth-first search that returns the first node whose Key equals keyToFind, checking a
        /// node before its Children in order, or null when nothing in the subtree matches. It
        /// returns the node object itself, so changes to the result also change the tree it came
        /// from.
        /// </summary>
        public PrinterDirectory FindNode(PrinterDirectory printerDirRoot, int keyToFind)
        {
            if (printerDirRoot.Key == keyToFind)
            {
                return printerDirRoot;
            }

            foreach (var child in printerDirRoot.Children)
            {
                var result = FindNode(child, keyToFind);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Appends a new folder to the Children of the node with keyToFind and returns null if the
        /// key is not in this subtree. The new folder uses newId as both Id and Key. Its OrderPos
        /// is the highest sibling OrderPos plus one, or 1 for a first child: siblings at 1 and 3
        /// give 4.
        /// </summary>
        public PrinterDirectory AddSubNode(PrinterDirectory printerDirRoot, int keyToFind, string newPrinterDir, string newDirColor, int newId)
        {
            if (printerDirRoot.Key == keyToFind)
            {
                PrinterDirectory newChild = new PrinterDirectory();

                var orderPos = 1;
                if (printerDirRoot.Children.Count > 0)
                {
                    orderPos = printerDirRoot.Children.Max(obj => obj.OrderPos) + 1;
                }
                newChild.Id = newId;
                newChild.Key = newId;
                newChild.Title = newPrinterDir;
                newChild.FolderColor = newDirColor;
                newChild.OrderPos = orderPos;
                newChild.Droppable = true;
                printerDirRoot.Children.Add(newChild);

                return printerDirRoot;
            }

            foreach (var child in printerDirRoot.Children)
            {
                var result = AddSubNode(child, keyToFind, newPrinterDir, newDirColor, newId);
                if (result != null)
                {
                    // Returning printerDirRoot at each level, rather than result, makes the top
                    // call hand back the outermost folder, which is the document the caller saves.
                    return printerDirRoot;
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces the whole stored tree with the list sent by the client. A missing or empty list
        /// changes nothing, and a failing insert puts the earlier tree back; both return false.
        /// </summary>
        [HttpPost("UpdateNewDirList")]
        public bool UpdateNewDirList([FromBody] PrinterDirList newDirList)
        {
            var printerDir = new PrinterDirectory();
            List<PrinterDirectory> previousDirList = null;
            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{nameof(PrinterDirectoryController)}: UpdateNewDirList");

                PrinterDirList printerDirList = newDirList;
                if (printerDirList?.DirectoryList == null || printerDirList.DirectoryList.Count == 0)
                {
                    return false;
                }

                //delete all docs that return true with the predicate.
                previousDirList = LiteDBHelper.PrinterDirectoryCollection.FindAll().ToList();
                // The earlier tree is read before DeleteAll so the catch block can write it back.
                LiteDBHelper.PrinterDirectoryCollection.DeleteAll();

                // InsertBulk returns how many documents it stored; the client's list becomes the
                // new set of top-level documents, nested Children included.
                if (LiteDBHelper.PrinterDirectoryCollection.InsertBulk(printerDirList.DirectoryList) > 0)
                {
                    LoggingUtil.EventLogging("Step", "Completed", $"{nameof(PrinterDirectoryController)}: UpdateNewDirList");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), nameof(UpdateNewDirList));
                // previousDirList is still null if the failure came at or before the first read,
                // and then nothing is restored.
                if (previousDirList != null)
                {
                    LiteDBHelper.PrinterDirectoryCollection.DeleteAll();
                    LiteDBHelper.PrinterDirectoryCollection.InsertBulk(previousDirList);
                }
            }
            return false;
        }

        /// <summary>
        /// Sets a new Title and FolderColor on the folder named by the first entry of SelectedKeys
        /// and saves its containing top-level document. UpdateNode edits the node inside dirFolder
        /// in place, which is why Update is given dirFolder itself. A non-numeric key, an unknown
        /// key or a failed Update returns false.
        /// </summary>
        [HttpPost("UpdatePrinterDir")]
        public bool UpdatePrinterDir([FromBody] PrinterDirectory printerDir)
        {
            var dirFolder = new PrinterDirectory();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{nameof(PrinterDirectoryController)}: UpdatePrinterDirectory");
                // get the clicked PrinterDirectory
                var printerDirectoryList = LiteDBHelper.PrinterDirectoryCollection.FindAll().ToList();
                var targetFolderKey = printerDir.SelectedKeys.First();
                var newFolderTitle = printerDir.Title;
                var newFolderColor = printerDir.FolderColor;

                if (int.TryParse(targetFolderKey, out var pathId))
                {
                    var pathList = GeneratePath(printerDirectoryList, pathId);

                    //First index will contain the Root Node
                    //Find target root node
                    dirFolder = printerDirectoryList.Find(dirFolder => dirFolder.Key.Equals(int.Parse(pathList[0])));

                    //Find target child folder
                    var isPathIdExist = UpdateNode(dirFolder, pathId, newFolderTitle, newFolderColor);

                    //Update entire collections, since LiteDB identify different "Key"
                    if (LiteDBHelper.PrinterDirectoryCollection.Update(dirFolder))
                    {
                        LoggingUtil.EventLogging("Step", "Completed", $"{nameof(PrinterDirectoryController)}: UpdatePrinterDirectory");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "UpdatePrinterDirectory");
            }
            return false;
        }

        /// <summary>
        /// Depth-first: overwrites Title and FolderColor on the first node whose Key equals
        /// keyToFind. It returns printerDirRoot at every level on the way back, or null if the
        /// subtree lacks the key.
        /// </summary>
        public PrinterDirectory UpdateNode(PrinterDirectory printerDirRoot, int keyToFind, string dirTitle, string dirColor)
        {
            if (printerDirRoot.Key == keyToFind)
            {
                printerDirRoot.Title = dirTitle;
                printerDirRoot.FolderColor = dirColor;

                return printerDirRoot;
            }

            foreach (var child in printerDirRoot.Children)
            {
                var result = UpdateNode(child, keyToFind, dirTitle, dirColor);
                if (result != null)
                {
                    return printerDirRoot;
                }
            }

            return null;
        }

        /// <summary>
        /// Deletes every folder listed in SelectedKeys along with all folders below it, first
        /// moving their printers through DeleteDirItem, and returns true once any key has been
        /// deleted or is 1. Key 1 itself is never deleted. A non-numeric key throws and returns
        /// false, even if earlier keys were already deleted.
        /// </summary>
        [HttpPost("DeletePrinterDir")]
        public bool DeletePrinterDir([FromBody] PrinterDirectory printerDir)
        {
            var printerDirRoot = new PrinterDirectory();
            var printerDirectoryList = new List<PrinterDirectory>();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{nameof(PrinterDirectoryController)}: DeletePrinterDirectory");

                var targetFolderKeys = printerDir.SelectedKeys;

                bool isDeleteSuccess = false;

                if (targetFolderKeys != null)
                {
                    foreach (var targetFolderKey in targetFolderKeys)
                    {
                        // Re-reading for each key lets each pass see the previous passes'
                        // deletions. A key inside a folder removed earlier then yields an empty
                        // path and is skipped.
                        printerDirectoryList = LiteDBHelper.PrinterDirectoryCollection.FindAll().ToList();

                        int pathId = int.Parse(targetFolderKey);

                        var printerDirRootKey = GeneratePath(printerDirectoryList, pathId);
                        if (printerDirRootKey.Count == 0)
                        {
                            // Already removed with a folder selected before it.
                            continue;
                        }
                        string deleteTrigger = "";
                        var recordDeleted = false;

                        if (pathId != 1) //Directory that contain these numbers are system default printers.
                        {
                            foreach (var printerDirectorySub in printerDirectoryList)
                            {
                                // Only the top-level document named by the path's first key is
                                // examined: for key 7 under 1/4/7 that is document 1, and the
                                // child-node branch handles it.
                                if (printerDirectorySub.Key.Equals(int.Parse(printerDirRootKey[0])))
                                {
                                    if (printerDirectorySub.Key.Equals(pathId)) // delete from root
                                    {
                                        // Printers of all descendants are moved before the
                                        // document is deleted, and DeleteDirItem(pathId) below
                                        // then moves the folder's own printers.
                                        if (printerDirectorySub.Children.Count != 0)
                                        {
                                            foreach (var child in printerDirectorySub.Children)
                                            {
                                                //Delete all nested child 
                                                DeleteNodesAndRedirect(printerDirectorySub, child);
                                            }
                                        }

                                        //Delete its parent folder
                                        LiteDBHelper.PrinterDirectoryCollection.DeleteMany(dir => dir.Key.Equals(pathId));
                                        recordDeleted = true;
                                        DeleteDirItem(pathId);
                                        isDeleteSuccess = true;
                                        // break leaves the document loop; deleteTrigger stays
                                        // empty, so the childnode branch below is skipped.
                                        break;
                                    }
                                    else // delete from child node
                                    {
                                        if (printerDirectorySub.Children.Count != 0)
                                        {
                                            foreach (var child in printerDirectorySub.Children)
                                            {
                                                // DeleteChildNodes removes the match from its
                                                // parent's Children only in memory; the removal is
                                                // stored when the whole list is updated below.
                                                var result = DeleteChildNodes(pathId, printerDirectorySub, child);
                                                if (result)
                                                {
                                                    deleteTrigger = "childnode";
                                                    recordDeleted = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            isDeleteSuccess = true;

                        }
                        if (deleteTrigger == "childnode")
                        {
                            // Update with the full list rewrites every top-level document,
                            // carrying the in-memory removal into the database.
                            LiteDBHelper.PrinterDirectoryCollection.Update(printerDirectoryList);
                            if (recordDeleted)
                            {
                                // If isDeleteSuccess, then go to each printer object and update the new directory folder to default.
                                DeleteDirItem(pathId);
                                isDeleteSuccess = true;
                            }
                        }
                    }
                }
                    

                if (isDeleteSuccess)
                {
                    LoggingUtil.EventLogging("Step", "Completed", $"{nameof(PrinterDirectoryController)}: DeletePrinterDirectory");
                    return isDeleteSuccess;
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), $"{nameof(PrinterDirectoryController)}: DeletePrinterDirectory");
            }
            return false;
        }

        /// <summary>
        /// Moves the printers of child and then of every folder below it, depth-first. Every call
        /// returns false, so the early return never fires and the loop always reaches all
        /// descendants. No folder is removed here: callers either delete the containing document or
        /// detach the subtree from Children.
        /// </summary>
        static bool DeleteNodesAndRedirect(PrinterDirectory parent, PrinterDirectory child)
        {
            DeleteDirItem(child.Key);

            foreach (var childNode in child.Children)
            {
                if (DeleteNodesAndRedirect(child, childNode))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Finds the folder with this key below parent, moves its printers and those of every
        /// folder below it, and removes it from its parent's Children.
        /// </summary>
        static bool DeleteChildNodes(int key, PrinterDirectory parent, PrinterDirectory child)
        {
            //Check if node is the target child
            if (child.Key.Equals(key))
            {
                DeleteDirItem(key);
                foreach (var childNode in child.Children)
                {
                    DeleteNodesAndRedirect(child, childNode);
                }
                // If Remove reports false, the search goes on into the matched folder's own
                // children below.
                if (parent.Children.Remove(child))
                {
                    return true;
                }
            }

            // The recursion passes the current child as the new parent, so a match is removed from
            // the list that directly holds it.
            foreach (var childNode in child.Children)
            {
                if (DeleteChildNodes(key, child, childNode))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Passes the key to a new PrinterController, whose RedirectPrinterToFolderKey deals with
        /// the printers assigned to that folder. Exceptions are logged and swallowed and the result
        /// is always true, so callers cannot tell whether the move worked.
        /// </summary>
        static bool DeleteDirItem(int keyToFind)
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{nameof(PrinterDirectoryController)}: DeleteDirItem");
                var printerController = new PrinterController();
                printerController.RedirectPrinterToFolderKey(keyToFind);
                LoggingUtil.EventLogging("Step", "Completed", $"{nameof(PrinterDirectoryController)}: DeleteDirItem");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), $"{nameof(PrinterDirectoryController)}: DeleteDirItem");
            }
            return true;
        }

        /// <summary>
        /// Returns every folder in pre-order, each parent before its descendants: [A with child B
        /// with child C, D] becomes A, B, C, D. The entries are the tree's own objects.
        /// </summary>
        List<PrinterDirectory> FlattenList(List<PrinterDirectory> nestedList)
        {
            var flattenedList = new List<PrinterDirectory>();
            foreach (var item in nestedList)
            {
                flattenedList.Add(item);
                var children = item.Children;
                if (children != null)
                {
                    flattenedList.AddRange(FlattenList(children.ToList()));
                }
            }
            return flattenedList;
        }

        /// <summary>
        /// Builds the slash-joined chain of keys down to each folder whose Key equals pathId and
        /// returns the split segments, root first: for 1/4/7 and pathId 7 the result is ["1", "4",
        /// "7"]. A key found nowhere, or a null pathId, gives an empty list. If several folders
        /// share the key, their chains are concatenated in tree order, so index 0 still belongs to
        /// the first match.
        /// </summary>
        List<string> GeneratePath(List<PrinterDirectory> nestedList, int? pathId = null, string parentPath = "")
        {
            var pathList = new List<string>();
            foreach (var item in nestedList)
            {
                // A top-level folder starts the chain with its own key; deeper folders append
                // theirs to the parent's chain.
                var currentPath = string.IsNullOrEmpty(parentPath) ? item.Key.ToString() : $"{parentPath}/{item.Key}";
                if (item.Key == pathId)
                {
                    var splitPath = currentPath.Split("/");
                    foreach (var dirFolder in splitPath)
                        pathList.Add(dirFolder);
                }
                if (item.Children != null)
                {
                    pathList.AddRange(GeneratePath(item.Children, pathId, currentPath));
                }
            }
            return pathList;
        }
    }
}
