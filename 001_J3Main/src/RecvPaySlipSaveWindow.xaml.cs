/*
 * A data-entry window for one set-off slip, stored as a row of the receive table and linked to
 * customer balances. Window_Loaded checks the window setup, then loads or creates the row in
 * m_dtTable, and RefreshData and GetRecvPayPrice fill the controls. Saving runs AssignData, then
 * IsValid, then DbInsert or DbUpdate, then FindKey and SetAccount on the same row. Row 0 of
 * m_dtTable is the shared state for every step. The m_fOld* fields keep the loaded values so that
 * an edit can take the old amount back out of the customer's balances.
 */
namespace J3Main {
    using J3Main.DbObject;
    using J3Main.Modules;
    using J3Main.Properties;
    using J3Main.UserControls;
    using MjLib;
    using MjWpfControls;
    using MjWpfForms;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class RecvPaySlipSaveWindow : Window {
        private const int CODE_MAX_LENGTH = 4;
        /// <summary>
        /// Table object that inserts and updates the slip rows, gives new rows their defaults,
        /// validates them and posts them to the accounts in SetAccount.
        /// </summary>
        private DbObject.RecvPayTable m_dbObject;
        /// <summary>
        /// Holds exactly one row, the slip being edited, after LoadDataTable and either GetNewRow
        /// or a successful load in EDIT; most methods read Rows[0] without checking it.
        /// </summary>
        private DataTable m_dtTable;
        private IConfigManager m_cfgForm;
        private SaveMode m_saveMode;
        /// <summary>
        /// Deal date as loaded, kept so IsValid can refuse edits to a slip already dated on or
        /// before the last closing date, even if the picker was moved past it.
        /// </summary>
        private DateTime m_dOldDealdate;
        /// <summary>
        /// Customer biztype read by GetRecvPayPrice; IsValid accepts only the value 2.
        /// </summary>
        private int m_iCustPart;
        /// <summary>
        /// Slip amount as loaded; in EDIT it is added back to the customer balances before the new
        /// amount is taken off.
        /// </summary>
        private double m_fOldTot;
        private double m_fOldSale;
        private double m_fOldBuy;
        private string MainTable = string.Empty;
        /// <summary>
        /// Customer code as loaded (empty for a new slip); comparing it with fbCustomers.Code tells
        /// whether an edit changed the customer.
        /// </summary>
        private string m_ccode;
        /// <summary>
        /// Keys of the paired rows in EDIT: index 0 is the receive key and index 1 the matching
        /// payment key found by FindKey_Buy; both stay "-1" for a new slip.
        /// </summary>
        private string[] m_CurNidx = new string[] { "-1", "-1" };

        /// <summary>
        /// Slip key; "-1" means no saved row yet, and after a save it holds the key returned by
        /// FindKey.
        /// </summary>
        public string Nidx { get; set; }

        public bool IsShowContinue { private get; set; }

        /// <summary>
        /// Called after each successful save with the resulting key and the save mode.
        /// </summary>
        public SaveWindowDelegate CallerHandler { private get; set; }

        /// <summary>
        /// A preset customer code; when it is not empty, Window_Loaded selects this customer and
        /// loads its balances.
        /// </summary>
        public string m_sCcode { get; set; }

        public string m_sCName { get; set; }

        /// <summary>
        /// Sets up a blank state: "-1" as the key, zeroed snapshots and the user config stored
        /// under this window's type name. No data is read until Window_Loaded.
        /// </summary>
        public RecvPaySlipSaveWindow(SaveMode _saveMode) {
            this.InitializeComponent();
            this.m_fOldTot = 0.0;
            this.m_fOldSale = 0.0;
            this.m_fOldBuy = 0.0;
            this.m_saveMode = _saveMode;
            this.m_dbObject = new DbObject.RecvPayTable(GVar.Db);
            this.m_cfgForm = GMod.GetUserConfig(base.GetType().Name, BizConfigLocation.UserConfig);
            this.MainTable = "receive";
            this.Nidx = "-1";
            this.m_sCcode = "";
            this.m_sCName = "";
        }

        /// <summary>
        /// Returns, as a string, the customer's arrear (BUY) or receivable (SALE) balance less the
        /// entered amount, and "0" when the customer row is missing. In EDIT with the same
        /// customer, the old amount is added back first: arrear 500, old amount 200, new amount 300
        /// gives 500 + 200 - 300 = 400. In ADDNEW, receivable 800 and amount 300 give 500.
        /// </summary>
        private string Get_cur(string _ccode, BizMode _m_BizMode) {
            double balanceAfter = 0.0;
            string query = " SELECT cur_arrear, cur_recvbl FROM CUSTOMERS ";
            // Convert.ToInt32 throws FormatException if the code is not numeric, so callers pass
            // only a non-empty picked code.
            query = query + " WHERE code = " + Convert.ToInt32(_ccode);
            DataTable table = GVar.Db.GetDataTable(query, true, false);
            if (table.Rows.Count > 0) {
                DataRow row = table.Rows[0];
                switch (this.m_saveMode) {
                    case SaveMode.ADDNEW:
                        switch (_m_BizMode) {
                            case BizMode.BUY:
                                balanceAfter = Convert.ToDouble(row["cur_arrear"].ToString()) - Convert.ToDouble(this.txtAmount.Value.ToString());
                                break;

                            case BizMode.SALE:
                                balanceAfter = Convert.ToDouble(row["cur_recvbl"].ToString()) - Convert.ToDouble(this.txtAmount.Value.ToString());
                                break;
                        }
                        break;

                    case SaveMode.EDIT:
                        switch (_m_BizMode) {
                            case BizMode.BUY:
                                // After a change of customer the old amount belonged to the
                                // previous customer, so only the new amount is taken off.
                                if (this.fbCustomers.Code == this.m_ccode) {
                                    balanceAfter = (Convert.ToDouble(row["cur_arrear"].ToString()) + this.m_fOldTot) - Convert.ToDouble(this.txtAmount.Value.ToString());
                                } else {
                                    balanceAfter = Convert.ToDouble(row["cur_arrear"].ToString()) - Convert.ToDouble(this.txtAmount.Value.ToString());
                                }
                                break;

                            case BizMode.SALE:
                                if (this.fbCustomers.Code == this.m_ccode) {
                                    balanceAfter = (Convert.ToDouble(row["cur_recvbl"].ToString()) + this.m_fOldTot) - Convert.ToDouble(this.txtAmount.Value.ToString());
                                } else {
                                    balanceAfter = Convert.ToDouble(row["cur_recvbl"].ToString()) - Convert.ToDouble(this.txtAmount.Value.ToString());
                                }
                                break;
                        }
                        break;
                }
            }
            return balanceAfter.ToString();
        }

        /// <summary>
        /// Starts the Windows calculator from a fixed system path.
        /// </summary>
        private void btnCalculator_Click(object sender, RoutedEventArgs e) {
            string directoryName = @"C:\Windows\System32\";
            Process.Start(directoryName + "calc.exe");
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// A key that is not an integer becomes -1, so a new slip still loads the column layout and
        /// GetNewRow can add the row later. A null table, or no row in EDIT, counts as failure.
        /// </summary>
        private bool LoadDataTable(string _code) {
            int nidx;
            if (!int.TryParse(_code, out nidx)) {
                nidx = -1;
            }
            // The query computes oldtot as amount + dc + usepoint and cur_baln as receivable minus
            // arrear, and takes both customer balances from the inner join. A key of -1 therefore
            // gives an empty table that still has every column.
            string query = " select  m.nidx, m.dealdate,  m.ocode, m.ccode, c.comp_alias, c.comp_name,  m.amount, m.total, m.dc, m.dealtype,  m.fee, m.subcode, m.submemo,  m.expiredate, m.charge_code,  e3.name as charge_name, m.remarks,  m.dealidx, m.input_type,  m.billnote_code, bi.code as billnote_name,  m.card_code, cc.name as card_name,  m.bankbook_code, bb.name as bank_name,  m.`savepoint`,  m.usepoint,  m.amount + m.dc + m.usepoint as oldtot,  m.usepoint - m.`savepoint` as oldpoint, m.gcode,  ct.const_name as const_name,  m.accountbook_code,  m.ret_pair_nidx, m.approvaltype, m.changemoney,  m.data_creator, e2.name as data_creator_name,  m.data_updater, e1.name as data_updater_name,  m.data_updated, m.data_created, c.cur_arrear AS cur_arrear, c.cur_recvbl AS cur_recvbl, c.cur_recvbl - c.cur_arrear as cur_baln from " + this.MainTable + " m  inner join customers c on m.ccode = c.code  left join employees e1 on m.data_updater = e1.code  left join employees e2 on m.data_creator = e2.code  left join employees e3 on m.charge_code = e3.code  LEFT JOIN billnote bi ON m.billnote_code = bi.code  LEFT JOIN credit_card cc on m.card_code = cc.nidx  LEFT JOIN bankbook bb on m.bankbook_code = bb.nidx  LEFT JOIN constrt ct ON m.gcode = ct.code  where m.nidx = " + nidx;
            this.m_dtTable = GVar.Db.GetDataTable(query, true, false);
            // In ADDNEW an empty result still succeeds, because Window_Loaded then adds the row
            // with GetNewRow.
            if (this.m_dtTable == null || (this.m_saveMode == SaveMode.EDIT && this.m_dtTable.Rows.Count == 0)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies row 0 into the controls and saves the old date, customer, amount and balances as
        /// snapshots for later edits. In ADDNEW the customer picker is cleared and the audit fields
        /// stay blank.
        /// </summary>
        private bool RefreshData() {
            DataRow row = this.m_dtTable.Rows[0];
            this.dtpDealdate.EditValue = GMod.ConvertToDateTime(row["dealdate"]);
            this.m_dOldDealdate = this.dtpDealdate.DateTime;
            if (this.m_saveMode != SaveMode.ADDNEW) {
                this.fbCustomers.SetTextCode(row["ccode"].ToString(), row["comp_name"].ToString());
                this.m_ccode = row["ccode"].ToString();
            } else {
                this.fbCustomers.SetTextCode(DBNull.Value, DBNull.Value);
                this.m_ccode = string.Empty;
            }
            this.fbEmployees.SetTextCode(row["charge_code"].ToString(), row["charge_name"].ToString());
            this.txtSaleBaln.Text = row["cur_recvbl"].ToString();
            this.txtBuyBaln.Text = row["cur_arrear"].ToString();
            this.txtAmount.Text = row["amount"].ToString();
            this.txtBaln.Text = row["cur_baln"].ToString();
            // double.Parse needs a numeric amount and balances, so the loaded or new row must hold
            // numbers in these columns.
            this.m_fOldTot = double.Parse(row["amount"].ToString());
            this.m_fOldSale = double.Parse(row["cur_recvbl"].ToString());
            this.m_fOldBuy = double.Parse(row["cur_arrear"].ToString());
            this.txtRemarks.Text = row["remarks"].ToString();
            if (this.m_saveMode != SaveMode.ADDNEW) {
                this.txtDataCreated.Text = string.Format("{0:yyyy-MM-dd HH:mm:ss}", row["data_created"]);
                this.txtDataCreatorName.Text = row["data_creator_name"].ToString();
                this.txtDataCreator.Text = string.Format(" ({0})", row["data_creator"]);
                this.txtDataUpdated.Text = string.Format("{0:yyyy-MM-dd HH:mm:ss}", row["data_updated"]);
                this.txtDataUpdaterName.Text = row["data_updater_name"].ToString();
                this.txtDataUpdater.Text = string.Format(" ({0})", row["data_updater"]);
            }
            return true;
        }

        /// <summary>
        /// Writes the control values back into row 0, before validation on save and before the
        /// unsaved-changes check on close. An empty customer becomes DBNull and an empty employee
        /// becomes 0. Discount and point columns are forced to 0 so total equals amount, and the
        /// customer balances are computed by Get_cur, which queries the database.
        /// </summary>
        private bool AssignData() {
            DataRow row = this.m_dtTable.Rows[0];
            if (this.m_saveMode != SaveMode.ADDNEW) {
                // A new slip keeps the key the table object gives it, so nidx is written only when
                // editing.
                TableBase.ChangedAssign(row, "nidx", this.Nidx);
            }
            TableBase.ChangedAssign(row, "ocode", GVar.LoginUser.OfficeCode);
            TableBase.ChangedAssign(row, "dealdate", this.dtpDealdate.EditValue);
            if (this.fbCustomers.Code != "") {
                TableBase.ChangedAssign(row, "ccode", this.fbCustomers.Code);
            } else {
                TableBase.ChangedAssign(row, "ccode", DBNull.Value);
            }
            TableBase.ChangedAssign(row, "amount", this.txtAmount.Value);
            TableBase.ChangedAssign(row, "dc", 0);
            TableBase.ChangedAssign(row, "savepoint", 0);
            TableBase.ChangedAssign(row, "usepoint", 0);
            TableBase.ChangedAssign(row, "total", this.txtAmount.Value);
            if (this.fbCustomers.Code != "") {
                TableBase.ChangedAssign(row, "cur_arrear", this.Get_cur(this.fbCustomers.Code, BizMode.BUY));
                TableBase.ChangedAssign(row, "cur_recvbl", this.Get_cur(this.fbCustomers.Code, BizMode.SALE));
            }
            if (this.fbEmployees.Code != "") {
                TableBase.ChangedAssign(row, "charge_code", this.fbEmployees.Code);
            } else {
                TableBase.ChangedAssign(row, "charge_code", 0);
            }
            TableBase.ChangedAssign(row, "remarks", this.txtRemarks.Text);
            return true;
        }

        /// <summary>
        /// Moving focus to the save button first makes the field being edited lose focus before its
        /// value is read.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e) {
            if (!this.btnSave.IsFocused) {
                this.btnSave.Focus();
            }
            // AssignData runs before IsValid because the table-level check in IsValid reads row 0.
            if (this.AssignData() && this.IsValid()) {
                bool saved = false;
                switch (this.m_saveMode) {
                    case SaveMode.ADDNEW:
                        saved = this.DbInsert();
                        break;

                    case SaveMode.EDIT:
                        // When an edit changes the customer, Before_Customers_Update first adds
                        // the old amounts back to the previous customer, and the update runs only
                        // if that succeeds.
                        if (((this.fbCustomers.Code == this.m_ccode) || this.Before_Customers_Update())) {
                            saved = this.DbUpdate();
                        }
                        break;
                }
                if (!saved) {
                    MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                } else {
                    // The key from before FindKey is kept because SetAccount receives it, while
                    // the row and CallerHandler get the key found by FindKey.
                    string nidx = this.Nidx;
                    this.Nidx = this.FindKey(this.Nidx);
                    this.m_dtTable.Rows[0]["nidx"] = this.Nidx;
                    // AcceptChanges marks the saved row as unchanged, so closing afterwards does
                    // not report unsaved edits.
                    this.m_dtTable.Rows[0].AcceptChanges();
                    this.m_dbObject.SetAccount(GVar.Db, this.m_dtTable, BizMode.SALE, this.m_saveMode, Convert.ToInt32(nidx));
                    FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this.Owner);

                    if (this.CallerHandler != null) {
                        this.CallerHandler(this.Nidx, this.m_saveMode);
                    }
                    // The continue option applies only to new slips; otherwise the dialog closes
                    // with a true result.
                    if ((this.chkContinueSave.IsChecked == true) && (this.m_saveMode == SaveMode.ADDNEW))
                        this.ContinueAddNew();
                    else
                        this.DialogResult = true;
                }
            }
        }

        /// <summary>
        /// Adds the old amount back to both balances of the customer loaded with the slip and
        /// succeeds only if a row was changed. Example: old arrear 300, old receivable 800, old
        /// amount 200 sets 500 and 1000. A non-numeric stored code returns false without touching
        /// the database.
        /// </summary>
        private bool Before_Customers_Update() {
            int ccode;
            if (!int.TryParse(this.m_ccode, out ccode)) {
                return false;
            }
            string query = string.Empty;
            query = "UPDATE customers SET " +
                " cur_arrear = " + (this.m_fOldBuy + this.m_fOldTot) +
                " ,cur_recvbl = " + (this.m_fOldSale + this.m_fOldTot) +
                " where code = " + ccode;

            return GVar.Db.ExecuteNonQuery(query) > 0;
        }

        private void chkContinueSave_Click(object sender, RoutedEventArgs e) {
            // Saved as the text of IsChecked; Window_Loaded reads it back by comparing with
            // false.ToString().
            this.m_cfgForm.SetValue("chkContinueSave", this.chkContinueSave.IsChecked.ToString());
        }

        /// <summary>
        /// Resets the window to a fresh new slip after a save. The new row is accepted at once, so
        /// its defaults do not count as unsaved edits.
        /// </summary>
        private void ContinueAddNew() {
            this.Nidx = "-1";
            this.m_dtTable.Rows.Clear();
            this.m_dbObject.GetNewRow(this.m_dtTable);
            this.m_dtTable.Rows[0].AcceptChanges();
            if (!this.RefreshData()) {
                this.Close();
            }
        }

        /// <summary>
        /// Stamps the current user as creator and updater, inserts, then takes the key assigned
        /// during the insert from the row.
        /// </summary>
        private bool DbInsert() {
            this.m_dtTable.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
            this.m_dtTable.Rows[0]["data_creator_name"] = GVar.LoginUser.UserName;
            this.m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            this.m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;
            if (!this.m_dbObject.InsertRow_OffSet(this.m_dtTable.Rows[0], true)) {
                return false;
            }
            this.Nidx = this.m_dtTable.Rows[0]["nidx"].ToString();
            return true;
        }

        /// <summary>
        /// Updates the receive side under m_CurNidx[0] and then the payment side under
        /// m_CurNidx[1], stopping at the first failure; the first update is not undone when the
        /// second fails.
        /// </summary>
        private bool DbUpdate() {
            this.m_dtTable.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;
            this.m_dtTable.Rows[0]["data_updater_name"] = GVar.LoginUser.UserName;
            if (!this.m_dbObject.UpdateRow_OffSet(this.m_dtTable.Rows[0], this.m_CurNidx[0], true, BizMode.SALE)) {
                return false;
            }
            if (!this.m_dbObject.UpdateRow_OffSet(this.m_dtTable.Rows[0], this.m_CurNidx[1], true, BizMode.BUY)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the key of the receive row that shares office, date, customer and deal type with
        /// the payment row keyed _sKey, or "-1" when none matches; only the first match is used.
        /// </summary>
        private string FindKey(string _sKey) {
            string nidx = "-1";
            string query = " select a.nidx from receive as a ";
            query += " inner join payment as b on (a.ocode = b.ocode ";
            query += " and a.dealdate = b.dealdate ";
            query += " and a.ccode = b.ccode ";
            query += " and a.dealtype = b.dealtype ";
            query = query + " and b.nidx = " + Convert.ToInt32(_sKey) + ")";
            DataTable table = GVar.Db.GetDataTable(query, true, false);
            if (table.Rows.Count > 0) {
                nidx = table.Rows[0]["nidx"].ToString();
            }
            return nidx;
        }

        /// <summary>
        /// The mirror of FindKey: returns the key of the payment row that matches the receive row
        /// keyed _sKey, or "-1".
        /// </summary>
        private string FindKey_Buy(string _sKey) {
            string nidx = "-1";
            string query = " select a.nidx from payment as a ";
            query += " inner join receive as b on (a.ocode = b.ocode ";
            query += " and a.dealdate = b.dealdate ";
            query += " and a.ccode = b.ccode ";
            query += " and a.dealtype = b.dealtype ";
            query = query + " and b.nidx = " + Convert.ToInt32(_sKey) + ")";
            DataTable table = GVar.Db.GetDataTable(query, true, false);
            if (table.Rows.Count > 0) {
                nidx = table.Rows[0]["nidx"].ToString();
            }
            return nidx;
        }

        /// <summary>
        /// A successful find loads the customer's balances; a failed find clears the balances,
        /// amount, remarks and employee so values from the previous customer are not kept.
        /// </summary>
        private void fbCustomers_AfterFind(object sender, bool succ) {
            if (succ) {
                this.GetRecvPayPrice(this.fbCustomers.Code);
            } else {
                this.txtOffset.Text = "";
                this.txtSaleBaln.Text = "0";
                this.txtBuyBaln.Text = "0";
                this.txtAmount.Text = "0";
                this.txtBaln.Text = "0";
                this.txtRemarks.Text = "";
                this.fbEmployees.SetTextCode("", "");
            }
        }

        /// <summary>
        /// Reads the customer's balances, biztype, remarks and default employee, and fills the
        /// balance boxes. The amount is set to the smaller balance: receivable 800 and arrear 300
        /// give balance 500 and amount 300. In EDIT with the loaded customer, the saved snapshots
        /// are shown instead, so the stored amount is kept.
        /// </summary>
        private void GetRecvPayPrice(string _code) {
            double buyBaln = 0.0;
            double saleBaln = 0.0;
            double baln = 0.0;
            string query;
            DataTable table;
            DataRow row;
            // An empty code becomes -1, which matches no customer and leaves all three balances at
            // 0.
            if (_code == "") {
                _code = "-1";
            }
            // The inner join with employees means a customer whose charge code matches no employee
            // returns no row and is shown with zero balances.
            query = " SELECT a.cur_arrear, a.cur_recvbl, a.biztype, a.biztype,  a.remarks, a.memo, a.charge_code, e1.name as charge_name  FROM customers as a inner join employees e1 on a.charge_code = e1.code ";
            query = query + " WHERE a.code = " + Convert.ToInt32(_code);
            table = GVar.Db.GetDataTable(query, true, false);
            if (table.Rows.Count > 0) {
                row = table.Rows[0];
                buyBaln = Convert.ToDouble(row["cur_arrear"].ToString());
                saleBaln = Convert.ToDouble(row["cur_recvbl"].ToString());
                baln = saleBaln - buyBaln;
                this.m_iCustPart = Convert.ToInt32(row["biztype"].ToString());
                this.txtOffset.Text = row["remarks"].ToString();
                // An employee already chosen is kept; the customer's default fills the field only
                // when it is empty.
                if (this.fbEmployees.Code == "") {
                    this.fbEmployees.SetTextCode(row["charge_code"].ToString(), row["charge_name"].ToString());
                }
            } else {
                buyBaln = 0.0;
                saleBaln = 0.0;
                baln = 0.0;
            }
            switch (this.m_saveMode) {
                case SaveMode.ADDNEW:
                    this.txtSaleBaln.Text = saleBaln.ToString();
                    this.txtBuyBaln.Text = buyBaln.ToString();
                    this.txtBaln.Text = baln.ToString();
                    if (saleBaln >= buyBaln) {
                        this.txtAmount.Text = this.txtBuyBaln.Text;
                    } else {
                        this.txtAmount.Text = this.txtSaleBaln.Text;
                    }
                    break;

                case SaveMode.EDIT:
                    if (this.fbCustomers.Code != this.m_ccode) {
                        this.txtSaleBaln.Text = saleBaln.ToString();
                        this.txtBuyBaln.Text = buyBaln.ToString();
                        this.txtBaln.Text = baln.ToString();
                        if (saleBaln >= buyBaln) {
                            this.txtAmount.Text = this.txtBuyBaln.Text;
                        } else {
                            this.txtAmount.Text = this.txtSaleBaln.Text;
                        }
                    } else {
                        this.txtSaleBaln.Text = this.m_fOldSale.ToString();
                        this.txtBuyBaln.Text = this.m_fOldBuy.ToString();
                        this.txtBaln.Text = (this.m_fOldSale - this.m_fOldBuy).ToString();
                        this.txtAmount.Text = this.m_fOldTot.ToString();
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each focusing the control to correct.
        /// They check the customer, both the old and new dates against the last closing date, a
        /// future date (the user may confirm it), the customer biztype and a nonzero amount. For
        /// new slips they also check for one set-off per customer per day and for both balances
        /// being nonzero, and they end with the table object's own field checks.
        /// </summary>
        private bool IsValid() {
            string dateStr;
            if (this.fbCustomers.Code == "") {
                MsgBox.ShowInformation("[거래처]은(는) 필수 입력사항입니다.", "필수입력");
                this.fbCustomers.Focus();
                return false;
            }
            // The loaded date is checked as well as the new one, so a slip in a closed period
            // cannot be moved out of it.
            if (DateTime.Compare(this.m_dOldDealdate, GVar.ConfigDB.LastClosingDate) <= 0) {
                dateStr = string.Format("마감일({0:yyyy-MM-dd}) 이전의 날짜는 전표를 변경, 등록 및 삭제할 수 없습니다.\n\n[마감해제] 후 처리가 가능합니다.", GVar.ConfigDB.LastClosingDate);
                MessageBox.Show(dateStr, "확인");
                this.dtpDealdate.Focus();
                return false;
            }
            if (DateTime.Compare(this.dtpDealdate.DateTime, GVar.ConfigDB.LastClosingDate) <= 0) {
                dateStr = string.Format("마감일({0:yyyy-MM-dd}) 이전의 날짜는 전표를 변경, 등록 및 삭제할 수 없습니다.\n\n[마감해제] 후 처리가 가능합니다.", GVar.ConfigDB.LastClosingDate);
                MessageBox.Show(dateStr, "확인");
                this.dtpDealdate.Focus();
                return false;
            }
            if ((this.dtpDealdate.DateTime > DateTime.Today) && (MessageBox.Show("오늘이후 일자(미래)입니다. 그래도 저장하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)) {
                this.dtpDealdate.Focus();
                return false;
            }
            if (this.m_iCustPart != 2) {
                MessageBox.Show("상계처리는 매입매출처만 가능합니다.", "확인");
                this.fbCustomers.Focus();
                return false;
            }
            // This compares the text only, so it rejects exactly "0".
            if (this.txtAmount.Text == "0") {
                MessageBox.Show("상계금액을 0으로 처리할 수 없습니다.", "필수입력");
                this.txtAmount.Focus();
                return false;
            }
            // Only new slips are checked for duplicates; an edit keeps its existing day and counts
            // against itself.
            if (this.m_saveMode == SaveMode.ADDNEW) {
                string query = string.Empty;
                query = " select count(*) as cnt from payment where";
                query = query + " ccode = " + Convert.ToInt32(this.fbCustomers.Code);
                // The date is sent as a #yyyy-MM-dd# literal built from the picker value.
                query = query + " and dealdate = #" + this.dtpDealdate.DateTime.ToString("yyyy-MM-dd") + "#";
                query = query + " and dealtype = " + (int)DealType.SETOFF;
                string sameDayCount = GVar.Db.ExecuteScalar(query, false);
                if (int.Parse(sameDayCount) > 0) {
                    MessageBox.Show("이미 동일일자에 입력된 상계처리가 있습니다.\n\n거래처별로 하루에 한번만 상계처리가 가능합니다.\n\n해당자료 검색후 금액을 수정하시기 바랍니다.", "확인");
                    return false;
                }
                if ((this.txtSaleBaln.Text == "0") || (this.txtBuyBaln.Text == "0")) {
                    MessageBox.Show("미수금 또는 미불금이 0입니다.\n\n미수금과 미불금이 모두 발생한 경우만 상계처리가 가능합니다.", "상계처리");
                    this.txtAmount.Focus();
                    return false;
                }
            }
            if (!this.m_dbObject.IsValidInput(this.m_saveMode, this.m_dtTable.Rows[0])) {
                if (this.m_dbObject.LastInvalidErrMessage != string.Empty) {
                    MessageBox.Show(this.m_dbObject.LastInvalidErrMessage);
                }
                // The table object names the failing field, and the control bound to that field
                // receives focus if one exists and can take it.
                Control controlByFieldName = ControlsUtil.GetControlByFieldName(this.m_dbObject.LastInvalidErrField, this);
                if ((controlByFieldName != null) && controlByFieldName.Focusable) {
                    controlByFieldName.Focus();
                }
                return false;
            }
            return true;
        }

        private void Window_Closing(object sender, CancelEventArgs e) {
            // Conditions short-circuit left to right. A window closed by a save, or with no row,
            // closes directly. Otherwise AssignData copies the controls into the row, and only a
            // row left Modified asks for confirmation; answering No cancels the close.
            if (!(this.DialogResult == true) && this.m_dtTable != null && this.m_dtTable.Rows.Count > 0 && this.AssignData() && (this.m_dtTable.Rows[0].RowState == DataRowState.Modified) && (MsgBox.ShowYesNo(this, Properties.Resources.MSG_NOT_SAVED_CLOSE, "닫기 확인", false) == MessageBoxResult.No)) {
                e.Cancel = true;
            } else {
                GMod.WindowClosingCommon(this, this.m_cfgForm);
            }
        }

        /// <summary>
        /// Closes the window after it is shown when the user lacks input rights for this window.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e) {
            if (!GVar.Auth.CheckAuth(base.GetType().Name, AuthorityType.INPUT, false, true, true)) {
                this.Close();
            }
        }

        /// <summary>
        /// Setup order: common window setup, the customer finder limited to the user's office, and
        /// loading the row. A new slip then gets default fields, which are accepted so they do not
        /// count as edits, and an edit records its paired receive and payment keys. After that the
        /// continue option is set up, the controls are filled, and a preset customer is applied.
        /// Any failing step closes the window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            CustomersFindWindow.Params parms;
            this.txtRemarks.MaxHeight = 100.0;
            if (!GMod.WindowLoadedCommon(this, this.m_cfgForm)) {
                this.Close();
            } else {
                parms = new CustomersFindWindow.Params("");
                parms.Ocode = GVar.LoginUser.OfficeCode;
                parms.BizMode = BizMode.BOTH;
                this.fbCustomers.Parms = parms;
                if (!this.LoadDataTable(this.Nidx)) {
                    this.Close();
                } else {
                    switch (this.m_saveMode) {
                        case SaveMode.ADDNEW:
                            this.Title = this.Title + " - 『신규등록』";
                            this.m_dbObject.GetNewRow(this.m_dtTable);
                            this.m_dtTable.Rows[0]["dealdate"] = DateTime.Today;
                            this.m_dtTable.Rows[0]["dealtype"] = (int)DealType.SETOFF;
                            this.m_dtTable.Rows[0]["submemo"] = "매입매출상계";
                            this.m_dtTable.Rows[0]["input_type"] = DataInputPath.BASIC;
                            this.m_dtTable.Rows[0]["ccode"] = DBNull.Value;
                            this.m_dtTable.Rows[0]["charge_code"] = 0;
                            this.m_dtTable.Rows[0]["charge_name"] = "미지정";
                            this.m_dtTable.Rows[0]["gcode"] = 0;
                            this.m_dtTable.Rows[0].AcceptChanges();
                            break;

                        case SaveMode.EDIT:
                            this.Title = this.Title + " - 『수정』";
                            this.m_CurNidx[0] = this.Nidx;
                            // The payment key is looked up here so DbUpdate can update both sides
                            // of the set-off.
                            this.m_CurNidx[1] = this.FindKey_Buy(this.Nidx);
                            break;
                    }
                    if ((this.m_saveMode == SaveMode.ADDNEW) && this.IsShowContinue) {
                        this.chkContinueSave.Visibility = Visibility.Visible;
                        // A missing setting reads as "False"; any other stored text, including the
                        // empty text of an unset checkbox, turns the option on.
                        if (this.m_cfgForm.GetValue("chkContinueSave", false.ToString()) == false.ToString()) {
                            this.chkContinueSave.IsChecked = false;
                        } else {
                            this.chkContinueSave.IsChecked = true;
                        }
                    } else {
                        this.chkContinueSave.Visibility = Visibility.Collapsed;
                    }
                    if (!this.RefreshData()) {
                        this.Close();
                    } else {
                        if (this.m_saveMode == SaveMode.EDIT) {
                            // In EDIT this fills the biztype that IsValid needs, and because the
                            // customer is unchanged it shows the saved snapshots.
                            this.GetRecvPayPrice(this.fbCustomers.Code);
                        }
                        this.fbCustomers.Focus();
                        // A preset customer overrides whatever was loaded and fetches that
                        // customer's balances.
                        if (this.m_sCcode != "") {
                            this.fbCustomers.SetTextCode(this.m_sCcode, this.m_sCName);
                            this.GetRecvPayPrice(this.m_sCcode);
                        }
                    }
                }
            }
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // F2 with no modifier keys saves through the save button's click path, and the key is
            // marked handled so the focused control does not also get it.
            if ((e.Key == Key.F2) && (e.KeyboardDevice.Modifiers == ModifierKeys.None)) {
                ControlsUtil.PerformClick(this.btnSave);
                e.Handled = true;
            }
        }
    }
}
