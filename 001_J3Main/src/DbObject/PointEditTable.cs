/*
 * Records manual point adjustments in point_edit and keeps each customer's cur_pt total in step
 * with them. An insert adds the row's point to the customer total, an edit swaps the old point for
 * the new one, and DeleteRowNew subtracts the deleted row's point. In each case the total is read,
 * changed in memory and written back in separate statements. Static helpers read a customer's
 * point type, a product's point rate and a customer's cash and card rates, returning zeros when no
 * row is found.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

using MjLib;
using MjLib.DB;
using System.Windows;
using J3Main;

namespace J3Main.DbObject
{
	internal class PointEditTable : TableBase
	{
		#region 멤버 변수

        private const string TABLE_NAME = "point_edit"; //테이블명
        private const string CODE_FIELD = "nidx";       // 코드 컬럼명

		#endregion

		#region 생성자 & 소멸자

        public PointEditTable(Database _db)
            : base(_db, TABLE_NAME, CODE_FIELD, true)
		{
		}

		#endregion

        /// <summary>
        /// The adjustment row is written first, and the customer total changes only if that
        /// succeeds. If the second step fails, the method returns false with the point_edit row
        /// already inserted.
        /// </summary>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false && IsValidInput(SaveMode.ADDNEW, _dtRow) == false)
            {
                return false;
            }

            if (!InsertPoint(_dtRow)) { return false; }

            if (!IUpdateCustomersPoint(_dtRow)) { return false; }

            return true;
        }

        /// <summary>
        /// Inserts the adjustment and stores the generated key in the row's key field.
        /// </summary>
        private bool InsertPoint(DataRow _dtRow)
        {
            string sQuery;
            StringBuilder sb = new StringBuilder();

            sQuery = "INSERT INTO point_edit (dealdate, ccode, ocode, point, remarks, data_created, data_creator, data_updater) VALUES (";

            m_db.InsertAppendA(sb, _dtRow["dealdate"]);
            m_db.InsertAppendN(sb, _dtRow["ccode"]);
            m_db.InsertAppendN(sb, _dtRow["ocode"]);
            m_db.InsertAppendN(sb, _dtRow["point"]);
            m_db.InsertAppendA(sb, _dtRow["remarks"]);
            m_db.InsertAppendN(sb, "NOW()");
            m_db.InsertAppendN(sb, _dtRow["data_creator"]);
            m_db.InsertAppendN(sb, _dtRow["data_updater"]);

            sb.Append(")");

            sQuery += sb.ToString();

            if (m_db.ExecuteNonQuery(sQuery) <= 0)
            {
                return false;
            }

            int iInsertCode = m_db.GetLastInsertID();
            _dtRow[KeyField] = iInsertCode;

            return true;
        }

        /// <summary>
        /// Adds the row's point to the customer's cur_pt. The customer is chosen by the row's code
        /// column, not by ccode. For example, a cur_pt of 120 with a point of 30 is written back as
        /// 150, and a negative point lowers the total.
        /// </summary>
        private bool IUpdateCustomersPoint(DataRow _dtRow)
        {
            string sQuery = string.Empty;
            double dEdit_Pt = 0;    // DB에 담겨 있는 고객포인트.
            double dCustomer_Pt = 0;

            long lCode;
            if (long.TryParse(_dtRow["code"].ToString(), out lCode) == false)
            {
                return false;
            }

            sQuery = "select cur_pt from customers where code = " + lCode;
            // ExecuteScalar's text must parse as a number; empty text throws a FormatException.
            dEdit_Pt = double.Parse(m_db.ExecuteScalar(sQuery).ToString());

            dCustomer_Pt = dEdit_Pt + double.Parse(_dtRow["point"].ToString());

            // 그 합계를 cur_pt 에 담는다
            sQuery = string.Empty;
            sQuery = " UPDATE customers SET ";
            sQuery += (" cur_pt = " + dCustomer_Pt + " where code = " + lCode);

            // Only a negative result counts as failure, so an update that matches no customer
            // still returns true.
            if (m_db.ExecuteNonQuery(sQuery) < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same order as InsertRow: the adjustment row is updated first, then the customer total is
        /// corrected.
        /// </summary>
        public override bool UpdateRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (_isCheckedValidity == false && IsValidInput(SaveMode.EDIT, _dtRow) == false)
            {
                return false;
            }

            if (!UpdatePoint(_dtRow)) { return false; }

            if (!UUpdateCustomersPoint(_dtRow)) { return false; }

            return true;
        }

        /// <summary>
        /// Rewrites the adjustment's date, customer, office, point, remarks and updater, keyed by
        /// its numeric nidx.
        /// </summary>
        private bool UpdatePoint(DataRow _dtRow)
        {
            string sQuery;
            StringBuilder sb = new StringBuilder();

            sQuery = "UPDATE point_edit SET ";

            m_db.UpdateAppendA(sb, _dtRow, "dealdate");
            m_db.UpdateAppendN(sb, _dtRow, "ccode");
            m_db.UpdateAppendN(sb, _dtRow, "ocode");
            m_db.UpdateAppendN(sb, _dtRow, "point");
            m_db.UpdateAppendA(sb, _dtRow, "remarks");
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");

            long lKey;
            if (long.TryParse(_dtRow[KeyField].ToString(), out lKey) == false)
            {
                return false;
            }

            sb.AppendFormat(" WHERE {0} = {1}", KeyField, lKey);

            sQuery += sb.ToString();

            if (m_db.ExecuteNonQuery(sQuery) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the old adjustment with the new one in cur_pt by taking the total, subtracting
        /// the row's oldpoint and adding its point. For example, a cur_pt of 150 with an oldpoint
        /// of 30 and a point of 50 gives 170. The caller must put the previously saved point in
        /// oldpoint, and the whole difference goes to the customer named by code.
        /// </summary>
        private bool UUpdateCustomersPoint(DataRow _dtRow)
        {
            string sQuery = string.Empty;
            double dEdit_Pt = 0;    // DB에 담겨 있는 고객포인트.
            double dEdit_Pt_Old = 0; // 기존 포인트수정 포인트.
            double dCustomer_Pt = 0;

            long lCode;
            if (long.TryParse(_dtRow["code"].ToString(), out lCode) == false)
            {
                return false;
            }

            sQuery = "select cur_pt from customers where code = " + lCode;
            dEdit_Pt = double.Parse(m_db.ExecuteScalar(sQuery).ToString());         // ( DB에 담겨 있는 고객포인트. )

            dEdit_Pt_Old = double.Parse(_dtRow["oldpoint"].ToString());

            dCustomer_Pt = (dEdit_Pt - dEdit_Pt_Old) + double.Parse(_dtRow["point"].ToString());

            // 그 합계를 cur_pt 에 담는다
            sQuery = string.Empty;
            sQuery = " UPDATE customers SET ";
            sQuery += (" cur_pt = " + dCustomer_Pt + " where code = " + lCode);

            if (m_db.ExecuteNonQuery(sQuery) < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes nothing and reports success. Deletion that also adjusts the customer total goes
        /// through DeleteRowNew, which needs the customer code.
        /// </summary>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            return true;
        }

        public bool DeleteRowNew(string _code, string _ccode, bool _isCheckedValidity = false)
        {
            string sQuery = string.Empty;
            double dEdit_Pt = 0;    // DB에 담겨 있는 삭제대상 포인트

            // _code is only checked to be numeric; the queries use the original text.
            long lCode;
            if (long.TryParse(_code, out lCode) == false)
            {
                return false;
            }

            // The point is read before deleting because the row is gone afterwards. A missing row
            // or an empty point shows the failure message and stops before anything is changed.
            sQuery = "select point from point_edit where nidx = " + _code;
            object oPoint = m_db.ExecuteScalar(sQuery);
            if (oPoint == null || oPoint.ToString() == string.Empty)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }
            dEdit_Pt = double.Parse(oPoint.ToString());

            if (_isCheckedValidity == false && IsValidDelete(_code) == false)
            {
                return false;
            }

            if (m_db.ExecuteDeleteN(TABLE_NAME, KeyField, _code) <= 0)
            {
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }

            // The customer total changes only after the delete has succeeded, using the point
            // captured above. For example, a cur_pt of 170 and a deleted point of 50 give 120.
            if (!DUpdateCustomersPoint(_ccode, dEdit_Pt)) { return false; }

            return true;
        }

        private bool DUpdateCustomersPoint(string _code, double _dEdit_Pt)
        {
            string sQuery = string.Empty;
            double dEdit_Pt = 0;    // DB에 담겨 있는 고객포인트.
            double dCustomer_Pt = 0;

            long lCode;
            // The customer code is validated as numeric, but the queries below use the original
            // text.
            if (long.TryParse(_code, out lCode) == false)
            {
                return false;
            }

            sQuery = "select cur_pt from customers where code = " + _code;
            dEdit_Pt = double.Parse(m_db.ExecuteScalar(sQuery).ToString());
            dCustomer_Pt = dEdit_Pt - _dEdit_Pt;

            // 그 값을 cur_pt 에 담는다
            sQuery = string.Empty;
            sQuery = " UPDATE customers SET ";
            sQuery += (" cur_pt = " + dCustomer_Pt + " where code = " + _code);

            if (m_db.ExecuteNonQuery(sQuery) < 0)
            {
                return false;
            }

            return true;
        }

		#region 입력값 확인

        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            if (base.IsValidInput(_saveMode, _dtRow) == false)
            {
                return false;
            }

            if (IsValidCaseRequired("조정일자", "dealdate", _dtRow) == false)
            {
                return false;
            }

            if (IsValidCaseRequired("조정포인트", "point", _dtRow) == false)
            {
                return false;
            }

            if (IsValidCaseMaxLength("비고", "remarks", _dtRow, 100) == false)
            {
                return false;
            }

            // Key uniqueness is checked only for new rows that already carry a key. A new row with
            // DBNull there leaves key assignment to the insert.
            if (_saveMode == SaveMode.ADDNEW)
            {
                if (_dtRow[KeyField] != DBNull.Value)
                {
                    if (IsValidCaseUniq("코드", KeyField, _dtRow, false, false, _saveMode) == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override bool IsValidDelete(string _code)
        {
            if (base.IsValidDelete(_code) == false)
            {
                return false;
            }

            return true;
        }

		#endregion

        #region SQL Server call

        public override DataRow GetNewRow(DataTable _dtTable)
        {
            return base.GetNewRow(_dtTable);
        }

        #endregion

        /// <summary>
        /// Returns the customer's pt_index, or 0 when no customer row exists. A non-numeric
        /// pt_index throws in int.Parse.
        /// </summary>
        public static int GetPointType(Database _db, int _ccode)
        {
            int iCustomerType = 0;

            string sQuery = string.Format("SELECT pt_index FROM customers WHERE code = {0}", _ccode);

            DataTable dt = _db.GetDataTable(sQuery, true);

            if (dt == null || dt.Rows.Count == 0)
            {
                return iCustomerType;
            }

            iCustomerType = int.Parse(dt.Rows[0]["pt_index"].ToString());

            return iCustomerType;
        }

        public static double GetProdtPointRate(Database _db, int _pcode, int _ocode)
        {
            double dPdtType = 0;

            string sQuery = string.Format("SELECT pointrate FROM product_d WHERE pcode = {0} and  ocode = {1}", _pcode, _ocode);

            DataTable dt = _db.GetDataTable(sQuery, true);

            if (dt == null || dt.Rows.Count == 0)
            {
                return dPdtType;
            }

            // pointrate is stored as a percentage and returned as a fraction, so 5 becomes 0.05.
            // When the product has no row for that office, the rate is 0.
            dPdtType = double.Parse(dt.Rows[0]["pointrate"].ToString()) / 100;

            return dPdtType;
        }

        public static void GetCustomerPointRate(Database _db, int _ccode, out double _ptcash, out double _ptcard)
        {
            // Both outputs are zeroed first, so they are assigned even when no customer is found.
            _ptcash = 0;
            _ptcard = 0;

            string sQuery = string.Format("SELECT pt_cash, pt_card FROM customers WHERE code = {0}", _ccode);

            DataTable dt = _db.GetDataTable(sQuery, true);

            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }

            _ptcash = double.Parse(dt.Rows[0]["pt_cash"].ToString());
            _ptcard = double.Parse(dt.Rows[0]["pt_card"].ToString());
        }

    }
}
