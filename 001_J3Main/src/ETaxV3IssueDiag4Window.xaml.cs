/*
 * Shows a tax invoice record that the caller passes in as a DataTable, likely in a dialog. The
 * constructor loads the form's user config and then the grid config keyed by that form's ID. On
 * load, the common window setup runs first, then the grid columns are formatted, and then
 * RefreshSheet binds every row to the grid and fills the header fields from the first row only.
 * btnSelect_Click sets DialogResult to true.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MjLib;
using MjLib.DB;

namespace J3Main
{
  /// <summary>
  /// ETaxV3IssueDiag4Window.xaml에 대한 상호 작용 논리
  /// </summary>
  public partial class ETaxV3IssueDiag4Window : Window
  {
    private IConfigManager m_cfgForm;
    private IConfigManager m_cfgGrid;

    private DataTable m_dtTable;
        
    public ETaxV3IssueDiag4Window(DataTable _m_dtTable)
    {
      InitializeComponent();

      m_cfgForm = GMod.GetUserConfig(this.GetType().Name, (int)IConfigManager.ConfigType.Form);
      // The grid config is looked up by the form config's ID, so m_cfgForm must be assigned before
      // this line.
      m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

      m_dtTable = _m_dtTable;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // If the shared load routine rejects the window, it closes before the grid is set up or any
      // data is shown.
      if (!GMod.WindowLoadedCommon(this, m_cfgForm))
      {
        Close();
        return;
      }
      InitSpread();

      // A null table means the caller's query failed, so the grid is configured but left empty.
      if (m_dtTable == null) {
        MessageBox.Show("데이터조회시 오류가 발생하였습니다!", "확인");
        return;
      }

      RefreshSheet();
    }

    private void InitSpread()
    {
      
      dataGrid1.SetMjStyle(m_cfgGrid, this, MjWpfControls.MjDataGrid.MjDataGridStyle.RowNumberCheckBox, MjWpfControls.MjDataGrid.CustomSummaryType.DataCount);

      // Quantity uses its own decimal setting, while price, supply amount and VAT share the price
      // decimal setting.
      dataGrid1.SetColumnTypeNumber("qty", GVar.ConfigDB.OptQtyDecNum, true, false, true);
      dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, true, false, true);
      dataGrid1.SetColumnTypeNumber("sup_amt", GVar.ConfigDB.OptPriceDecNum, true, false, true);
      dataGrid1.SetColumnTypeNumber("vat", GVar.ConfigDB.OptPriceDecNum, true, false, true);

    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      GMod.WindowClosingCommon(this, m_cfgForm);
    }

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {

    }

    private void Window_ContentRendered(object sender, EventArgs e)
    {

    }


    private void RefreshSheet()
    {
      dataGrid1.ItemsSource = m_dtTable;

      string s_value;
      // Every header field reads from the first row, so the table must hold at least one row.
      var row = m_dtTable.Rows[0];

      s_value = string.Empty;
      s_value = row["changebillappv"].ToString();
      if (s_value != "") {
        // A non-empty approval number is expected to be 24 characters and is split into three
        // groups of 8, giving "xxxxxxxx-xxxxxxxx-xxxxxxxx".
        s_value = s_value.Substring(0, 8) + "-" + s_value.Substring(8, 8) + "-" + s_value.Substring(16, 8);
      }
      LabTaxCngAPPV.Content = s_value;

      s_value = string.Empty;
      s_value = row["o_comp_sn"].ToString();
      if (s_value != "") {
        // A 10-digit number is split 3-2-5, so "1234567890" becomes "123-45-67890". A 13-digit
        // number is split 6-7. Any other length is shown unchanged.
        if (s_value.Length == 10) {
          s_value = s_value.Substring(0, 3) + "-" + s_value.Substring(3, 2) + "-" + s_value.Substring(5, 5);
        }else if (s_value.Length == 13) {
          s_value = s_value.Substring(0, 6) + "-" + s_value.Substring(6, 7);
        }
      }
      txt_o_comp_sn.Text = s_value;
      txt_o_comp_name.Text = row["o_comp_name"].ToString();
      txt_o_ceo_name.Text = row["o_ceo_name"].ToString();
      txt_o_sub_comp_sn.Text = row["o_sub_comp_sn"].ToString();
      txt_o_addr.Text = row["o_addr"].ToString();
      txt_o_biz_status.Text = row["o_biz_status"].ToString();
      txt_o_biz_item.Text = row["o_biz_item"].ToString();

      s_value = string.Empty;
      s_value = row["c_comp_sn"].ToString();
      if (s_value != "") {
        if (s_value.Length == 10) {
          s_value = s_value.Substring(0, 3) + "-" + s_value.Substring(3, 2) + "-" + s_value.Substring(5, 5);
        }
        else if (s_value.Length == 13) {
          s_value = s_value.Substring(0, 6) + "-" + s_value.Substring(6, 7);
        }
      }
      txt_c_comp_sn.Text = s_value;
      txt_c_comp_name.Text = row["c_comp_name"].ToString();
      txt_c_ceo_name.Text = row["c_ceo_name"].ToString();
      txt_c_sub_comp_sn.Text = row["c_sub_comp"].ToString();
      txt_c_addr.Text = row["c_addr"].ToString();
      txt_c_biz_status.Text = row["c_biz_status"].ToString();
      txt_c_biz_item.Text = row["c_biz_item"].ToString();

      // The date text is parsed with the current culture and redisplayed as yyyy-MM-dd.
      txt_writedate.Text = Convert.ToDateTime(row["writedate"].ToString()).ToString("yyyy-MM-dd");
      txt_sup_amt_sum.Text = row["sup_amt_sum"].ToString();
      txt_vat_sum.Text = row["vat_sum"].ToString();
      txt_remarks_m.Text = row["remarks_m"].ToString();
      s_value = string.Empty;
      // Codes "01" to "06" map to fixed reason labels, and any other code leaves the field empty.
      switch (row["changereason"].ToString()) {
        case "01" :
          s_value = "기재사항 착오";
          break;
        case "02":
          s_value = "공급가액 변동";
          break;
        case "03":
          s_value = "재화환입";
          break;
        case "04":
          s_value = "계약의 해제";
          break;
        case "05":
          s_value = "내국신용장 개설";
          break;
        case "06":
          s_value = "이중발행 정정";
          break;
      }
      txt_changereason.Text = s_value;

      // The total is supply plus VAT, parsed as doubles. For example, "1000" and "100" give
      // "1100". It is not formatted with the configured decimals.
      txt_sum_total.Text = (double.Parse(row["sup_amt_sum"].ToString()) + double.Parse(row["vat_sum"].ToString())).ToString();

      s_value = string.Empty;
      // Codes "00" and "02" both show 청구 and "01" shows 영수. Any other value leaves the field
      // empty.
      switch (row["recved_yn"].ToString())
      {
        case "00":
          s_value = "청구";
          break;
        case "01":
          s_value = "영수";
          break;
        case "02":
          s_value = "청구";
          break;
      }
      txt_recved_yn.Text = s_value;
    }
    private void btnSelect_Click(object sender, RoutedEventArgs e)
    {
      // Setting DialogResult on a window opened with ShowDialog closes it and returns true to the
      // caller.
      DialogResult = true;
    }
  }
}
