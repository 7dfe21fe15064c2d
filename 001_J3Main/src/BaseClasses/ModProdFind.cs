/*
 * Looks up products for a product search and returns a table only when exactly one product
 * matches. GetProdFindTable first calls SetEnvironment, which loads user and database settings
 * plus the caller's parameters into static fields. RefreshSheet then builds the WHERE conditions,
 * takes the SELECT and FROM part from GetSqlSelect and runs the query. If the single match is a
 * set product, DataSelectSet can replace it with its component rows. All state is static, so each
 * call overwrites the previous one's settings and result.
 */
using System;
using System.Data;
using System.Windows.Controls;
using System.Windows;
using MjLib;
using MjWpfForms;
using J3Main.UserControls;
using J3Main.DbObject;

namespace J3Main.BaseClasses
{
	public static class ModProdFind
	{
		#region Data

		/// <summary>
		/// Parms
		/// </summary>
		private static ProductFindWindow.Params m_parms;
		/// <summary>
		/// SetupWindow
		/// </summary>
		private static FindSetupWindow m_FindSetupWindow;
		/// <summary>
		/// CfgForm
		/// </summary>
		private static IConfigManager m_cfgForm;
		/// <summary>
		/// 검색결과 제한기능 사용하기 선택용 체크박스
		/// </summary>
		private static SearchLimitBox searchLimitBox ;
		/// <summary>
		/// ReturnTable
		/// </summary>
		private static DataTable m_ReturnTable;
		/// <summary>
		/// m_bSetUseYn
		/// </summary>
		private static bool m_bSetUseYn;
		/// <summary>
		/// m_bBoxUseYn
		/// </summary>
		private static bool m_bBoxUseYn;
		/// <summary>
		/// m_bCustProdView
		/// </summary>
		private static bool m_bCustProdView;
		/// <summary>
		/// m_bCustPCategoryView
		/// </summary>
		private static bool m_bCustPCategoryView;
		/// <summary>
		/// m_bOfficeProdView
		/// </summary>
		private static bool m_bOfficeProdView;
		/// <summary>
		/// m_bOfficePCategoryView
		/// </summary>
		private static bool m_bOfficePCategoryView;
		/// <summary>
		/// m_iOcode
		/// </summary>
		private static int m_iOcode;
		/// <summary>
		/// m_ReturnYn
		/// </summary>
		public static bool m_ReturnYn;

		#endregion
		#region 공개 함수 - GetProdFindTable(object _parms)
		/// <summary>
		/// 상품조회
		/// </summary>
		/// <param name="_parms">상품조회 폼에 넘어갈 파라메터</param>
		public static DataTable GetProdFindTable(object _parms)
		{
			// Reset so an earlier call's result never leaks; m_ReturnTable stays null unless
			// RefreshSheet finds exactly one row.
			m_ReturnTable = null;
			m_ReturnYn = false;
			// Must run first, because RefreshSheet and GetSqlSelect read only the static fields it
			// fills.
			SetEnvironment(_parms);

			RefreshSheet();
			// Null when zero or several rows match, or when a set product was rejected; m_ReturnYn
			// is still true in that last case.
			return m_ReturnTable;
		}
		#endregion

		#region 공개 함수 - GetSqlSelect(object _parms)
		/// <summary>
		/// 상품조회 SELECT ... FROM 절 (WHERE 없음) : 상품검색창이 같은 컬럼으로 조회하도록
		/// </summary>
		public static string GetSqlSelect(object _parms)
		{
			// Runs the full setup, including config reads, so the column list matches what a real
			// lookup would produce.
			SetEnvironment(_parms);
			return GetSqlSelect();
		}
		#endregion

		#region 개인 함수 -  SetEnvironment(object _parms)
		/// <summary>
		/// 환경설정
		/// </summary>
		/// <param name="_parms"></param>
		private static void SetEnvironment(object _parms)
		{
			string sFormID = "ProductFindWindow";
			m_cfgForm = GMod.GetUserConfig(sFormID, BizConfigLocation.UserConfig);
			m_FindSetupWindow = new FindSetupWindow(GVar.Db.DataBaseKind,
				GMod.GetUserConfig(m_cfgForm.GetID() + "_FindSetup", BizConfigLocation.UserConfig));
			m_bSetUseYn = GVar.ConfigDB.AddonProductSet;
			m_bBoxUseYn = GVar.ConfigDB.AddonBoxManage2;
			// Settings are stored as text with bool.FalseString as the default; bool.Parse throws
			// on any value other than True or False.
			m_bCustProdView = bool.Parse(GVar.ConfigDB.GetValue("거래처별지정상품만검색", bool.FalseString, false));
			m_bCustPCategoryView = bool.Parse(GVar.ConfigDB.GetValue("거래처별지정상품소분류만검색", bool.FalseString, false));
			m_bOfficeProdView = bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품만검색", bool.FalseString, false));
			m_bOfficePCategoryView = bool.Parse(GVar.ConfigDB.GetValue("사업장별지정상품소분류만검색", bool.FalseString, false));

			// Recreated and reloaded from the form config on each call; RefreshSheet reads its
			// checked state and limit value.
			searchLimitBox = new SearchLimitBox();
			searchLimitBox.Name = "searchLimitBox";
			searchLimitBox.Setting ( m_cfgForm );

			// Null gives default parameters with empty find text; any other object must be a
			// ProductFindWindow.Params or the cast throws.
			if (_parms == null)
			{
				m_parms = new ProductFindWindow.Params("");
			}
			else
			{
				m_parms = (ProductFindWindow.Params)_parms;
			}

			// Zero or negative falls back to the login user's office; m_iOcode feeds every office
			// filter in the joins.
			if (m_parms.Ocode > 0)
			{
				m_iOcode = m_parms.Ocode;
			}
			else
			{
				m_iOcode = GVar.LoginUser.OfficeCode;
			}

			// Registers the searchable columns before LoadRecentSetting runs; RefreshSheet only
			// builds a text filter when SelCount reports at least one selected column.
			m_FindSetupWindow.AddA("a.code1", "상품코드", FindSetupWindow.OperatorType.IntegerFull, true);
			m_FindSetupWindow.AddA("a.code2", "관리코드", FindSetupWindow.OperatorType.IntegerFull, true);
			m_FindSetupWindow.AddA("a.name", "상품명", FindSetupWindow.OperatorType.String, true);
			m_FindSetupWindow.AddA("a.norm", "규격", FindSetupWindow.OperatorType.String, true);
			m_FindSetupWindow.AddA("a.remarks", "비고", FindSetupWindow.OperatorType.String, true);
			m_FindSetupWindow.AddA("a.pce_bcode1", "낱개바코드1", FindSetupWindow.OperatorType.IntegerFull, true);
			m_FindSetupWindow.AddA("a.pce_bcode2", "낱개바코드2", FindSetupWindow.OperatorType.IntegerFull, true);
			m_FindSetupWindow.AddA("a.pce_bcode3", "낱개바코드3", FindSetupWindow.OperatorType.IntegerFull, true);
			m_FindSetupWindow.AddA("a.box_bcode1", "박스바코드1", FindSetupWindow.OperatorType.IntegerFull, true);
			m_FindSetupWindow.AddA("a.box_bcode2", "박스바코드2", FindSetupWindow.OperatorType.IntegerFull, true);
			m_FindSetupWindow.AddA("a.box_bcode3", "박스바코드3", FindSetupWindow.OperatorType.IntegerFull, true);

			m_FindSetupWindow.LoadRecentSetting();
		}
		#endregion
		#region 개인 함수 - RefreshSheet()
		/// <summary>
		/// 시트 새로고침
		/// </summary>
		private static void RefreshSheet()
		{
			// Each condition starts with " AND"; Substring(4) later drops the first one, e.g. "
			// AND a.code <> 1 AND a.hidden = 0" becomes " WHERE a.code <> 1 AND a.hidden = 0".
			string sql = string.Empty;
			DataTable dt = null;

			// 검색조건
			sql += " AND a.code <> 1";
			if (!m_parms.IsShowHiddenData)
			{
				sql += " AND a.hidden = 0";
			}

			if (m_bOfficeProdView)
			{
				sql += " AND b.hidden = 0";
			}

			// Category prefix applies only with empty find text; a saved cmbProduct of 12 adds
			// "c.code2 LIKE '12%'", while the default -1 adds nothing.
			if (m_parms.FindText == "" && int.Parse(m_cfgForm.GetValue("cmbProduct", "-1")) > 0)
			{
				sql += " AND c.code2 LIKE '" + int.Parse(m_cfgForm.GetValue("cmbProduct", "-1")) + "%'";
			}

			// set_yn 1 marks set products; they are excluded unless the set add-on is on and the
			// caller allows them, and chkSetOnly then keeps only sets.
			if (m_bSetUseYn)
			{
				if (!m_parms.IsShowSetData)
				{
					sql += " AND a.set_yn <> 1";
				}
				else
				{
					if (m_cfgForm.GetValue("chkSetOnly", bool.FalseString) == bool.TrueString)
					{
						sql += " AND a.set_yn = 1";
					}
				}
			}
			else
			{
				sql += " AND a.set_yn <> 1";
			}

			// 박스 판매분류는 보여지면 안되기 때문에 추가함.
			if (!m_bBoxUseYn)
			{
				// set_yn 2 marks box items, shown only when the box add-on is on and the caller
				// asks for them.
				sql += " AND a.set_yn <> 2";
			}
			else
			{
				if (!m_parms.IsShowBoxData)
				{
					sql += " AND a.set_yn <> 2";
				}
			}

			// Keeps only products with no row in the ev join that GetSqlSelect adds for this event
			// index.
			if (m_parms.Event_Nidx != -1)
			{
				sql += " AND ev.pcode is null ";
			}

			string sqlSelect = GetSqlSelect();

			// 상품 검색내용
			if (m_parms.FindText != string.Empty)
			{
				// Find text is ignored when no search column is selected.
				if (m_FindSetupWindow.SelCount() > 0)
				{
					sql += " AND (" + m_FindSetupWindow.GetSQL(m_parms.FindText) + ")";
				}
			}

			if (!string.IsNullOrEmpty(sql))
			{
				sqlSelect += " WHERE" + sql.Substring(4);
			}

			sql = sqlSelect + " ORDER BY a.code";

			if (searchLimitBox != null && searchLimitBox.IsChecked)
			{
				sql = GVar.Db.MakeSqlLimit(sql, searchLimitBox.GetIntValue() );
			}

			// The primary key on code lets Rows.Find locate the row below.
			dt = GVar.Db.GetDataTable(sql, true, false);
			GVar.Db.CreateTablePrimaryKey(dt, new string[1] { "code" });

			// 조회된 상품이 하나일때만 반환
			if (dt.Rows.Count == 1)
			{
				// The SELECT always returns qty 0, so this default always runs: with box use and
				// packqty 12 the qty becomes 12, otherwise 1.
				if (int.Parse(dt.Rows[0]["qty"].ToString()) == 0)
				{
					if (double.Parse(dt.Rows[0]["packqty"].ToString()) != 0.0)
					{
						if (GVar.IsBoxUse)
						{
							dt.Rows[0]["qty"] = 1.0 * double.Parse(dt.Rows[0]["packqty"].ToString());
						}
						else
						{
							dt.Rows[0]["qty"] = 1;
						}
					}
					else
					{
						dt.Rows[0]["qty"] = 1;
					}
				}
				// Commits the qty edit so ImportRow copies the row as unchanged rather than
				// modified.
				dt.AcceptChanges();
				string Pcode = dt.Rows[0]["code"].ToString();
				int iqty = int.Parse(dt.Rows[0]["qty"].ToString());

				// Clone copies only the schema, so every row the caller gets is imported
				// explicitly.
				m_ReturnTable = dt.Clone();

				if (dt.Rows[0]["set_yn"].ToString() == "0") // 일반상품
				{
					m_ReturnTable.ImportRow(dt.Rows.Find(Pcode));
				}
				else if (dt.Rows[0]["set_yn"].ToString() == "1") // 세트상품
				{
					// In multi mode a set is either refused with a message or expanded into its
					// components; otherwise the set row itself is returned.
					if (m_parms.IsProdSetMulti)
					{
						if (m_parms.IsProdSetNoSelect)
						{
							MessageBox.Show("세트상품을 입력할 수 없습니다\n\n전표의 마지막줄만 세트상품 입력이 가능합니다.", "확인");
							m_ReturnTable = null;
						}
						else
						{
							// DataSelectSet adds the component rows to m_ReturnTable and returns
							// false when the set has none.
							if (!DataSelectSet(Pcode, iqty))
							{
								m_ReturnTable = null;
							}
						}
					}
					else
					{
						m_ReturnTable.ImportRow(dt.Rows.Find(Pcode));
					}
				}
				else // 박스분류
				{
					m_ReturnTable.ImportRow(dt.Rows.Find(Pcode));
				}

				m_ReturnYn = true;
			}
		}
		#endregion
		#region 개인 함수 - GetSqlSelect()
		/// <summary>
		/// Builds SELECT ... FROM without WHERE; each join closes one of the opening parentheses,
		/// so every optional join must add its "(" up front and its "))" later.
		/// </summary>
		private static string GetSqlSelect()
		{
			string sql = string.Empty;

			//일반 구조
			sql = "SELECT a.*, b.pcode, b.ocode, b.buyprice, b.saleprice, b.baseprice, " ;
			sql += " lp.min_optimum_qty AS min_optimum_qty, lp.max_optimum_qty AS max_optimum_qty, " ;
			sql += " lp.loadplace as loadplace, b.sale_charge_code, b.pointrate, b.data_updated, b.data_updater, ";
			// qty and the last-sale columns are placeholders for the caller; RefreshSheet fills
			// qty.
			sql += " c.lv, d.comp_name as cust_buy_name, 0 as qty, ";
			if (m_parms.Scode == 0)
			{
				sql += " 0 as jqty, ";
			}
			else
			{
				// With a store code, stock_current is joined below and missing stock reads as 0.
				sql += " IIF(ISNULL(e.qty),0,e.qty) as jqty, ";
			}
			sql += " h.name as tax_name, '' as lastdate, '' as lastqnt, '0' as lastyn ";
			sql += " FROM " ;

			// These existence checks are repeated at the join, and both must give the same answer
			// or the parentheses will not match.
			if (m_parms.BizMode != BizMode.BOTH)
			{
				if (m_bCustProdView && m_parms.Ccode != 0)
				{
					if (IsCustProdYN(m_parms.Ccode))
						sql += " ( ";
				}
			}

			// Restricts to level 2 categories assigned to the customer for this business mode,
			// once the customer has any category rows.
			if (m_bCustPCategoryView)
			{
				if (IsCustProdCateYN(m_parms.Ccode))
					sql += " ( ";
			}

			if (m_bOfficePCategoryView)
			{
				if (ProductCategoryTable.GetOfficeXProudctCateogry(m_iOcode))
					sql += " ( ";
			}

			sql += " (((((";
			sql += " product_m AS a " ;
			// product_d is limited to one office, so prices and the buying customer come from that
			// office.
			sql += " INNER JOIN product_d AS b ON (a.code = b.pcode AND b.ocode = " + m_iOcode;
			sql += " )) "; 
			sql += " INNER JOIN product_category AS c ON a.prod_cate_code = c.code) " ;
			sql += " INNER JOIN code_dictionary AS h ON (a.tax_yn = h.code AND h.cate_code = 4)) " ;

			if (m_parms.BizMode != BizMode.BOTH)
			{
				if (m_bCustProdView && m_parms.Ccode != 0)
				{
					if (IsCustProdYN(m_parms.Ccode))
					{
						sql += " INNER JOIN customer_x_product as f ON (f.pcode = a.code and f.ccode = " + m_parms.Ccode;
						sql += " )) ";
					}
				}
			}

			if (m_bCustPCategoryView)
			{
				if (IsCustProdCateYN(m_parms.Ccode))
				{
					sql += " INNER JOIN customer_x_product_category as g on (c.code = g.prod_cate_code and c.lv = 2 and g.ccode ="
						+ m_parms.Ccode + " and g.biztype = " + (int)m_parms.BizMode;
					sql += " )) ";
				}
			}

			if (m_bOfficePCategoryView)
			{
				if (ProductCategoryTable.GetOfficeXProudctCateogry(m_iOcode))
				{
					sql += " INNER JOIN office_x_product_category as i on (c.code = i.prod_cate_code and i.ocode = " + m_iOcode;
					sql += " )) " ;
				}
			}

			// LEFT JOIN keeps products that have no buying customer.
			sql += " LEFT JOIN customers AS d ON b.cust_buy_code_d = d.code) " ;
			// For each product the subquery keeps the load place row with the smallest store code
			// in this office.
			sql += " LEFT JOIN ( " ;
			sql += " SELECT a.ocode, a.pcode, a.scode, a.loadplace, a.min_optimum_qty, a.max_optimum_qty " ;
			sql += " FROM product_loadplace as a " ;
			sql += " inner join(";
			sql += "SELECT a.ocode, a.pcode, MIN(a.scode) as scode " ;
			sql += " FROM product_loadplace AS a " ;
			sql += " WHERE a.ocode = " + m_iOcode;
			sql += " GROUP BY a.ocode, a.pcode) as b on a.ocode = b.ocode and a.pcode = b.pcode and a.scode = b.scode) AS lp ON a.code = lp.pcode) " ;

			if (m_parms.Scode != 0)
			{
				sql += " LEFT JOIN stock_current AS e ON ( a.code = e.pcode ";
				if (m_parms.Scode != 0)
				{
					sql += " AND e.ocode = " + m_iOcode;
					sql += " AND e.scode = " + m_parms.Scode;
				}
				sql += " ) " ;
			}

			// Lists products in this event or in other visible events of the office; UNION ALL
			// duplicates are harmless because RefreshSheet keeps only rows with no match.
			if (m_parms.Event_Nidx != -1)
			{
	            sql += " LEFT JOIN (";
				//행사가격 설정이 있는 상품
				sql += " SELECT b.pcode ";
				sql += " FROM event_price AS a ";
				sql += " INNER JOIN event_x_product AS b ON a.nidx = b.nidx ";
				sql += " WHERE ";
				sql += " a.nidx = " + m_parms.Event_Nidx;
				sql += " UNION ALL ";
				//다른 행사가격 설정이 있는 상품
				sql += " SELECT b.pcode ";
				sql += " FROM event_price AS a ";
				sql += " INNER JOIN event_x_product AS b ON a.nidx = b.nidx ";
				sql += " WHERE ";
				sql += " a.nidx <> " + m_parms.Event_Nidx;
				sql += " AND a.ocode = " + m_iOcode;
				sql += " AND a.hidden = 0) as ev on a.code = ev.pcode";
			}

			return sql;
		}

		/// <summary>
		/// True when the customer has at least one product assignment; a customer with none sees
		/// all products.
		/// </summary>
		private static bool IsCustProdYN(int _Ccode)
		{
			string sqlText = "select ccode from customer_x_product where ccode = " + _Ccode.ToString();
			DataTable dt = GVar.Db.GetDataTable(sqlText, true, false);

			if (dt.Rows.Count == 0)
				return false;
			return true;
		}

		private static bool IsCustProdCateYN(int _Ccode)
		{
			string sqlText = "select nidx from customer_x_product_category where ccode = " + _Ccode.ToString();
			DataTable dt = GVar.Db.GetDataTable(sqlText, true, false);

			if (dt.Rows.Count == 0)
				return false;
			return true;
		}
		#endregion
		#region 개인 함수 - DataSelectSet
		/// <summary>
		/// 세트상품일 경우 구성상품을 반환 테이블에 추가해준다.
		/// </summary>
		/// <param name="_sCode">세트상품 코드</param>
		/// <param name="_iqty">세트상품 수량</param>
		/// <returns></returns>
		private static bool DataSelectSet(string _sCode, int _iqty)
		{
			DataTable dt;
			// Same SELECT as the main lookup, so component rows fit the schema cloned into
			// m_ReturnTable.
			string sql = GetSqlSelect();
			sql += " where a.code in (select ps.child_pcode from product_set as ps where ps.parent_pcode = " + _sCode + ")";

			if (m_parms.Ocode > 0)
			{
				sql += " AND b.ocode = " + m_parms.Ocode;
			}
			else
			{
				sql += " AND b.ocode = " + GVar.LoginUser.OfficeCode;
			}

			dt = GVar.Db.GetDataTable(sql, true, false);
			// No components found makes RefreshSheet return null instead of the set row.
			if (dt.Rows.Count == 0)
			{
				return false;
			}

			string sqty;
			for (int i = 0; i < dt.Rows.Count; ++i)
			{
				sqty = string.Empty;
				DataRow row = dt.Rows[i];

				sql = "select ps.child_qty from product_set as ps where ps.parent_pcode = " + _sCode + " and child_pcode = " + int.Parse(row["code"].ToString());
				// An empty per-component quantity counts as 1.
				sqty = GVar.Db.ExecuteScalar(sql, false).ToString();
				if (sqty == "")
					sqty = "1";
				// Scaled by the set quantity: set qty 2 with child_qty 3 gives 6.
				row["qty"] = _iqty * double.Parse(sqty);

				// Only components are added; the set row itself is not returned.
				m_ReturnTable.ImportRow(row);
			}
			return true;
		}
		#endregion
	}
}
