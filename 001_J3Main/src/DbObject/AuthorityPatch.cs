/*
 * Brings the authority schema up to LAST_AUTH_DB_VER_NO, following the main patcher's scheme under
 * the codes 'auth' and 'auth_'. CheckPatch creates a version-0 'auth' row when none exists and
 * accepts any version at or above the target. It refuses with a message while an 'auth_' history
 * row exists; otherwise it inserts that row as an in-progress marker and runs PatchStart. Finally
 * it writes the version and renames the marker to 'auth'. Each Patch_vN upserts authority items by
 * item code through UpdateAuthorityItem.
 */
using System.Linq;
using System.Text;
using System.Data;
using MjLib.DB;
using MjLib;

namespace J3Main.DbObject
{
	class AuthorityPatch
	{
		private const int LAST_AUTH_DB_VER_NO = 6;
		private const string LAST_AUTH_DB_VER_NAME = "17.09.27";

		private Database m_db = null;

		public AuthorityPatch(Database _db)
		{
			m_db = _db;
		}

		/// <summary>
		/// DB 패치 확인
		/// </summary>
		/// <returns></returns>
		public bool CheckPatch()
		{
			string sqlStr;
			int curVer = 0;

			sqlStr = string.Format("SELECT ver FROM db_version WHERE code='auth'");
			DataRow dr = m_db.GetDataRow(sqlStr);
			// A missing row counts as version 0, so every patch from v2 to v6 runs.
			if (dr == null)
			{
				sqlStr = string.Format("INSERT INTO db_version (code, ver) VALUES ('{0}', {1})", "auth", 0);
				if (m_db.ExecuteNonQuery(sqlStr) <= 0) return false;
			}
			else
			{
        curVer = (int)dr["ver"];
			}
			// Unlike the main patcher, a recorded version above the target is accepted.
			if (curVer >= LAST_AUTH_DB_VER_NO) return true;

			string nowUpdateWorker = m_db.ExecuteScalar("SELECT worker_pc_name FROM db_version_history WHERE code='auth_'", false);
			// A non-empty worker name means another computer's patch is running or was left
			// unfinished; the user is shown that computer's name.
			if (nowUpdateWorker != string.Empty)
			{
				System.Windows.MessageBox.Show("[" + nowUpdateWorker + "] 컴퓨터에서 권한관리DB 업데이트를 진행중입니다. 잠시후 다시 시작바랍니다.");
				return false;
			}

			string pcName = MyPC.GetMyComputerName();
			if (pcName.Length > 50) pcName = pcName.Substring(0, 50);
			sqlStr = string.Format("INSERT INTO db_version_history (code, ver, ver_name, worker_pc_name, data_created) " +
				"VALUES ('{0}', {1}, '{2}', '{3}', {4})", "auth_", LAST_AUTH_DB_VER_NO, LAST_AUTH_DB_VER_NAME, m_db.AddSlashes(pcName), "NOW()");
			// Zero affected rows means the marker could not be written, so nothing is patched.
			if (m_db.ExecuteNonQuery(sqlStr) <= 0)
			{
				System.Windows.MessageBox.Show("권한관리DB 업데이트 준비중 오류가 발생했습니다.");
				return false;
			}

			// If a patch fails, the 'auth_' marker stays, and later starts stop at the in-progress
			// message above.
			if (PatchStart(curVer) == false) return false;

			sqlStr = string.Format("UPDATE db_version SET ver = {0} WHERE code = 'auth'", LAST_AUTH_DB_VER_NO);
			m_db.ExecuteNonQuery(sqlStr);

			sqlStr = string.Format("UPDATE db_version_history SET code = 'auth' WHERE code = 'auth_'");
			m_db.ExecuteNonQuery(sqlStr);

			return true;
		}

		/// <summary>
		/// Upserts one authority_item row by code. An existing row is updated; otherwise a new row
		/// is inserted with data_created set to NOW(). view_auth_able is always 1, and false is
		/// returned when the statement affects no rows.
		/// </summary>
		private bool UpdateAuthorityItem(string _authItemCode, string _authName, int _category, bool _inputEnabled, bool _editEnabled, bool _deleteEnabled, bool _usePda, bool _useAndroid, string _remarks)
		{
			string sqlStr;
			if (m_db.IsExistRow("authority_item", string.Format("code='{0}'", _authItemCode)))
			{
				System.Text.StringBuilder strBd = new System.Text.StringBuilder();
				sqlStr = "UPDATE authority_item SET ";
				m_db.UpdateAppendA(strBd, "name", _authName);
				m_db.UpdateAppendN(strBd, "auth_cate_code", _category);
				m_db.UpdateAppendN(strBd, "view_auth_able", 1);
				m_db.UpdateAppendN(strBd, "input_auth_able", _inputEnabled ? 1 : 0);
				m_db.UpdateAppendN(strBd, "edit_auth_able", _editEnabled ? 1 : 0);
				m_db.UpdateAppendN(strBd, "del_auth_able", _deleteEnabled ? 1 : 0);
				m_db.UpdateAppendN(strBd, "use_pda", _usePda ? 1 : 0);
				m_db.UpdateAppendN(strBd, "use_android", _useAndroid ? 1 : 0);
				m_db.UpdateAppendA(strBd, "remarks", _remarks);
				strBd.AppendFormat(" WHERE code = '{0}'", _authItemCode);
				sqlStr += strBd.ToString();
				if (m_db.ExecuteNonQuery(sqlStr) <= 0) return false;
			}
			else
			{
				System.Text.StringBuilder strBd = new System.Text.StringBuilder();
				sqlStr = "INSERT INTO authority_item (code, name, auth_cate_code, view_auth_able, input_auth_able, edit_auth_able, del_auth_able, use_pda, use_android, remarks, data_created) VALUES (";
				// The append order must match the column list in the INSERT text above.
				m_db.InsertAppendA(strBd, _authItemCode);
				m_db.InsertAppendA(strBd, _authName);
				m_db.InsertAppendN(strBd, _category);
				m_db.InsertAppendN(strBd, 1);
				m_db.InsertAppendN(strBd, _inputEnabled ? 1 : 0);
				m_db.InsertAppendN(strBd, _editEnabled ? 1 : 0);
				m_db.InsertAppendN(strBd, _deleteEnabled ? 1 : 0);
				m_db.InsertAppendN(strBd, _usePda ? 1 : 0);
				m_db.InsertAppendN(strBd, _useAndroid ? 1 : 0);
				m_db.InsertAppendA(strBd, _remarks);
				m_db.InsertAppendN(strBd, "NOW()");
				strBd.Append(")");
				sqlStr += strBd.ToString();
				if (m_db.ExecuteNonQuery(sqlStr) <= 0) return false;
			}
			return true;
		}

		/// <summary>
		/// DB 패치 시작
		/// </summary>
		/// <param name="_curVer">현재버전</param>
		/// <returns></returns>
		private bool PatchStart(int _curVer)
		{
			// Cumulative: from version 3, Patch_v4 through Patch_v6 run in order, and the first
			// false return stops the sequence.
			if (_curVer < 2) if (Patch_v2() == false) return false;
			if (_curVer < 3) if (Patch_v3() == false) return false;
			if (_curVer < 4) if (Patch_v4() == false) return false;
			if (_curVer < 5) if (Patch_v5() == false) return false;
			if (_curVer < 6) if (Patch_v6() == false) return false;
			return true;
		}

		private bool Patch_v2()
		{
			UpdateAuthorityItem("(GV)OtherCustCharge", "[천년3S] 다른 담당자의 거래처 검색", 0, false, false, false, false, true, string.Empty);

      // Also flags the existing SaleTaxManageUC item for Android use.
      m_db.ExecuteNonQuery("UPDATE authority_item SET use_android = 1 WHERE code = 'SaleTaxManageUC'");
			return true;
		}

		private bool Patch_v3()
		{
			// The third argument is the auth_cate_code category; the four false flags disable
			// input, edit, delete and PDA rights.
			UpdateAuthorityItem("RecvPayPastDay_BUY", "과거일자 출금전표", 90, false, false, false, false, false, string.Empty);
			UpdateAuthorityItem("RecvPayPastDay_SALE", "과거일자 입금전표", 90, false, false, false, false, false, string.Empty);
			UpdateAuthorityItem("OrderImportUC_SALE", "수주(매출주문) 엑셀 가져오기", 40, false, false, false, false, false, string.Empty);
			return true;
		}

		private bool Patch_v4()
		{
			UpdateAuthorityItem("EventPriceManageUC", "행사단가 관리", 10, false, false, false, true, true, string.Empty);
			return true;
		}

		private bool Patch_v5()
		{
			UpdateAuthorityItem("StockMoveImportUC", "재고 이동 엑셀 가져오기", 50, false, false, false, false, false, string.Empty);
			return true;
		}

		private bool Patch_v6()
		{
			UpdateAuthorityItem("SaleChangePriceWindow_BUY", "매입전표 단가 일괄변경", 20, false, false, false, false, false, string.Empty);
			UpdateAuthorityItem("SaleChangePriceWindow_SALE", "매출전표 단가 일괄변경", 30, false, false, false, false, false, string.Empty);
			return true;
		}
	}
}
