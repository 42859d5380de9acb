/*
 * Lays out an items control's containers as centred rows of tiles, and creates containers only for
 * the items inside the vertical scroll window. Each measure pass first computes a rectangle for
 * every item, using one measured size per display type string; a change of type starts a new row.
 * It then discards containers outside the visible range and generates the missing ones in index
 * order. Arrange places each live container at its stored rectangle, shifted up by the vertical
 * offset. The panel is its own scroll source: extent, viewport and offset feed the owning
 * ScrollViewer, and each offset change forces a new measure pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Resources;
using Dazzle.Logger;

namespace Dazzle.AppMonitor.WpfUi
{
	public class VirtualizingTilePanel : VirtualizingPanel, IScrollInfo
	{
		/// <summary>
		/// Size the positions were last computed for; resetting it to an empty Size makes the next
		/// CalcItemPositions call recompute them.
		/// </summary>
		private Size lastCalcSize = new Size();
		/// <summary>
		/// Horizontal centring shift already folded into Positions; new rectangles add it, so a
		/// later shift only moves them by the difference.
		/// </summary>
		private double lastLeftMargin = 0;
		/// <summary>
		/// Set by ScrollToTopOfView so that one following request for a negative-infinite offset is
		/// ignored; any other offset clears it.
		/// </summary>
		private bool debounce = false;

		// The positions of all children of this panel
		private readonly IList<Rect> Positions = new List<Rect>();
		/// <summary>
		/// Measured tile size per display type string, filled once per type and not cleared here,
		/// so all items of a type share the size of the first one measured.
		/// </summary>
		private readonly IDictionary<string, Size> Sizes = new Dictionary<string, Size>();
		/// <summary>
		/// Smallest tile height above 20 seen so far, used as the step for line and wheel
		/// scrolling; it stays 1000 until such a tile is measured.
		/// </summary>
		private double TileHeight = 1000;
		private Size _extent = new Size(0, 0);
		private Size _viewport = new Size(0, 0);
		private Point _offset;
		/// <summary>
		/// Item whose scroll request arrived while measure was invalid; ArrangeOverride replays it.
		/// </summary>
		private object _pendScrollToTopOfView;

		public VirtualizingTilePanel()
		{
		}

		public IValueConverter DisplayTypeConverter { get; set; }

		/// <summary>
		/// Gets the display type key from the converter, or an empty string for a null item or when
		/// no converter is set, so such items share one size entry and one row group.
		/// </summary>
		private string GetItemType(Object o)
		{
			if (o == null)
				return "";

			if (DisplayTypeConverter == null)
				return "";

			return (string)DisplayTypeConverter.Convert(o, typeof(string), null, null);
		}

		/// <summary>
		/// Fills Positions with one rectangle per item in item order, and does nothing when
		/// availableSize equals the size of the last run. Tiles flow left to right, and a new row
		/// starts when the type changes or the next tile would pass the available width. Example:
		/// width 1000 and three same-type tiles of 400x200 put the first two at x 0 and 400, and
		/// the third wraps to y 200.
		/// </summary>
		private void CalcItemPositions(Size availableSize)
		{
			if (availableSize == lastCalcSize)
			{
				return;
			}

			using (Tracer.VTP.Block(TraceKind.Enter, "CalcItemPositions"))
			{
				lastCalcSize = availableSize;

				// reset positions
				Positions.Clear();

				ItemsControl itemsOwner = ItemsControl.GetItemsOwner(this);
				ItemCollection items = null;
				if (itemsOwner != null)
					items = itemsOwner.Items;

				if (items != null)
				{
					string lastType = null;
					// arrange in rows
					double offset = 0;

					double yLineStart = 0;
					double yLineHeight = 0;

					double maxWidth = 0;

					for (int i = 0; i < items.Count; i++)
					{
						var type = GetItemType(items[i]);
						Size size;
						if (!Sizes.TryGetValue(type, out size))
						{
							size = MeasureRequiredTileSize(i);
							Sizes[type] = size;
							// Tiles 20 high or less are not taken as the scroll step.
							if (size.Height < TileHeight && size.Height > 20)   //ignore control
								TileHeight = size.Height;
						}

						if (i == 0)
							lastType = type;
						else if (type != lastType)
						{
							// A change of display type starts a new row even when the current row
							// still has room.
							yLineStart += yLineHeight;
							offset = 0;     //reset X
							lastType = type;
						}
						else if (offset + size.Width > availableSize.Width)      //New Row
						{
							yLineStart += yLineHeight;
							offset = 0;     //reset X
						}

						Positions.Add(new Rect(offset + lastLeftMargin, yLineStart, size.Width, size.Height));
						offset += size.Width;
						// Row height is taken from the most recent tile, which fits the row
						// because all tiles of one type share one size.
						yLineHeight = size.Height;
						if (offset > maxWidth)
							maxWidth = offset;
					}

					double yEnd = yLineStart + yLineHeight;
					double yOffset;
					// Content shorter than the available height is centred vertically; e.g. a
					// height of 800 with content ending at 600 moves every tile down 100.
					if (yEnd < availableSize.Height)
					{
						yOffset = (availableSize.Height - yEnd) / 2;
					}
					else
						yOffset = 0;

					// Centres using the available width, or ActualWidth when that is unbounded. For
					// example, a width of 1000 with rows up to 900 wide gives a margin of 50.
					var panelWidth = double.IsPositiveInfinity(availableSize.Width) ? ActualWidth : availableSize.Width;
					var leftMargin = (panelWidth - maxWidth) / 2;
					// Adding the difference from the previous margin gives each rectangle a net
					// shift of leftMargin, since new rectangles already include lastLeftMargin.
					if (leftMargin != lastLeftMargin || yOffset != 0)
					{
						//shift items
						for (int i = 0; i < Positions.Count; i++)
						{
							var pos = Positions[i];
							Positions[i] = new Rect(pos.X + leftMargin - lastLeftMargin, pos.Y + yOffset, pos.Width, pos.Height);
						}
						lastLeftMargin = leftMargin;
					}

					// Extent width is the panel width, and its height ends at the last row
					// including the vertical centring; the scroll owner is told only when the
					// extent changes.
					Size newe = new Size(panelWidth, yLineStart + yOffset + yLineHeight);
					if (newe != _extent)
					{
						_extent = newe;
						if (ScrollOwner != null)
							ScrollOwner.InvalidateScrollInfo();
					}
				}
			}
		}

		/// <summary>
		/// Records the viewport, recomputes positions, finds the visible items for the current
		/// offset and drops containers outside that range. It then walks the generator forward from
		/// the first visible index and inserts each newly realized container at its running index,
		/// which keeps InternalChildren in item order.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			using (Tracer.VTP.Block("VTP MeasureOverrides"))
			{
				UpdateScrollInfo(availableSize);

				CalcItemPositions(availableSize);

				int minDesiredGenerated;
				int maxDesiredGenerated;

				GetVisibleRange(out minDesiredGenerated, out maxDesiredGenerated);
				Tracer.VTP.Trace("Visible range {0}-{1}", minDesiredGenerated, maxDesiredGenerated);

				// get rid of items that are scrolled out of the viewport
				CleanUpItems(minDesiredGenerated, maxDesiredGenerated);

				var InternalChildren = base.InternalChildren;
				var generator = ItemContainerGenerator;

				GeneratorPosition startPos = generator.GeneratorPositionFromIndex(minDesiredGenerated);
				Tracer.VTP.Trace("StartPos = i={0} o={1}", startPos.Index, startPos.Offset);

				Tracer.VTP.Trace("Internal Children.Count = {0}", InternalChildren.Count);
				using (generator.StartAt(startPos, GeneratorDirection.Forward, true))
				{
					var itemIdx = 0;
					for (var i = minDesiredGenerated; i <= maxDesiredGenerated; i++)
					{
						bool isNewlyRealized;
						var child = generator.GenerateNext(out isNewlyRealized) as UIElement;
						Tracer.VTP.Trace("for item={0} nr={1} idx={2}", i, isNewlyRealized, itemIdx);

						// Containers that are already realized keep their place and are not
						// measured again.
						if (isNewlyRealized)
						{
							// figure out if we need to insert the child at the end or somewhere in the middle
							if (itemIdx >= InternalChildren.Count)
							{
								AddInternalChild(child);
							}
							else
							{
								InsertInternalChild(itemIdx, child);
							}
							generator.PrepareItemContainer(child);
							var pos = this.Positions[i];
							// New containers are measured at the tile size computed for their
							// item.
							child.Measure(pos.Size);
						}

						itemIdx++;
					}
				}

				// An infinite size cannot be returned as the desired size, so it is capped at
				// double.MaxValue.
				if (double.IsPositiveInfinity(availableSize.Height))
				{
					availableSize.Height = double.MaxValue;
				}

				if (double.IsPositiveInfinity(availableSize.Width))
				{
					availableSize.Width = double.MaxValue;
				}

				return availableSize;
			}
		}

		/// <summary>
		/// Creates a temporary container for the item at Index, measures it with unbounded space
		/// and takes its desired size. The container is then removed from the generator and is
		/// never added to InternalChildren. The result is a zero size when there is no generator or
		/// no container.
		/// </summary>
		private Size MeasureRequiredTileSize(int Index)
		{
			double maxWidth = 0.0;
			double maxHeight = 0.0;

			using (Tracer.VTP.Block("VTP.MeasureRequiredTileSize idx={0}", Index))
			{
				//set up ItemContainerGenerator at a position
				var internalChildren = base.InternalChildren;
				var generator = ItemContainerGenerator;

				if (generator != null)
				{
					using ((generator as IItemContainerGenerator).StartAt(generator.GeneratorPositionFromIndex(Index), GeneratorDirection.Forward))
					{
						UIElement container = generator.GenerateNext() as UIElement;
						if (container != null)
						{
							generator.PrepareItemContainer(container);
							container.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
							maxWidth = container.DesiredSize.Width;
							maxHeight = container.DesiredSize.Height;
							generator.Remove(generator.GeneratorPositionFromIndex(Index), 1); //needed to get ItemContainerGenerator in the correct state
						}
					}
				}
				return new Size(maxWidth, maxHeight);
			}
		}

		/// <summary>
		/// Arranges each live child at the rectangle of the item that its generator position maps
		/// to, moved up by the vertical offset; the horizontal offset is not applied. A scroll
		/// request queued by ScrollToTopOfView runs here, after layout.
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize)
		{
			using (Tracer.VTP.Block("ArrangeOverrides"))
			{
				Tracer.VTP.Trace("No Children = {0}", Children.Count);

				var generator = this.ItemContainerGenerator;

				UpdateScrollInfo(finalSize);

				// Figure out the coordinates and size of each container and arrange it
				for (var i = 0; i < this.Children.Count; i++)
				{
					var child = this.Children[i];
					var itemIndex = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
					var location = this.Positions[itemIndex];
					Tracer.VTP.Trace("child {0} maps item {1} at position {2}", i, itemIndex, location);
					location.Y = location.Y - this._offset.Y;
					child.Arrange(location);
				}

				if( _pendScrollToTopOfView != null )
				{
					// The field is cleared before the call, so ScrollToTopOfView can queue the
					// item again if measure is still invalid.
					var dummyhack = _pendScrollToTopOfView;
					_pendScrollToTopOfView = null;
					ScrollToTopOfView(dummyhack);
				}

			}
			return finalSize;
		}

		// get rid of items that are scrolled out of the viewport
		private void CleanUpItems(int minDesiredGenerated, int maxDesiredGenerated)
		{
			using (Tracer.VTP.Block("VTP-Cleanup"))
			{
				var children = this.InternalChildren;
				var generator = this.ItemContainerGenerator;

				for (int i = children.Count - 1; i >= 0; i--)
				{
					var childGeneratorPos = new GeneratorPosition(i, 0);
					var itemIndex = generator.IndexFromGeneratorPosition(childGeneratorPos);
					if (itemIndex < minDesiredGenerated || itemIndex > maxDesiredGenerated)
					{
						Tracer.VTP.Trace("Cleanup idx={0} internal idx={1}", itemIndex, i);
						generator.Remove(childGeneratorPos, 1);
						RemoveInternalChildRange(i, 1);
					}
				}
			}
		}

		/// <summary>
		/// Drops the child containers of removed, replaced or moved items, and scrolls to the top
		/// on a reset. It then clears lastCalcSize so that positions are rebuilt, using the current
		/// extent as the available size.
		/// </summary>
		protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
		{
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Move:
					RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
					break;
				case NotifyCollectionChangedAction.Reset:
					if (ScrollOwner != null)
						ScrollOwner.ScrollToTop();
					break;
			}
			lastCalcSize = new Size();
			CalcItemPositions(_extent);
		}

		/// <summary>
		/// The first visible item is the first whose bottom lies below the offset, and the range
		/// then grows while tops stay within offset plus viewport height. Example: offset 300,
		/// viewport 500 and rows 200 high include the rows at y 200, 400, 600 and 800. With no
		/// items the range is 0 to -1, and nothing is generated.
		/// </summary>
		private void GetVisibleRange(
				out int firstVisibleItemIndex,
				out int lastVisibleItemIndex)
		{
			firstVisibleItemIndex = 0;
			lastVisibleItemIndex = Positions.Count - 1;

			for (int i = 0; i < Positions.Count; i++)
			{
				if (Positions[i].Y + Positions[i].Height > _offset.Y)
				{
					firstVisibleItemIndex = i;
					break;
				}
			}

			for (int last = firstVisibleItemIndex; last < Positions.Count; last++)
			{
				if (Positions[last].Y > _offset.Y + _viewport.Height)
					break;
				lastVisibleItemIndex = last;
			}
		}

		/// <summary>
		/// Stores the new viewport and notifies the scroll owner only when the viewport differs
		/// from the stored one.
		/// </summary>
		private void UpdateScrollInfo(Size availableSize)
		{
			if (availableSize != this._viewport)
			{
				this._viewport = availableSize;
				if (this.ScrollOwner != null)
				{
					this.ScrollOwner.InvalidateScrollInfo();
				}
			}
		}

		#region IScrollInfo Members
		public ScrollViewer ScrollOwner { get; set; }

		public bool CanHorizontallyScroll { get; set; }
		public bool CanVerticallyScroll { get; set; }

		public double HorizontalOffset
		{
			get { return this._offset.X; }
		}

		public double VerticalOffset
		{
			get { return this._offset.Y; }
		}

		public double ExtentHeight
		{
			get { return this._extent.Height; }
		}

		public double ExtentWidth
		{
			get { return this._extent.Width; }
		}

		public double ViewportHeight
		{
			get { return this._viewport.Height; }
		}

		public double ViewportWidth
		{
			get { return this._viewport.Width; }
		}

		/// <summary>
		/// Line and wheel scrolling move by one tile height, and the horizontal variants below
		/// reuse the vertical ones.
		/// </summary>
		public void LineUp()
		{
			SetVerticalOffset(VerticalOffset - TileHeight);
		}

		public void LineDown()
		{
			SetVerticalOffset(VerticalOffset + TileHeight);
		}

		public void PageUp()
		{
			SetVerticalOffset(VerticalOffset - _viewport.Height);
		}

		public void PageDown()
		{
			SetVerticalOffset(VerticalOffset + _viewport.Height);
		}

		public void MouseWheelUp()
		{
			SetVerticalOffset(VerticalOffset - TileHeight);
		}

		public void MouseWheelDown()
		{
			SetVerticalOffset(VerticalOffset + TileHeight);
		}
		public void LineLeft()
		{
			LineUp();
		}

		public void LineRight()
		{
			LineDown();
		}

		public Rect MakeVisible(Visual visual, Rect rectangle)
		{
			return new Rect();
		}

		public void MouseWheelLeft()
		{
			MouseWheelUp();
		}

		public void MouseWheelRight()
		{
			MouseWheelDown();
		}

		public void PageLeft()
		{
			PageUp();
		}

		public void PageRight()
		{
			PageDown();
		}

		public void SetHorizontalOffset(double offset)
		{
		}

		/// <summary>
		/// Clamps the offset to the range 0 through extent minus viewport, or to 0 when all content
		/// fits. It then invalidates measure so that the visible range is regenerated. Example:
		/// extent 2000 and viewport 600 turn a request of 1800 into 1400.
		/// </summary>
		public void SetVerticalOffset(double offset)
		{
			Tracer.VTP.Trace("Set VOffset to {0}", offset);

			if (offset == double.NegativeInfinity && debounce)   //Work around controls autoscrolling when "focused"
			{
				Tracer.VTP.Trace("Debounce");
				return;
			}
			debounce = false;

			if (offset < 0 || this._viewport.Height >= this._extent.Height)
			{
				offset = 0;
			}
			else
			{
				if (offset + this._viewport.Height >= this._extent.Height)
				{
					offset = this._extent.Height - this._viewport.Height;
				}
			}

			this._offset.Y = offset;

			if (this.ScrollOwner != null)
			{
				this.ScrollOwner.InvalidateScrollInfo();
			}

			// Force us to realign ourselves.
			this.InvalidateMeasure();
		}
		#endregion
		/// <summary>
		/// Scrolls so the item's row top sits at the viewport top, using Positions from the last
		/// measure. While measure is invalid the request is stored for ArrangeOverride instead. A
		/// null item scrolls to 0, and an item not in the list is ignored. Afterwards debounce
		/// makes the next negative-infinite offset request do nothing.
		/// </summary>
		internal void ScrollToTopOfView(object item)
		{
			if (!IsMeasureValid)
			{
				_pendScrollToTopOfView = item;
				return;
			}

			if( item == null )
			{
				SetVerticalOffset(0);
				return;
			}

			using (Tracer.VTP.Block("ScrollToTop " + (item?.ToString())))
			{
				ItemsControl itemsOwner = ItemsControl.GetItemsOwner(this);
				if (itemsOwner == null)
					return;

				ItemCollection items = itemsOwner.Items;
				if (items == null)
					return;

				int idx = items.IndexOf(item);
				if (idx < 0)
					return;

				var debugObj = items[idx];

				var po = Positions[idx];
				double yoffset = po.Y;
				Tracer.VTP.Trace("Item offset {0}",yoffset);
				SetVerticalOffset(yoffset);
				debounce = true;
			}
		}
	}
}
