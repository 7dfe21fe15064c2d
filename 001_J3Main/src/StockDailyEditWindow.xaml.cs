/*
 * A dialog adds or edits one daily stock adjustment row in the stock_edit table for a single
 * product and then moves the current stock figure by the change in quantity. The caller must call
 * SetProductInformation and SetFormMode before the window loads, because Window_Loaded reads the
 * stored row and mode without checking them. In edit mode, GetDispRec loads the existing row and
 * records its key and old quantity. btnSave_Click checks rights, the closing date and the
 * quantity, then writes the row and calls StockCurrentTable.UpdateQty. After the dialog returns
 * true, the caller can read back the entered values through the GetEdit methods.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel; // CancelEventArgs
using System.Data;
using System.Data.SqlClient;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;

using MjLib;
using J3Main.Modules;
using J3Main.DbObject;

namespace J3Main
{
    [DesignTimeVisible(false)]
    public partial class StockDailyEditWindow : System.Windows.Window
    {
        private string  m_ocode     = string.Empty;
        /// <summary>
        /// Product row supplied by SetProductInformation. Window_Loaded, GetDispRec and the save
        /// path read its pcode, pname, scode, storehouse, buyprice and dealdate columns.
        /// </summary>
        private System.Data.DataRow m_dataRow;
        private MjLib.IConfigManager   m_cfgForm;
        private SaveMode m_SaveMode;
        /// <summary>
        /// Key of the stock_edit row loaded by GetDispRec. The UPDATE uses it in its WHERE clause,
        /// so it stays empty in add mode.
        /// </summary>
        private string  m_nidx      = string.Empty;
        /// <summary>
        /// Quantity stored before this edit. The save subtracts it from the new quantity to find
        /// how far current stock must move.
        /// </summary>
        private string  m_oldQty    = string.Empty;
        private string  m_oldPrice  = string.Empty;
        private string  m_scode     = string.Empty;

        public StockDailyEditWindow()
        {
            InitializeComponent();

            m_cfgForm           = GMod.GetUserConfig(this.GetType().Name, BizConfigLocation.UserConfig);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When the shared load step reports failure, the window closes before any row data is
            // read.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                this.Close();
                return;
            }
            myGroup.Header      = "[" + m_dataRow["pcode"].ToString() + "] " + m_dataRow["pname"].ToString();
            dtPicker.DateTime   = DateTime.Now; //// Date

            // The combo holds exactly one entry, the row's own storehouse code and name. Index 0
            // selects it, and the save and GetEditStoreHouseCode read that selection back.
            List<KeyValuePair<string, String>> _storehouse = new List<KeyValuePair<string, string>>();
            _storehouse.Add(new KeyValuePair<string, string>(m_dataRow["scode"].ToString(), m_dataRow["storehouse"].ToString()));
            cmbStoreHouse.ItemsSource = _storehouse;
            cmbStoreHouse.SelectedIndex = 0;

            // The purchase price is only a default. In edit mode, GetDispRec overwrites it with
            // the stored price.
            priceTxtBox.Text = m_dataRow["buyprice"].ToString();

            if ( m_SaveMode == SaveMode.EDIT )
            {
                GetDispRec();
            }
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Finds the stock_edit row matching the product row's deal date, product and storehouse
        /// and the supplied ocode. It fills the editors from that row and keeps its key and old
        /// quantity for the save. If the reader call fails, the fields keep their defaults.
        /// </summary>
        private void GetDispRec()
        {
            if (m_dataRow == null) return;
            System.Data.Common.DbDataReader _dr     = null;
            string  _sql = string.Empty;
            _sql += " SELECT * FROM stock_edit WHERE ";
            _sql = _sql + " dealdate = '" + m_dataRow["dealdate"].ToString() + "'";
            _sql = _sql + " AND pcode = " + m_dataRow["pcode"].ToString();
            _sql = _sql + " AND ocode = " + m_ocode;
            _sql = _sql + " AND scode = " + m_dataRow["scode"].ToString();

            if ( GVar.Db.ExecuteReader(_sql, out _dr, true) == false ) { _dr.Close(); return; }
            m_nidx              = _dr["nidx"].ToString();
            dtPicker.DateTime   = DateTime.Parse(_dr["dealdate"].ToString());
            editQtyTxtBox.Text  = _dr["qty"].ToString();
            priceTxtBox.Text    = _dr["price"].ToString();
            remarksTxtBox.Text  = _dr["remarks"].ToString();
            m_oldQty            = _dr["qty"].ToString();
            m_oldPrice          = _dr["price"].ToString();
            m_scode             = _dr["scode"].ToString();
            _dr.Close();
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!GVar.Auth.CheckAuth("StockDailyEditListReportUC", AuthorityType.INPUT, false, true, true))
            {
                e.Handled = true;
                return;
            }
            string  _sql        = string.Empty;
            System.Text.StringBuilder _strSql = new System.Text.StringBuilder();

            // Compare returning zero or less means a date on or before the last closing date
            // counts as closed. In edit mode the row's original date is checked too, so a row
            // cannot be moved out of a closed period.
            if ( DateTime.Compare(dtPicker.DateTime, GVar.ConfigDB.LastClosingDate) <= 0
                || ( m_SaveMode == SaveMode.EDIT && DateTime.Compare(DateTime.Parse(m_dataRow["dealdate"].ToString()), GVar.ConfigDB.LastClosingDate) <= 0 ) )
            {
                MessageBox.Show("마감된 월이기 때문에 전표를 변경, 등록 및 삭제할 수 없습니다.\r\n처리를 위해선 [마감해제]를 해야 합니다.", MjLib.ApplicationDetails.ProductName);
                return;
            }
            // The check is on the raw text, so only an empty box or exactly "0" is rejected.
            if ( editQtyTxtBox.Text == "0" || editQtyTxtBox.Text == string.Empty )
            {
                MessageBox.Show("[조정수량]은 필수 입력 사항입니다.", MjLib.ApplicationDetails.ProductName);
                return;
            }

            m_scode     = cmbStoreHouse.SelectedValue.ToString();
            // In add mode GetDispRec never runs, so the old quantity is treated as 0. For example,
            // a new quantity of 4 then moves stock by 4 - 0 = 4.
            if ( m_oldQty == string.Empty ) m_oldQty = "0";

            if ( m_SaveMode == SaveMode.ADDNEW )
            {
                _sql = string.Format("INSERT INTO {0} (dealdate, ocode, scode, pcode, qty, price, remarks, data_created, data_creator, data_updater) VALUES (", 
                    "stock_edit");
                GVar.Db.InsertAppendN(_strSql, "'" +dtPicker.DateTime.ToString("yyyy-MM-dd")+"'");
                GVar.Db.InsertAppendA(_strSql, m_ocode);
                GVar.Db.InsertAppendA(_strSql, m_dataRow["scode"]);
                GVar.Db.InsertAppendA(_strSql, m_dataRow["pcode"]);
                GVar.Db.InsertAppendA(_strSql, editQtyTxtBox.Value);
                GVar.Db.InsertAppendA(_strSql, priceTxtBox.Value);
                GVar.Db.InsertAppendA(_strSql, remarksTxtBox.Text);
                GVar.Db.InsertAppendN(_strSql, "NOW()");
                GVar.Db.InsertAppendN(_strSql, GVar.LoginUser.UserCode);
                GVar.Db.InsertAppendN(_strSql, GVar.LoginUser.UserCode);
                _strSql.Append(")");
                _sql += _strSql.ToString();
            }
            else if (m_SaveMode == SaveMode.EDIT)
            {
                _sql = string.Format("UPDATE {0} SET ", "stock_edit");
                GVar.Db.UpdateAppendN(_strSql, "dealdate",   "'" + dtPicker.DateTime.ToString("yyyy-MM-dd") + "'");
                GVar.Db.UpdateAppendN(_strSql, "qty",       editQtyTxtBox.Value);
                GVar.Db.UpdateAppendN(_strSql, "price",     priceTxtBox.Value);
                // Only the remarks value goes through ToSqlText here, which quotes and escapes it.
                GVar.Db.UpdateAppendN(_strSql, "remarks",   ToSqlText(remarksTxtBox.Text));
                _strSql.AppendFormat(" WHERE nidx = {0}", m_nidx);
                _sql += _strSql.ToString();
            }

            // A result of -1 counts as failure. The window stays open and no stock change is
            // applied.
            if ( GVar.Db.ExecuteNonQuery(_sql) == -1 ) { return; }

            if ( m_scode != cmbStoreHouse.SelectedValue.ToString() )
            {
                StockCurrentTable.UpdateQty(GVar.Db, Int32.Parse(m_dataRow["pcode"].ToString()), (Double.Parse(m_oldQty) * -1), Int32.Parse(m_scode), Int32.Parse(m_ocode), false);
                StockCurrentTable.UpdateQty(GVar.Db, Int32.Parse(m_dataRow["pcode"].ToString()), Double.Parse(editQtyTxtBox.Value.ToString()), Int32.Parse(m_scode), Int32.Parse(m_ocode), false);
            }
            else if ( m_oldQty != editQtyTxtBox.Value.ToString() )
            {
                // Applies only the difference. For example, an old quantity of 5 and a new
                // quantity of 8 give 3, so stock rises by 3. A difference of 0 skips the update.
                Double
                _Qty    = Double.Parse(editQtyTxtBox.Value.ToString()) - Double.Parse(m_oldQty);
                if ( _Qty != 0 ) StockCurrentTable.UpdateQty(GVar.Db, Int32.Parse(m_dataRow["pcode"].ToString()), _Qty, Int32.Parse(m_scode), Int32.Parse(m_ocode) , false);
            }
            // Setting DialogResult on a modal window closes it and makes ShowDialog return true.
            this.DialogResult = true;
        }
        /// <summary>
        /// Doubles backslashes and single quotes and wraps the result in single quotes, so it's
        /// becomes 'it''s'. A null value becomes ''.
        /// </summary>
        private static string ToSqlText(string _value)
        {
            if (_value == null) _value = string.Empty;
            return "'" + _value.Replace("\\", "\\\\").Replace("'", "''") + "'";
        }
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch ( e.Key )
            {
                case System.Windows.Input.Key.F2:    // 저장
                    // F2 saves only without modifier keys. Ctrl+F2 and similar combinations fall
                    // through untouched.
                    if ( e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None )
                    {
                        ControlsUtil.PerformClick(btnSave);
                        e.Handled = true;
                    }
                    break;
            }
        }
        public void SetProductInformation(System.Data.DataRow _Row, string _ocode)
        {
            m_dataRow   = _Row;
            m_ocode     = _ocode;
        }
        public void SetFormMode(SaveMode _mode)
        {
            switch(_mode)
            {
                case SaveMode.ADDNEW :  this.Title = this.Title + " - 『신규입력』"; break;
                case SaveMode.EDIT   :  this.Title = this.Title + " - 『수정』"; break;
            }
            m_SaveMode  = _mode;
        }
        /// <summary>
        /// These getters read the editors directly, so they reflect what was saved only when called
        /// after a true dialog result.
        /// </summary>
        public string GetEditDealdate()
        {
            return dtPicker.DateTime.ToString("yyyy-MM-dd");
        }
        public string GetEditStoreHouseCode()
        {
            return cmbStoreHouse.SelectedValue.ToString();
        }
        public string GetEditQty()
        {
            return editQtyTxtBox.Value.ToString();
        }
        public string GetEditPrice()
        {
            return priceTxtBox.Value.ToString();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The input right is checked again once content shows, and the window closes without
            // it.
            if ( GVar.Auth.CheckAuth("StockDailyEditListReportUC", AuthorityType.INPUT, false, true, true) == false )
            {
                this.Close(); return;
            }
        }
    }
}
