using System;
using System.Data;
using System.Windows.Forms;
using Lansara.Windows.Forms;

namespace Lansara.Windows.Forms.ColdStorage
{
   #region ElementMethods
   /// <summary>
   /// Flags combine with |, e.g. Copy | Rename is 24; each value is a distinct power of two so they
   /// never overlap.
   /// </summary>
   [Flags]
   public enum ElementMethods
   {
      Nothing = 0,
      Drag = 1,
      Drops = 2,
      Move = 4,
      Copy = 8,
      Rename = 16,
      Download = 32,
      Delete = 64,
      /// <summary>
      /// All is the sum of every single flag, 127, so it grants each action; Nothing (0) grants
      /// none.
      /// </summary>
      All = 1+2+4+8+16+32+64
   }
   #endregion

   public interface IStorageElement
   {
      #region IFileSystemElement Members
      string Name();
      string FullPath();
      DataRow Row();
      Type Type();

      /// <summary>
      /// True only if every flag in em is allowed by this element.
      /// </summary>
      bool Supports(ElementMethods em);

      bool Contains(IStorageElement element);
      bool Delete();
      bool Rename(string newName);
      IStorageElement CreateFolder(string newName);
      bool Copy(IStorageElement target);
      bool Move(IStorageElement target);
      bool AddFile(string path);
      bool Download(string destination);
      #endregion
      #region IUIActions Members
		bool Select();
      void Refresh();
      void ShowErrorDialog();
      #endregion
   }

   #region StorageViewBuilder interface
   public interface IStorageViewBuilder
   {
      string AdjustPath(string originalPath);
      // Tells us whether or not a container holds or is held by another element
      bool ContainsElement(IStorageElement container, IStorageElement element);
      // Adds a new folder to the TreeView Control
      IStorageElement AddFolder(TreeNode parentNode, string name);
      // Adds a file to the ListView Control
      void AddFile(string destination, string filename);
      void Refresh(bool refreshWholeTree);
      // Displays status update to user
      void UpdateStatus(string updateText);
   }
   #endregion
}
