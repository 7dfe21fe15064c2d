/*
 * Saves sale tax invoices as a master row in sale_tax_m and line rows in sale_tax_d. The generic
 * InsertRow, UpdateRow and DeleteRow overrides write nothing and return true, so saving goes
 * through InsertRow_Mast followed by InsertRow_Det, whose rows need the master's new midx.
 * PosSaveTax turns a single POS sale into an invoice: it checks the payment row in receive against
 * the summed sale_d lines, builds an item name, gets serial and book numbers from SetStartSerial
 * (which uses GetNextCode and GetMaxCode), inserts a master and one line, and stamps sale_d.taxno.
 * PosDelTax removes every invoice found on a sale's lines and releases them.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using MjLib.DB;
using J3Main.Properties;
using J3Main.Modules;
using System.Windows.Controls;

namespace J3Main.DbObject
{
    class SaleTaxTable : TableBase
    {
        /// <summary>
        /// CODE_MIN and CODE_MAX bound a midx supplied by the caller on ADDNEW; see IsValidInput.
        /// </summary>
        private const int CODE_MIN = 1;
        private const int CODE_MAX = 1000000;

        private const string MAST_TABLE_NAME = "sale_tax_m";
        private const string MAST_TABLE_PK = "midx";
        private const string DET_TABLE_NAME = "sale_tax_d";
        private const string DET_TABLE_PK1 = "midx";
        private const string DET_TABLE_PK2 = "seq";


        public SaleTaxTable(Database _db)
            : base(_db, MAST_TABLE_NAME, MAST_TABLE_PK, true)
        {
        }

        /// <summary>
        /// Returns success without writing, so a generic save path reports success while storing
        /// nothing.
        /// </summary>
        public override bool InsertRow(System.Data.DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // 마스터 디테일 저장으로 해야해서 막음....
            return true;
        }

        public override bool UpdateRow(System.Data.DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // 마스터 디테일 저장으로 해야해서 막음....
            return true;

        }

        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            // 마스터 디테일 저장으로 해야해서 막음....
            return true;
        }

        /// <summary>
        /// Same SALE column list as SaleTaxMstTable, but here writedate and issue_dttime go through
        /// InsertAppendA, and only the new key is written back: the row's audit times and row state
        /// are left as they were.
        /// </summary>
        public bool InsertRow_Mast(System.Data.DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // validation
            if (!_isCheckedValidity && !IsValidInput(SaveMode.ADDNEW, _dtRow))
                return false;

            // INSERT
            string sSql = string.Empty;
            StringBuilder sbValue = new StringBuilder();

            sSql = string.Format("INSERT INTO {0} ( ocode, taxsn, bookno1, bookno2, immd_yn, tax_type, ccode, writedate, issue_dttime, blank, remarks, recved_yn, card_yn, etax_appv_no, etax_srvc_no, cng_reason, data_created, data_creator,data_updater) VALUES (", MAST_TABLE_NAME);

            m_db.InsertAppendN(sbValue, _dtRow["ocode"]);
            m_db.InsertAppendN(sbValue, _dtRow["taxsn"]);
            m_db.InsertAppendN(sbValue, _dtRow["bookno1"]);
            m_db.InsertAppendN(sbValue, _dtRow["bookno2"]);
            m_db.InsertAppendN(sbValue, _dtRow["immd_yn"]);
            m_db.InsertAppendN(sbValue, _dtRow["tax_type"]);
            m_db.InsertAppendN(sbValue, _dtRow["ccode"]);
            m_db.InsertAppendA(sbValue, _dtRow["writedate"]);
            m_db.InsertAppendA(sbValue, _dtRow["issue_dttime"]);
            m_db.InsertAppendN(sbValue, _dtRow["blank"]);
            m_db.InsertAppendA(sbValue, _dtRow["remarks"]);
            m_db.InsertAppendN(sbValue, _dtRow["recved_yn"]);
            m_db.InsertAppendN(sbValue, _dtRow["card_yn"]);
            m_db.InsertAppendA(sbValue, _dtRow["etax_appv_no"]);
            m_db.InsertAppendA(sbValue, _dtRow["etax_srvc_no"]);
            m_db.InsertAppendA(sbValue, _dtRow["cng_reason"]);
            // audit fields
            m_db.InsertAppendN(sbValue, "NOW()"); // data_created
            m_db.InsertAppendN(sbValue, _dtRow["data_creator"]); // data_creator
            m_db.InsertAppendN(sbValue, _dtRow["data_updater"]); // data_updater
            // closing
            sbValue.Append(")");

            sSql += sbValue.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0) return false;

            int nNewCode = m_db.GetLastInsertID();
            // The caller needs this midx to fill each detail row's midx before calling
            // InsertRow_Det.
            _dtRow[KeyField] = nNewCode; // 자동생성된 코드를 반영하기 위해 (한마디로 레코드의 KeyField 필드 값,(코드 값)을 바꾸겠다는 것)

            return true;
        }

        public bool InsertRow_Det(System.Data.DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // validation (the master's checks, such as midx being new in sale_tax_m, don't apply to a line)
            if (!_isCheckedValidity && !base.IsValidInput(SaveMode.ADDNEW, _dtRow))
                return false;

            // INSERT
            string sSql = string.Empty;
            StringBuilder sbValue = new StringBuilder();

            sSql = string.Format("INSERT INTO {0} ( midx, seq, dealdate, pname, pnorm, unit,  qty, price, sup_amt, vat, remarks, data_created, data_creator,data_updater) VALUES (", DET_TABLE_NAME);

            // midx must already hold the master's key; seq comes from the row and, with midx,
            // identifies the line.
            m_db.InsertAppendN(sbValue, _dtRow["midx"]);
            m_db.InsertAppendN(sbValue, _dtRow[DET_TABLE_PK2]);
            m_db.InsertAppendA(sbValue, _dtRow["dealdate"]);
            m_db.InsertAppendA(sbValue, _dtRow["pname"]);
            m_db.InsertAppendA(sbValue, _dtRow["pnorm"]);
            m_db.InsertAppendA(sbValue, _dtRow["unit"]);
            m_db.InsertAppendN(sbValue, _dtRow["qty"]);
            m_db.InsertAppendN(sbValue, _dtRow["price"]);
            m_db.InsertAppendN(sbValue, _dtRow["sup_amt"]);
            m_db.InsertAppendN(sbValue, _dtRow["vat"]);
            m_db.InsertAppendA(sbValue, _dtRow["remarks"]);
            // audit fields
            m_db.InsertAppendN(sbValue, "NOW()"); // data_created
            m_db.InsertAppendN(sbValue, _dtRow["data_creator"]); // data_creator
            m_db.InsertAppendN(sbValue, _dtRow["data_updater"]); // data_updater
            // closing
            sbValue.Append(")");

            sSql += sbValue.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0) return false;

            int nNewCode = m_db.GetLastInsertID();
            _dtRow[KeyField] = nNewCode; // 자동생성된 코드를 반영하기 위해 (한마디로 레코드의 KeyField 필드 값,(코드 값)을 바꾸겠다는 것)

            return true;
        }


        public override bool IsValidDelete(string _code)
        {
            if (!base.IsValidDelete(_code)) return false;

            // Code "1" is refused with a message before any foreign-key check.
            if (_code == "1")
            {
                MessageBox.Show(Resources.MSG_DONT_DEL_DEF_DATA);
                return false;
            }

            // Foreign key checks
            string[,] arrForeignKeyChecks = new string[,] { };
            if (!IsOkForeignKeyChecks(_code, arrForeignKeyChecks, true)) return false;
            // 삭제 가능여부 판단 (외래키 등)

            return true;
        }

        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (!base.IsValidInput(_saveMode, _dtRow)) return false;
            if (!IsValidFieldMaxLength(_dtRow)) return false;

            if (_saveMode == SaveMode.ADDNEW)
            {
                // A NULL midx on ADDNEW means the database assigns it; only an explicit one must
                // lie in 1..1000000 and be unused.
                if (_dtRow[KeyField] != DBNull.Value)
                {
                    if (!IsValidCaseRange("코드", KeyField, _dtRow, CODE_MIN, CODE_MAX)) return false;
                    if (!IsValidCaseUniq("코드", KeyField, _dtRow, false, false, _saveMode)) return false;
                }

            }
            return true;

        }

        private bool IsValidFieldMaxLength(DataRow _dtRow)
        {
            return true;
        }

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        // 코드 자동증가 - 코드최대값 구하기: padded with zeros to _sCipher digits; one with more digits
        // (1000 for 3) comes back whole, which the callers take as a full book.
        public string GetNextCode(string _sSQL, string _sField, int _sCipher)
        {
            string sSql = string.Empty;
            // Takes max(_sField)+1 over the rows matching _sSQL, with NULL becoming 0, formatted
            // to _sCipher digits; for example max taxsn 41 with 6 digits gives "000042", and no
            // rows gives "000001".
            sSql = @" select Format(IIF(ISNULL(max(" + _sField + ")), 0, max(" + _sField + ")) + 1, '" + new string('0', _sCipher) + "') as maxnum";
            sSql += " from " + MAST_TABLE_NAME + " where ";
            sSql += _sSQL;

            // An aggregate without GROUP BY yields one row even when nothing matches, which
            // Rows[0] relies on.
            DataTable dt = m_db.GetDataTable(sSql, true, false);

            DataRow dr = dt.Rows[0];

            return dr["maxnum"].ToString();
        }

        // 코드최대값 구하기 (없으면 0)
        public string GetMaxCode(string _sSQL, string _sField, int _sCipher)
        {
            string sSql = string.Empty;
            // Pads the current maximum to _sCipher digits without adding 1: max bookno1 2 with 3
            // digits gives "00" & "2" = "002", and no rows gives "000".
            sSql = @" select string(" + _sCipher + "-len(IIF(ISNULL(max(" + _sField + ")), 0, max(" + _sField + "))),'0') ";
            sSql += " & clng(IIF(ISNULL(max(" + _sField + ")), 0, max(" + _sField + "))) as maxnum";
            sSql += " from " + MAST_TABLE_NAME + " where ";
            sSql += _sSQL;

            DataTable dt = m_db.GetDataTable(sSql, true, false);

            DataRow dr = dt.Rows[0];

            return dr["maxnum"].ToString();
        }

        public int GetLastID()
        {
            // Reads the last generated key on this table's connection, so it must be called right
            // after the insert it refers to.
            return m_db.GetLastInsertID();
        }

        // POS매출건 세금계산서 자동생성
        public bool PosSaveTax(Database _db, int _iMidx)
        {
            // Returns false without a message when the sale does not qualify; only a failure while
            // writing, inside PosTaxSaveDet, shows the message below.
            string sSql = string.Empty;
            string sSql2 = string.Empty;
            DataTable dtTax = null;
            DataTable dtSale = null;


            sSql = @"";
            sSql += " select ";
            sSql += " a.nidx, a.ocode, a.dealdate, a.ccode, a.dealtype, a.amount, a.dc, a.total, a.fee, ";
            sSql += " a.`savepoint`, a.usepoint, a.changemoney, a.subcode, a.submemo, ";
            sSql += " a.charge_code, a.dealidx, a.taxno, a.gcode, a.input_type, a.cancel_flag, ";
            sSql += " a.accountbook_code, a.ret_pair_nidx, a.approvaltype, a.pos_close_key, a.complexnum ";
            sSql += " from receive as a ";
            sSql += " where ";
            // _iMidx is the sale_m key, matched against receive.dealidx; cancelled payments are
            // excluded.
            sSql += " a.dealidx = " + _iMidx;
            sSql += " and a.cancel_flag =  0";

            dtTax = _db.GetDataTable(sSql, true, false);
            if (dtTax == null) { return false; }

            // Exactly one live payment row is required; no payment or a split payment yields no
            // invoice.
            if (dtTax.Rows.Count != 1) { return false; }

            DataRow tRow = dtTax.Rows[0];

            // A cash payment with a non-zero approvaltype is skipped.
            if (int.Parse(tRow["dealtype"].ToString()) == (int)DealType.CASH && int.Parse(tRow["approvaltype"].ToString()) != 0) { return false; }

            // Lines are grouped by scode and taxno among other columns, so a single row comes back
            // only when every line shares one scode and one taxno (such as all still NULL); two
            // lines with different scode give two rows and no invoice.
            sSql = "";
            sSql += " select ";
            sSql += " m.midx, m.ccode, m.ocode, d.scode, d.taxno, ";
            // dealyear is the year that SetStartSerial uses to scope serial and book numbering.
            sSql += " FORMAT(m.dealdate,'yyyy') as dealyear, ";
            sSql += " m.dealdate, count(*) as cnt, ";
            sSql += " sum(d.qty) as qty, sum(d.price) as price, sum(d.sup_amt) as sum_amt, sum(d.vat) as vat, ";
            sSql += " sum(d.dc) as dc, sum(d.tot_amt) as tot_amt ";
            sSql += " from sale_m as m ";
            sSql += " inner join sale_d as d on m.midx = d.midx ";
            sSql += " where ";
            sSql += " m.midx = " + _iMidx;
            sSql += " group by m.midx, m.ccode, m.ocode, d.scode, d.taxno, ";
            sSql += " FORMAT(m.dealdate,'yyyy'), ";
            sSql += " m.dealdate";

            dtSale = _db.GetDataTable(sSql, true, false);
            if (dtSale == null) { return false; }

            if (dtSale.Rows.Count != 1) { return false; }
            DataRow sRow = dtSale.Rows[0];

            // The payment total must equal the summed tot_amt exactly, for example 11000 against
            // 11000; unboxing with (double) requires both columns to come back as double.
            if ((double)tRow["total"] != (double)sRow["tot_amt"]) { return false; }

            // sSql is reused here to carry the item name into PosTaxSaveDet.
            sSql = this.GetSaleTaxPname(_db, _iMidx);

            if( PosTaxSaveDet(_db, sRow, tRow, sSql) == false)
            {
                MessageBox.Show("세금계산서 자동생성 중 오류가 발생하였습니다.\n\n" + "현 매출건에 대한 오류는 없습니다. 필요시 세금계산서를 생성하여 주십시오.", "확인");
                return false;
            }

            return true;
        }

        // 세금계산서 생성중
        private bool PosTaxSaveDet(Database _dbM, DataRow _nRow_Sale, DataRow _nRow_Receive, string _sPname)
        {
            string sSql = string.Empty;
            string sSql2 = string.Empty;
            string taxsn = string.Empty;        //일련번호
            string bookno1 = string.Empty;      //권번호
            string bookno2 = string.Empty;      //호번호 
            int iMidx = 0;
            int iSeq = 0;
            int iTax_type = 0;
            int iRecved_yn = 0;

            // tax_type 0 is chosen when the summed vat is exactly 0, otherwise 1.
            if ((double)_nRow_Sale["vat"] == 0)
            {
                iTax_type = 0;
            }
            else
            {
                iTax_type = 1;
            }

            // iRecved_yn is 2 for a cash payment and 1 for any other deal type.
            if (int.Parse(_nRow_Receive["dealtype"].ToString()) == (int)DealType.CASH)
            {
                iRecved_yn = 2;
            }
            else
            {
                iRecved_yn = 1;
            }

            // Serial and book numbers are computed before the insert from existing rows of the
            // same ocode and year.
            this.SetStartSerial(int.Parse(_nRow_Sale["ocode"].ToString()), _nRow_Sale["dealyear"].ToString(), out taxsn, out bookno1, out bookno2);

            sSql = string.Empty;
            sSql = "INSERT INTO sale_tax_m ( ocode, taxsn, bookno1, bookno2, immd_yn, tax_type, ccode, writedate, ";
            sSql += "issue_dttime, blank, remarks, recved_yn, card_yn, etax_appv_no, etax_srvc_no, cng_reason, ";
            sSql += "data_created, data_creator,data_updater) VALUES (";
            // Values are concatenated in the column order of the list above, with fixed defaults
            // for the columns a POS invoice does not fill.
            sSql += (int)_nRow_Sale["ocode"];
            sSql += ", " + taxsn;                 // 일련번호
            sSql += ", " + bookno1;               // 권번호
            sSql += ", " + bookno2;               // 호번호
            sSql += ", " + 0;                       // 영수/확인
            sSql += ", " + iTax_type;
            sSql += ", " + _nRow_Sale["ccode"].ToString();
            sSql += ", '" + _nRow_Sale["dealdate"].ToString() + "'";
            sSql += ", NOW()";
            sSql += ", " + 0;
            sSql += ", ''";
            sSql += ", " + 1;
            sSql += ", " + iRecved_yn;
            sSql += ", ''";
            sSql += ", ''";
            sSql += ", ''";
            sSql += ", NOW()";
            sSql += ", " + GVar.LoginUser.UserCode;
            sSql += ", " + GVar.LoginUser.UserCode;
            sSql += " )";

            if (_dbM.ExecuteNonQuery(sSql) <= 0) return false;

            // The new master key is needed both for the line's midx and for stamping sale_d below.
            iMidx = _dbM.GetLastInsertID();

            // A single line with seq 1 carries the summed supply amount and vat; qty and price are
            // written as 0.
            iSeq++;
            sSql = string.Empty;
            sSql = "INSERT INTO sale_tax_d ( midx, seq, dealdate, pname, pnorm, unit, ";
            sSql += "qty, price, sup_amt, vat, remarks, ";
            sSql += "data_created, data_creator,data_updater) VALUES (";
            sSql += " " + iMidx;
            sSql += ", " + iSeq;
            sSql += ", '" + _nRow_Sale["dealdate"].ToString() + "'";
            // Single quotes in the item name are doubled so they do not end the SQL literal; a
            // null name becomes empty.
            sSql += ", '" + (_sPname ?? string.Empty).Replace("'", "''") + "'";
            sSql += ", ''";
            sSql += ", ''";
            sSql += ", " + 0;
            sSql += ", " + 0;
            sSql += ", " + ((double)_nRow_Sale["sum_amt"]);
            sSql += ", " + ((double)_nRow_Sale["vat"]);
            sSql += ", ''";
            sSql += ", NOW()";
            sSql += ", " + GVar.LoginUser.UserCode;
            sSql += ", " + GVar.LoginUser.UserCode;
            sSql += " )";

            if (_dbM.ExecuteNonQuery(sSql) <= 0)
            {
                // There is no transaction here, so the master written above is deleted by hand
                // when its line cannot be stored.
                sSql = "delete from sale_tax_m where midx = " + iMidx;
                _dbM.ExecuteNonQuery(sSql);
                return false;
            }


            sSql = "";
            sSql = " update sale_d set";
            sSql += " taxno = " + iMidx;
            sSql += " where ";
            sSql += " midx = " + (int)_nRow_Sale["midx"];
            // Only lines not yet stamped are updated; zero updated rows counts as failure and the
            // master is deleted.
            sSql += " and taxno is null ";

            if (_dbM.ExecuteNonQuery(sSql) <= 0)
            {
                sSql = "delete from sale_tax_m where midx = " + iMidx;
                _dbM.ExecuteNonQuery(sSql);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the invoice item name from the sale's lowest-seq line: pname, plus "(pnorm)" when
        /// pnorm is not empty, plus " 외 N건" where N is the number of other lines; for example three
        /// lines starting with pname "A" and empty pnorm give "A 외 2건".
        /// </summary>
        private string GetSaleTaxPname(Database _dbP, int _iMidxP)
        {
            string sSql2 = string.Empty;

            sSql2 = "";
            sSql2 = " select ";
            sSql2 += " IIF(b.cnt = 0, IIF(a.pnorm = '',a.pname, a.pname & '(' & a.pnorm & ')'), ";
            sSql2 += " IIF(a.pnorm = '',  a.pname & a.pnorm & ' 외 ' & b.cnt & '건',  a.pname & '(' & a.pnorm & ')' & ' 외 ' & b.cnt & '건')) as Name ";
            sSql2 += " from sale_d as a, ";
            sSql2 += " (select  ";
            sSql2 += " midx, min(seq) as seq, count(*) - 1 as cnt ";
            sSql2 += " from sale_d where ";
            sSql2 += " midx = " + _iMidxP;
            sSql2 += " group by midx) as b ";
            sSql2 += " where ";
            sSql2 += " a.midx = b.midx ";
            sSql2 += " and a.seq = b.seq ";

            return _dbP.ExecuteScalar(sSql2, false);
        }

        // 등록번호, 권, 호 설정
        private void SetStartSerial(int _iOcode, string _sYear, out string _sTaxSn, out string _sBookNo1, out string _sBookNo2)
        {
            string sSql2 = string.Empty;
            string sRetS = string.Empty;
            _sTaxSn = "";
            _sBookNo1 = "";
            _sBookNo2 = "";

            // Numbering is scoped to the business place and to rows whose writedate starts with
            // the year.
            sSql2 = " ocode = " + _iOcode;
            sSql2 += " and writedate like '" + _sYear + "%'";

            // taxsn is the next six-digit serial within the year.
            _sTaxSn = this.GetNextCode(sSql2, "taxsn", 6).ToString();

            sRetS = this.GetMaxCode(sSql2, "bookno1", 3).ToString();
            // No book yet in that year means the first book, "001"; otherwise the current highest
            // book, such as "002", stays open.
            if(int.Parse(sRetS) == 0)
            {
                _sBookNo1 = "001";
            }
            else
            {
                _sBookNo1 = sRetS;
            }
            
            // int.Parse drops leading zeros for the numeric filter; a next bookno2 longer than 3
            // digits (for example 999 already used gives "1000") means the book is full, so the
            // book number rises to "003" and the entry number restarts at "001".
            sRetS = this.GetNextCode(sSql2 + " and bookno1 = " + int.Parse(_sBookNo1), "bookno2", 3).ToString();
            if (sRetS.Length > 3)
            {
                _sBookNo1 = (int.Parse(_sBookNo1) + 1).ToString().PadLeft(3, '0');
                sRetS = "001";
            }
            _sBookNo2 = sRetS;
        }

        // POS매출건 세금계산서 삭제
        public bool PosDelTax(Database _db, int _iMidx)
        {
            string sSql = string.Empty;
            string sSql2 = string.Empty;
            string sTaxNo = string.Empty;
            DataTable dtTax = null;

            sSql = "";
            // Collects each distinct taxno on the sale's lines; a sale without lines returns
            // false.
            sSql += " select a.taxno from sale_d as a where a.midx = " + _iMidx;
            sSql += " group by a.taxno";

            dtTax = _db.GetDataTable(sSql, true, false);

            if (dtTax == null)
            {
                return false;
            }
            if (dtTax.Rows.Count == 0)
            {
                return false;
            }

            for (int i = 0; i < dtTax.Rows.Count; i++)
            {
                DataRow tRow = dtTax.Rows[i];
                sTaxNo = tRow["taxno"].ToString();

                // A NULL taxno reads as an empty string through DBNull's ToString and is skipped.
                if (sTaxNo != "")
                {
                    // For each invoice the lines are deleted first, then the master, then the
                    // stamp on this sale's lines; no result is checked, so the method returns true
                    // once any line was found.
                    _db.ExecuteNonQuery("delete from sale_tax_d where midx = @midx", new[] { _db.CreateDbParameter("@midx", tRow["taxno"]) });

                    sSql = "";
                    sSql += " delete from sale_tax_m ";
                    sSql += " where ";
                    sSql += " midx = " + sTaxNo;

                    _db.ExecuteNonQuery(sSql);

                    sSql = "";
                    sSql += " update sale_d set";
                    sSql += " taxno = null";
                    sSql += " where";
                    sSql += " midx = " + _iMidx;
                    sSql += " and taxno = " + sTaxNo;

                    _db.ExecuteNonQuery(sSql);
                }

            }
            return true;
        }
    }
}
