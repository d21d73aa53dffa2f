/*
 * Makes a list view ask for just enough height to show every row and its header, so it can sit
 * inside a scrolling layout without scrolling itself. The measure pass multiplies the number of
 * items by a row height and adds the header's height; the size-request pass simply echoes back
 * whatever space it is offered.
 */
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles
{
    public class AutoHeightListView : ListView
    {
        protected override SizeRequest OnSizeRequest(double widthConstraint, double heightConstraint)
        {
            // The constraints are returned as both the requested and the minimum size, so the
            // control takes all the space offered.
            return new SizeRequest(new Size(widthConstraint, heightConstraint), new Size(widthConstraint, heightConstraint));
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // This 40 by 40 size is the minimum in every case, and the whole result when there is
            // nothing countable to measure.
            Size baseSize = new Size(40, 40);

            // Only sources that implement IList have a Count, so any other source, or a null one,
            // falls back to the base size.
            if (!(ItemsSource is IList itemsSource))
                return new SizeRequest(baseSize);

            double rowHeight = RowHeight;
            double headerHeight = 0;

            // The first realized cell's actual height is used in place of RowHeight once a cell
            // exists.
            if (TemplatedItems?.Count > 0)
                rowHeight = TemplatedItems.ElementAt(0).Height;

            if (Header != null)
                headerHeight = ((VisualElement)Header).Height;

            // Example: 5 items with 44-high rows and a 60-high header request 5 × 44 + 60 = 280.
            // The width is the control's current Width, not the constraint.
            Size request = new Size(Width, itemsSource.Count * rowHeight + headerHeight);

            return new SizeRequest(request, baseSize);
        }
    }
}
