/*
 * Lists products and adds an in-memory print_qty column for the user to fill in. It then sends
 * labels for each row whose quantity is above zero over a serial port. The list comes from
 * ProductTable.GetManageList with the search condition and optional row limit, and each query
 * rebuilds it, which resets all quantities to zero. Port, speed and the blank-first option come
 * from per-PC settings. The printer type comes from this screen's combo and is stored when it
 * changes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using J3Main.BaseClasses;
using J3Main.DbObject;
using J3Main.Modules;
using J3Main.UserControls;

namespace J3Main
{
    /// <summary>
    /// 바코드 인쇄 (탭 화면) : 상품을 찾아 인쇄수량을 넣고, 바코드 인쇄 설정(BarCodePrintSetupWindow, 이 PC의 바코드인쇄_*)의
    /// 통신포트로 라벨을 찍는다. 프린터종류(이 화면의 설정 "프린터종류")는 설정창도 읽는다.
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class BarCodePrintManageUC : MdiChildCommon
    {
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        public BarCodePrintManageUC()
        {
            InitializeComponent();

            Title = "바코드 인쇄";
            m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!LoadedCommon(m_cfgForm))
            {
                Close();
                return;
            }

            // The stored index is restored on load; the SelectionChanged handler does not write it
            // back.
            cmbPrinterType.SelectedIndex = int.Parse(m_cfgForm.GetValue("프린터종류", "0"));
            searchLimitBox.Setting(m_cfgForm);
            ArrayList list = new ArrayList();
            // Search fields offered in the search box; index 0 makes the first one the default.
            list.Add(new SearchManageBox.SearchItem("a.name", "상품명"));
            list.Add(new SearchManageBox.SearchItem("a.code1", "코드"));
            list.Add(new SearchManageBox.SearchItem("a.pce_bcode1", "바코드"));
            searchManageBox.Setting(list, 0, m_cfgForm);

            dataGrid1.SetMjStyle(m_cfgGrid, this);
            dataGrid1.SetColumnTypeNumber("saleprice", GVar.ConfigDB.OptPriceDecNum);
            // Print quantities are whole numbers.
            dataGrid1.SetColumnTypeNumber("print_qty", 0);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!GVar.Auth.CheckAuth(GetType().Name, AuthorityType.VIEW_OR_USE, false, true, true))
            {
                Close();
                return;
            }

            RefreshSheet();
        }

        private void Window_Closing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            ClosingCommon(m_cfgForm);
            dataGrid1.MjSaveLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None) return;

            Button btn = null;
            switch (e.Key)
            {
                case Key.F5: btn = btnQuery; break;
                case Key.F7: btn = btnPrint; break;
                case Key.Escape:
                    // Escape closes the screen only when no cell editor is open.
                    if (dataGrid1.View.ActiveEditor == null) btn = btnClose;
                    break;
            }
            if (btn == null) return;

            ControlsUtil.PerformClick(btn);
            e.Handled = true;
        }

        private void RefreshSheet()
        {
            // The previous table is disposed before the new query replaces it.
            if (m_dtTable != null) m_dtTable.Dispose();
            // An empty search box adds no condition; an unchecked limit box passes 0.
            m_dtTable = ProductTable.GetManageList(GVar.Db, GVar.LoginUser.OfficeCode, 1, searchManageBox.IsEmpty() ? string.Empty : searchManageBox.GetSQL(), 0,
                searchLimitBox.IsChecked ? searchLimitBox.GetIntValue() : 0);
            if (m_dtTable == null) return;

            // The quantity column exists only in memory and starts at 0 for every row.
            m_dtTable.Columns.Add("print_qty", typeof(int));
            foreach (DataRow row in m_dtTable.Rows) row["print_qty"] = 0;
            dataGrid1.ItemsSource = m_dtTable.DefaultView;

            // The no-rows message appears only when a search condition was given.
            if (m_dtTable.Rows.Count == 0 && !searchManageBox.IsEmpty())
                FloatMsg.Show(Properties.Resources.MSG_ROWS_ZERO, this);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            RefreshSheet();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 인쇄수량을 넣은 상품마다 그 수만큼 라벨을 찍는다
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Commits the quantity being typed before the table is filtered.
            dataGrid1.View.CloseEditor();
            DataRow[] rows = (m_dtTable == null) ? new DataRow[0] : m_dtTable.Select("print_qty > 0");
            if (rows.Length == 0)
            {
                MessageBox.Show("인쇄수량을 입력하세요.", "확인");
                return;
            }

            int printType = cmbPrinterType.SelectedIndex;
            // Defaults are COM1 at 9600 when this PC has no setting; if the port cannot open,
            // nothing is printed.
            if (!ModSerialPrint.OpenPortSerial(GVar.ConfigPC.GetValue("바코드인쇄_통신포트", "COM1"), int.Parse(GVar.ConfigPC.GetValue("바코드인쇄_통신속도", "9600"))))
                return;

            try
            {
                // With the blank-first setting on and a printer type other than 1, an empty
                // PrintInit/PrintEnd pair is sent before the real labels.
                if (printType != 1 && GVar.ConfigPC.GetValue("바코드인쇄_첫장공란", false.ToString()) != false.ToString())
                {
                    ModSerialPrint.PrintInit();
                    ModSerialPrint.PrintEnd();
                }
                foreach (DataRow row in rows)
                    ModSerialPrint.PrintLabel(GVar.ConfigPC, printType, row, (int)row["print_qty"]);
            }
            finally
            {
                // The port is closed even if printing throws.
                ModSerialPrint.ClosePortSerial();
            }
            // The count is the number of products sent, not the total number of labels.
            FloatMsg.Show(rows.Length.ToString() + "개 상품의 라벨을 보냈습니다.", this);
        }

        private void btnSetup_Click(object sender, RoutedEventArgs e)
        {
            new BarCodePrintSetupWindow { Owner = Owner }.ShowDialog();
        }

        private void searchManageBox_Query(object sender, EventArgs e)
        {
            RefreshSheet();
        }

        /// <summary>
        /// 프린터종류는 설정창이 읽는다 (1 이면 통신속도와 바코드 종류가 달라진다)
        /// </summary>
        private void cmbPrinterType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection has no removed items, so only a change of an existing selection
            // is stored.
            if (e.RemovedItems.Count > 0)
                m_cfgForm.SetValue("프린터종류", cmbPrinterType.SelectedIndex.ToString());
        }
    }
}
