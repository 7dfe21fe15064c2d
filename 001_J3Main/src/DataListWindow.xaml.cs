/*
 * Shows a caller-supplied DataTable in a DevExpress grid and lets the user pick one row, whose
 * "fullpath" value is returned through selectedfileName. The caller sets m_dtTable before the
 * window renders and reads selectedfileName after it closes. Both the OK button and a row
 * double-click read the focused row and close the window.
 */
using DevExpress.Xpf.Grid;
using MjLib;
using System.Data;
using System.Windows;

namespace J3Main
{
    public partial class DataListWindow : System.Windows.Window
    {
        /// <summary>
        /// Must be assigned before the window renders; if it is null the grid stays empty.
        /// </summary>
        public System.Data.DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;
        /// <summary>
        /// Stays empty if the window closes without a confirmed row.
        /// </summary>
        public string selectedfileName = string.Empty;

        public DataListWindow()
        {
            InitializeComponent();
        }

        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            if (m_dtTable != null)
            {
                // Clears any sort on the default view, so rows appear in table order.
                m_dtTable.DefaultView.Sort = "";

                dataGrid1.ItemsSource = m_dtTable;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // If the focused handle yields no DataRowView, the click is ignored and the window
            // stays open.
            int rowIndex = dataGrid1.View.FocusedRowHandle;
            var selectedrow = dataGrid1.GetRow(rowIndex) as DataRowView;
            if (selectedrow == null)
                return;

            // Requires the table to have a "fullpath" column.
            selectedfileName = selectedrow.Row["fullpath"].ToString();

            this.Close();
        }

        private void dataview_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            int rowIndex = dataGrid1.View.FocusedRowHandle;
            var selectedrow = dataGrid1.GetRow(rowIndex) as DataRowView;
            if (selectedrow == null)
                return;

            selectedfileName = selectedrow.Row["fullpath"].ToString();

            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A false result closes the window before it can be used.
            if (InitControls() == false)
            {
                this.Close();
                return;
            }
        }

        private bool InitControls()
        {
            return true;
        }
    }
}
