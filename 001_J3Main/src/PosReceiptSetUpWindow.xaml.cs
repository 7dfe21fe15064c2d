/*
 * Edits receipt layouts. A receipt_m row names a layout, its receipt_d rows list the layout's
 * items in print order by seq, and receipt_base supplies the items that can be placed. The combo
 * box picks the current layout, and its nidx is held in MasterIndex, which every query and update
 * here filters on. Changing the layout reloads the layout grid, the grid of still-unused items and
 * a plain-text preview. Adding, removing, reordering and resizing items writes straight to the
 * database with SQL built in this class, then refreshes either single grid rows through
 * RefreshSheetRow or whole grids. m_ReceiptType_Flag must be cleared while code refills the combo
 * box, so the selection handler does not reload partway through an update.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using MjLib;
using MjWpfForms;
using J3Main.Modules;
using J3Main.DbObject;


namespace J3Main
{
    /// <summary>
    /// PosReceiptSetUpWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PosReceiptSetUpWindow : Window
    {
        #region Local variables...

        // Table
        private ReceiptTable m_dbMst;        
		/// <summary>
		/// Detail-side table helper; AddNewRow builds new receipt_d rows through it and
		/// InsertDetail writes them.
		/// </summary>
		private ReceiptTable m_dbDet;
        /// <summary>
        /// Rows of the current layout as shown in dataGrid_Main, ordered by seq; MoveUpandDown and
        /// the save methods index it by the grid's focused row handle.
        /// </summary>
        private DataTable m_dtTable_Main;
        /// <summary>
        /// receipt_base items not yet used by the current layout, bound to dataGrid_Base.
        /// </summary>
        private DataTable m_dtTable_Base;
        /// <summary>
        /// Empty receipt_m schema from LoadDataTable; NewMaster puts the single row of a new layout
        /// here before it is inserted.
        /// </summary>
        private DataTable m_dtTableMst;      
        private DataTable m_dtTableDet;

        /// <summary>
        /// Per-user window settings; they also persist the last selected layout under the key
        /// "cmbReceiptType".
        /// </summary>
        private IConfigManager m_cfgForm;
        private IConfigManager m_cfgGrid;

        /// <summary>
        /// nidx of the layout being edited. It is -1 until Window_Loaded reads the combo box, and
        /// edit, delete and item removal do nothing while it is -1. Value 1 is the layout that edit
        /// and delete refuse to change.
        /// </summary>
        private int MasterIndex;

        /// <summary>
        /// While false, cmbReceiptType_SelectionChanged ignores changes, so selections set by code
        /// during a refill do not trigger a reload.
        /// </summary>
        private bool m_ReceiptType_Flag = false;

        /// <summary>
        /// Copied from GVar.ConfigDB.AddonPointManage on load; when false, RefreshSheetBase hides
        /// base items with rep_type 5.
        /// </summary>
        bool m_bPointUseYn = false;

        #endregion

        #region Initialize...
        public PosReceiptSetUpWindow()
        {
            InitializeComponent();

            m_dbMst = new ReceiptTable(GVar.Db);
            m_dbDet = new ReceiptTable(GVar.Db);

            // The form config is keyed by the class name, and the grid config hangs off the form
            // config's ID, so this order is required.
            m_cfgForm = GMod.GetUserConfig(GetType().Name);
            m_cfgGrid = GMod.GetUserGridConfig(m_cfgForm.GetID());

            MasterIndex = -1;
            m_ReceiptType_Flag = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the shared load check fails, the window closes before any grid or data setup.
            if (!GMod.WindowLoadedCommon(this, m_cfgForm))
            {
                this.Close();
                return;
            }

            m_bPointUseYn = GVar.ConfigDB.AddonPointManage;
            InitSpread();
            // Only schemas are loaded here; the grids are filled later by RefreshSheet in
            // Window_ContentRendered.
            LoadDataTable();

            FillComboBoxUtil.Fill(this.cmbReceiptType, ReceiptTable.GetFillComboBoxData());  
            // The flag is off while the saved selection is applied, so the handler does not reload
            // grids before the window has rendered.
            m_ReceiptType_Flag = false;
            this.cmbReceiptType.SelectedValue = m_cfgForm.GetValue("cmbReceiptType", "1");
            // A saved value that matches no item leaves SelectedValue null, so the setting is
            // reset to layout "1" and applied again.
            if (this.cmbReceiptType.SelectedValue == null)
            {
                m_cfgForm.SetValue("cmbReceiptType", "1");
                this.cmbReceiptType.SelectedValue = m_cfgForm.GetValue("cmbReceiptType", "1");
            }
            m_ReceiptType_Flag = true;
            // Assumes the combo holds layout "1" or the saved value; SelectedValue is parsed as
            // the current nidx.
            MasterIndex = int.Parse(this.cmbReceiptType.SelectedValue.ToString());
        }

        // 디자인
        private void InitSpread()
        {
            this.dataGrid_Main.SetMjStyle(m_cfgGrid, this);
            this.dataGrid_Base.SetMjStyle(m_cfgGrid, this);
        }

        /// <summary>
        /// First full load of both grids and the preview, run after the window content is shown.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            RefreshSheet();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stores window settings, then each grid's column layout.
            GMod.WindowClosingCommon(this, m_cfgForm);

            this.dataGrid_Main.MjSaveLayout();
            this.dataGrid_Base.MjSaveLayout();
        }

        /// <summary>
        /// Shortcuts act only when no modifier key is held: F2 adds a layout, F3 renames it, F4
        /// deletes it, Escape closes the window.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        this.btnSave.PerformClick();
                        e.Handled = true;
                    }
                    break;
                case Key.F3:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        this.btnEdit.PerformClick();
                        e.Handled = true;
                    }
                    break;
                case Key.F4:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        this.btnDel.PerformClick();
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        this.btnClose.PerformClick();
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion Initialize...

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LoadDataTable()
        {
            // nidx = -1 matches no row, so each query returns an empty table that keeps only the
            // column schema.
            String strSql = "select * from receipt_m where nidx = -1";
            m_dtTableMst = GVar.Db.GetDataTable(strSql, true);

            strSql = "select * from receipt_d where nidx = -1";
            m_dtTableDet = GVar.Db.GetDataTable(strSql, true);
        } 

        /// <summary>
        /// Order is main grid, base grid, then preview; each runs its own query on MasterIndex.
        /// </summary>
        private void RefreshSheet()
        {
            RefreshSheetMain();
            RefreshSheetBase();
            ReceiptDisPlay();           
        }

        /// <summary>
        /// Reloads the whole layout grid for MasterIndex. Separator rows (rcode 0) have no
        /// receipt_base match through the left join, so they get the fixed label and a null
        /// rep_type. The constant false column "type" backs the grid's check box.
        /// </summary>
        private void RefreshSheetMain()
        {
            String strSql = string.Empty;

            // Master
            strSql = "";
            strSql += " select m.nidx, d.seq, ";
            strSql += " IIF(ISNULL(b.rep_name), '라인', b.rep_name) as rep_name, ";
            strSql += " d.rcode, false as type,";
            strSql += " d.prod_length, d.qty_length,d.price_lenght, d.total_lenght, ";
            strSql += " d.data_created, d.data_creator, d.data_updated, d.data_updater, b.rep_type, d.bigfontyn, d.`memo` ";
            strSql += " from receipt_m as m";
            strSql += " inner join receipt_d as d on m.nidx = d.nidx";
            strSql += " left join receipt_base as b on d.rcode = b.code";
            strSql += " where";
            strSql += " m.nidx = " + MasterIndex;
            strSql += " order by d.seq";

            // The previous table is disposed before a new one is bound.
            if (this.m_dtTable_Main != null)
            {
                this.m_dtTable_Main.Dispose();
            }

            this.m_dtTable_Main = GVar.Db.GetDataTable(strSql, true);
            // Keys the table by seq, which identifies a row within one layout; RefreshSheetRow
            // later writes single rows back into this table.
            GVar.Db.CreateTablePrimaryKey(m_dtTable_Main, "seq");
            this.dataGrid_Main.ItemsSource = this.m_dtTable_Main;
        }


        /// <summary>
        /// Lists base items the current layout does not use yet. The left join matches receipt_d
        /// rows of this layout only, and "b.nidx is null" keeps the items without a match, so an
        /// item disappears here once it is added and returns once it is removed. For example, if
        /// layout 2 uses codes 3 and 7, every base code except 3 and 7 is listed.
        /// </summary>
        private void RefreshSheetBase()
        {
            string strSql = string.Empty;
    
            strSql = "";
            strSql += " select a.code, a.rep_name , false as type, a.rep_type from receipt_base as a ";
            strSql += " left join receipt_d as b on (a.code = b.rcode and b.rcode <> 0 ";
            strSql += " and b.nidx = " + MasterIndex + ")";   
            strSql += " where ";
            
            strSql += " b.nidx is null ";

            // Without the point add-on, rep_type 5 items are never offered.
            if (!m_bPointUseYn)
            {
                strSql += " and a.rep_type <> 5 ";
            }
            strSql += " order by a.code";


            if (this.m_dtTable_Base != null)
            {
                this.m_dtTable_Base.Dispose();
            }

            this.m_dtTable_Base = GVar.Db.GetDataTable(strSql, true);
            this.dataGrid_Base.ItemsSource = this.m_dtTable_Base;
        }

        /// <summary>
        /// The four check handlers copy the check state into the "type" column of the focused row.
        /// They return early when no data row is focused (negative handle).
        /// </summary>
        private void CheckEdit_Checked(object sender, RoutedEventArgs e)
        {
            if (this.dataGrid_Main.View.FocusedRowHandle < 0)
            {
                return;
            }

            var row = this.dataGrid_Main.GetRow(this.dataGrid_Main.View.FocusedRowHandle) as DataRowView;
            if (row != null)
            {
                row.Row["type"] = true;
            }
        }

        private void CheckEdit_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.dataGrid_Main.View.FocusedRowHandle < 0)
            {
                return;
            }

            var row = this.dataGrid_Main.GetRow(this.dataGrid_Main.View.FocusedRowHandle) as DataRowView;
            if (row != null)
            {
                row.Row["type"] = false;
            }
        }

        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            if (this.dataGrid_Base.View.FocusedRowHandle < 0)
            {
                return;
            }

            var row = this.dataGrid_Base.GetRow(this.dataGrid_Base.View.FocusedRowHandle) as DataRowView;
            if (row != null)
            {
                row.Row["type"] = true;
            }
        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.dataGrid_Base.View.FocusedRowHandle < 0)
            {
                return;
            }

            var row = this.dataGrid_Base.GetRow(this.dataGrid_Base.View.FocusedRowHandle) as DataRowView;
            if (row != null)
            {
                row.Row["type"] = false;
            }
        }

        /// <summary>
        /// Rebuilds the preview text from the layout's rows in seq order. Each row adds lines to
        /// one string that replaces txtReceipt at the end. When the query returns null or no rows,
        /// the box is left empty.
        /// </summary>
        private void ReceiptDisPlay()
        {
            this.txtReceipt.Text = "";

            String strSql = "";
            DataTable dtTableSrc = null;

            strSql = " select d.rcode, b.rep_name, b.rep_alias, b.rep_col, b.rep_type, b.data_type, ";
            strSql += " d.prod_length, d.qty_length, d.price_lenght, d.total_lenght from receipt_m as m  ";
            strSql += " inner join receipt_d as d on m.nidx = d.nidx ";
            strSql += " left join receipt_base as b on d.rcode = b.code ";
            strSql += " where ";
            strSql += " m.nidx = " + MasterIndex;
            strSql += " order by d.seq ";
             
            dtTableSrc = GVar.Db.GetDataTable(strSql, true);
            if (dtTableSrc == null)
            {
                return;
            }

            if (dtTableSrc.Rows.Count == 0)
            {
                return;
            }

            // Header, then a blank line of 44 spaces; 44 is also the width of every dash separator
            // below.
            string strMsg = "영 수 증\n";
            strMsg += " ".PadLeft(44, ' ') + "\n";

            for (int i = 0; i < dtTableSrc.Rows.Count; i++)
            {
                DataRow rowInfo = dtTableSrc.Rows[i];

                // rcode 0 is a separator row added by btnLine_Click, and it prints as 44 dashes.
                // It is checked first because such rows have no rep_type to parse.
                if (int.Parse(rowInfo["rcode"].ToString()) == 0)
                {
                    strMsg += "-".PadLeft(44, '-') + "\n";
                    continue;
                }
                else if (int.Parse(rowInfo["rep_type"].ToString()) == 0 
                    || int.Parse(rowInfo["rep_type"].ToString()) == 5)
                {
                    // rep_type 0 and 5 print the item's alias for either data_type value.
                    if (int.Parse(rowInfo["data_type"].ToString()) == 0)
                    {
                        strMsg += rowInfo["rep_alias"].ToString() + "\n";
                    }
                    else
                    {
                        strMsg += rowInfo["rep_alias"].ToString() + "\n";
                    }
                }
                else
                {
                    //rep_type 1:제품
                    switch (int.Parse(rowInfo["rep_type"].ToString()))
                    {
                        // Product header: the name column is padded on the right to prod_length
                        // bytes, and quantity, price and amount are right-aligned to their widths.
                        // With the defaults 20/6/8/8 the header fills 42 bytes. A dash rule and a
                        // section label follow.
                        case 1:
                            string strItem = KorPad("상품명/규격", (int)rowInfo["prod_length"], false);
                            strItem += KorPad("수량", (int)rowInfo["qty_length"], true);
                            strItem += KorPad("단가", (int)rowInfo["price_lenght"], true);
                            strItem += KorPad("금액", (int)rowInfo["total_lenght"], true);

                            strMsg += strItem + "\n";
                            strMsg += "-".PadLeft(44, '-') + "\n";
                            strMsg += "상품내역\n";
                            break;
                        case 2: // - 기타영역입니다.					
                            strMsg += rowInfo["rep_alias"].ToString() + "\n";
                            break;
                        case 3: // - 표준신용카드.							
                            // Code 28 expands into a fixed block of labelled, empty lines split by
                            // dash rules; any other rep_type 3 item prints its alias.
                            if(int.Parse(rowInfo["rcode"].ToString()) == 28)
                            {
                                strMsg += "-".PadLeft(44, '-') + "\n";
                                strMsg += "<카드 정보>\n";
                                strMsg += "-".PadLeft(44, '-') + "\n";
                                strMsg += "카드번호 :\n";
                                strMsg += "카 드 명 :\n";
                                strMsg += "가맹점NO :\n";
                                strMsg += "결제금액 :\n";
                                strMsg += "할부개월 :\n";
                                strMsg += "승인번호 :\n";
                                strMsg += "-".PadLeft(44, '-') + "\n";
                                strMsg += "<현금 영수증>\n";
                                strMsg += "-".PadLeft(44, '-') + "\n";
                                strMsg += "번    호 :\n";
                                strMsg += "승인번호 :\n";
                                strMsg += "승인금액 :\n";
                                strMsg += "알    림 :\n";
                            }
                            else
                            {
                                strMsg += rowInfo["rep_alias"].ToString() + "\n";
                            }
                            break;
                        default:
                            strMsg += rowInfo["rep_alias"].ToString() + "\n";
                            break;
                    }
                }
            }
            this.txtReceipt.Text = strMsg;
        }

        /// <summary>
        /// Fits text into exactly length bytes of Encoding.Default and decodes the result. Length 0
        /// gives "". Null text gives length spaces. When isLeftPad is true the text goes on the
        /// right, with the spaces on the left. Example: "AB" with length 5 and isLeftPad true
        /// copies the two bytes to positions 3 and 4, giving "   AB"; with false it gives "AB   ".
        /// </summary>
        private static string KorPad(string text, int length, Boolean isLeftPad)
        {
            if (length == 0)
            {
                return "";
            }

            int byteLength;
            byte[] bytes;
            // Buffer that starts as all spaces; text bytes are copied over it, so unused positions
            // stay blank.
            byte[] spaces = new byte[length];

            for (int i = 0; i < spaces.Length; i++)
            {
                spaces[i] = Encoding.Default.GetBytes(" ")[0];
            }

            if (text == null)
            {
                return Encoding.Default.GetString(spaces, 0, spaces.Length);
            }

            try
            {
                bytes = Encoding.Default.GetBytes(text);
            }
            catch (Exception)
            {
                return "";
            }
            byteLength = bytes.Length;

            // Text that fits is placed at the right end when isLeftPad is set, otherwise at the
            // left.
            if (byteLength <= length)
            {
                if (isLeftPad)
                {
                    Array.Copy(bytes, 0, spaces, length - bytes.Length, bytes.Length);
                }
                else
                {
                    Array.Copy(bytes, 0, spaces, 0, bytes.Length);
                }
            }
            else
            {
                // 2바이트 한글이 잘려 한 바이트만 남는 경우 공백으로 처리
                int oddCount = 0;
                // Counts the run of high-bit bytes that ends at the last kept byte. In a
                // double-byte code page those bytes pair up, so an odd count means the cut falls
                // in the middle of a character. Example: two double-byte characters (4 high-bit
                // bytes) cut to length 3 give a count of 3, so byte 2 becomes a space and the
                // result is the first character plus a space.
                for (int i = length - 1; i >= 0; i--)
                {
                    if ((bytes[i] & 0x80) == 0)
                    {
                        break;
                    }
                    oddCount++;
                }
                if (oddCount % 2 == 1)
                {
                    bytes[length - 1] = Encoding.Default.GetBytes(" ")[0];
                }
                // Only the first length bytes are kept; anything past them is dropped.
                Array.Copy(bytes, 0, spaces, 0, length);
            }
            try
            {
                return Encoding.Default.GetString(spaces, 0, spaces.Length);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Ignores the first selection (nothing removed), an empty combo box and changes made by
        /// code while the flag is off. Otherwise it saves the choice, switches MasterIndex and
        /// reloads everything.
        /// </summary>
        private void cmbReceiptType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 0 || this.cmbReceiptType.Items.Count == 0 || !m_ReceiptType_Flag )
            {
                return;
            }

            if (this.cmbReceiptType.SelectedValue != null)
            {
                m_cfgForm.SetValue("cmbReceiptType", this.cmbReceiptType.SelectedValue.ToString());
            }
            else
            {
                // With no selection the stored setting is written back unchanged.
                m_cfgForm.SetValue("cmbReceiptType", m_cfgForm.GetValue("cmbReceiptType", "1"));
            }

            MasterIndex = int.Parse(this.cmbReceiptType.SelectedValue.ToString());
            RefreshSheet();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // A shortcut key reaches this handler through PerformClick without focusing the
            // button, so focus is moved to it here.
            if (!this.btnSave.IsFocused)
            {
                this.btnSave.Focus();
            }
            string strName = string.Empty;
            string strMsg = "추가할 영수증 명을 입력하여 주십시오!";

            strName = InputBox.Show(this, strMsg, string.Empty, "영수증 추가");
            if (strName == null || strName == "")
            {
                return;
            }

            // GetKoreanLength is compared with 30, and the message gives 15 Korean characters, so
            // each Korean character counts as two.
            if (StringUtil.GetKoreanLength(strName) > 30)
            {
                MessageBox.Show("한글로 최대 15자 까지 입력됩니다.");
                return;
            }

            NewMaster();

            // After NewMaster the template table holds only the new row, so Rows[0] is that row.
            DataRow dRow = this.m_dtTableMst.Rows[0];

            TableBase.ChangedAssign(dRow, "name", strName);
            // 일반영수증 = 0, 입출영수증 = 1
            TableBase.ChangedAssign(dRow, "r_type", 0);

            bool bResult = false;
                       
            // On success DbInsertMst has already set MasterIndex to the new nidx, and the refill
            // below selects it.
            bResult = DbInsertMst();      

            if (!bResult)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }

            // The combo box is refilled with the flag off so the selection change does not trigger
            // a reload; RefreshSheet then loads the new, empty layout once.
            m_ReceiptType_Flag = false;
            FillComboBoxUtil.Fill(cmbReceiptType, ReceiptTable.GetFillComboBoxData());
            this.cmbReceiptType.SelectedValue = MasterIndex.ToString();
            m_cfgForm.SetValue("cmbReceiptType", MasterIndex.ToString());
            m_ReceiptType_Flag = true;
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this);
            RefreshSheet();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (!this.btnEdit.IsFocused)
            {
                this.btnEdit.Focus();
            }
            string strName = string.Empty;
            string strMsg = "변경할 영수증 명을 입력하여 주십시오!";

            // No layout selected, or the default layout 1, cannot be renamed.
            if (MasterIndex == -1)
            {
                return;
            }

            if (MasterIndex == 1)
            {
                MessageBox.Show("기본영수증은 수정이 불가합니다!");
                return;
            }

            strName = InputBox.Show(this, strMsg, this.cmbReceiptType.Text, "영수증명 변경");
            if (strName == null || strName == "")
            {
                return;
            }

            // An unchanged name ends the edit without touching the database.
            if (strName == this.cmbReceiptType.Text)
            {
                return;
            }

            if (StringUtil.GetKoreanLength(strName) > 30)
            {
                MessageBox.Show("한글로 최대 15자 까지 입력됩니다.");
                return;
            }

            string strSql = string.Empty;
            strSql = " update receipt_m set";
            // Single quotes are doubled so the name stays inside the SQL string literal.
            strSql += " name  = '" + strName.Replace("'", "''") + "'";
            strSql += " ,data_updater  = " + GVar.LoginUser.UserCode;
            strSql += " where ";
            strSql += " nidx = " + MasterIndex;

            // When no row is updated, the method stops without refreshing or reporting.
            if (GVar.Db.ExecuteNonQuery(strSql) <= 0)
            {
                return;
            }
            
            m_ReceiptType_Flag = false;
            FillComboBoxUtil.Fill(cmbReceiptType, ReceiptTable.GetFillComboBoxData());
            this.cmbReceiptType.SelectedValue = MasterIndex.ToString();            
            m_ReceiptType_Flag = true;
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this);
            RefreshSheet();
        }

        /// <summary>
        /// Deletes the current layout after confirmation. Layout 1 and an unset index are refused.
        /// A failed delete shows a float message and leaves the selection as it was.
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (!this.btnDel.IsFocused)
            {
                this.btnDel.Focus();
            }

            if (MasterIndex == -1)
            {
                return;
            }

            if (MasterIndex == 1)
            {
                MessageBox.Show("기본영수증은 삭제가 불가합니다.");
                return;
            }

            if (MsgBox.ShowYesNo("정말 해당 영수증 양식을 삭제 하시겠습니까?", "영수증 양식 삭제") == MessageBoxResult.No)
            {
                return;
            }

            string strSql = " delete from receipt_m ";
            strSql += " where ";
            strSql += " nidx = " + MasterIndex;
            if (GVar.Db.ExecuteNonQuery(strSql) <= 0)
            {
                FloatMsg.Show(Properties.Resources.MSG_DEL_FAIL, this);
                return;
            }

            // 마지막 라인 세팅
            strSql = "select IIF(ISNULL(max(nidx)), 1, max(nidx)) as nidx from receipt_m where nidx < " + MasterIndex;
            DataTable dtTable = null;
            dtTable = GVar.Db.GetDataTable(strSql, true);
            // A null result also falls back to the default layout.
            if (dtTable == null)
            {
                MasterIndex = 1;
            }
            else
            {
                MasterIndex = int.Parse(dtTable.Rows[0]["nidx"].ToString());
            }

            //  콤보박스 리프레쉬
            m_ReceiptType_Flag = false;
            FillComboBoxUtil.Fill(cmbReceiptType, ReceiptTable.GetFillComboBoxData());
            this.cmbReceiptType.SelectedValue = MasterIndex.ToString();
            m_cfgForm.SetValue("cmbReceiptType", MasterIndex.ToString());
            m_ReceiptType_Flag = true;
            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
            RefreshSheet();
        }

        /// <summary>
        /// Clears the template and adds one fresh row through the table helper; callers read it as
        /// Rows[0].
        /// </summary>
        private void NewMaster()
        {
            this.m_dtTableMst.Clear();
            this.m_dbMst.GetNewRow(this.m_dtTableMst);
        }

        /// <summary>
        /// Stamps the creator and updater, inserts the row, then reads nidx back from that same row
        /// to make the new layout current. On a failed insert MasterIndex is left unchanged.
        /// </summary>
        private bool DbInsertMst()
        {
            this.m_dtTableMst.Rows[0]["data_creator"] = GVar.LoginUser.UserCode;
            this.m_dtTableMst.Rows[0]["data_updater"] = GVar.LoginUser.UserCode;

            if (!this.m_dbMst.InsertRow_Mast(m_dtTableMst.Rows[0]))
            {
                return false;
            }

            MasterIndex = int.Parse(m_dtTableMst.Rows[0]["nidx"].ToString());

            return true;
        }

        /// <summary>
        /// Adds every selected base item to the current layout, one database insert at a time, with
        /// a progress dialog. It stops at the first failed insert; items added before that stay
        /// saved and shown.
        /// </summary>
        private void btnMoveAdd_Click(object sender, RoutedEventArgs e)
        {
            int iSelCount = 0;
            int iRowCount = this.dataGrid_Base.VisibleRowCount;
            if (iRowCount == 0)
            {
                return;
            }

            bool type = false;

            // Counts the selection for the progress bar; type only records whether anything is
            // selected.
            foreach (DataRowView row in this.dataGrid_Base.SelectedItems)
            {
                iSelCount++;
                type = true;
            }

            if (!type)
            {
                MessageBox.Show("추가할 항목이 선택되지 않았습니다.", "확인");
                return;
            }

            if (MessageBox.Show("선택한 항목을 추가 하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes){
                return;
            }


            bool bResult = false;

            MjWpfForms.ProgressDialog progDlg = new MjWpfForms.ProgressDialog();

            progDlg.Show(this.Owner, "항목 추가중..", iSelCount);

            foreach (var row in this.dataGrid_Base.SelectedItems)
            {
                var dr = row as DataRowView;
                bResult = Add_Item(int.Parse(dr.Row["code"].ToString()), int.Parse(dr.Row["rep_type"].ToString()));

                if (!bResult)
                {
                    break;
                }

                progDlg.Increase();
            }

            progDlg.Close();

            // New main-grid rows were already refreshed one by one in Add_Item, so only the base
            // list and the preview are reloaded here.
            RefreshSheetBase();
            ReceiptDisPlay();

            if (!bResult)
            {
                MessageBox.Show(Properties.Resources.MSG_SAVE_FAIL);
                return;
            }
            FloatMsg.Show(Properties.Resources.MSG_SAVE_SUCC, this);
        }

        #region 영수증 갱신하는 부분
        /// <summary>
        /// Builds the detail row, inserts it, then reloads it from the database so the grid shows
        /// joined columns such as rep_name and rep_type. Returns false if the insert fails.
        /// </summary>
        private bool Add_Item(int _icode, int _irep_type)
        {
            DataRow dRow = AddNewRow(_icode, _irep_type);

            if (!InsertDetail(dRow))
            {
                return false;
            }

            RefreshSheetRow(dRow);
            return true;
        }

        /// <summary>
        /// Re-reads the one receipt_d row with this row's current seq in the current layout and
        /// overwrites it into m_dtTable_Main. When the query finds nothing, the table is left as it
        /// is. MoveUpandDown depends on the fact that the seq is read from the local row, not from
        /// the database.
        /// </summary>
        private void RefreshSheetRow(DataRow _dtRow)
        {
            string strSql;
            int iSeq = (int)_dtRow["seq"];

            // Master
            strSql = "";
            strSql += " select ";
            strSql += " m.nidx, d.seq, ";
            strSql += " IIF(ISNULL(b.rep_name), '라인', b.rep_name) as rep_name, ";
            strSql += " d.rcode, false as type,";
            strSql += " d.prod_length,d.qty_length,d.price_lenght, d.total_lenght, d.data_created, ";
            strSql += " d.data_creator,d.data_updated, d.data_updater, b.rep_type, d.bigfontyn, d.`memo` ";
            strSql += " from receipt_m as m";
            strSql += " inner join receipt_d as d on m.nidx = d.nidx";
            strSql += " left join receipt_base as b on d.rcode = b.code";
            strSql += " where";
            strSql += " m.nidx = " + MasterIndex;
            strSql += " and d.seq = " + iSeq;

            DataRow dtRow = GVar.Db.GetDataRow(strSql);

            if (dtRow == null)
                return;

            GVar.Db.DataRowOverwrite(dtRow, m_dtTable_Main);
        }

        /// <summary>
        /// Creates a detail row for the current layout, appended after the last item. It needs at
        /// least one row already in m_dtTable_Main, because the next seq is the highest local seq
        /// plus one; for example, seqs 1, 2 and 5 give 6.
        /// </summary>
        private DataRow AddNewRow(int _icode, int _irep_type)
        {
            DataRow dRow = m_dbDet.GetNewRow(m_dtTable_Main);


            dRow["nidx"] = MasterIndex;
            DataRow[] drRows = m_dtTable_Main.Select("", "seq desc");
            dRow["seq"] = (int)drRows[0]["seq"] + 1;

            dRow["rcode"] = _icode;

            // Product rows (rep_type 1) get default widths 20 + 6 + 8 + 8 = 42, which is exactly
            // the total ProdSave allows.
            if (_irep_type == 1)
            {
                dRow["prod_length"] = 20;
                dRow["qty_length"] = 6;
                dRow["price_lenght"] = 8;
                dRow["total_lenght"] = 8;
            }

            dRow["data_creator"] = GVar.LoginUser.UserCode;
            dRow["data_updater"] = GVar.LoginUser.UserCode;
            return dRow;
        }


        private bool InsertDetail(DataRow _dRow)
        {
            if (!m_dbDet.InsertRow_Det(_dRow))
            {
                return false;
            }
            return true;
        }

        #endregion 영수증 갱신하는 부분

        /// <summary>
        /// Deletes each selected layout row by seq, stopping at the first failure. Because deletes
        /// affect both the layout and the list of unused items, all three views are reloaded
        /// whatever the outcome.
        /// </summary>
        private void btnMoveDel_Click(object sender, RoutedEventArgs e)
        {
            int iSelCount = 0;

            int iRowCount = this.dataGrid_Main.VisibleRowCount;
            if (iRowCount == 0)
            {
                return;
            }

            bool type = false;

            foreach (DataRowView row in this.dataGrid_Main.SelectedItems)
            {
                iSelCount++;
                type = true;
            }

            if (!type)
            {
                MessageBox.Show("삭제할 항목이 선택되지 않았습니다.", "확인");
                return;
            }


            if (MessageBox.Show("정말 선택한 항목을 삭제 하시겠습니까?", "확인", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }

            bool bResult = false;

            MjWpfForms.ProgressDialog progDlg = new MjWpfForms.ProgressDialog();

            progDlg.Show(this.Owner, "항목삭제진행중..", iSelCount);

            foreach (var row in this.dataGrid_Main.SelectedItems)
            {
                var dr = row as DataRowView;

                bResult = Del_Item(int.Parse(dr.Row["seq"].ToString()));
                if (!bResult)
                {
                    break;
                }

                progDlg.Increase();
            }

            progDlg.Close();
 
            RefreshSheetMain(); // 저장후 새로고침 하여 화면에 반영
            RefreshSheetBase();
            ReceiptDisPlay();

            if (!bResult)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return;
            }
            FloatMsg.Show(Properties.Resources.MSG_DEL_SUCC, this);
        }

        /// <summary>
        /// Deletes one receipt_d row of the current layout. It fails when no layout is set or no
        /// row was removed.
        /// </summary>
        private bool Del_Item(int _iseq)
        {
            if (MasterIndex == -1)
            {
                return false;
            }    

            string strSql = " delete from receipt_d ";
            strSql += " where ";
            strSql += " nidx = " + MasterIndex;
            strSql += " and seq = " + _iseq;
            if (GVar.Db.ExecuteNonQuery(strSql) <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the editors that match the newly focused layout row. Changes whose RoutedEvent is
        /// null are ignored. A null rep_type (separator line) hides both detail panels.
        /// </summary>
        private void dataGrid_Main_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            if (e.RoutedEvent == null)
                return;

            var ItemView = e.NewItem as DataRowView;
            string strRepType = "";

            if (ItemView != null)
            {
                this.txtProd.Text = ItemView.Row["prod_length"].ToString();
                this.txtQty.Text = ItemView.Row["qty_length"].ToString();
                this.txtPrice.Text = ItemView.Row["price_lenght"].ToString();
                this.txtTot_amt.Text = ItemView.Row["total_lenght"].ToString();
                bool bBigFontYn = Convert.ToBoolean(ItemView.Row["bigfontyn"]);
                this.chkBigfontyn.IsChecked = (bBigFontYn);
                strRepType = ItemView.Row["rep_type"].ToString();
                this.txtMemo.Text = ItemView.Row["memo"].ToString();

                if (strRepType == "")
                {
                    Dcp_detail_Prod.Visibility = Visibility.Collapsed;
                    Dcp_detail_Base.Visibility = Visibility.Collapsed;
                    return;
                }
                // For product rows, bigfontyn is used as the index in cmb2Line, so its values 0
                // and 1 select the first and second items.
                if (strRepType == "1")
                {
                    Dcp_detail_Prod.Visibility = Visibility.Visible;
                    Dcp_detail_Base.Visibility = Visibility.Collapsed;
                    cmb2Line.SelectedIndex = int.Parse(ItemView.Row["bigfontyn"].ToString());
                }
                else 
                {
                    Dcp_detail_Prod.Visibility = Visibility.Collapsed;
                    Dcp_detail_Base.Visibility = Visibility.Visible;
                    // Other item types enable the large-font check again before types 3 and 4 turn
                    // it off. Type 4 also shows the three memo panels.
                    chkBigfontyn.IsEnabled = true;
                    dckMemo1.Visibility = Visibility.Collapsed;
                    dckMemo2.Visibility = Visibility.Collapsed;
                    dckMemo3.Visibility = Visibility.Collapsed;
                    if (strRepType == "3")
                    {
                        chkBigfontyn.IsEnabled = false;
                    }
                    else if (strRepType == "4")
                    {
                        chkBigfontyn.IsEnabled = false;
                        dckMemo1.Visibility = Visibility.Visible;
                        dckMemo2.Visibility = Visibility.Visible;
                        dckMemo3.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                Dcp_detail_Prod.Visibility = Visibility.Collapsed;
                Dcp_detail_Base.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Adds a separator: rcode 0 with rep_type 0, so no widths are set, and the preview draws
        /// it as dashes. The base list is not reloaded because code 0 never appears there.
        /// </summary>
        private void btnLine_Click(object sender, RoutedEventArgs e)
        {
            if (Add_Item(0, 0))
            {
                ReceiptDisPlay();
            }
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            MoveUpandDown(0);
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            MoveUpandDown(1);
        }

        /// <summary>
        /// 0 moves the focused row up and any other value moves it down. The focused row handle is
        /// used as an index into m_dtTable_Main, so the grid order must match the table's seq
        /// order. The first row cannot move up and the last cannot move down.
        /// </summary>
        private void MoveUpandDown(int _iUpandDown)
        {
            int iCurRowKey;
            int iMoveRow;

            var dr = this.dataGrid_Main.GetRow(this.dataGrid_Main.View.FocusedRowHandle) as DataRowView;
            if (dr == null)
            {
                MessageBox.Show("이동할 라인을 선택하여 주십시오");
                return;
            }

            int iRow = this.dataGrid_Main.View.FocusedRowHandle;
            if (_iUpandDown == 0)//위
            {
                if(iRow == 0)
                {
                    MessageBox.Show("더이상 위로 이동 할 수 없습니다.");
                    return;
                }
                else
                {
                    // Example: seqs 1, 2 and 3 with the focus on handle 2 moving up give a current
                    // seq of 3 and a target of 2.
                    iCurRowKey = int.Parse(m_dtTable_Main.Rows[iRow]["seq"].ToString());
                    iMoveRow = int.Parse(m_dtTable_Main.Rows[iRow - 1]["seq"].ToString());

                    if (ChangeRow(iRow, iRow - 1, iCurRowKey, iMoveRow))
                    {
                        // Both local rows keep their old seq values, so re-reading them pulls in
                        // the swapped database rows. The two grid rows exchange contents, and the
                        // focus moves with the moved item.
                        RefreshSheetRow(m_dtTable_Main.Rows[iRow]);
                        RefreshSheetRow(m_dtTable_Main.Rows[iRow - 1]);

                        this.dataGrid_Main.View.FocusedRowHandle = iRow - 1;
                    }
                    else
                    {
                        // When a step of the swap fails, the whole grid and the preview are
                        // reloaded from the database.
                        RefreshSheetMain();
                        ReceiptDisPlay();
                        MessageBox.Show("이동중 오류가 발행 하였습니다.");
                        return;
                    }
                }
            }
            else
            {
                if(iRow == m_dtTable_Main.Rows.Count - 1)
                {
                    MessageBox.Show("더이상 아래로 이동 할 수 없습니다.");
                    return;
                }
                else
                {
                    iCurRowKey = int.Parse(m_dtTable_Main.Rows[iRow]["seq"].ToString());
                    iMoveRow = int.Parse(m_dtTable_Main.Rows[iRow+1]["seq"].ToString());

                    if (ChangeRow(iRow, iRow + 1, iCurRowKey, iMoveRow))
                    {
                        RefreshSheetRow(m_dtTable_Main.Rows[iRow]);
                        RefreshSheetRow(m_dtTable_Main.Rows[iRow + 1]);
                        
                        this.dataGrid_Main.View.FocusedRowHandle = iRow + 1;
                    }
                    else
                    {
                        RefreshSheetMain();
                        ReceiptDisPlay();
                        MessageBox.Show("이동중 오류가 발행 하였습니다.");
                        return;
                    }
                }
            }
            ReceiptDisPlay();
        }

        /// <summary>
        /// Swaps two seq values in three updates, using seq 0 as a temporary key so the two rows
        /// never share a seq. Example: 3 and 2 go 2→0, 3→2, 0→3. It stops at the first failed step.
        /// The first two parameters are not used.
        /// </summary>
        private bool ChangeRow(int _iPre, int _iMove, int _iRow_Cur, int _iRow_Move)
        {
            //일시저장
            if (!ChangeRowSave(_iRow_Move, 0))
            {
                return false;
            }

            if (!ChangeRowSave(_iRow_Cur, _iRow_Move))
            {
                return false;
            }

            if (!ChangeRowSave(0, _iRow_Cur))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Moves one receipt_d row of the current layout from seq _iKey to _iTarget and stamps the
        /// updater. It fails when no row matches.
        /// </summary>
        private bool ChangeRowSave(int _iKey, int _iTarget)
        {
            string strSql = " update receipt_d set";
            strSql += " seq  = " + _iTarget;
            strSql += " ,data_updater  = " + GVar.LoginUser.UserCode;
            strSql += " where ";
            strSql += " nidx = " + MasterIndex;
            strSql += " and seq = " + _iKey;

            if (GVar.Db.ExecuteNonQuery(strSql) <= 0)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Saves the check box state as 1 or 0 for the focused row. On failure the check box is
        /// flipped back to match the database; on success the grid row is reloaded.
        /// </summary>
        private void chkBigfontyn_Click(object sender, RoutedEventArgs e)
        {
            int iKey;
            int iRow;
            int iBigfontyn = 0;


            var dr = this.dataGrid_Main.GetRow(this.dataGrid_Main.View.FocusedRowHandle) as DataRowView;
            iRow = this.dataGrid_Main.View.FocusedRowHandle;
            if (dr == null)
            {
                return;
            }

            iKey = int.Parse(m_dtTable_Main.Rows[iRow]["seq"].ToString());

            if (this.chkBigfontyn.IsChecked == true)
            {
                iBigfontyn = 1;
            }
            else
            {
                iBigfontyn = 0;
            }

            Cursor = Cursors.Wait;

            if (!SaveBigFontYn(iKey, iBigfontyn))
            {
                MessageBox.Show("항목 변경 중 오류가 발행하였습니다.", "확인");

                if (iBigfontyn == 1)
                {
                    this.chkBigfontyn.IsChecked = false;
                }
                else
                {
                    this.chkBigfontyn.IsChecked = true;
                }
            }
            else
            {
                RefreshSheetRow(m_dtTable_Main.Rows[iRow]);
                
            }
            Cursor = Cursors.Arrow;

        }
        
        /// <summary>
        /// Only a negative result from ExecuteNonQuery counts as a failure here; zero affected rows
        /// is treated as saved.
        /// </summary>
        private bool SaveBigFontYn(int _iKey, int _iBigfontyn)
        {
            string strSql = " update receipt_d set";
            strSql += " bigfontyn  = " + _iBigfontyn;
            strSql += " ,data_updater  = " + GVar.LoginUser.UserCode;
            strSql += " where ";
            strSql += " nidx = " + MasterIndex;
            strSql += " and seq = " + _iKey;
            if (GVar.Db.ExecuteNonQuery(strSql) < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the four product column widths before ProdSave_Det writes them. Each must
        /// parse as a number, their sum may not exceed 42, and the minimums are 12, 5, 6 and 6 (at
        /// least 29 in total). Example: 20+6+8+8 = 42 passes, but 20+6+8+9 = 43 is rejected.
        /// </summary>
        private void ProdSave()
        {
            double dProd = 0;
            double dQty = 0;
            double dPrice = 0;
            double dTotal = 0;
            double dTot = 0;

            if (!double.TryParse(this.txtProd.Text.ToString(), out dProd)
                || !double.TryParse(this.txtQty.Text.ToString(), out dQty)
                || !double.TryParse(this.txtPrice.Text.ToString(), out dPrice)
                || !double.TryParse(this.txtTot_amt.Text.ToString(), out dTotal))
            {
                MessageBox.Show("길이는 숫자로 입력하여 주십시오.", "확인");
                this.txtProd.Focus();
                return;
            }
            dTot = dProd + dQty + dPrice + dTotal;

            if (dTot > 42)
            {
                MessageBox.Show("전체라인수 42를 초과하였습니다.\n\n다시 지정하여 주십시오", "확인");
                this.txtProd.Focus();
                return;
            }

            if (dProd < 12)
            {
                MessageBox.Show("상품명 길이는 최소 12자리 지정 가능합니다.", "확인");
                this.txtProd.Focus();
                return;
            }

            if (dQty < 5)
            {
                MessageBox.Show("수량 길이는 최소 5자리 지정 가능합니다.", "확인");
                this.txtQty.Focus();
                return;
            }

            if (dPrice < 6)
            {
                MessageBox.Show("단가 길이는 최소 6자리 지정 가능합니다.", "확인");
                this.txtPrice.Focus();
                return;
            }

            if (dTotal < 6)
            {
                MessageBox.Show("합계 길이는 최소 6자리 지정 가능합니다.", "확인");
                this.txtTot_amt.Focus();
                return;
            }
            ProdSave_Det();
        }

        /// <summary>
        /// Writes the widths and the cmb2Line choice into bigfontyn of the focused row. The text
        /// boxes are parsed again because ProdSave has already checked them. On success the grid
        /// row and the preview are refreshed.
        /// </summary>
        private void ProdSave_Det()
        {
            int iKey;
            int iRow;
            double dProd = 0;
            double dQty = 0;
            double dPrice = 0;
            double dTotal = 0;
            int iBigFont = 0;

            var dr = this.dataGrid_Main.GetRow(this.dataGrid_Main.View.FocusedRowHandle) as DataRowView;
            iRow = this.dataGrid_Main.View.FocusedRowHandle;
            if (dr == null)
            {
                return;
            }

            iKey = int.Parse(m_dtTable_Main.Rows[iRow]["seq"].ToString());

            dProd = double.Parse(this.txtProd.Text.ToString());
            dQty = double.Parse(this.txtQty.Text.ToString());
            dPrice = double.Parse(this.txtPrice.Text.ToString());
            dTotal = double.Parse(this.txtTot_amt.Text.ToString());
            iBigFont = cmb2Line.SelectedIndex;

            Cursor = Cursors.Wait;


            string strSql = " update receipt_d set";
            strSql += " prod_length  = " + dProd;
            strSql += " ,qty_length  = " + dQty;
            strSql += " ,price_lenght  = " + dPrice;
            strSql += " ,total_lenght  = " + dTotal;
            strSql += " ,bigfontyn  = " + iBigFont;
            strSql += " ,data_updater  = " + GVar.LoginUser.UserCode;
            strSql += " where ";
            strSql += " nidx = " + MasterIndex;
            strSql += " and seq = " + iKey;

            // As in SaveBigFontYn, zero affected rows is still reported as saved.
            if (GVar.Db.ExecuteNonQuery(strSql) < 0)
            {
                MessageBox.Show("항목 변경 중 오류가 발행하였습니다.", "확인");
            }
            else
            {
                MessageBox.Show("저장되었습니다.", "확인");
                RefreshSheetRow(m_dtTable_Main.Rows[iRow]);
                ReceiptDisPlay();
            }

            Cursor = Cursors.Arrow;


        }

        /// <summary>
        /// Saves the trimmed memo of the focused row, with single quotes doubled for the SQL
        /// literal, and reloads that grid row. The preview is not rebuilt.
        /// </summary>
        private void MemoSave()
        {
            int iKey;
            int iRow;

            var dr = this.dataGrid_Main.GetRow(this.dataGrid_Main.View.FocusedRowHandle) as DataRowView;
            iRow = this.dataGrid_Main.View.FocusedRowHandle;
            if (dr == null)
            {
                return;
            }

            iKey = int.Parse(m_dtTable_Main.Rows[iRow]["seq"].ToString());

            Cursor = Cursors.Wait;

            string strSql = " update receipt_d set";
            strSql += " `memo`  = '" + this.txtMemo.Text.Trim().Replace("'", "''") + "'";
            strSql += " ,data_updater  = " + GVar.LoginUser.UserCode;
            strSql += " where ";
            strSql += " nidx = " + MasterIndex;
            strSql += " and seq = " + iKey;

            if (GVar.Db.ExecuteNonQuery(strSql) < 0)
            {
                MessageBox.Show("항목 변경 중 오류가 발행하였습니다.", "확인");
            }
            else
            {
                MessageBox.Show("저장되었습니다.", "확인");
                RefreshSheetRow(m_dtTable_Main.Rows[iRow]);
            }
            Cursor = Cursors.Arrow;
        }

        private void btnProdSave_Click(object sender, RoutedEventArgs e)
        {
            ProdSave();
        }

        private void btnMemoSave_Click(object sender, RoutedEventArgs e)
        {
            MemoSave();
        }
    }
}
