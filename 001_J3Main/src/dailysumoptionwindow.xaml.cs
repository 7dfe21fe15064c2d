/*
 * A WPF dialog edits the options for a daily summary printout: two check boxes and the column
 * widths of a print grid. On load it reads both flags and one width per column from the form
 * config manager, defaulting to "False" and 100. Saving writes the flags, the grid layout and each
 * column's actual width back, then closes the dialog with DialogResult true. Closing without
 * saving after a check box click asks for confirmation, and once closing goes ahead the grid is
 * exposed through printGrid for the caller.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using DevExpress.XtraPrinting;
using J3Main.Modules;
using J3Main.Properties;
using MjLib;
using MjWpfControls;
using MjWpfForms;

namespace J3Main
{
    [DesignTimeVisible(false)]
    public partial class DailySumOptionWindow : Window
    {
        IConfigManager m_cfgForm = null;
        public IConfigManager m_cfgGrid = null;

        public MjDataGrid printGrid;

        /// <summary>
        /// These mirror the check boxes; isModified is set only by their clicks and cleared on
        /// save, so column width changes alone never trigger the unsaved prompt.
        /// </summary>
        bool isCheckedNotAddTransfer;
        bool isCheckedShareView;
        bool isModified;

        public DailySumOptionWindow( IConfigManager cfgForm, IConfigManager cfgGrid )
        {
            InitializeComponent();
            m_cfgForm = cfgForm;
            m_cfgGrid = cfgGrid;
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // bool.Parse throws unless the stored text is "True" or "False" in any letter case.
            chkNotAddTransfer.IsChecked = isCheckedNotAddTransfer = bool.Parse( m_cfgForm.GetValue("일계표(일반)_대체자료제외", "False") );
            chkShareView.IsChecked = isCheckedShareView = bool.Parse( m_cfgForm.GetValue("일계표(일반)_타사업장내역보기", "False") );

            //공통그리드서식만 적용하고 , Topglobal 설정 , Dispose를 해주지 않는다.
            gridPrint.SetMjStyle(m_cfgGrid, this, MjDataGrid.MjDataGridStyle.Default, MjDataGrid.CustomSummaryType.None, true);

            // Width keys are numbered from 1, so column 0 reads the key ending in "1".
            for (int i = 0; i < gridPrint.Columns.Count; i++)
            {
                gridPrint.Columns[i].Width =
                    double.Parse(m_cfgForm.GetValue("일계표(일반)_칼럼길이" + (i + 1), "100"));
            }
        }
        #region UnLoaded

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // DialogResult is true only after a successful save, so the prompt appears only on
            // other closes.
            if (DialogResult != true)
            {
                if (isModified)
                {
                    if (MsgBox.ShowYesNo(this,
                            Properties.Resources.MSG_NOT_SAVED_CLOSE, ApplicationDetails.ProductName) == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            // This is reached only when the close was not cancelled.
            printGrid = this.gridPrint;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // Only a bare F2 triggers save; F2 with a modifier key is left to other
                    // handlers.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnSave);
                        e.Handled = true;
                    }
                    break;
            }
        }

        #endregion

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            m_cfgForm.SetValue("일계표(일반)_대체자료제외", chkNotAddTransfer.IsChecked.ToString());
            m_cfgForm.SetValue("일계표(일반)_타사업장내역보기", chkShareView.IsChecked.ToString());
            gridPrint.MjSaveLayout();

            for (int i = 0; i < gridPrint.Columns.Count; i++)
            {
                m_cfgForm.SetValue("일계표(일반)_칼럼길이" + (i + 1),
                    gridPrint.Columns[i].ActualWidth.ToString());
            }

            isModified = false;
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, Owner);

            // Setting DialogResult closes the window, which runs Window_Closing with the prompt
            // skipped.
            DialogResult = true;
        }

        private void btnInitColWidth_Click(object sender, RoutedEventArgs e)
        {
            gridPrint.RestoreDefaultLayout();            
        }

        private void chkNotAddTransfer_Click(object sender, RoutedEventArgs e)
        {
            // Records the new state and marks the options as unsaved.
            isCheckedNotAddTransfer = ((CheckBox)(sender)).IsChecked.Value;
            isModified = true;
        }

        private void chkShareView_Click(object sender, RoutedEventArgs e)
        {
            isCheckedShareView = ((CheckBox)(sender)).IsChecked.Value;
            isModified = true;
        }   
    }
}
