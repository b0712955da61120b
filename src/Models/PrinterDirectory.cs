/*
 * Tree node for a folder of printers. The constructor starts Children as an empty list, so
 * children can be added without a null check; SelectedKeys has no initializer and stays null until
 * set.
 */
using System.Collections.Generic;

namespace AIOTV2.Models
{
    public class PrinterDirectory
    {
        public PrinterDirectory()
        {
            Children = new List<PrinterDirectory>();
        }
        public int Id { get; set; }
        public int Key { get; set; }
        public string Title { get; set; }
        public string FolderColor { get; set; }
        public int OrderPos { get; set; }
        public List<PrinterDirectory> Children { get; set; }
        public List<string> SelectedKeys { get; set; }
        public bool Droppable { get; set; }
    }
    public class PrinterDirList
    {
        public List<Models.PrinterDirectory> DirectoryList { get; set; }
    }
}
