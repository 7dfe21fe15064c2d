/*
 * Shows a popup listing the multi-item prices stored for one product and office, and returns the
 * price the user picks. On load it chooses the base price column from the sale or buy config, then
 * reads the product name, spec and base price for m_iPcode and m_iOcode. The window closes if that
 * lookup does not yield exactly one row. After rendering, RefreshSheet loads the multi_price rows
 * and PriceCal fills each row's price_cal from the base price shown in txt_BasePrice, so InitLoad
 * must succeed first. Picking a row by button, Enter or left double-click stores its price_cal in
 * ResultValue and closes with DialogResult true.
 */
using System;
using System.Data;
using System.Windows;

using DevExpress.Xpf.Grid;

using MjLib;
using MjWpfControls;
using MjWpfForms;
using DevExpress.Xpf.Core;
using J3Main.Modules;

namespace J3Main
{
    /// <summary>
    /// 다품목/재료비 판매단가창
    /// </summary>
    public partial class MPriceListWindow : System.Windows.Window
    {
        private DataTable m_dtTable;                    // 판매관련 다품목 판매단가 조회 데이터셋

        /// <summary>
        /// Per-user form settings; also supplies the ID that m_cfgGrid is looked up by.
        /// </summary>
        private IConfigManager m_cfgForm;
        /// <summary>
        /// Per-user grid layout settings, applied in InitSpread and saved back on closing.
        /// </summary>
        private IConfigManager m_cfgGrid;

        private BizMode m_BizMode;                      // 판매/구매 모드
        private double m_fResult;                       // 선택된 단가 값

        /// <summary>
        /// Set by the caller before the window is shown; both queries filter on it.
        /// </summary>
        public int m_iPcode;                              // 조회할려는 단가에 해당 품목코드
        /// <summary>
        /// Defaults to the logged-in user's office code in the constructor; a caller may overwrite
        /// it before showing.
        /// </summary>
        public int m_iOcode;                              // 조회할려는 단가에 해당 거래처코드
        /// <summary>
        /// Holds one of buyprice, salePrice or basePrice, chosen in InitLoad from the sale or buy
        /// base type setting.
        /// </summary>
        private string m_sFldName;                      // 기본 단가 필드명

        /// <summary>
        /// Read by the caller after ShowDialog returns true; stays 0 if the window closed without a
        /// selection.
        /// </summary>
        public double ResultValue
        {
            get { return this.m_fResult; }
        }

        /// <summary>
        /// 생성자
        /// </summary>
        public MPriceListWindow(BizMode _bizmode)
        {
            InitializeComponent();

            m_cfgForm = GMod.GetUserConfig(this.GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            m_BizMode = _bizmode;
            m_fResult = 0;

            m_iOcode = GVar.LoginUser.OfficeCode;
        }

        /// <summary>
        /// 폼이 로딩 되기 전에 걸리는 이벤트
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A failed common load check closes the window before any query runs.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                this.Close();
                return;
            }
            ControlsUtil.SetDocumentPanelBackground(backPanel, m_BizMode);

            InitSpread();

            // InitLoad fills txt_BasePrice, which PriceCal later parses, so a failed lookup closes
            // the window instead of going on.
            if (!InitLoad())
            {
                this.Close();
                return;
            }
        }

        /// <summary>
        /// 그리드 스타일 초기화
        /// </summary>
        private void InitSpread()
        {
            this.dataGrid1.SetMjStyle(this.m_cfgGrid, this, MjDataGrid.MjDataGridStyle.Popup);

            this.dataGrid1.SetColumnTypeNumber("price", GVar.ConfigDB.OptPriceDecNum, true);
            this.dataGrid1.SetColumnTypeNumber("price_cal", GVar.ConfigDB.OptPriceDecNum, true);
        }

        /// <summary>
        /// 데이터 가져오기 전에 기본설정
        /// </summary>
        private bool InitLoad()
        {
            string sSelect = string.Empty;
            string sProdName = string.Empty;
            DataTable dt = null;

            // 기본 단가 구하기
            if (m_BizMode == BizMode.SALE)
            {
                // 단가설정파일에서 설정해준 기본단가를 읽는다
                switch (GVar.ConfigDB.SaleMultiPriceBaseType.ToString())
                {
                    case "BuyPrice":
                        m_sFldName = "buyprice";
                        break;
                    case "SalePrice":
                        m_sFldName = "salePrice";
                        break;
                    case "BasePrice":
                        m_sFldName = "basePrice";
                        break;
                }
            }
            else
            {
                // 단가설정파일에서 설정해준 기본단가를 읽는다
                switch (GVar.ConfigDB.BuyMultiPriceBaseType.ToString())
                {
                    case "BuyPrice":
                        m_sFldName = "buyprice";
                        break;
                    case "SalePrice":
                        m_sFldName = "salePrice";
                        break;
                    case "BasePrice":
                        m_sFldName = "basePrice";
                        break;
                }
            }

            sSelect = "";
            // The selected column is aliased to price, so the rest of the code reads it by that
            // name whatever base type was configured.
            sSelect = " select m.name, m.norm, d." + m_sFldName + " as price from product_m as m ";
            sSelect += " inner join product_d as d on m.code = d.pcode ";
            sSelect += " where ";
            sSelect = sSelect + " m.code = " + this.m_iPcode;
            sSelect += " and d.ocode = " + this.m_iOcode;
            dt = GVar.Db.GetDataTable(sSelect);
            if (dt == null) return false;

            // Zero rows or several rows for this product and office both count as failure, and the
            // window closes.
            if (dt.Rows.Count != 1)
            {
                return false;
            }

            // 품목명에 규격 추가
            sProdName = dt.Rows[0]["name"].ToString();
            // The spec is appended in parentheses only when it is non-empty, e.g. name "Bolt" with
            // norm "M6" shows "Bolt(M6)".
            if (dt.Rows[0]["norm"].ToString() != "")
            {
                sProdName = sProdName + "(" + dt.Rows[0]["norm"].ToString() + ")";
            }

            this.txt_ProdNm.Text = sProdName;
            // Shown with thousands separators and up to five decimals; PriceCal parses this text
            // back into the base price.
            this.txt_BasePrice.Text = string.Format("{0:#,##0.#####}", (double)dt.Rows[0]["price"]);

            return true;
        }

        /// <summary>
        /// 호출 폼이 표시 된 후 내용 채우기
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            RefreshSheet();

            // A failed query or an empty price list closes the popup with DialogResult false, so
            // the caller gets no selection.
            if (m_dtTable == null)
            {
                this.DialogResult = false;
                this.Close();
                return;
            }

            if (m_dtTable.Rows.Count == 0)
            {
                this.DialogResult = false;
                this.Close();
            }
        }

        /// <summary>
        /// 화면이 닫히기 전에 걸리는 이벤트
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GMod.WindowClosingCommon(this, m_cfgForm);

            // Saves the grid layout so column changes persist with m_cfgGrid.
            this.dataGrid1.MjSaveLayout();
        }

        /// <summary>
        /// 키보드 키 눌렀을때 걸리는 이벤트
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.F5:

                    // Only unmodified F5 and Escape are handled; with modifiers the key passes
                    // through.
                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnQuery);
                        e.Handled = true;
                    }
                    break;
                case System.Windows.Input.Key.Escape:

                    if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None)
                    {
                        ControlsUtil.PerformClick(this.btnClose);
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// 선택 버튼 클릭
        /// </summary>
        private void btnSelect_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DataSelect();
        }

        /// <summary>
        /// 조회 버튼 클릭
        /// </summary>
        private void btnQuery_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshSheet();
        }

        /// <summary>
        /// 닫기 버튼 클릭
        /// </summary>
        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 키보드 키 눌렀을 때 걸리는 이벤트
        /// </summary>
        private void dataGrid1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Enter:

                    // Enter inside the grid is consumed and routed to the select button instead of
                    // moving rows.
                    e.Handled = true;
                    ControlsUtil.PerformClick(this.btnSelect);
                    return;
            }
        }

        /// <summary>
        /// 더블클릭해서 선택되게함
        /// </summary>
        private void dataview_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left-button double-click selects.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
            {
                return;
            }

            ControlsUtil.PerformClick(this.btnSelect);
        }

        /// <summary>
        /// 쿼리 헤드부
        /// </summary>
        private string GetSqlSelect()
        {
            string sSelect = string.Empty;

            sSelect = " SELECT ";
            sSelect += " a.nidx, ";
            // When the price name is null or empty, the label falls back to the sequence number
            // followed by a fixed suffix.
            sSelect += " IIF(IIF(ISNULL(b.pricename), '', b.pricename) = '', a.seq & '번 단가', b.pricename) as pricename, ";
            // Maps price_type 0, 1 and 2 to display labels; the same codes drive the calculation
            // in PriceCal.
            sSelect += " SWITCH(a.price_type = 0, '단가=' , a.price_type = 1 , '단가+', a.price_type = 2, '단가%')  as price_typename, ";
            // price_cal starts as 0 and is overwritten per row by PriceCal.
            sSelect += " price_type, a.price, 0 as price_cal, a.seq  ";
            sSelect += " FROM multi_price as a  ";
            sSelect += " LEFT JOIN multi_price_name as b on (a.biztype = b.biztype and a.seq = b.seq) ";

            return sSelect;
        }

        /// <summary>
        /// 시트 내용 채우기
        /// </summary>
        private void RefreshSheet()
        {
            string sSelect = GetSqlSelect();
            string sWhere = string.Empty;

            sWhere += string.Format(" and a.pcode = {0}", m_iPcode);
            sWhere += string.Format(" and a.biztype = {0}", (int)m_BizMode);
            sWhere += string.Format(" and a.ocode = {0}", m_iOcode);
            if (sWhere != string.Empty)
            {
                // Substring(4) drops the leading " and" of the first condition, turning the string
                // into a valid WHERE clause.
                sSelect = sSelect + " WHERE" + sWhere.Substring(4);
            }

            sSelect += " order by a.seq";

            // The previous table is disposed before a refresh replaces it.
            if (m_dtTable != null)
            {
                m_dtTable.Dispose();
            }

            m_dtTable = GVar.Db.GetDataTable(sSelect);
            if (m_dtTable == null)
            {
                return;
            }

            // nidx is set as the primary key of the loaded table.
            GVar.Db.CreateTablePrimaryKey(m_dtTable, new string[] { "nidx" });
            this.dataGrid1.ItemsSource = m_dtTable;

            // 다품목단가 계산
            PriceCal();

            // Focus moves into the grid only when there is a row to select.
            if (m_dtTable.Rows.Count > 0)
            {
                dataGrid1.View.Focus();
            }
        }

        /// <summary>
        /// 다품목 단가 계산
        /// </summary>
        private void PriceCal()
        {
            int iPirceType;
            double fCalPrice, dbPrice;

            // Reads the base price back from the text box, which InitLoad formatted with group
            // separators that double.Parse's default style accepts.
            double fBasePrice = double.Parse(this.txt_BasePrice.Text.ToString());
            dbPrice = 0;
            for (int i = 0; i < m_dtTable.Rows.Count; i++)
            {
                DataRow dr = m_dtTable.Rows[i];

                iPirceType = int.Parse(dr["price_type"].ToString());
                fCalPrice = double.Parse(dr["price"].ToString());

                // Type 0 is a fixed price, type 1 adds the row value to the base price, and type 2
                // takes that percentage of the base price. For example, with base 1000 and value
                // 95 the results are 95, 1095 and 950.
                if (iPirceType == 0)
                {
                    dbPrice = fCalPrice;
                }
                else if (iPirceType == 1)
                {
                    dbPrice = fBasePrice + fCalPrice;
                }
                else if (iPirceType == 2)
                {
                    dbPrice = System.Math.Round(fBasePrice * (fCalPrice / 100), GVar.ConfigDB.OptPriceDecNum, MidpointRounding.AwayFromZero);
                }

                int Onewon2;
                int Onewon;
                Onewon2 = 0;
                Onewon = 0;
                // The first setting selects the rounding mode: 0 leaves the price as is, 1 rounds
                // half away from zero, 2 rounds up and 3 rounds down.
                if (int.TryParse(GVar.ConfigDB.GetValue("원단위처리", "0"), out Onewon)) 
                {
                    Onewon2 = Onewon;
                }
                if (int.TryParse(GVar.ConfigDB.GetValue("원단위자리수", "0"), out Onewon))
                {
                    Onewon = Onewon;
                }
                // Fixed prices of type 0 are never rounded to a unit; only the derived prices are.
                if (iPirceType != 0)
                {
                    if (Onewon2 != 0)
                    {
                        // The unit is 10 raised to the digit setting plus one. With digit setting
                        // 0 the unit is 10, so 1234 becomes 1230 when rounding, 1240 with ceiling
                        // and 1230 with floor; with setting 1 the unit is 100.
                        double One = System.Math.Pow(10, System.Math.Abs(Onewon)+1);
                        switch (Onewon2)
                        {
                            case 1:  // 반올림
                                dbPrice = System.Math.Round(dbPrice / One, MidpointRounding.AwayFromZero) * One;
                                break;
                            case 2:  // 올림
                                dbPrice = System.Math.Ceiling(dbPrice / One) * One;
                                break;
                            case 3:  // 내림
                                dbPrice = System.Math.Floor(dbPrice / One) * One;
                                break;
                        }
                    }
                }
                dr["price_cal"] = dbPrice;
                // Accepting the change keeps the computed price_cal from marking the row as
                // modified.
                dr.AcceptChanges();
            }
        }

        /// <summary>
        /// 행 선택
        /// </summary>
        private void DataSelect()
        {
            // Uses the grid's focused row; with no valid focused row the result is 0 but the
            // dialog still returns true.
            this.m_fResult = GetRowPrice(this.dataGrid1.View.FocusedRowHandle);
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// 지정한 행의 값을 리턴
        /// </summary>
        private double GetRowPrice(int _rowHandle)
        {
            // A negative handle means no data row, so 0 is returned without touching the grid.
            if (_rowHandle < 0)
            {
                return 0;
            }

            DataRowView drv = this.dataGrid1.GetRow(_rowHandle) as DataRowView;
            // Returns the computed price_cal, not the raw price from the table.
            return double.Parse(drv.Row["price_cal"].ToString());
        }
    }
}
