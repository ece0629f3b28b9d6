/*
 * Decides which tooltip the list shows for whatever is under the mouse, using the last hit-test
 * result. The candidates are checked in order of priority: a column header, a sub-item, an item, a
 * group, then the empty content area. For the chosen element it merges the element's own tooltip
 * entries with an optional automatic one built from its text, picks an entry by the part of the
 * element under the cursor, and checks whether the text is clipped. A key made of element and
 * bounds is kept in the single ToolTip's Tag, and it decides whether the shown tip is kept, reset
 * or replaced. The static constructor sets default colors and search settings, and the remaining
 * methods configure, reset and dispose that ToolTip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using ComponentOwl.BetterListView.Collections;

namespace ComponentOwl.BetterListView
{
	public partial class BetterListView : BetterListViewBase, IEnumerable<BetterListViewItem>
	{
		/// <summary>
		/// Sets the shared defaults once per type. The default search matches starts of text,
		/// ignores case, prefers prefixes, skips unselectable items, plays a sound and uses a
		/// read-only set holding only 0.
		/// </summary>
		static BetterListView()
		{
			DefaultColorColumnResizeLine = Color.FromArgb(128, SystemColors.ControlDark);
			DefaultColorGridLines = SystemColors.Control;
			DefaultColorSearchHighlight = Color.FromArgb(254, 228, 101);
			DefaultColorSearchHighlightBorder = Color.FromArgb(255, 171, 0);
			DefaultColorSearchHighlightText = SystemColors.ControlText;
			DefaultColorSortedColumn = Color.FromArgb(64, SystemColors.Control);
			DefaultSearchSettings = new BetterListViewSearchSettings(BetterListViewSearchMode.StartsWith, BetterListViewSearchOptions.IgnoreCase | BetterListViewSearchOptions.PrefixPreference | BetterListViewSearchOptions.SelectableItemsOnly | BetterListViewSearchOptions.PlaySound, new ReadOnlySet<int>(new int[] { 0 }));
		}

		#region ToolTips
		/// <summary>
		/// Runs the element branches as an if/else chain, so only the first matching hit location
		/// is considered. Each branch fills element, toolTipBounds, info and isTextClipped, and the
		/// end of the method compares the resulting key with the one shown.
		/// </summary>
		private void UpdateToolTip()
		{
			BetterListViewElementBase element = null;
			Rectangle toolTipBounds = Rectangle.Empty;
			Boolean isTextClipped = false;
			BetterListViewColumnHeader column = null;
			BetterListViewColumnHeaderBounds columnBounds = null;
			Rectangle columnClientBounds;
			BetterListViewSubItem subItem = null;
			BetterListViewItem item = null;
			BetterListViewSubItemBounds subItemBounds = null;
			Rectangle subItemClientBounds;
			BetterListViewItemBounds itemBounds = null;
			Rectangle itemClientBounds, textBounds, contentBounds;
			BetterListViewGroup group = null;
			BetterListViewGroupBounds groupBounds = null;
			Rectangle groupClientBounds, clientBounds, emptyClientBounds;
			BetterListViewToolTipInfo info = BetterListViewToolTipInfo.Empty, emptyInfo = BetterListViewToolTipInfo.Empty;
			BetterListViewToolTipInfoCollection toolTips;
			// All bounds below are offset into client coordinates, so the screen cursor position
			// is converted to match them.
			Point mousePosition = this.PointToClient(Control.MousePosition);

			// Column headers win over everything else when the hit test flags a header and column
			// tooltips are enabled.
			if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ColumnHeader) == BetterListViewHitTestLocations.ColumnHeader && ShowToolTipsColumns)
			{
				column = this.HitTestResult.ColumnHeader;
				element = column;
				// The layout bounds are cloned before offsetting so the shared layout is not
				// shifted. Headers are offset by ContentOffset, while the other branches use
				// ContentOrigin.
				columnBounds = (BetterListViewColumnHeaderBounds)((IBetterListViewLayoutElementDisplayable)column).LayoutBounds.Clone();
				columnBounds.Offset(this.ContentOffset);
				// Cloning the collection keeps the automatic entry added below out of the column's
				// own ToolTips, so it exists only for this call.
				toolTips = (BetterListViewToolTipInfoCollection)column.ToolTips.Clone();
				if (this.AutoToolTipsColumns && !toolTips.ContainsLocation(BetterListViewToolTipLocation.Client))
					toolTips.Add(new BetterListViewToolTipInfo(BetterListViewToolTipLocation.Client, this.TruncateToolTipText(column.Text), true));
				// A Client entry's Bounds are relative to the inner bounds, so they are shifted
				// before testing the cursor, and the first entry containing it wins. The unshifted
				// bounds are kept for the key.
				foreach (BetterListViewToolTipInfo toolTipInfo in toolTips)
					if (toolTipInfo.Location == BetterListViewToolTipLocation.Client)
					{
						columnClientBounds = toolTipInfo.Bounds;
						columnClientBounds.Offset(columnBounds.BoundsInner.Location);
						if (columnClientBounds.Contains(mousePosition))
						{
							toolTipBounds = toolTipInfo.Bounds;
							info = toolTipInfo;
							break;
						}
					}
				if (info.IsEmpty)
				{
					// Without a matching Client region, the hit flags choose in this order: image,
					// text, border, sort glyph. A Client entry over the outer bounds is used only
					// when the cursor is not on the border.
					if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ColumnHeaderImage) == BetterListViewHitTestLocations.ColumnHeaderImage && toolTips.TryGetToolTipInfo(BetterListViewToolTipLocation.Image, out info))
						toolTipBounds = columnBounds.BoundsImage;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ColumnHeaderText) == BetterListViewHitTestLocations.ColumnHeaderText && toolTips.TryGetToolTipInfo(BetterListViewToolTipLocation.Text, out info))
						toolTipBounds = columnBounds.BoundsText;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ColumnHeaderBorder) == BetterListViewHitTestLocations.ColumnHeaderBorder && toolTips.TryGetToolTipInfo(BetterListViewToolTipLocation.Border, out info))
						toolTipBounds = columnBounds.BoundsInner;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ColumnHeaderSortGlyph) == BetterListViewHitTestLocations.ColumnHeaderSortGlyph && toolTips.TryGetToolTipInfo(BetterListViewToolTipLocation.SortGlyph, out info))
						toolTipBounds = columnBounds.BoundsSortGlyph;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ColumnHeaderBorder) != BetterListViewHitTestLocations.ColumnHeaderBorder && toolTips.TryGetToolTipInfo(BetterListViewToolTipLocation.Client, out info))
						toolTipBounds = columnBounds.BoundsOuter;
				}

				// Text already shrunk by layout counts as clipped. Otherwise it is clipped when
				// any edge leaves the content area that remains beside visible scroll bars.
				if (columnBounds.IsTextShrunk)
					isTextClipped = true;
				else
				{
					textBounds = columnBounds.BoundsText;
					contentBounds = this.GetContentBounds(this.HScrollBarVisible, this.VScrollBarVisible);
					// Example: text spanning 120 to 210 against content ending at 200 is clipped,
					// because 210 > 200.
					isTextClipped = (textBounds.Left < contentBounds.Left || textBounds.Right > contentBounds.Right || textBounds.Top < contentBounds.Top || textBounds.Bottom > contentBounds.Bottom);
				}
			}
			else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.SubItem) == BetterListViewHitTestLocations.SubItem && this.HitTestResult.SubItem.Index != 0 && this.ShowToolTipsSubItems)
			{
				// Only sub-items with index above 0 reach this branch; sub-item 0 is handled as
				// the item itself by the next branch.
				subItem = this.HitTestResult.SubItem;
				item = subItem.Item;
				element = subItem;
				// Sub-item bounds live inside the parent item's layout bounds, indexed by sub-item
				// index, and are cloned before offsetting.
				subItemBounds = (BetterListViewSubItemBounds)((BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)item).LayoutBounds).SubItemBounds[subItem.Index].Clone();
				subItemBounds.Offset(this.ContentOrigin);
				toolTips = (BetterListViewToolTipInfoCollection)subItem.ToolTips.Clone();
				if (this.AutoToolTipsSubItems && !toolTips.ContainsLocation(BetterListViewToolTipLocation.Client))
					toolTips.Add(new BetterListViewToolTipInfo(BetterListViewToolTipLocation.Client, this.TruncateToolTipText(subItem.Text), true));
				foreach (BetterListViewToolTipInfo toolTipInfo in toolTips)
					if (toolTipInfo.Location == BetterListViewToolTipLocation.Client)
					{
						subItemClientBounds = toolTipInfo.Bounds;
						subItemClientBounds.Offset(subItemBounds.BoundsInner.Location);
						if (subItemClientBounds.Contains(mousePosition))
						{
							toolTipBounds = toolTipInfo.Bounds;
							info = toolTipInfo;
							break;
						}
					}
				if (info.IsEmpty)
				{
					// Fallback order for sub-items is image, then text, then any Client entry
					// shown over the whole outer bounds.
					if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.SubItemImage) == BetterListViewHitTestLocations.SubItemImage && toolTips.TryGetToolTipInfo(BetterListViewToolTipLocation.Image, out info))
						toolTipBounds = subItemBounds.BoundsImage;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.SubItemText) == BetterListViewHitTestLocations.SubItemText && toolTips.TryGetToolTipInfo(BetterListViewToolTipLocation.Text, out info))
						toolTipBounds = subItemBounds.BoundsText;
					else
						if (toolTips.TryGetToolTipInfo(BetterListViewToolTipLocation.Client, out info))
						toolTipBounds = subItemBounds.BoundsOuter;
				}

				if (subItemBounds.IsTextShrunk)
					isTextClipped = true;
				else
				{
					textBounds = subItemBounds.BoundsText;
					contentBounds = this.GetContentBounds(this.HScrollBarVisible, this.VScrollBarVisible);
					isTextClipped = (textBounds.Left < contentBounds.Left || textBounds.Right > contentBounds.Right || textBounds.Top < contentBounds.Top || textBounds.Bottom > contentBounds.Bottom);
				}
			}
			else if ((ViewInternal == BetterListViewViewInternal.DetailsColumns && (this.HitTestResult.Locations & BetterListViewHitTestLocations.SubItem) == BetterListViewHitTestLocations.SubItem && this.HitTestResult.SubItem.Index == 0 || ViewInternal != BetterListViewViewInternal.DetailsColumns && (this.HitTestResult.Locations & BetterListViewHitTestLocations.Item) == BetterListViewHitTestLocations.Item) && this.ShowToolTips)
			{
				// Entered in DetailsColumns view only for a hit on sub-item 0, and in other views
				// for any item hit. The item is taken from ItemDisplay.
				item = this.HitTestResult.ItemDisplay;
				subItem = this.HitTestResult.SubItem;
				element = item;
				itemBounds = (BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)item).LayoutBounds.Clone();
				itemBounds.Offset(this.ContentOrigin);
				toolTips = (BetterListViewToolTipInfoCollection)item.ToolTips.Clone();
				if (this.AllowAutoToolTips && !toolTips.ContainsLocation(BetterListViewToolTipLocation.Client))
					toolTips.Add(new BetterListViewToolTipInfo(BetterListViewToolTipLocation.Client, this.TruncateToolTipText(item.Text), true));
				foreach (BetterListViewToolTipInfo toolTipInfo in toolTips)
					if (toolTipInfo.Location == BetterListViewToolTipLocation.Client)
					{
						itemClientBounds = toolTipInfo.Bounds;
						itemClientBounds.Offset(itemBounds.BoundsInner.Location);
						if (itemClientBounds.Contains(mousePosition))
						{
							toolTipBounds = toolTipInfo.Bounds;
							info = toolTipInfo;
							break;
						}
					}
				if (info.IsEmpty)
				{
					// The check box bounds come from the hit sub-item, while image and text bounds
					// always come from sub-item 0.
					if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.SubItemCheckBox) == BetterListViewHitTestLocations.SubItemCheckBox && toolTips.TryGetToolTipInfo(BetterListViewToolTipLocation.CheckBox, out info))
						toolTipBounds = itemBounds.SubItemBounds[subItem.Index].BoundsCheckBox;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ItemImage) == BetterListViewHitTestLocations.ItemImage && toolTips.TryGetToolTipInfo(BetterListViewToolTipLocation.Image, out info))
						toolTipBounds = itemBounds.SubItemBounds[0].BoundsImage;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ItemText) == BetterListViewHitTestLocations.ItemText && toolTips.TryGetToolTipInfo(BetterListViewToolTipLocation.Text, out info))
						toolTipBounds = itemBounds.SubItemBounds[0].BoundsText;
					else
						if (toolTips.TryGetToolTipInfo(BetterListViewToolTipLocation.Client, out info))
						toolTipBounds = itemBounds.BoundsOuter;
				}

				// Clipping for items is judged by the text of sub-item 0 only.
				if (itemBounds.SubItemBounds[0].IsTextShrunk)
					isTextClipped = true;
				else
				{
					textBounds = itemBounds.SubItemBounds[0].BoundsText;
					contentBounds = this.GetContentBounds(this.HScrollBarVisible, this.VScrollBarVisible);
					isTextClipped = (textBounds.Left < contentBounds.Left || textBounds.Right > contentBounds.Right || textBounds.Top < contentBounds.Top || textBounds.Bottom > contentBounds.Bottom);
				}
			}
			else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.Group) == BetterListViewHitTestLocations.Group && this.ShowToolTipsGroups)
			{
				// Groups are considered only after headers, sub-items and items fail to match.
				group = this.HitTestResult.Group;
				element = group;
				groupBounds = (BetterListViewGroupBounds)((IBetterListViewLayoutElementDisplayable)group).LayoutBounds.Clone();
				groupBounds.Offset(this.ContentOrigin);
				toolTips = (BetterListViewToolTipInfoCollection)group.ToolTips.Clone();
				if (this.AutoToolTipsGroups && !toolTips.ContainsLocation(BetterListViewToolTipLocation.Client))
					toolTips.Add(new BetterListViewToolTipInfo(BetterListViewToolTipLocation.Client, this.TruncateToolTipText(group.Header), true));
				foreach (BetterListViewToolTipInfo toolTipInfo in toolTips)
					if (toolTipInfo.Location == BetterListViewToolTipLocation.Client)
					{
						groupClientBounds = toolTipInfo.Bounds;
						groupClientBounds.Offset(groupBounds.BoundsInner.Location);
						if (groupClientBounds.Contains(mousePosition))
						{
							toolTipBounds = toolTipInfo.Bounds;
							info = toolTipInfo;
							break;
						}
					}
				if (info.IsEmpty)
				{
					// Group fallback order is expand button, image, text, then a Client entry over
					// the outer bounds.
					if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.GroupExpandButton) == BetterListViewHitTestLocations.GroupExpandButton && toolTips.TryGetToolTipInfo(BetterListViewToolTipLocation.ExpandButton, out info))
						toolTipBounds = groupBounds.BoundsExpandButton;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.GroupImage) == BetterListViewHitTestLocations.GroupImage && toolTips.TryGetToolTipInfo(BetterListViewToolTipLocation.Image, out info))
						toolTipBounds = groupBounds.BoundsImage;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.GroupText) == BetterListViewHitTestLocations.GroupText && toolTips.TryGetToolTipInfo(BetterListViewToolTipLocation.Text, out info))
						toolTipBounds = groupBounds.BoundsText;
					else
						if (toolTips.TryGetToolTipInfo(BetterListViewToolTipLocation.Client, out info))
						toolTipBounds = groupBounds.BoundsOuter;
				}

				if (groupBounds.IsTextShrunk)
					isTextClipped = true;
				else
				{
					textBounds = groupBounds.BoundsText;
					contentBounds = this.GetContentBounds(this.HScrollBarVisible, this.VScrollBarVisible);
					isTextClipped = (textBounds.Left < contentBounds.Left || textBounds.Right > contentBounds.Right || textBounds.Top < contentBounds.Top || textBounds.Bottom > contentBounds.Bottom);
				}
			}
			else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ContentArea) == BetterListViewHitTestLocations.ContentArea)
			{
				// In the empty content area a tooltip appears only when EmptyToolTipInfo is set.
				// With no element, element stays null in the key.
				if (!this.EmptyToolTipInfo.IsEmpty)
				{
					clientBounds = this.ClientRectangleInner;
					if (this.EmptyToolTipInfo.Location == BetterListViewToolTipLocation.Client)
					{
						emptyInfo = this.EmptyToolTipInfo;
						// Same shift as the other branches: the entry's bounds are relative to
						// ClientRectangleInner.
						emptyClientBounds = new Rectangle(clientBounds.Left + emptyInfo.Bounds.Left, clientBounds.Top + emptyInfo.Bounds.Top, emptyInfo.Bounds.Width, emptyInfo.Bounds.Height);
						if (emptyClientBounds.Contains(mousePosition))
						{
							toolTipBounds = emptyInfo.Bounds;
							info = emptyInfo;
						}
					}
					if (info.IsEmpty)
					{
						// When the entry is not a Client one, or the cursor is outside its region,
						// it covers the whole inner client rectangle.
						toolTipBounds = clientBounds;
						info = this.EmptyToolTipInfo;
					}
					// The empty-area tooltip never counts as clipped, so an entry shown only on
					// partial text visibility never appears here.
					isTextClipped = false;
				}
			}

			// The key identifies what the tooltip belongs to. Moving within the same element and
			// region keeps the same key, so the tip is not restarted.
			ToolTipKey newKey = new ToolTipKey(element, toolTipBounds), shownKey;

			// shownKey keeps the value read before any reset below.
			shownKey = (ToolTipKey)this.toolTip.Tag;
			// A changed target always removes the old tip.
			if (newKey != shownKey)
				this.ResetToolTip();

			// Because shownKey holds the pre-reset key, moving straight from one shown tip to
			// another only clears the old one in this call. The new tip can be shown on a later
			// call, once the stored key reads as empty.
			if (shownKey.IsEmpty && !info.IsEmpty)
			{
				// Entries flagged for partial text visibility are shown only when the text was
				// found clipped above.
				if (!info.ShowOnPartialTextVisibility || isTextClipped)
				{
					// The reset clears any leftover registration before ApplyToolTipOptions copies
					// the delays and the new key is stored.
					this.ResetToolTip();
					this.ApplyToolTipOptions();
					this.toolTip.Tag = newKey;
					// Empty colors in the entry fall back to the shared defaults of
					// BetterListViewToolTipInfo.
					this.toolTip.BackColor = (info.ToolTipBackColor.IsEmpty ? BetterListViewToolTipInfo.DefaultToolTipBackColor : info.ToolTipBackColor);
					this.toolTip.ForeColor = (info.ToolTipForeColor.IsEmpty ? BetterListViewToolTipInfo.DefaultToolTipForeColor : info.ToolTipForeColor);
					this.toolTip.IsBalloon = info.ToolTipIsBalloon;
					this.toolTip.OwnerDraw = info.ToolTipOwnerDraw;
					this.toolTip.StripAmpersands = info.ToolTipStripAmpersands;
					this.toolTip.ToolTipIcon = info.ToolTipIcon;
					this.toolTip.ToolTipTitle = info.ToolTipTitle;

					// The tip is attached to the whole control, not to a sub-rectangle, so the key
					// stored in Tag is what ties it to an element.
					this.toolTip.SetToolTip(this, info.Text);
				}
			}
		}
		/// <summary>
		/// Public-facing clearing delegates to ResetToolTip, which empties both the registration
		/// and the stored key.
		/// </summary>
		private void ClearToolTip()
		{
			this.ResetToolTip();
		}
		/// <summary>
		/// Copies the timing and animation settings from ToolTipOptions onto the ToolTip. This runs
		/// before each SetToolTip so option changes take effect on the next shown tip.
		/// </summary>
		private void ApplyToolTipOptions()
		{
			this.toolTip.AutomaticDelay = this.ToolTipOptions.AutomaticDelay;
			this.toolTip.AutoPopDelay = this.ToolTipOptions.AutoPopDelay;
			this.toolTip.InitialDelay = this.ToolTipOptions.InitialDelay;
			this.toolTip.ReshowDelay = this.ToolTipOptions.ReshowDelay;
			this.toolTip.ShowAlways = this.ToolTipOptions.ShowAlways;
			this.toolTip.UseAnimation = this.ToolTipOptions.UseAnimation;
			this.toolTip.UseFading = this.ToolTipOptions.UseFading;
		}
		/// <summary>
		/// Setting Tag to ToolTipKey.Default marks that no tooltip is registered, which
		/// UpdateToolTip reads as the stored key.
		/// </summary>
		private void ResetToolTip()
		{
			this.toolTip.RemoveAll();
			this.toolTip.Tag = ToolTipKey.Default;
		}
		/// <summary>
		/// The handlers are detached before disposing so the ToolTip holds no references back to
		/// this control.
		/// </summary>
		private void DisposeToolTip()
		{
			this.toolTip.Draw -= new DrawToolTipEventHandler(OnToolTipDraw);
			this.toolTip.Popup -= new PopupEventHandler(OnToolTipPopup);

			this.toolTip.Dispose();
		}

		private void OnToolTipDraw(object sender, DrawToolTipEventArgs e)
		{
			// basic intentioned no-code event handler
		}
		private void OnToolTipPopup(object sender, PopupEventArgs e)
		{
			// basic intentioned no-code event handler
		}

		/// <summary>
		/// Text shorter than MaximumToolTipTextLength is returned as is. Otherwise it keeps
		/// MaximumToolTipTextLength - 1 characters and appends a resource string. Example: with a
		/// maximum of 5, "abcdefgh" keeps "abcd", and a 5-character text is cut the same way.
		/// </summary>
		private String TruncateToolTipText(String text)
		{
			if (text.Length < this.MaximumToolTipTextLength)
				return text;
			return text.Substring(0, this.MaximumToolTipTextLength - 1) + ResourceStrings.GetString(29706);
		}
		#endregion

		#region external delegates
		/// <summary>
		/// Delegate types with the signatures of the column auto-resize and scroll-into-view calls,
		/// usable for marshalled invocation.
		/// </summary>
		private delegate void AutoResizeColumnsDelegate(Dictionary<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle> columns, int extraPadding, Boolean userCode);
		private delegate void EnsureVisibleDelegate(BetterListViewScrollRequest request, Boolean suppressRefresh);
		#endregion

		/// <summary>
		/// P/Invoke declarations into user32: GetCapture returns the window holding mouse capture,
		/// and LoadCursor and SetCursor load and set a cursor by identifier.
		/// </summary>
		internal static class NativeMethods
		{
			public const int IDC_HAND = 32649;
			[DllImport("USER32.DLL", CharSet = CharSet.Auto, ExactSpelling = true)]
			public static extern IntPtr GetCapture();
			[DllImport("USER32.DLL")]
			public static extern int LoadCursor(int hInstance, int lpCursorName);
			[DllImport("USER32.DLL")]
			public static extern int SetCursor(int hCursor);
		}
	}
}
