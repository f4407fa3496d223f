/*
 * Builds a DataGrid family whose pieces each carry their own default style key, so a theme can
 * style the grid, rows, cells, headers and presenters separately. The grid creates RGBDataGridRow
 * containers. RGBDataGridCellsPresenter creates RGBDataGridCell, and
 * RGBDataGridColumnHeadersPresenter creates RGBDataGridColumnHeader. The grid can write 1-based
 * row numbers into row headers as rows load. It can also enter edit mode whenever it gains focus
 * or its current cell changes.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ZalvaNex.Controls
{
    public class RGBDataGrid : DataGrid
    {
        static RGBDataGrid()
        {
            // Points implicit style lookup at this type instead of DataGrid, so a matching style
            // must exist in the theme.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RGBDataGrid),
                new FrameworkPropertyMetadata(typeof(RGBDataGrid)));
        }

        /// <summary>
        /// Off by default; turning it on only affects rows loaded afterwards, since numbering
        /// happens in OnLoadingRow.
        /// </summary>
        public static readonly DependencyProperty ShowRowIndexProperty =
            DependencyProperty.Register("ShowRowIndex", typeof(bool), typeof(RGBDataGrid),
            new PropertyMetadata(false));

        /// <summary>
        /// On by default, so an editable grid starts editing as soon as a cell becomes current.
        /// </summary>
        public static readonly DependencyProperty EditOnCellFocusProperty =
            DependencyProperty.Register("EditOnCellFocus", typeof(bool), typeof(RGBDataGrid),
            new PropertyMetadata(true));

        public RGBDataGrid() : base()
        {
            // Hooks cell changes so keyboard or mouse navigation also triggers BeginEdit, not only
            // the first focus.
            this.CurrentCellChanged += new EventHandler<EventArgs>(RGBDataGrid_CurrentCellChanged);
        }

        /// <summary>
        /// 是否显示行号
        /// </summary>
        public bool ShowRowIndex
        {
            get { return (bool)GetValue(ShowRowIndexProperty); }
            set { SetValue(ShowRowIndexProperty, value); }
        }

        /// <summary>
        /// 当前单元格获取焦点时自动进入编辑模式
        /// </summary>
        public bool EditOnCellFocus
        {
            get { return (bool)GetValue(EditOnCellFocusProperty); }
            set { SetValue(EditOnCellFocusProperty, value); }
        }

        /// <summary>
        /// 加载新行时附加序号标题
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoadingRow(DataGridRowEventArgs e)
        {
            base.OnLoadingRow(e);

            if (ShowRowIndex)
            {
                // Numbers are written only when row headers are visible (Row or All).
                if (HeadersVisibility == DataGridHeadersVisibility.Row || HeadersVisibility == DataGridHeadersVisibility.All)
                {
                    // ItemsSource itself must be a CollectionView, such as a ListCollectionView. A
                    // plain list fails the cast and leaves headers empty.
                    var view = ItemsSource as System.Windows.Data.CollectionView;
                    if (view != null)
                    {
                        // Skips the blank new-item row the grid adds when users may add rows, so
                        // it gets no number.
                        if (e.Row.DataContext != null && e.Row.DataContext.ToString() == "{NewItemPlaceholder}")
                            return;

                        // IndexOf is zero-based, so the third item (index 2) is shown as 3.
                        e.Row.Header = view.IndexOf(e.Row.DataContext) + 1;
                    }
                }
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // A read-only grid never enters edit mode here, whatever EditOnCellFocus says.
            if (!IsReadOnly && EditOnCellFocus)
                BeginEdit();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Makes every row container generated for this grid the styled row type.
            return new RGBDataGridRow();
        }

        private void RGBDataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            if (!IsReadOnly && EditOnCellFocus)
                BeginEdit();
        }
    }

    /// <summary>
    /// A DataGridCell that only swaps in its own default style key. RGBDataGridCellsPresenter
    /// creates it.
    /// </summary>
    public class RGBDataGridCell : DataGridCell
    {
        static RGBDataGridCell()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RGBDataGridCell),
                new FrameworkPropertyMetadata(typeof(RGBDataGridCell)));
        }
    }

    /// <summary>
    /// A DataGridRow with its own default style key, created by RGBDataGrid for each item.
    /// </summary>
    public class RGBDataGridRow : DataGridRow
    {
        static RGBDataGridRow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RGBDataGridRow),
                new FrameworkPropertyMetadata(typeof(RGBDataGridRow)));
        }
    }

    /// <summary>
    /// Generates RGBDataGridCell containers for a row's cells; a row template must use this
    /// presenter for them to appear.
    /// </summary>
    public class RGBDataGridCellsPresenter : DataGridCellsPresenter
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RGBDataGridCell();
        }
    }

    /// <summary>
    /// A DataGridRowHeader with its own default style key.
    /// </summary>
    public class RGBDataGridRowHeader : DataGridRowHeader
    {
        static RGBDataGridRowHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RGBDataGridRowHeader),
                new FrameworkPropertyMetadata(typeof(RGBDataGridRowHeader)));
        }
    }

    /// <summary>
    /// Generates RGBDataGridColumnHeader containers and uses its own default style key.
    /// </summary>
    public class RGBDataGridColumnHeadersPresenter : DataGridColumnHeadersPresenter
    {
        static RGBDataGridColumnHeadersPresenter()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RGBDataGridColumnHeadersPresenter),
                new FrameworkPropertyMetadata(typeof(RGBDataGridColumnHeadersPresenter)));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RGBDataGridColumnHeader();
        }
    }

    /// <summary>
    /// A DataGridColumnHeader with its own default style key, created by
    /// RGBDataGridColumnHeadersPresenter.
    /// </summary>
    public class RGBDataGridColumnHeader : DataGridColumnHeader
    {
        static RGBDataGridColumnHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RGBDataGridColumnHeader),
                new FrameworkPropertyMetadata(typeof(RGBDataGridColumnHeader)));
        }
    }
}
