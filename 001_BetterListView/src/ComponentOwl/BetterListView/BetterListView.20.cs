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
		/// Defaults shared by every instance. The alpha values 128 and 64 blend these colors with
		/// whatever lies beneath them.
		/// </summary>
		static BetterListView()
		{
			DefaultBackColor = Color.FromArgb(128, SystemColors.ControlDark);
			DefaultForeColor = SystemColors.Control;
			DefaultHeaderBackColor = Color.FromArgb(254, 228, 101);
			DefaultHeaderForeColor = Color.FromArgb(255, 171, 0);
			DefaultGroupBackColor = SystemColors.ControlText;
			DefaultGroupForeColor = Color.FromArgb(64, SystemColors.Control);
			DefaultSearchSettings = new BetterListViewSearchSettings(BetterListViewSearchMode.StartsWith, BetterListViewSearchOptions.IgnoreCase | BetterListViewSearchOptions.PrefixPreference | BetterListViewSearchOptions.SelectableItemsOnly | BetterListViewSearchOptions.PlaySound, new ReadOnlySet<int>(new int[] { 0 }));
		}

		#region ToolTips
		/// <summary>
		/// Picks the tooltip for the element under the mouse and shows it. The first matching
		/// branch wins: column header, then sub-item past the first column, then item, then group,
		/// then empty content area. The element and rectangle form the key that decides whether the
		/// current tooltip is replaced.
		/// </summary>
		private void UpdateToolTip()
		{
			BetterListViewElementBase e = null;
			Rectangle r = Rectangle.Empty;
			Boolean ignorePartialText = false;
			BetterListViewColumnHeader hot = null;
			BetterListViewColumnHeaderBounds hoc = null;
			Rectangle co;
			BetterListViewSubItem sub = null;
			BetterListViewItem dis = null;
			BetterListViewSubItemBounds sui = null;
			Rectangle bi;
			BetterListViewItemBounds ibd = null;
			Rectangle c, co2, io;
			BetterListViewGroup grp = null;
			BetterListViewGroupBounds gd = null;
			Rectangle co3, eb, to;
			BetterListViewToolTipInfo info = BetterListViewToolTipInfo.Empty, info2 = BetterListViewToolTipInfo.Empty;
			BetterListViewToolTipInfoCollection lst;
			// The mouse position is in client coordinates. Element bounds are shifted into the
			// same space before any Contains test.
			Point mp = this.PointToClient(Control.MousePosition);

			if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ColumnHeader) == BetterListViewHitTestLocations.ColumnHeader && ShowToolTipsColumns)
			{
				hot = this.HitTestResult.ColumnHeader;
				e = hot;
				hoc = (BetterListViewColumnHeaderBounds)((IBetterListViewLayoutElementDisplayable)hot).LayoutBounds.Clone();
				// Column headers are shifted by ContentOffset. The other elements below are
				// shifted by ContentOrigin.
				hoc.Offset(this.ContentOffset);
				lst = (BetterListViewToolTipInfoCollection)hot.ToolTips.Clone();
				if (this.SupportsDragImage == true && lst.ContainsLocation(BetterListViewToolTipLocation.Client) == false)
					lst.Add(new BetterListViewToolTipInfo(BetterListViewToolTipLocation.Client, this.TruncateToolTipText(hot.Text), true));
				// Client entries with their own bounds are placed relative to the element's inner
				// bounds. The first one that contains the mouse wins over any part-based entry.
				foreach (BetterListViewToolTipInfo item in lst)
					if (item.Location == BetterListViewToolTipLocation.Client)
					{
						co = item.Bounds;
						co.Offset(hoc.BoundsInner.Location);
						if (co.Contains(mp) == true)
						{
							r = item.Bounds;
							info = item;
							break;
						}
					}
				// The fallback order matters: image, text, border, sort glyph. The whole header is
				// used only when the mouse is not on the border.
				if (info.IsEmpty == true)
				{
					if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ColumnHeaderImage) == BetterListViewHitTestLocations.ColumnHeaderImage && lst.TryGetToolTipInfo(BetterListViewToolTipLocation.Image, out info) == true)
						r = hoc.BoundsImage;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ColumnHeaderText) == BetterListViewHitTestLocations.ColumnHeaderText && lst.TryGetToolTipInfo(BetterListViewToolTipLocation.Text, out info) == true)
						r = hoc.BoundsText;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ColumnHeaderBorder) == BetterListViewHitTestLocations.ColumnHeaderBorder && lst.TryGetToolTipInfo(BetterListViewToolTipLocation.Border, out info) == true)
						r = hoc.BoundsInner;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ColumnHeaderSortGlyph) == BetterListViewHitTestLocations.ColumnHeaderSortGlyph && lst.TryGetToolTipInfo(BetterListViewToolTipLocation.SortGlyph, out info) == true)
						r = hoc.BoundsSortGlyph;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ColumnHeaderBorder) != BetterListViewHitTestLocations.ColumnHeaderBorder && lst.TryGetToolTipInfo(BetterListViewToolTipLocation.Client, out info) == true)
						r = hoc.BoundsOuter;
				}

				// This is true when the text is shrunk or reaches outside the visible content
				// area. Entries that ask for partial-text visibility are shown only then.
				if (hoc.IsTextShrunk == true)
					ignorePartialText = true;
				else
				{
					co2 = hoc.BoundsText;
					io = this.GetContentBounds(this.HScrollBarVisible, this.VScrollBarVisible);
					ignorePartialText = (co2.Left < io.Left || co2.Right > io.Right || co2.Top < io.Top || co2.Bottom > io.Bottom);
				}
			}
			else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.SubItem) == BetterListViewHitTestLocations.SubItem && this.HitTestResult.SubItem.Index != 0 && this.ShowToolTipsSubItems == true)
			{
				sub = this.HitTestResult.SubItem;
				dis = sub.Item;
				e = sub;
				sui = (BetterListViewSubItemBounds)((BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)dis).LayoutBounds).SubItemBounds[sub.Index].Clone();
				sui.Offset(this.ContentOrigin);
				lst = (BetterListViewToolTipInfoCollection)sub.ToolTips.Clone();
				if (this.SupportsGroupHeaders == true && lst.ContainsLocation(BetterListViewToolTipLocation.Client) == false)
					lst.Add(new BetterListViewToolTipInfo(BetterListViewToolTipLocation.Client, this.TruncateToolTipText(sub.Text), true));
				foreach (BetterListViewToolTipInfo item in lst)
					if (item.Location == BetterListViewToolTipLocation.Client)
					{
						bi = item.Bounds;
						bi.Offset(sui.BoundsInner.Location);
						if (bi.Contains(mp) == true)
						{
							r = item.Bounds;
							info = item;
							break;
						}
					}
				if (info.IsEmpty == true)
				{
					if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.SubItemImage) == BetterListViewHitTestLocations.SubItemImage && lst.TryGetToolTipInfo(BetterListViewToolTipLocation.Image, out info) == true)
						r = sui.BoundsImage;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.SubItemText) == BetterListViewHitTestLocations.SubItemText && lst.TryGetToolTipInfo(BetterListViewToolTipLocation.Text, out info) == true)
						r = sui.BoundsText;
					else
						if (lst.TryGetToolTipInfo(BetterListViewToolTipLocation.Client, out info) == true)
						r = sui.BoundsOuter;
				}

				if (sui.IsTextShrunk == true)
					ignorePartialText = true;
				else
				{
					co2 = sui.BoundsText;
					io = this.GetContentBounds(this.HScrollBarVisible, this.VScrollBarVisible);
					ignorePartialText = (co2.Left < io.Left || co2.Right > io.Right || co2.Top < io.Top || co2.Bottom > io.Bottom);
				}
			}
			else if ((ViewInternal == BetterListViewViewInternal.DetailsColumns && (this.HitTestResult.Locations & BetterListViewHitTestLocations.SubItem) == BetterListViewHitTestLocations.SubItem && this.HitTestResult.SubItem.Index == 0 || ViewInternal != BetterListViewViewInternal.DetailsColumns && (this.HitTestResult.Locations & BetterListViewHitTestLocations.Item) == BetterListViewHitTestLocations.Item) && this.ShowToolTips == true)
			{
				dis = this.HitTestResult.ItemDisplay;
				sub = this.HitTestResult.SubItem;
				e = dis;
				ibd = (BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)dis).LayoutBounds.Clone();
				ibd.Offset(this.ContentOrigin);
				lst = (BetterListViewToolTipInfoCollection)dis.ToolTips.Clone();
				if (this.AllowAutoToolTips == true && lst.ContainsLocation(BetterListViewToolTipLocation.Client) == false)
					lst.Add(new BetterListViewToolTipInfo(BetterListViewToolTipLocation.Client, this.TruncateToolTipText(dis.Text), true));
				foreach (BetterListViewToolTipInfo item in lst)
					if (item.Location == BetterListViewToolTipLocation.Client)
					{
						c = item.Bounds;
						c.Offset(ibd.BoundsInner.Location);
						if (c.Contains(mp) == true)
						{
							r = item.Bounds;
							info = item;
							break;
						}
					}
				if (info.IsEmpty == true)
				{
					// The check box uses the bounds of the hovered sub-item. Image and text always
					// come from the first sub-item.
					if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.SubItemCheckBox) == BetterListViewHitTestLocations.SubItemCheckBox && lst.TryGetToolTipInfo(BetterListViewToolTipLocation.CheckBox, out info) == true)
						r = ibd.SubItemBounds[sub.Index].BoundsCheckBox;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ItemImage) == BetterListViewHitTestLocations.ItemImage && lst.TryGetToolTipInfo(BetterListViewToolTipLocation.Image, out info) == true)
						r = ibd.SubItemBounds[0].BoundsImage;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ItemText) == BetterListViewHitTestLocations.ItemText && lst.TryGetToolTipInfo(BetterListViewToolTipLocation.Text, out info) == true)
						r = ibd.SubItemBounds[0].BoundsText;
					else
						if (lst.TryGetToolTipInfo(BetterListViewToolTipLocation.Client, out info) == true)
						r = ibd.BoundsOuter;
				}

				if (ibd.SubItemBounds[0].IsTextShrunk == true)
					ignorePartialText = true;
				else
				{
					co2 = ibd.SubItemBounds[0].BoundsText;
					io = this.GetContentBounds(this.HScrollBarVisible, this.VScrollBarVisible);
					ignorePartialText = (co2.Left < io.Left || co2.Right > io.Right || co2.Top < io.Top || co2.Bottom > io.Bottom);
				}
			}
			else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.Group) == BetterListViewHitTestLocations.Group && this.ShowToolTipsGroups == true)
			{
				grp = this.HitTestResult.Group;
				e = grp;
				gd = (BetterListViewGroupBounds)((IBetterListViewLayoutElementDisplayable)grp).LayoutBounds.Clone();
				gd.Offset(this.ContentOrigin);
				lst = (BetterListViewToolTipInfoCollection)grp.ToolTips.Clone();
				if (this.SupportsLargeIcons == true && lst.ContainsLocation(BetterListViewToolTipLocation.Client) == false)
					lst.Add(new BetterListViewToolTipInfo(BetterListViewToolTipLocation.Client, this.TruncateToolTipText(grp.Header), true));
				foreach (BetterListViewToolTipInfo item in lst)
					if (item.Location == BetterListViewToolTipLocation.Client)
					{
						co3 = item.Bounds;
						co3.Offset(gd.BoundsInner.Location);
						if (co3.Contains(mp) == true)
						{
							r = item.Bounds;
							info = item;
							break;
						}
					}
				if (info.IsEmpty == true)
				{
					if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.GroupExpandButton) == BetterListViewHitTestLocations.GroupExpandButton && lst.TryGetToolTipInfo(BetterListViewToolTipLocation.ExpandButton, out info) == true)
						r = gd.BoundsExpandButton;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.GroupImage) == BetterListViewHitTestLocations.GroupImage && lst.TryGetToolTipInfo(BetterListViewToolTipLocation.Image, out info) == true)
						r = gd.BoundsImage;
					else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.GroupText) == BetterListViewHitTestLocations.GroupText && lst.TryGetToolTipInfo(BetterListViewToolTipLocation.Text, out info) == true)
						r = gd.BoundsText;
					else
						if (lst.TryGetToolTipInfo(BetterListViewToolTipLocation.Client, out info) == true)
						r = gd.BoundsOuter;
				}

				if (gd.IsTextShrunk == true)
					ignorePartialText = true;
				else
				{
					co2 = gd.BoundsText;
					io = this.GetContentBounds(this.HScrollBarVisible, this.VScrollBarVisible);
					ignorePartialText = (co2.Left < io.Left || co2.Right > io.Right || co2.Top < io.Top || co2.Bottom > io.Bottom);
				}
			}
			else if ((this.HitTestResult.Locations & BetterListViewHitTestLocations.ContentArea) == BetterListViewHitTestLocations.ContentArea)
			{
				// A Client entry is placed relative to ClientRectangleInner and is used only when
				// it holds the mouse. Otherwise the whole inner client rectangle is used.
				if (this.EmptyToolTipInfo.IsEmpty == false)
				{
					eb = this.ClientRectangleInner;
					if (this.EmptyToolTipInfo.Location == BetterListViewToolTipLocation.Client)
					{
						info2 = this.EmptyToolTipInfo;
						to = new Rectangle(eb.Left + info2.Bounds.Left, eb.Top + info2.Bounds.Top, info2.Bounds.Width, info2.Bounds.Height);
						if (to.Contains(mp) == true)
						{
							r = info2.Bounds;
							info = info2;
						}
					}
					if (info.IsEmpty == true)
					{
						r = eb;
						info = this.EmptyToolTipInfo;
					}
					// This is always false here, so an empty-area entry that asks for partial-text
					// visibility never shows.
					ignorePartialText = false;
				}
			}

			ToolTipKey o_ = new ToolTipKey(e, r), o;

			// Tag holds the key of the tooltip last shown. A different key hides that tooltip.
			o = (ToolTipKey)this.toolTip.Tag;
			if (o_ != o)
				this.ResetToolTip();

			if (o.c == true && info.IsEmpty == false)
			{
				// The reset drops the old text and settings. The new key goes into Tag only after
				// the options have been reapplied.
				if (info.ShowOnPartialTextVisibility == false || ignorePartialText == true)
				{
					this.ResetToolTip();
					this.ApplyToolTipOptions();
					this.toolTip.Tag = o_;
					// Empty colors fall back to the shared defaults.
					this.toolTip.BackColor = (info.ToolTipBackColor.IsEmpty ? BetterListViewToolTipInfo.DefaultToolTipBackColor : info.ToolTipBackColor);
					this.toolTip.ForeColor = (info.ToolTipForeColor.IsEmpty ? BetterListViewToolTipInfo.DefaultToolTipForeColor : info.ToolTipForeColor);
					this.toolTip.IsBalloon = info.ToolTipIsBalloon;
					this.toolTip.OwnerDraw = info.ToolTipOwnerDraw;
					this.toolTip.StripAmpersands = info.ToolTipStripAmpersands;
					this.toolTip.ToolTipIcon = info.ToolTipIcon;
					this.toolTip.ToolTipTitle = info.ToolTipTitle;

					this.toolTip.SetToolTip(this, info.Text);
				}
			}
		}
		private void ClearToolTip()
		{
			this.ResetToolTip();
		}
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
		private void ResetToolTip()
		{
			this.toolTip.RemoveAll();
			// This keeps Tag a ToolTipKey, because UpdateToolTip casts it back.
			this.toolTip.Tag = ToolTipKey.Default;
		}
		private void DisposeToolTip()
		{
			// The handlers are detached before the tooltip is disposed.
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
		/// Text shorter than MaximumToolTipTextLength is returned unchanged. Otherwise it is cut to
		/// one character less than the maximum and the resource suffix is appended. With a maximum
		/// of 10, a 10-character text keeps 9 characters plus the suffix. The text must not be
		/// null, and the maximum must be at least 1 once the text reaches it.
		/// </summary>
		private String TruncateToolTipText(String text)
		{
			if (text.Length < this.MaximumToolTipTextLength)
				return text;
			return text.Substring(0, this.MaximumToolTipTextLength - 1) + ResourceStrings.GetString(29706);
		}
		#endregion

		#region external delegates
		private delegate void AutoResizeColumnsDelegate(Dictionary<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle> columns, int extraPadding, Boolean userCode);
		private delegate void EnsureVisibleDelegate(BetterListViewScrollRequest ensureVisibleData, Boolean suppressRefresh);
		#endregion

		internal static class NativeMethods
		{
			/// <summary>
			/// Win32 resource id of the standard hand cursor, for use with LoadCursor.
			/// </summary>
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
