/*
 * Subscribes the control's buttons, radio buttons, combo boxes, check box, expander and grid to
 * handler methods named after each control and event.
 */
using System.Windows.Controls;

using MjLib;
using MjLib.DB;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace J3Main
{
    /// <summary>
    /// 세금계산서를 조회한다
    /// </summary>
    /// 
    public partial class ReceiveTaxManageUC : MdiChildCommon
    {
        /// <summary>
        /// Each line adds a handler with +=, so calling this twice runs every handler twice per
        /// event; it must run once, after the named controls exist.
        /// </summary>
        private void ConnectEvents()
        {
            btnQuery.Click += btnQuery_Click;
            btnClose.Click += btnClose_Click;
            btnPrint.Click += btnPrint_Click;
            btnSetupPrint.Click += btnSetupPrint_Click;
            btnDel.Click += btnDel_Click;
            btnExcel.Click += btnExcel_Click;
            btnETaxManage_Nts.Click += btnETaxManage_Nts_Click;
            btnETaxManage_Email.Click += btnETaxManage_Email_Click;
            // Radio buttons use Click, not Checked, so handlers run on a user click, even on the
            // selected option, but not when code sets IsChecked.
            rdoRePrn_Take.Click += rdoRePrn_Take_Click;
            rdoRePrn_Stand.Click += rdoRePrn_Stand_Click;
            // SelectionChanged also fires when code changes the selection, so setting these combo
            // boxes programmatically runs their handlers.
            cmbOffice.SelectionChanged += cmbOffice_SelectionChanged;
            rdoVat_Total.Click += rdoVat_Total_Click;
            rdoVat_Tax.Click += rdoVat_Tax_Click;
            rdoVat_Free.Click += rdoVat_Free_Click;
            rdoVat_Zero.Click += rdoVat_Zero_Click;
            chkAutoSn.Click += chkAutoSn_Click;
            expander1.Collapsed += expander1_Collapsed;
            expander1.Expanded += expander1_Expanded;
            cmbGroup1.SelectionChanged += cmbGroup1_SelectionChanged;
            cmbGroup2.SelectionChanged += cmbGroup2_SelectionChanged;
            cmbGroup3.SelectionChanged += cmbGroup3_SelectionChanged;
            CmbUserType.SelectionChanged += CmbUserType_SelectionChanged;
            cmb0Skip.SelectionChanged += cmb0Skip_SelectionChanged;
            rdoPrnType_Sum.Click += rdoPrnType_Sum_Click;
            rdoPrnType_Detail.Click += rdoPrnType_Detail_Click;
            rdoPrnType_Product.Click += rdoPrnType_Product_Click;
            rdoPrnType_Dealnum.Click += rdoPrnType_Dealnum_Click;
            rdoGrid_Sum.Click += rdoGrid_Sum_Click;
            rdoGrid_Detail.Click += rdoGrid_Detail_Click;
            rdoVatType_Empty.Click += rdoVatType_Empty_Click;
            rdoVatType_In.Click += rdoVatType_In_Click;
            rdoVatType_Out.Click += rdoVatType_Out_Click;
            dataGrid1_Select.CurrentColumnChanged += dataGrid1_Select_CurrentColumnChanged;
            // The grid's cell events come from dataview_select, and ShowingEditor runs before a
            // cell editor opens.
            dataview_select.CellValueChanged += dataview_select_CellValueChanged;
            dataview_select.ShowingEditor += dataview_select_ShowingEditor;
        }
    }
}
