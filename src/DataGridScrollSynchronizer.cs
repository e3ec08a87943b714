/*
 * Keeps two DataGrids at the same vertical scroll offset. Each grid's ScrollChanged goes to
 * Synchronize with that grid as the source, and Synchronize moves the other grid's ScrollViewer
 * when the offsets differ. Nothing is synchronized unless Direction is Vertical.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DataGuitarist
{
    /// <summary>
    /// 2つのDataGridのスクロール位置を同期させる（どちらをスクロールしても、もう一方を同じ位置にする）
    /// </summary>
    public class DataGridScrollSynchronizer
    {
        private readonly DataGrid m_cDataGrid1;
        private readonly DataGrid m_cDataGrid2;

        public SynchronizeDirection Direction { get; set; }

        public DataGridScrollSynchronizer(DataGrid in_cDataGrid1, DataGrid in_cDataGrid2)
        {
            m_cDataGrid1 = in_cDataGrid1;
            m_cDataGrid2 = in_cDataGrid2;
            // ScrollChanged is a routed event, so these handlers also hear ScrollViewers inside
            // the grid, such as the one in an edited cell; Synchronize filters those out.
            m_cDataGrid1.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(DataGrid1_ScrollChanged));
            m_cDataGrid2.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(DataGrid2_ScrollChanged));
        }

        private void DataGrid1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            Synchronize(m_cDataGrid1, e, m_cDataGrid2);
        }

        private void DataGrid2_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            Synchronize(m_cDataGrid2, e, m_cDataGrid1);
        }

        /// <summary>
        /// 元のDataGrid自身のスクロールだけを同期させる（編集中のセルのスクロールは対象外）
        /// </summary>
        private void Synchronize(DataGrid in_cSource, ScrollChangedEventArgs e, DataGrid in_cTarget)
        {
            // A change with VerticalChange 0, such as a purely horizontal scroll, is skipped.
            if (SynchronizeDirection.Vertical == Direction && 0 != e.VerticalChange && e.OriginalSource == GetScrollViewer(in_cSource))
            {
                ScrollViewer l_cScroll = GetScrollViewer(in_cTarget);
                // Moving the target raises its own ScrollChanged, which calls back here with the
                // roles swapped; because the offsets now match, that echo ends without scrolling
                // again.
                if (null != l_cScroll && l_cScroll.VerticalOffset != e.VerticalOffset)
                {
                    l_cScroll.ScrollToVerticalOffset(e.VerticalOffset);
                }
            }
        }

        /// <summary>
        /// DataGridのテンプレートは Border の中に ScrollViewer を持つ
        /// </summary>
        private static ScrollViewer GetScrollViewer(DataGrid in_cDataGrid)
        {
            Decorator l_cBorder = VisualTreeHelper.GetChild(in_cDataGrid, 0) as Decorator;
            return (null != l_cBorder) ? l_cBorder.Child as ScrollViewer : null;
        }
    }
}
