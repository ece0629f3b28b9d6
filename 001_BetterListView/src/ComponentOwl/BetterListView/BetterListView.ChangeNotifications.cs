/*
 * Turns change reports from the control's element collections, element properties and layouts into
 * element state resets, cache resets, re-sorting, data write-back and invalidation.
 * OnCollectionChanged and OnElementPropertyChanged re-post themselves with BeginInvoke when called
 * from a thread other than the control's. Both capture NavigationState and SelectionSnapshot
 * before any work and reapply them afterwards. OnCollectionChanged does this every time, and
 * OnElementPropertyChanged only when a branch sets a selection change mode.
 * OnLayoutPropertyChanged resets states and then hands off to the base class. The rest handles
 * disposal, focus changes that end drag states, enumeration over the items collection, and reading
 * bound values through the data manager.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
  public partial class BetterListView : BetterListViewBase, IEnumerable<BetterListViewItem>
  {
    /// <summary>
    /// Tests the collection against four types with `as`: columns, groups, items and sub-items.
    /// Each matching block runs on its own, and a second pass then acts by change type. All the
    /// work runs between BeginUpdate and an EndUpdate in finally, so the update scope is closed
    /// even when a step throws. Captured focus and selection are checked against the new contents
    /// and reapplied at the end with UserCode mode.
    /// </summary>
    internal override void OnCollectionChanged(BetterListViewElementCollectionBase collection, BetterListViewElementCollectionChangeInfo changeInfo)
    {
      // Off the control's thread the call is queued asynchronously with the same arguments and the
      // method returns at once. The caller therefore returns before any of the changes below take
      // effect.
      if (this.InvokeRequired)
      {
        this.BeginInvoke(new CollectionChangeCallback(OnCollectionChanged), new object[] { collection, changeInfo });
        return;
      }

      // These checks come after the marshalling step, so a null argument from another thread
      // throws on the control's thread rather than in the caller.
      if (collection == null)
      {
        throw new ArgumentNullException("collection");
      }
      if (changeInfo == null)
      {
        throw new ArgumentNullException("changeInfo");
      }
      // Captured before any change is processed, so the focused element and selection can be
      // checked and restored after elements may have left the control.
      BetterListViewNavigationState navigationState = NavigationState;
      SelectionSnapshot selectionSnapshot = SelectionSnapshot;

      try
      {
        BeginUpdate();

        #region BetterListViewColumn
        // Any change to the column collection clears the sort list. It also reports
        // PropertyDescriptorChanged with index -1 and sets every item back to Undefined state, so
        // items are set up again against the new columns.
        BetterListViewColumnHeaderCollection columns = collection as BetterListViewColumnHeaderCollection;
        if (columns != null)
        {
          sortList.Clear();
          OnDataListChanged(ListChangedType.PropertyDescriptorChanged, -1);

          foreach (BetterListViewItem listviewItem in this)
          {
            ((IBetterListViewStateElement)listviewItem).ChangeState(ElementStateChange.Undefined);
          }

          Invalidate(BetterListViewInvalidationLevel.Setup, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
        }
        #endregion

        #region BetterListViewGroup
        BetterListViewGroupCollection groups = collection as BetterListViewGroupCollection;
        if (groups != null)
        {
          if (changeInfo.ChangeType == BetterListViewElementCollectionChangeType.Remove)
          {
            // The set starts with every item in the hit-test map of the current selection. Items
            // of each removed group are then taken out of it, and the remainder is passed to
            // SetSelection together with the groups of those items.
            BetterListViewItemSet itemsAboutToBeRemoved = new BetterListViewItemSet(SelectionSnapshot.HitTestItemMap.Keys);
            foreach (KeyValuePair<BetterListViewElementBase, int> element in changeInfo.Elements)
            {
              BetterListViewGroup group = (BetterListViewGroup)element.Key;
              itemsAboutToBeRemoved.RemoveRange(group.GetItemsInOrder(this));
            }
            selectionSnapshot.SetSelection(GetItemGroups(itemsAboutToBeRemoved), itemsAboutToBeRemoved);
          }

          // Checked caches are reset and the hit-test item map is dropped after any group change,
          // so neither keeps entries built from the old group contents.
          checkedIndexCollection.ResetCache();
          checkedItems.ResetCache();
          selectionSnapshot.hitTestItemMap = null;

          Invalidate(BetterListViewInvalidationLevel.Setup, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
        }
        #endregion BetterListViewGroup

        #region BetterListViewItem
        BetterListViewItemCollection listviewItems = collection as BetterListViewItemCollection;
        if (listviewItems != null)
        {
          // These lists collect items entering and leaving the control. Add puts every key in
          // elementsToRead, Remove puts every key in elementsToUnRead, and Set puts one key in
          // each.
          List<BetterListViewElementBase> elementsToRead = new List<BetterListViewElementBase>();
          List<BetterListViewElementBase> elementsToUnRead = new List<BetterListViewElementBase>();
          if (changeInfo.ChangeType == BetterListViewElementCollectionChangeType.Add)
          {
            elementsToRead.AddRange(changeInfo.Elements.Keys);
          }

          if (changeInfo.ChangeType == BetterListViewElementCollectionChangeType.Add || changeInfo.ChangeType == BetterListViewElementCollectionChangeType.Set)
          {
            // Re-sorting on Add or Set happens only for the control's own item list (OwnerGroup
            // null). It also needs at least one sort entry, SortOnCollectionChange on, sorting not
            // suspended and SortVirtual off. This sort runs before the state and cache resets
            // further down.
            if (listviewItems.OwnerGroup == null && sortList.Count != 0 && SortOnCollectionChange && !IsSortSuspended && !SortVirtual)
            {
              ApplySort(false, false);
            }
          }

          if (changeInfo.ChangeType == BetterListViewElementCollectionChangeType.Set)
          {
            // A Set change is read as two keys: the first is taken as the replaced item (leaving)
            // and the second as its replacement (entering).
            BetterListViewElementBase[] newElements = new BetterListViewElementBase[2];
            changeInfo.Elements.Keys.CopyTo(newElements, 0);
            elementsToRead.Add(newElements[1]);
            elementsToUnRead.Add(newElements[0]);
          }
          if (changeInfo.ChangeType == BetterListViewElementCollectionChangeType.Remove)
          {
            elementsToUnRead.AddRange(changeInfo.Elements.Keys);
          }

          if (changeInfo.ChangeType == BetterListViewElementCollectionChangeType.Remove || changeInfo.ChangeType == BetterListViewElementCollectionChangeType.Set)
          {
            // Selection is rebuilt from the current hit-test map minus every changed key. For
            // example, with A, B and C selected and B removed, A and C stay selected. For Set,
            // both the old and the new item are taken out of the selection.
            BetterListViewItemSet itemsAboutToBeRemoved = new BetterListViewItemSet(SelectionSnapshot.HitTestItemMap.Keys);
            foreach (KeyValuePair<BetterListViewElementBase, int> element in changeInfo.Elements)
            {
              BetterListViewItem listviewItem = (BetterListViewItem)element.Key;
              itemsAboutToBeRemoved.Remove(listviewItem);
            }
            selectionSnapshot.SetSelection(GetItemGroups(itemsAboutToBeRemoved), itemsAboutToBeRemoved);
          }

          // When added items carry nested items while hasChildItems is false, or removed
          // items carry them while it is true, every item's state is reset. Otherwise the items
          // are left as they are.
          if (elementsToRead.Count != 0 && ShowHiddenItems && !this.hasChildItems)
          {
            bool hasSubItems = false;
            foreach (BetterListViewItem listviewItem in elementsToRead)
            {
              if (listviewItem.ChildItems.Count != 0)
              {
                hasSubItems = true;
                break;
              }
            }
            if (hasSubItems)
            {
              foreach (BetterListViewItem listviewItem in this)
              {
                ((IBetterListViewStateElement)listviewItem).ChangeState(ElementStateChange.Undefined);
              }
            }
          }
          if (elementsToUnRead.Count != 0 && ShowHiddenItems && this.hasChildItems)
          {
            bool hasSubItems = false;
            foreach (BetterListViewItem listviewItem in elementsToUnRead)
            {
              if (listviewItem.ChildItems.Count != 0)
              {
                hasSubItems = true;
                break;
              }
            }
            if (hasSubItems)
            {
              foreach (BetterListViewItem listviewItem in this)
              {
                ((IBetterListViewStateElement)listviewItem).ChangeState(ElementStateChange.Undefined);
              }
            }
          }

          // After any item change, the selected and checked caches and the item cache of every
          // group, the default group included, are reset. The hit-test map is also dropped, so
          // nothing still refers to the previous item set.
          selectedIndexCollection.ResetCache();
          selectedItemCollection.ResetCache();
          checkedIndexCollection.ResetCache();
          checkedItems.ResetCache();
          defaultGroup.ResetItemCache();
          foreach (BetterListViewGroup g in Groups)
          {
            g.ResetItemCache();
          }
          selectionSnapshot.hitTestItemMap = null;

          Invalidate(BetterListViewInvalidationLevel.Setup, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);

          // Only changes made from outside (not IsInternalChange) to the control's own list are
          // passed on to ApplyElementCollectionChange. Changes inside a group's item collection
          // are not.
          if (!listviewItems.IsInternalChange && listviewItems.OwnerGroup == null)
          {
            ApplyElementCollectionChange(changeInfo);
          }
        }
        #endregion

        #region BetterListViewSubItem
        BetterListViewSubItemCollection subItems = collection as BetterListViewSubItemCollection;
        if (subItems != null)
        {
          // Scans every sub-item in the collection, not only the changed ones, for an index held
          // in sortList. For example, with sortList holding 2 and sub-items at indices 0 to 3,
          // index 2 matches and a re-sort follows if it is allowed.
          bool elementsInSortedColumn = false;
          foreach (BetterListViewSubItem element in subItems)
          {
            if (sortList.Contains(element.Index))
            {
              elementsInSortedColumn = true;
              break;
            }
          }

          ((IBetterListViewStateElement)subItems.OwnerItem).ChangeState(ElementStateChange.Undefined);
          if (elementsInSortedColumn && SortOnCollectionChange && !IsSortSuspended)
          {
            ApplySort(false, false);
          }

          Invalidate(BetterListViewInvalidationLevel.Setup, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);

          // Write-back to the data source happens only for top-level items (NestingLevel 0), only
          // while isDataUpdating is false, and only when a data manager exists. The loop stops at
          // the smaller of sub-item and column counts, so with 5 sub-items and 3 columns only
          // indices 0 to 2 are written.
          if (subItems.OwnerItem.NestingLevel == 0 && !isDataUpdating && dataManager != null)
          {
            for (int index = 0; index < Math.Min(subItems.Count, Columns.Count); index++)
            {
              DataUpdateSubItemToSource(dataManager, bindingMembers, subItems[index]);
            }
          }
        }
        #endregion BetterListViewSubItem

        #region Invalidation on collection items addition
        // Second pass by change type. Added items are set to Measure and their caches reset, added
        // sub-items have their caches reset, and added columns or groups are set to Measure. When
        // the collection belongs to a group, that group is set back to Undefined on Add and
        // Remove.
        if (changeInfo.ChangeType == BetterListViewElementCollectionChangeType.Add)
        {
          if (listviewItems != null)
          {
            if (listviewItems.OwnerGroup != null)
            {
              ((IBetterListViewStateElement)listviewItems.OwnerGroup).ChangeState(ElementStateChange.Undefined);
            }

            foreach (BetterListViewItem listviewItem in changeInfo.Elements.Keys)
            {
              ((IBetterListViewStateElement)listviewItem).ChangeState(ElementStateChange.Measure);
              listviewItem.ResetCache();
            }
          }
          else if (subItems != null)
          {
            foreach (BetterListViewSubItem element in subItems)
            {
              element.ResetCache();
            }
          }
          else if (columns != null || groups != null)
          {
            foreach (BetterListViewElement element in changeInfo.Elements.Keys)
            {
              ((IBetterListViewStateElement)element).ChangeState(ElementStateChange.Measure);
            }
          }
        }
        else if (changeInfo.ChangeType == BetterListViewElementCollectionChangeType.Remove)
        {
          if (listviewItems != null && listviewItems.OwnerGroup != null)
          {
             ((IBetterListViewStateElement)listviewItems.OwnerGroup).ChangeState(ElementStateChange.Undefined);
          }
        }
        else if (changeInfo.ChangeType == BetterListViewElementCollectionChangeType.Set)
        {
          if (listviewItems != null)
          {
            foreach (BetterListViewItem listviewItem in changeInfo.Elements.Keys)
            {
              // Only keys whose ListView is this control are re-measured, so a key no longer
              // attached to the control gets no state change.
              if (object.ReferenceEquals(listviewItem.ListView, this))
              {
                ((IBetterListViewStateElement)listviewItem).ChangeState(ElementStateChange.Measure);
              }
            }
          }
          else if (columns != null || groups != null)
          {
            foreach (BetterListViewElement element in changeInfo.Elements.Keys)
            {
              // The same ownership test for columns and groups goes through the element's owner
              // collection and its OwnerControl.
              if (object.ReferenceEquals(element.OwnerCollection.OwnerControl, this))
              {
                ((IBetterListViewStateElement)element).ChangeState(ElementStateChange.Measure);
              }
            }
          }
        }
        #endregion

        // A column index of -1 or 0 means focus rests on a group or item itself. Any other index
        // means focus is on a sub-item of the focused item. The captured focus is cleared when its
        // element no longer belongs to this control.
        if (!navigationState.IsEmpty)
        {
          if (navigationState.ColumnIndex == -1 || navigationState.ColumnIndex == 0)
          {
            BetterListViewElementBase focusedElement = navigationState.Element;
            BetterListViewGroup focusedGroup = focusedElement as BetterListViewGroup;
            if (focusedGroup != null && !object.ReferenceEquals(focusedGroup.ListView, this))
            {
              navigationState = BetterListViewNavigationState.Empty;
            }
            BetterListViewItem focusedItem = focusedElement as BetterListViewItem;
            if (focusedItem != null && !object.ReferenceEquals(focusedItem.ListView, this))
            {
              navigationState = BetterListViewNavigationState.Empty;
            }
          }
          else
          {
            BetterListViewItem focusedItem = (BetterListViewItem)navigationState.Element;
            // The count test runs first, so the sub-item indexer is never reached with an index
            // past the end. For example, column index 3 on an item with 2 sub-items clears the
            // focus.
            if (navigationState.ColumnIndex >= focusedItem.SubItems.Count || !object.ReferenceEquals(focusedItem.SubItems[navigationState.ColumnIndex].ListView, this))
            {
              navigationState = BetterListViewNavigationState.Empty;
            }
          }
        }

        // The hit-test info is cleared, and the checked focus and rebuilt selection are applied as
        // user-code changes. Clients are then notified of a Reorder through accessibility.
        this.SetHitTestInfo(BetterListViewHitTestInfo.Empty);
        this.SetFocusedElement(navigationState, BetterListViewSelectionChangeMode.UserCode);
        this.ApplySelectionSnapshot(selectionSnapshot, BetterListViewSelectionChangeMode.UserCode);
        this.AccessibilityNotifyClients(AccessibleEvents.Reorder, 0);
      }
      finally
      {
        this.EndUpdate();
      }
    }

    /// <summary>
    /// Branches on the property kind and throws ApplicationException for any kind it does not
    /// handle. The element is cast with `as` to column, item, sub-item and group. A null collection
    /// is accepted only for the default group. Focus and selection are reapplied only when a branch
    /// sets selectionChangeMode, which only the CollapsedChanging branch does. RefreshView ends
    /// every path that neither throws nor returns early.
    /// </summary>
    internal override void OnElementPropertyChanged(BetterListViewElementCollectionBase collection, ElementPropertyKind elementPropertyType, BetterListViewElementBase element, object oldValue, EventArgs eventArgs)
    {
      if (InvokeRequired)
      {
        this.BeginInvoke(new ElementPropertyChangeCallback(OnElementPropertyChanged), new object[] { collection, elementPropertyType, element, oldValue, eventArgs });
        return;
      }

      if (!object.ReferenceEquals(element, defaultGroup))
      {
        if (collection == null)
        {
          throw new ArgumentNullException("collection");
        }
      }

      BetterListViewNavigationState navigationState = NavigationState;
      SelectionSnapshot selectionSnapshot = SelectionSnapshot;
      BetterListViewSelectionChangeMode selectionChangeMode = BetterListViewSelectionChangeMode.Undefined;
      BetterListViewColumnHeader column = element as BetterListViewColumnHeader;
      BetterListViewItem item = element as BetterListViewItem;
      BetterListViewSubItem subItem = element as BetterListViewSubItem;
      BetterListViewGroup group = element as BetterListViewGroup;

      // An Id change redraws only the changed element when it is positioned; for a sub-item, its
      // parent item is redrawn. Otherwise the whole control gets a draw-only invalidation.
      if (elementPropertyType == ElementPropertyKind.Id)
      {
        if (column != null && ((IBetterListViewStateElement)column).State == ElementState.Positioned)
        {
          column.Invalidate();
        }
        else if (item != null && ((IBetterListViewStateElement)item).State == ElementState.Positioned)
        {
          item.Invalidate();
        }
        else if (subItem != null && ((IBetterListViewStateElement)subItem.Item).State == ElementState.Positioned)
        {
          subItem.Item.Invalidate();
        }
        else if (group != null && ((IBetterListViewStateElement)group).State == ElementState.Positioned)
        {
          group.Invalidate();
        }
        else
        {
          Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
        }
      }

      else if (elementPropertyType == ElementPropertyKind.Checked)
      {
        // The cast requires eventArgs to be BetterListViewItemCheckedEventArgs for this kind. The
        // checked caches are reset before OnItemChecked, so handlers reading checked items see the
        // new state.
        BetterListViewItemCheckedEventArgs eventArgsStronglyTyped = (BetterListViewItemCheckedEventArgs)eventArgs;

        checkedIndexCollection.ResetCache();
        checkedItems.ResetCache();

        if (((IBetterListViewStateElement)eventArgsStronglyTyped.Item).State == ElementState.Positioned)
        {
          eventArgsStronglyTyped.Item.Invalidate();
        }

        OnItemChecked(eventArgsStronglyTyped);
      }
      else if (elementPropertyType == ElementPropertyKind.CollapsedChanging)
      {
        // If the focused element is an item inside the group whose collapsed state is changing,
        // focus moves to the group itself. Either way the mode is set to Collapse, so focus and
        // selection are reapplied at the end.
        BetterListViewItem currentItem = !navigationState.IsEmpty ? navigationState.Element as BetterListViewItem : null;
        if (item != null)
        {
          ((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Undefined);
        }
        else if (group != null && currentItem != null)
        {
          foreach (BetterListViewItem listviewItem in group)
          {
            if (object.ReferenceEquals(listviewItem, currentItem))
            {
              navigationState = new BetterListViewNavigationState(group);
              break;
            }
          }
        }

        selectionChangeMode = BetterListViewSelectionChangeMode.Collapse;
        Invalidate(BetterListViewInvalidationLevel.Setup, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
      }
      else if (elementPropertyType == ElementPropertyKind.SortingChanging || elementPropertyType == ElementPropertyKind.SortModeChanging)
      {
        // A column sort change re-sorts unless sorting is suspended. For an item the sort key is
        // taken as index 0, and for a sub-item its Index. A re-sort follows only for top-level
        // items whose index is in sortList; otherwise layout is invalidated. For example, a change
        // to sub-item 1 of a top-level item with 1 in sortList re-sorts, while the same change on
        // a nested item only invalidates.
        if (column != null)
        {
          if (!IsSortSuspended)
          {
            ApplySort(false, false);
          }
        }
        else
        {
          int subItemIndex;
          int itemLevel;
          if (item != null)
          {
            subItemIndex = 0;
            itemLevel = item.NestingLevel;
            ((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Undefined);
          }
          else if (subItem != null)
          {
            subItemIndex = subItem.Index;
            itemLevel = subItem.Item.NestingLevel;
            ((IBetterListViewStateElement)subItem.Item).ChangeState(ElementStateChange.Undefined);
          }
          else
          {
            subItemIndex = NoIndex;
            itemLevel = 0;
          }
          if (subItemIndex != NoIndex && itemLevel == 0 && sortList.Contains(subItemIndex) && !IsSortSuspended)
          {
            ApplySort(false, false);
          }
          else
          {
            Invalidate(BetterListViewInvalidationLevel.Setup, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
          }
        }

        // Only SortingChanging on a top-level sub-item inside the column range is written back. It
        // is skipped while isDataUpdating is set or when there is no data manager.
        if (elementPropertyType == ElementPropertyKind.SortingChanging && subItem != null && subItem.Item.NestingLevel == 0 && subItem.Index < Columns.Count && !isDataUpdating && dataManager != null)
        {
          DataUpdateSubItemToSource(dataManager, bindingMembers, subItem);
        }
      }

      else if (elementPropertyType == ElementPropertyKind.GroupChanging)
      {
        // Only the default group's item cache is reset here, not the caches of the other groups.
        defaultGroup.ResetItemCache();
        Invalidate(BetterListViewInvalidationLevel.Setup, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
      }
      else if (elementPropertyType == ElementPropertyKind.ItemLayoutChanging)
      {
        ((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Undefined);
        // The item's state is reset just above without a null check, so this kind expects element
        // to be an item.
        Invalidate(BetterListViewInvalidationLevel.Setup, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
      }
      else if (elementPropertyType == ElementPropertyKind.FontOrColorChanged)
      {
        Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
      }
      else if (elementPropertyType == ElementPropertyKind.FontOrColorChanging)
      {
        // A font or color change on a column also resets every item in Details view. Measure-level
        // invalidation then re-measures the elements that were reset.
        if (column != null)
        {
          ((IBetterListViewStateElement)column).ChangeState(ElementStateChange.Undefined);
          if (View == BetterListViewView.Details)
          {
            foreach (BetterListViewItem listviewItem in this)
            {
              ((IBetterListViewStateElement)listviewItem).ChangeState(ElementStateChange.Undefined);
            }
          }
        }
        else if (item != null)
        {
          ((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Undefined);
        }
        else if (subItem != null)
        {
          ((IBetterListViewStateElement)subItem.Item).ChangeState(ElementStateChange.Undefined);
        }
        else if (group != null)
        {
          ((IBetterListViewStateElement)group).ChangeState(ElementStateChange.Undefined);
        }
        Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
      }

      else if (elementPropertyType == ElementPropertyKind.Image)
      {
        // A sub-item with no display index is not shown. The method then returns before any
        // invalidation or RefreshView.
        int subItemDisplayIndex;
        if (subItem != null)
        {
          subItemDisplayIndex = subItem.DisplayIndex;
          if (subItemDisplayIndex == NoIndex)
          {
            return;
          }
        }
        else
        {
          subItemDisplayIndex = NoIndex;
        }

        ImageList imageListCurrent = this.ImageListCurrent;
        Image imageOldNoKey;
        // The old value may be an Image, an int index or a string key into the current image list,
        // and any other type throws. It is resolved to an Image so its size can be compared with
        // the new image's.
        if (oldValue == null)
        {
          imageOldNoKey = null;
        }
        else
        {
          int imageIndexOld;
          string imageKeyOld;
          if (oldValue is Image)
          {
            imageOldNoKey = (Image)oldValue;
            imageIndexOld = NoIndex;
            imageKeyOld = string.Empty;
          }
          else if (oldValue is int)
          {
            imageOldNoKey = null;
            imageIndexOld = (int)oldValue;
            imageKeyOld = string.Empty;
          }
          else if (oldValue is string)
          {
            imageOldNoKey = null;
            imageIndexOld = NoIndex;
            imageKeyOld = (string)oldValue;
          }
          else
          {
            throw new ApplicationException(string.Format("Cannot process changed image with value type '{0}'", oldValue.GetType().FullName));
          }
          imageOldNoKey = BetterListViewImageUtil.GetImage(imageOldNoKey, imageIndexOld, imageKeyOld, imageListCurrent);
        }

        // A missing image counts as Size.Empty. For example, removing a 16x16 image compares 16x16
        // with Empty, so the sizes differ.
        Size imageOldNoKeySize = imageOldNoKey != null ? imageOldNoKey.Size : Size.Empty;
        Image imageNewNoKey = BetterListViewImageUtil.GetElementImage(element, imageListCurrent);
        Size imageNewSize = imageNewNoKey != null ? imageNewNoKey.Size : Size.Empty;
        bool autoSizeImages;
        BetterListViewImageSize imageSize;
        IBetterListViewStateElement stateElement;
        IBetterListViewLayoutElementDisplayable layoutElement;
        bool emptyBoundsImage;
        if (item != null)
        {
          BetterListViewLayoutItems layout = CurrentLayoutItems;
          autoSizeImages = layout.AutoSizeImages;
          imageSize = layout.ImageSize;
          stateElement = item;
          layoutElement = item;
          // An item's own image lives in the bounds of sub-item slot 0.
          emptyBoundsImage = ((BetterListViewItemBounds)layoutElement.LayoutBounds).SubItemBounds[0].BoundsImageFrame.IsEmpty;
        }
        else if (subItem != null)
        {
          BetterListViewLayoutItems layout = CurrentLayoutItems;
          autoSizeImages = layout.AutoSizeImages;
          imageSize = layout.GetImageSize(subItem.Index);
          stateElement = subItem.Item;
          layoutElement = subItem.Item;
          ReadOnlyCollection<BetterListViewSubItemBounds> subItemBounds = ((BetterListViewItemBounds)layoutElement.LayoutBounds).SubItemBounds;
          // A display index past the end of the sub-item bounds counts as having no image frame,
          // which forces the re-measure branch below.
          emptyBoundsImage = subItemDisplayIndex < subItemBounds.Count ? subItemBounds[subItemDisplayIndex].BoundsImageFrame.IsEmpty : true;
        }
        else if (column != null)
        {
          BetterListViewLayoutColumns layout = this.LayoutColumns;
          autoSizeImages = layout.AutoSizeImages;
          imageSize = layout.ImageSize;
          stateElement = column;
          layoutElement = column;
          emptyBoundsImage = ((BetterListViewColumnHeaderBounds)layoutElement.LayoutBounds).BoundsImageFrame.IsEmpty;
        }
        else if (group != null)
        {
          BetterListViewLayoutGroups layout = this.CurrentLayoutGroups;
          autoSizeImages = layout.AutoSizeImages;
          imageSize = layout.ImageSize;
          stateElement = group;
          layoutElement = group;
          emptyBoundsImage = ((BetterListViewGroupBounds)layoutElement.LayoutBounds).BoundsImageFrame.IsEmpty;
        }
        else
        {
          throw new ApplicationException(string.Format("Cannot process changed image for element '{0}'", element.GetType().FullName));
        }

        // When the sizes match, only the positioned element's spacing bounds are redrawn and the
        // layout is kept.
        if (imageOldNoKeySize == imageNewSize)
        {
          if (stateElement.State == ElementState.Positioned)
          {
            Rectangle boundsInvalidation = layoutElement.LayoutBounds.BoundsSpacing;
            // Bounds are shifted by ContentOrigin before being passed to Invalidate.
            boundsInvalidation.Offset(ContentOrigin);
            Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, boundsInvalidation);
          }
        }
        else
        {
          // A size change needs a full re-measure when images auto-size, the image size is not
          // fixed, or no image frame was laid out. Otherwise the new image is re-aligned inside
          // the existing frame. For example, a fixed 16x16 frame swapping a 16x16 image for a
          // 12x12 one only recomputes the image rectangle from the alignment.
          if (autoSizeImages || !imageSize.IsFixed || emptyBoundsImage)
          {
            stateElement.ChangeState(ElementStateChange.Undefined);
            Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
          }
          else
          {
            // Only measured or positioned elements have bounds to patch. Others are left alone,
            // and only positioned ones are redrawn.
            if (stateElement.State == ElementState.LayoutMeasureOnly || stateElement.State == ElementState.Positioned)
            {
              if (item != null)
              {
                BetterListViewItemBounds bounds = (BetterListViewItemBounds)layoutElement.LayoutBounds;
                BetterListViewSubItemBounds subItemBounds = bounds.SubItemBounds[0];
                subItemBounds.BoundsImage = BetterListViewImageSize.CreateImageBounds(subItemBounds.BoundsImageFrame, imageNewSize, item.AlignHorizontalImage, item.AlignVerticalImage);
              }
              else if (subItem != null)
              {
                BetterListViewItemBounds bounds = (BetterListViewItemBounds)layoutElement.LayoutBounds;
                BetterListViewSubItemBounds subItemBounds = bounds.SubItemBounds[subItemDisplayIndex];
                subItemBounds.BoundsImage = BetterListViewImageSize.CreateImageBounds(subItemBounds.BoundsImageFrame, imageNewSize, subItem.AlignHorizontalImage, subItem.AlignVerticalImage);
              }
              else if (column != null)
              {
                BetterListViewColumnHeaderBounds bounds = (BetterListViewColumnHeaderBounds)layoutElement.LayoutBounds;
                bounds.BoundsImage = BetterListViewImageSize.CreateImageBounds(bounds.BoundsImageFrame, imageNewSize, column.AlignHorizontalImage, column.AlignVerticalImage);
              }
              else
              {
                BetterListViewGroupBounds bounds = (BetterListViewGroupBounds)layoutElement.LayoutBounds;
                bounds.BoundsImage = BetterListViewImageSize.CreateImageBounds(bounds.BoundsImageFrame, imageNewSize, group.HeaderAlignmentHorizontalImage, group.HeaderAlignmentVerticalImage);
              }
              if (stateElement.State == ElementState.Positioned)
              {
                Rectangle boundsInvalidation = layoutElement.LayoutBounds.BoundsSpacing;
                boundsInvalidation.Offset(ContentOrigin);
                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, boundsInvalidation);
              }
            }
          }
        }
      }
      else if (elementPropertyType == ElementPropertyKind.ImageSetChanging)
      {
        // A new image set resets the element (for a sub-item, its parent item), and the
        // Measure-level invalidation then re-measures it. An unknown element type throws.
        if (column != null)
        {
          ((IBetterListViewStateElement)column).ChangeState(ElementStateChange.Undefined);
        }
        else if (item != null)
        {
          ((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Undefined);
        }
        else if (subItem != null)
        {
          ((IBetterListViewStateElement)subItem.Item).ChangeState(ElementStateChange.Undefined);
        }
        else if (group != null)
        {
          ((IBetterListViewStateElement)group).ChangeState(ElementStateChange.Undefined);
        }
        else
        {
          throw new ApplicationException(string.Format("Cannot process changed image for element '{0}'", element.GetType().FullName));
        }
        Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
      }

      else if (elementPropertyType == ElementPropertyKind.TextChanging)
      {
        // A text change needs no element state reset here, only a Setup-level invalidation.
        this.Invalidate(BetterListViewInvalidationLevel.Setup, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
      }
      else if (elementPropertyType == ElementPropertyKind.ToolTipChanging)
      {
        // For a tooltip change only an item's state is reset; other element types just get the
        // invalidation.
        if (item != null)
        {
          ((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Undefined);
        }
        this.Invalidate(BetterListViewInvalidationLevel.Setup, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
      }
      else
      {
        throw new ApplicationException(string.Format("Cannot process changed element property type '{0}'", elementPropertyType));
      }

      // After the handling for each kind, typed events are raised based on the runtime type of
      // eventArgs. This covers column width changes for columns, and group collapse or expand for
      // groups; both group checks run independently.
      if (column != null)
      {
        BetterListViewColumnWidthChangedEventArgs eventArgsStronglyTyped = eventArgs as BetterListViewColumnWidthChangedEventArgs;
        if (eventArgsStronglyTyped != null)
        {
          OnColumnWidthChanged(eventArgsStronglyTyped);
        }
      }

      if (group != null)
      {
        BetterListViewGroupCollapseEventArgs eventArgsStronglyTyped = eventArgs as BetterListViewGroupCollapseEventArgs;
        if (eventArgsStronglyTyped != null)
        {
          OnGroupCollapse(eventArgsStronglyTyped);
        }
        BetterListViewGroupExpandEventArgs eventArgsStronglyTypedSecond = eventArgs as BetterListViewGroupExpandEventArgs;
        if (eventArgsStronglyTypedSecond != null)
        {
          OnGroupExpand(eventArgsStronglyTypedSecond);
        }
      }

      // Only a branch that sets a mode causes focus and selection to be reapplied, using the state
      // captured at the start.
      if (selectionChangeMode != BetterListViewSelectionChangeMode.Undefined)
      {
        SetFocusedElement(navigationState, selectionChangeMode);
        ApplySelectionSnapshot(selectionSnapshot, selectionChangeMode);
      }
      this.RefreshView();
    }

    /// <summary>
    /// Provides support for layout properties changing.
    /// </summary>
    /// <param name="layout">Layout with property changed.</param>
    /// <param name="layoutPropertyType">Property that changed.</param>
    /// <exception cref="System.ArgumentNullException">Parameter 'layout' should not be null.</exception>
    internal override void OnLayoutPropertyChanged(BetterListViewLayoutBase layout, LayoutPropertyKind layoutPropertyType)
    {
      if (layout == null)
      {
        throw new ArgumentNullException("layout");
      }
      BetterListViewLayoutColumns layoutColumns = layout as BetterListViewLayoutColumns;
      BetterListViewLayoutItems layoutItems = layout as BetterListViewLayoutItems;
      BetterListViewLayoutGroups layoutGroups = layout as BetterListViewLayoutGroups;

      #region Consequences of layout property changes
      // Setup and size or appearance changes reset the state and cache of the elements belonging
      // to the changed layout kind.
      if (layoutPropertyType == LayoutPropertyKind.Setup || layoutPropertyType == LayoutPropertyKind.SizeOrAppearance)
      {
        if (layoutColumns != null)
        {
          foreach (BetterListViewColumnHeader element in this.Columns)
          {
            ((IBetterListViewStateElement)element).ChangeState(ElementStateChange.Undefined);
            element.ResetCache();
          }
        }
        else if (layoutItems != null)
        {
          foreach (BetterListViewItem element in this)
          {
            ((IBetterListViewStateElement)element).ChangeState(ElementStateChange.Undefined);
            element.ResetCache();
          }
        }
        else if(layoutGroups != null)
        {
          ((IBetterListViewStateElement)defaultGroup).ChangeState(ElementStateChange.Undefined);
          defaultGroup.ResetCache();

          foreach (BetterListViewGroup group in this.Groups)
          {
            ((IBetterListViewStateElement)group).ChangeState(ElementStateChange.Undefined);
            group.ResetCache();
          }
        }
      }

      // Whatever the property kind, a group layout change resets every group except the default
      // group, and any layout change resets every item's state. This happens before the base
      // handler runs.
      if (layoutGroups != null)
      {
        foreach (BetterListViewGroup group in this.Groups)
        {
          ((IBetterListViewStateElement)group).ChangeState(ElementStateChange.Undefined);
        }
      }
      foreach (BetterListViewItem element in this)
      {
        ((IBetterListViewStateElement)element).ChangeState(ElementStateChange.Undefined);
      }
      #endregion

      base.OnLayoutPropertyChanged(layout, layoutPropertyType);
    }

    /// <summary>
    /// Clearing runs inside an update scope with selection-changed notification suspended. The data
    /// source is detached before the column, group and item collections are emptied.
    /// ResumeSelectionChanged and EndUpdate(true) sit in finally, so they run even when clearing
    /// throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        try
        {
          this.BeginUpdate();
          this.SuppressSelectionChanged();
          this.DataSource = null;

          this.columnCollection.Clear();
          this.groupCollection.Clear();
          this.items.Clear();
        }
        finally
        {
          this.ResumeSelectionChanged();
          this.EndUpdate(true);
        }
        // The tooltip is disposed after the update scope closes, and the base Dispose runs for
        // both disposing and finalizing calls.
        this.DisposeToolTip();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The base handler runs first, then a draw-only invalidation and RefreshView redraw the
    /// control for its focused look.
    /// </summary>
    protected override void OnGotFocus(EventArgs e)
    {
      base.OnGotFocus(e);
      Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
      this.RefreshView();
    }

    /// <summary>
    /// Losing focus ends any pointer interaction. An item drag loses its insertion mark, and a drag
    /// selection raises its end event with the items selected so far. The state is then set to
    /// Normal before redrawing, and the base handler is called last.
    /// </summary>
    protected override void OnLostFocus(EventArgs e)
    {
      InteractionState interactionState = InteractionState;

      if (interactionState.State == BetterListViewState.ItemDrag)
      {
        SetInsertionMark(BetterListViewInsertionMark.Empty);
      }
      if (interactionState.State == BetterListViewState.ItemSelection)
      {
        this.RaiseDragSelectionEnded(interactionState.DragSelectionInfo.SelectedItems);
      }

      interactionState.State = BetterListViewState.Normal;
      SetInteractionState(interactionState);

      Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
      this.RefreshView();
      base.OnLostFocus(e);
    }

    /// <summary>
    /// EndLabelEdit is called with true whenever a scroll bar receives focus.
    /// </summary>
    private void HandleScrollBarGotFocus(object sender, EventArgs e)
    {
      // A label edit in progress is ended whenever a scroll bar gets focus.
      EndLabelEdit(true);
    }

    /// <summary>
    /// Enumeration goes over the items collection; the many foreach loops over `this` above rely on
    /// it.
    /// </summary>
    public IEnumerator<BetterListViewItem> GetEnumerator()
    {
      return items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    /// <summary>
    /// Rebinds to the current data source using only the first binding member, with false as the
    /// third argument.
    /// </summary>
    internal void RebindCurrentItem()
    {
      BindToDataSource(dataSource, bindingMembers[0], false);
    }

    /// <summary>
    /// The item index must be in 0 to Count-1, and an empty list throws InvalidOperationException.
    /// Column 0 is accepted even with no columns. The same item index is used directly as the index
    /// into dataManager.List. Without a data manager the result is null.
    /// </summary>
    internal object GetDataValue(int item, int column)
    {
      if (Items.Count == 0)
      {
        throw new InvalidOperationException("Items.Count==0 in BetterListView.a_m_DataSource_GetValue");
      }
      if (item < 0 || item > Items.Count - 1)
      {
        throw new ArgumentOutOfRangeException("item");
      }
      if (column < 0 || (column != 0 && column >= Columns.Count))
      {
        throw new ArgumentOutOfRangeException("column", column, string.Format("For current instance item number is 'from 0 to {0}', for column number requested is 'from 0 to {1}'", Items.Count - 1, Columns.Count - 1));
      }
      if (dataManager == null)
      {
        return null;
      }

      // The column's ValueMember is used first, then the control's ValueMember for column 0. With
      // neither set, column 0 returns the whole list object and any other column returns null.
      string valueMemberUsed;
      if (column < Columns.Count && !string.IsNullOrEmpty(Columns[column].ValueMember))
      {
        valueMemberUsed = Columns[column].ValueMember;
      }
      else if (column == 0 && !string.IsNullOrEmpty(ValueMember))
      {
        valueMemberUsed = ValueMember;
      }
      else
      {
        valueMemberUsed = null;
      }

      object itemDataSource = dataManager.List[item];
      if (string.IsNullOrEmpty(valueMemberUsed))
      {
        if (column == 0)
        {
          return itemDataSource;
        }
        return null;
      }

      // The property is looked up by exact name (ignoreCase false). An unknown name gives null
      // instead of throwing. For example, column 2 with ValueMember "Price" reads the Price
      // property of list entry item.
      PropertyDescriptor propertyDescriptor = dataManager.GetItemProperties().Find(valueMemberUsed, false);
      if (propertyDescriptor == null)
      {
        return null;
      }

      return propertyDescriptor.GetValue(itemDataSource);
    }
  }
}
