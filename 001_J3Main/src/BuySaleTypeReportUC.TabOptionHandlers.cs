/*
 * Handles the option controls on this report's tabs. Each summary-type combo changes which columns
 * of its grid are shown and in what order, saves its selected index through m_cfgForm, and reruns
 * the report by simulating a click on btnQuery. The sorting combos save their index, and some of
 * them also rerun the query. Every selection handler ignores events with no removed items.
 * RefreshSheetFromCustomerBalance lets outside code set the customer, date range and office. When
 * the screen is hidden, it stores the office and a refresh flag in fields instead of querying.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using J3Main.Modules;
using MjLib;
using MjWpfForms;

namespace J3Main
{
public partial class BuySaleTypeReportUC : MdiChildCommon
{
    private void cmbSumType2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // RemovedItems is empty when nothing was selected before, as on the combo's first
        // selection, so that case neither changes columns, saves nor requeries.
        if (e.RemovedItems.Count == 0) return;

        // Index 0 hides all four optional columns, leaving only the grid's base columns.
        if (cmbSumType2.SelectedIndex == 0) // 상품별
        {
            dataGrid2.Columns["comp_alias"].Visible = false;
            dataGrid2.Columns["comp_name"].Visible = false;
            dataGrid2.Columns["price"].Visible = false;
            dataGrid2.Columns["dealdate"].Visible = false;
        }
        else if (cmbSumType2.SelectedIndex == 1) // 거래처별
        {
            // Index 1 puts comp_alias and comp_name at positions 2 and 3, right after the first
            // two visible columns.
            dataGrid2.Columns["comp_alias"].Visible = true;
            dataGrid2.Columns["comp_alias"].VisibleIndex = 2;
            dataGrid2.Columns["comp_name"].Visible = true;
            dataGrid2.Columns["comp_name"].VisibleIndex = 3;
            dataGrid2.Columns["price"].Visible = false;
            dataGrid2.Columns["dealdate"].Visible = false;
        }
        else if (cmbSumType2.SelectedIndex == 2 || cmbSumType2.SelectedIndex == 3) // 일별, 월별
        {
            // Indexes 2 and 3 share one layout: only dealdate is shown, at position 3.
            dataGrid2.Columns["comp_alias"].Visible = false;
            dataGrid2.Columns["comp_name"].Visible = false;
            dataGrid2.Columns["price"].Visible = false;
            dataGrid2.Columns["dealdate"].Visible = true;
            dataGrid2.Columns["dealdate"].VisibleIndex = 3;
        }
        else if (cmbSumType2.SelectedIndex == 4) // 단가별
        {
            dataGrid2.Columns["comp_alias"].Visible = false;
            dataGrid2.Columns["comp_name"].Visible = false;
            dataGrid2.Columns["price"].Visible = true;
            dataGrid2.Columns["price"].VisibleIndex = 3;
            dataGrid2.Columns["dealdate"].Visible = false;
        }
        else
        {
            // Every index above 4 lands here. Date and price both show, dealdate at 3 and price at
            // 4, so the date comes first.
            dataGrid2.Columns["comp_alias"].Visible = false;
            dataGrid2.Columns["comp_name"].Visible = false;
            dataGrid2.Columns["price"].Visible = true;
            dataGrid2.Columns["price"].VisibleIndex = 4;
            dataGrid2.Columns["dealdate"].Visible = true;
            dataGrid2.Columns["dealdate"].VisibleIndex = 3;
        }

        // The index is saved as its decimal string, e.g. "4", before the query reruns with the new
        // column layout.
        m_cfgForm.SetValue("유형별매출현황_상품별집계구분", cmbSumType2.SelectedIndex.ToString());
        ControlsUtil.PerformClick(btnQuery);
    }

    private void cmbOrderBy2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (e.RemovedItems.Count == 0) return;

        // A sort change here only saves the index and does not requery, so the new order is seen
        // only on the next query.
        m_cfgForm.SetValue("유형별매출현황_상품별정렬구분", cmbOrderBy2.SelectedIndex.ToString());
    }

    private void cmbSumType3_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (e.RemovedItems.Count == 0) return;

        // There is no fallback branch, so an index outside 0 to 3 leaves the columns as they were
        // but is still saved and queried.
        if (cmbSumType3.SelectedIndex == 0) // 업체별
        {
            dataGrid3.Columns["prod_name"].Visible = false;
            dataGrid3.Columns["norm"].Visible = false;
            dataGrid3.Columns["unit"].Visible = false;
            dataGrid3.Columns["dealdate"].Visible = false;
        }
        else if (cmbSumType3.SelectedIndex == 1) // 상품별
        {
            // Index 1 shows prod_name, norm and unit at positions 2, 3 and 4.
            dataGrid3.Columns["prod_name"].Visible = true;
            dataGrid3.Columns["prod_name"].VisibleIndex = 2;
            dataGrid3.Columns["norm"].Visible = true;
            dataGrid3.Columns["norm"].VisibleIndex = 3;
            dataGrid3.Columns["unit"].Visible = true;
            dataGrid3.Columns["unit"].VisibleIndex = 4;
            dataGrid3.Columns["dealdate"].Visible = false;
        }
        else if (cmbSumType3.SelectedIndex == 2 || cmbSumType3.SelectedIndex == 3) // 일별, 월별
        {
            dataGrid3.Columns["prod_name"].Visible = false;
            dataGrid3.Columns["norm"].Visible = false;
            dataGrid3.Columns["unit"].Visible = false;
            dataGrid3.Columns["dealdate"].Visible = true;
            // dealdate takes position 2, the slot prod_name uses in the product layout; the two
            // are never visible together.
            dataGrid3.Columns["dealdate"].VisibleIndex = 2;
        }

        m_cfgForm.SetValue("유형별매출현황_업체별집계구분", cmbSumType3.SelectedIndex.ToString());
        ControlsUtil.PerformClick(btnQuery);
    }

    private void cmbOrderBy3_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (e.RemovedItems.Count == 0) return;

        // Like cmbOrderBy2, this only saves the index and does not rerun the query.
        m_cfgForm.SetValue("유형별매출현황_업체별정렬구분", cmbOrderBy3.SelectedIndex.ToString());
    }

    private void cmbSumType4_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (e.RemovedItems.Count == 0) return;

        // Indexes 0 and 1 share one layout, and so do 2 and 5. The product columns sit at 3 to 5,
        // one slot later than in dataGrid3.
        if (cmbSumType4.SelectedIndex == 0 || cmbSumType4.SelectedIndex == 1) // 집계, 업체별
        {
            dataGrid4.Columns["prod_name"].Visible = false;
            dataGrid4.Columns["norm"].Visible = false;
            dataGrid4.Columns["unit"].Visible = false;
            dataGrid4.Columns["dealdate"].Visible = false;
        }
        else if (cmbSumType4.SelectedIndex == 2 || cmbSumType4.SelectedIndex == 5) // 상품별, 업체/상품별
        {
            dataGrid4.Columns["prod_name"].Visible = true;
            dataGrid4.Columns["prod_name"].VisibleIndex = 3;
            dataGrid4.Columns["norm"].Visible = true;
            dataGrid4.Columns["norm"].VisibleIndex = 4;
            dataGrid4.Columns["unit"].Visible = true;
            dataGrid4.Columns["unit"].VisibleIndex = 5;
            dataGrid4.Columns["dealdate"].Visible = false;
        }
        else if (cmbSumType4.SelectedIndex == 3 || cmbSumType4.SelectedIndex == 4) // 일별, 월별
        {
            dataGrid4.Columns["prod_name"].Visible = false;
            dataGrid4.Columns["norm"].Visible = false;
            dataGrid4.Columns["unit"].Visible = false;
            dataGrid4.Columns["dealdate"].Visible = true;
            // For indexes 3 and 4, dealdate reuses position 3, which prod_name holds in the
            // product layout. An index above 5 changes no columns.
            dataGrid4.Columns["dealdate"].VisibleIndex = 3;
        }

        m_cfgForm.SetValue("유형별매출현황_담당별집계구분", cmbSumType4.SelectedIndex.ToString());
        ControlsUtil.PerformClick(btnQuery);
    }
        
    private void chkTradeStop_Click(object sender, RoutedEventArgs e)
    {
        // IsChecked is a bool?, so the stored text is "True", "False", or an empty string when it
        // is null. Nothing is requeried here.
        m_cfgForm.SetValue("거래중지숨김", chkTradeStop.IsChecked.ToString());
    }

    private void radioPrice_Click(object sender, RoutedEventArgs e)
    {
        // Only reruns the query; nothing about the radio button is saved here.
        ControlsUtil.PerformClick(btnQuery);
    }

    private void chkIncVat_Click(object sender, RoutedEventArgs e)
    {
        // Like radioPrice, this requeries without saving the checkbox state.
        ControlsUtil.PerformClick(btnQuery);
    }

    private void cmbSumType5_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (e.RemovedItems.Count == 0) return;

        // Each case shows the key column for its grouping and moves it to the front at
        // VisibleIndex 0. An index outside 0 to 3 changes no columns.
        switch (cmbSumType5.SelectedIndex)
        {
            case 0: // 구분
                dataGrid5.Columns["cate_remarks"].Visible = true;

                // Index 0 orders three columns explicitly: code1 first, cate_remarks second and
                // tot_amt third.
                dataGrid5.Columns["code1"].VisibleIndex = 0;
                dataGrid5.Columns["cate_remarks"].VisibleIndex = 1;
                dataGrid5.Columns["tot_amt"].VisibleIndex = 2;
                break;
            case 1: // 담당
                dataGrid5.Columns["charge_name"].Visible = true;
                dataGrid5.Columns["charge_name"].VisibleIndex = 0;
                break;
            case 2: // 거래처
                dataGrid5.Columns["comp_name"].Visible = true;
                dataGrid5.Columns["comp_name"].VisibleIndex = 0;
                break;
            case 3: // 상품
                dataGrid5.Columns["prod_name"].Visible = true;
                dataGrid5.Columns["norm"].Visible = true;

                // For index 3, prod_name goes to position 0 and norm to position 1.
                dataGrid5.Columns["prod_name"].VisibleIndex = 0;
                dataGrid5.Columns["norm"].VisibleIndex = 1;
                break;
        }

        m_cfgForm.SetValue("유형별매출현황_월별집계구분", cmbSumType5.SelectedIndex.ToString());
        ControlsUtil.PerformClick(btnQuery);
    }

    private void cmbOrderBy5_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (e.RemovedItems.Count == 0) return;

        // Unlike cmbOrderBy2 and cmbOrderBy3, this sort combo also reruns the query.
        m_cfgForm.SetValue("유형별매출현황_월별정렬구분", cmbOrderBy5.SelectedIndex.ToString());
        ControlsUtil.PerformClick(btnQuery);
    }

    public void RefreshSheetFromCustomerBalance(string _code, string _cname, bool _Visible, string _ocode, DateTime _dtpDate1, DateTime _dtpDate2)
    {
        // Fills the customer finder with the given code and name before the dates are set.
        fbCustomersBuy.SetTextCode(_code, _cname);

        this.dtpDate.SelectedDate1 = _dtpDate1;
        this.dtpDate.SelectedDate2 = _dtpDate2;

        // When _Visible is true, the office is selected and the query runs at once. Otherwise only
        // m_ocode and m_bRefresh are set and no query runs here.
        if (_Visible)
        {
            this.cmbOffice.SelectedValue = _ocode;

            ControlsUtil.PerformClick(btnQuery);
        }
        else
        {
            this.m_ocode    = _ocode;
            this.m_bRefresh = true;
        }
    }

    private void cmbOrderBy6_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (e.RemovedItems.Count == 0) return;

        // cmbOrderBy6, cmbOrderBy7 and cmbOrderBy8 each save under their own key and then requery.
        m_cfgForm.SetValue("유형별매출현황_소분류별정렬구분", cmbOrderBy6.SelectedIndex.ToString());
        ControlsUtil.PerformClick(btnQuery);
    }

    private void cmbOrderBy7_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (e.RemovedItems.Count == 0) return;

        m_cfgForm.SetValue("유형별매출현황_소분류/거래처별정렬구분", cmbOrderBy7.SelectedIndex.ToString());
        ControlsUtil.PerformClick(btnQuery);
    }

    private void cmbOrderBy8_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (e.RemovedItems.Count == 0) return;

        m_cfgForm.SetValue("유형별매출현황_지역/그룹별정렬구분", cmbOrderBy8.SelectedIndex.ToString());
        ControlsUtil.PerformClick(btnQuery);
    }

    private void expander1_Collapsed(object sender, System.Windows.RoutedEventArgs e)
    {
        // Collapsed and Expanded both write the same key from IsExpanded, so the saved value
        // follows whichever way the expander is toggled.
        this.m_cfgForm.SetValue("expander1", this.expander1.IsExpanded.ToString());
    }

    private void expander1_Expanded(object sender, System.Windows.RoutedEventArgs e)
    {
        this.m_cfgForm.SetValue("expander1", this.expander1.IsExpanded.ToString());
    }

    private void chkExcludeNotManaged_Click(object sender, System.Windows.RoutedEventArgs e)
    {
    }

    private void chkIncludeZero_Click(object sender, System.Windows.RoutedEventArgs e)
    {
    }

    private void cmbGroupDetail_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (e.RemovedItems.Count == 0) return;

        // Index 0 shows dataGrid8 and any other index shows dataGrid9. Exactly one of the two
        // grids is visible after a change.
        if (cmbGroupDetail.SelectedIndex == 0)  // 총합만
        {
            dataGrid8.Visibility = System.Windows.Visibility.Visible;
            dataGrid9.Visibility = System.Windows.Visibility.Collapsed;
        }
        else
        {
            dataGrid8.Visibility = System.Windows.Visibility.Collapsed;
            dataGrid9.Visibility = System.Windows.Visibility.Visible;
        }

        // The grid switch happens before the index is saved and the query rerun.
        m_cfgForm.SetValue("유형별매출현황_지역/그룹별집계구분", cmbGroupDetail.SelectedIndex.ToString());
        ControlsUtil.PerformClick(btnQuery);
    }
}
}
