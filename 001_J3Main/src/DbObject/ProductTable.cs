/*
 * Saves and reads product records: one master row per product in product_m, one price row per
 * office in product_d, opening and current stock rows, and copies of the product name in the order
 * and slip detail tables. Each public save entry point runs IsValidInput first, unless the caller
 * passes true to say it already has. It then calls its private helpers in a fixed order and stops
 * at the first one that returns false. Statements that already ran are left in place by this
 * class. On insert the master row goes first, because its generated key is written back into the
 * DataRow and then used as pcode for every price row. Delete checks references and unlinks bundle
 * products before removing child rows and finally the master row. Static helpers look up names and
 * prices, build the product list query and combo box queries, and the nested DataFind connects the
 * product find window to IFindBox.
 */
using System.Data;
using System.Globalization;
using System.Text;
using System.Windows;
using J3Main.BaseClasses;
using J3Main.Modules;
using static J3Main.Modules.FillComboBoxUtil;
using MjLib.DB;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace J3Main.DbObject
{
    /// <summary>
    /// 상품테이블
    /// </summary>
    class ProductTable : TableBase
    {
        /// <summary>
        /// CODE_MIN and CODE_MAX are used only in IsValidInput, and only on ADDNEW when the row
        /// already carries an explicit key value.
        /// </summary>
        readonly static int CODE_MIN = 1;
        readonly static int CODE_MAX = 1000000;
        /// <summary>
        /// The master table name and key are handed to the base constructor. The same literals are
        /// also written out directly in several UPDATE strings below, so renaming a table means
        /// changing those strings as well.
        /// </summary>
        readonly static string MAST_TABLE_NAME = "product_m";
        readonly static string MAST_TABLE_PK = "code";
        /// <summary>
        /// pcode is the product column in product_d. DeleteRow also uses it for stock_begin and
        /// stock_current, and IsValidDelete uses it for every referencing table, so those tables
        /// share this column name.
        /// </summary>
        readonly static string DET_TABLE_NAME = "product_d";
        readonly static string DET_TABLE_PK = "pcode";
        /// <summary>
        /// The category table is read only by GetFillComboBoxData.
        /// </summary>
        readonly static string CAT_TABLE_NAME = "product_category";
        readonly static string CAT_TABLE_PK = "code";

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="_db"></param>
        public ProductTable(Database _db)
            : base(_db, MAST_TABLE_NAME, MAST_TABLE_PK, true)
        {
        }


        #region 폼 저장시 사용하는 메서드

        /// <summary>
        /// Row 추가. 성공 여부를 리턴합니다.
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <returns></returns>
        public override bool InsertRow(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // Validation runs in ADDNEW mode unless the caller passes true. That lets a form that
            // has already validated avoid a second round of message boxes.
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.ADDNEW, _dtRow)) return false;
            }
           
            // 상품정보 인서트
            if (!InsertProdductMastTable(_dtRow)) return false;

            // 상품 단가 정보 인서트 
            if (!InsertProdductDetTable(_dtRow)) return false;

            // Reached only after the master row and a price row for every office have been
            // inserted. If the price step fails, the master row already exists.
            return true;
        }


        /// <summary>
        /// 상품테이블 인서트
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        private  bool InsertProdductMastTable(DataRow _dtRow)
        {
            // The column list in the INSERT must match, one for one and in order, the InsertAppend
            // calls that follow. Adding or moving a column means editing both in the same place.
            string sSql = string.Empty;
            StringBuilder sb = new StringBuilder();
            #region INSERT문 작성
            // The VALUES clause is left open here. The appended values and the closing parenthesis
            // are added later from the StringBuilder.
            sSql = string.Format("INSERT INTO  {0} " +
                                 "(code1, code2, prod_cate_code, prod_cate_code2, prod_cate_code3, "+
                                 "name, norm, pce_bcode1, pce_bcode2,pce_bcode3, " +
                                 "box_bcode1, box_bcode2, box_bcode3, tax_yn, packqty, " +
                                 "unit,stock_mng_yn, hidden, remarks, pic1, pic2, " +
                                 "pic3, pic4, pic5, pic6,color_code, " +
                                 "color_name, maker_name, maker_code ,prod_wt, eord_hidden, " +
                                 "eord_stop_yn, eord_stop_reason,user_define1, user_define2, user_define3, " +
                                 "user_define4, user_define5, user_define6, user_define7, user_define8,set_yn, " +
                                 "pos_main_yn, boru_code, boru_qty, box_code, box_qty, " +
                                 "boru_x_box_yn,data_created, data_creator, data_updater) VALUES (", MAST_TABLE_NAME);
            #endregion
            

            #region 상품 마스터 테이블 정보 저장
            //상품코드
            if (_dtRow["code1"].ToString() != string.Empty)
                m_db.InsertAppendA(sb, _dtRow["code1"]);  // 상품코드1
            else m_db.InsertAppendA(sb, null);

            // An empty code1 is sent as null just above. code2 and the other text columns are
            // passed through as they are, even when empty.
            m_db.InsertAppendA(sb, _dtRow["code2"]);// 관리코드

            // The three category codes are required by IsValidInput, so on a validated insert they
            // are present.
            m_db.InsertAppendN(sb, _dtRow["prod_cate_code"]);// 상품분류코드
            m_db.InsertAppendN(sb, _dtRow["prod_cate_code2"]);// 상품그룹1코드
            m_db.InsertAppendN(sb, _dtRow["prod_cate_code3"]);// 상품그룹2코드

            m_db.InsertAppendA(sb, _dtRow["name"]);//상품명
            m_db.InsertAppendA(sb, _dtRow["norm"]);//규격

            m_db.InsertAppendA(sb, _dtRow["pce_bcode1"]);//낱개 바코드1
            m_db.InsertAppendA(sb, _dtRow["pce_bcode2"]);
            m_db.InsertAppendA(sb, _dtRow["pce_bcode3"]); // 낱개 바코드3

            m_db.InsertAppendA(sb, _dtRow["box_bcode1"]);//박스 바코드1
            m_db.InsertAppendA(sb, _dtRow["box_bcode2"]);
            m_db.InsertAppendA(sb, _dtRow["box_bcode3"]);//박스 바코드3

            // Flags such as tax_yn, stock_mng_yn and hidden go through the N variant, the same as
            // the numeric quantities and codes.
            m_db.InsertAppendN(sb, _dtRow["tax_yn"]);//과세 여부
            m_db.InsertAppendN(sb, _dtRow["packqty"]);//팩당 포장수량

            m_db.InsertAppendA(sb, _dtRow["unit"]);//단위
            m_db.InsertAppendN(sb, _dtRow["stock_mng_yn"]);//재고관리 여부
            m_db.InsertAppendN(sb, _dtRow["hidden"]);//숨김 여부
            m_db.InsertAppendA(sb, _dtRow["remarks"]);//비고

            m_db.InsertAppendA(sb, _dtRow["pic1"]);//이미지1
            m_db.InsertAppendA(sb, _dtRow["pic2"]);//이미지2
            m_db.InsertAppendA(sb, _dtRow["pic3"]);//이미지3
            m_db.InsertAppendA(sb, _dtRow["pic4"]);//이미지4
            m_db.InsertAppendA(sb, _dtRow["pic5"]);//이미지5
            m_db.InsertAppendA(sb, _dtRow["pic6"]);//이미지6

            m_db.InsertAppendN(sb, _dtRow["color_code"]);//색상 코드
            m_db.InsertAppendA(sb, _dtRow["color_name"]);//색상 명칭
            m_db.InsertAppendA(sb, _dtRow["maker_name"]);//제조사명
            m_db.InsertAppendN(sb, _dtRow["maker_code"]);//제조사코드
            m_db.InsertAppendN(sb, _dtRow["prod_wt"]);//상품 무게

            m_db.InsertAppendN(sb, _dtRow["eord_hidden"]);//e수발주 숨김
            m_db.InsertAppendN(sb, _dtRow["eord_stop_yn"]);//e수빌주 중지
            m_db.InsertAppendA(sb, _dtRow["eord_stop_reason"]);//e수발주 중지 사유

            m_db.InsertAppendA(sb, _dtRow["user_define1"]);//사용자 정의 필드
            m_db.InsertAppendA(sb, _dtRow["user_define2"]);
            m_db.InsertAppendA(sb, _dtRow["user_define3"]);
            m_db.InsertAppendA(sb, _dtRow["user_define4"]);
            m_db.InsertAppendA(sb, _dtRow["user_define5"]);
            m_db.InsertAppendA(sb, _dtRow["user_define6"]);
            m_db.InsertAppendA(sb, _dtRow["user_define7"]);
            m_db.InsertAppendA(sb, _dtRow["user_define8"]);
            // set_yn is read again on update. UpdateRelationBorn_X_Box and
            // UpdateMainProductBoru_Box act only when it equals 2.
            m_db.InsertAppendN(sb, _dtRow["set_yn"]); // 세트 상품여부
            m_db.InsertAppendN(sb, _dtRow["pos_main_yn"]); // 주력상품
            //볼 코드
            if (_dtRow["boru_code"].ToString() != "0")
                m_db.InsertAppendN(sb, _dtRow["boru_code"]);
            else m_db.InsertAppendN(sb, null);
            // A boru_code of "0" is stored as null just above, while boru_qty is written as given.
            // So a product with no linked product can still carry a quantity.
            m_db.InsertAppendN(sb, _dtRow["boru_qty"]); // 볼수량
            //박스 코드
            if (_dtRow["box_code"].ToString() != "0")
                m_db.InsertAppendN(sb, _dtRow["box_code"]);
            else m_db.InsertAppendN(sb, null);
            // box_code follows the same "0" to null rule as boru_code, and box_qty is written
            // unchanged.
            m_db.InsertAppendN(sb, _dtRow["box_qty"]); // 박스수량
            m_db.InsertAppendN(sb, _dtRow["boru_x_box_yn"]); // 볼/박스 체크
            // The creation time is taken from the database's NOW() rather than from a value in the
            // row. Creator and updater come from the row.
            m_db.InsertAppendN(sb, "NOW()"); //created
            m_db.InsertAppendN(sb, _dtRow["data_creator"]); //creator
            m_db.InsertAppendN(sb, _dtRow["data_updater"]); //updater

            // Closes the VALUES list opened in the INSERT text.
            sb.Append(")");
            sSql += sb.ToString();
            #endregion

            // Zero affected rows is treated as failure. No key is read back in that case, and the
            // row keeps its old key value.
            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            // 추가된 상품코드번호를 테이블에 등록함 
            int code = m_db.GetLastInsertID();
            // The generated key is read straight after this insert and stored in the row.
            // InsertProdductDetTable reads _dtRow["code"] as pcode, so this write must land in
            // that column before the price rows are inserted.
            _dtRow[KeyField] = code;
            return true;
        }


        /// <summary>
        /// 상품 단가 테이블 인서트
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        private bool InsertProdductDetTable(DataRow _dtRow)
        {
            DataTable dtOffice;
            string sSql = string.Empty;
            bool isSuccess = false;
            // GROUP BY code gives one row per distinct office code, so an office listed twice
            // still gets only one price row.
            sSql = "select code from offices group by code";
            dtOffice = m_db.GetDataTable(sSql, true, false); // 사업장 정보

            // With no offices the method returns false before inserting anything. The product
            // master row has already been inserted at that point.
            if(dtOffice.Rows.Count == 0)
            {
                return false;
            }
            // One INSERT per office, each carrying the same buy, sale and base price, sale charge
            // code and point rate from the row. Example: offices 1, 2 and 3 give three product_d
            // rows for the new pcode.
            for (int i = 0; i < dtOffice.Rows.Count; i++)
            {
                DataRow dr = dtOffice.Rows[i];
                string sSql2 = string.Empty;
                StringBuilder sb2 = new StringBuilder();
                #region INSERT문 작성
                // The nine listed columns must match, in order, the nine values appended below in
                // this loop.
                sSql2 = string.Format("INSERT INTO  {0} " +
                                      "(pcode, ocode, buyprice, saleprice, baseprice," +
                                      "sale_charge_code, pointrate, cust_buy_code_d, data_updater) VALUES (", DET_TABLE_NAME);
                #endregion
                // pcode is the key written back by InsertProdductMastTable, so this method must
                // run after it.
                m_db.InsertAppendN(sb2, _dtRow["code"]); // pcode
                m_db.InsertAppendN(sb2, dr["code"]);// ocoe
                m_db.InsertAppendN(sb2, _dtRow["buyprice"]); // 매입단가
                m_db.InsertAppendN(sb2, _dtRow["saleprice"]); // 매출단가
                m_db.InsertAppendN(sb2, _dtRow["baseprice"]); // 기본단가
                m_db.InsertAppendN(sb2, _dtRow["sale_charge_code"]);//매출 담당자
                m_db.InsertAppendN(sb2, _dtRow["pointrate"]);// 포인터 적용율

                // Both sides are unboxed with (int), so both columns must hold Int32 values; any
                // other type raises InvalidCastException. Only the office equal to the row's ocode
                // receives the default supplier code. Example: with ocode 2, offices 1 and 3 get
                // null.
                if ((int)dr["code"] == (int)_dtRow["ocode"])
                {
                    // Within the matching office, a supplier code of "0" is stored as null.
                    if (_dtRow["cust_buy_code_d"].ToString() != "0") // 현재 사업장만
                        m_db.InsertAppendN(sb2, _dtRow["cust_buy_code_d"]); // 기본매입처코드
                    else m_db.InsertAppendN(sb2, null);
                }
                else
                {
                    // Every other office gets a null default supplier.
                    m_db.InsertAppendN(sb2, null);
                }
                m_db.InsertAppendN(sb2, _dtRow["data_updater"]);
                sb2.Append(")");
                sSql2 += sb2.ToString();
                // The loop stops at the first insert that affects no rows. Price rows already
                // inserted for earlier offices stay.
                if (m_db.ExecuteNonQuery(sSql2) <= 0)
                {
                    isSuccess = false;
                    break;
                }
                // Set after each successful insert. Because an empty office list returned earlier,
                // the loop runs at least once and this flag always gets a value.
                isSuccess = true;
            }

            return isSuccess;
        }

        /// <summary>
        /// Validates like InsertRow, then adds an opening stock row and a current stock row for the
        /// logged-in user's office. It reads _dtRow["code"], so it needs a row whose key is already
        /// set, such as one that has gone through InsertRow.
        /// </summary>
        public bool InsertRowsStockBegin(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.ADDNEW, _dtRow)) return false;
            }

            // 재고시작 정보
            if (!InsertStockBeginTable(_dtRow)) return false;

            // 현재고 정보
            if (!InsertStockCurrentTable(_dtRow)) return false;

            return true;
        }

        /// <summary>
        /// 재고시작 테이블 인서트
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        private bool InsertStockBeginTable(DataRow _dtRow)
        {
            string sSql = string.Empty;
            bool isSuccess = false;

            #region INSERT문 작성
            sSql = string.Empty;
            // yyyymm 0 marks the opening balance row. UpdateStockbeginTable later finds this row
            // by yyyymm = 0 and price = 0.
            sSql = "INSERT INTO stock_begin (yyyymm, pcode, ocode, scode, qty, price,";
            sSql += "data_created, data_creator,data_updater) VALUES (";
            sSql += "  0"; // 기초재고 : 0
            sSql += ", " + _dtRow["code"]; // 상품코드 
            // The office comes from the login user, not from the row's ocode. Warehouse 1 and
            // quantity 0 are fixed.
            sSql += ", " + GVar.LoginUser.OfficeCode; // 사업장 코드
            sSql += ", " + 1; // 창고코드 : 기본창고 1
            sSql += ", " + 0; // 수량
            // buyprice is parsed from its string form with the current culture, so it must hold a
            // number; an empty value makes double.Parse throw. A non-zero price is appended as the
            // row value's text, for example ", 1500", and zero is appended as 0.
            if (double.Parse(_dtRow["buyprice"].ToString()) != 0) sSql += ", " + _dtRow["buyprice"]; else sSql += ", " + 0; // 매입단가
            sSql += ", NOW()";
            sSql += ", " + GVar.LoginUser.UserCode;
            sSql += ", " + GVar.LoginUser.UserCode;
            sSql += " )";
            #endregion

            // Success means at least one row was inserted.
            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                isSuccess = false;
            }
            else
            {
                isSuccess = true;
            }

            return isSuccess;
        }

        /// <summary>
        /// 현재고 재고시작 테이블 인서트
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        private bool InsertStockCurrentTable(DataRow _dtRow)
        {
            string sSql = string.Empty;
            bool isSuccess = false;

            #region INSERT문 작성
            sSql = string.Empty;
            // Starts the current stock at quantity 0 in warehouse 1 of the login office, matching
            // the opening row written just before.
            sSql = "INSERT INTO stock_current (pcode, ocode, scode, qty, data_updated)";
            sSql += " VALUES (";
            sSql += " " + _dtRow["code"]; // 상품코드 
            sSql += ", " + GVar.LoginUser.OfficeCode; // 사업장 코드
            sSql += ", " + 1; // 창고코드 : 기본창고 1
            sSql += ", " + 0; // 수량
            sSql += ", NOW()";
            sSql += " )";
            #endregion
            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                isSuccess = false;
            }
            else
            {
                isSuccess = true;
            }
            return isSuccess;
        }


        /// <summary>
        /// Row 수정, 성공 여부를 리턴합니다.
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        public override bool UpdateRow(DataRow _dtRow , bool _isCheckedValidity = false)
        {
            // Validation uses EDIT mode, so uniqueness checks can exclude the row being edited.
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.EDIT, _dtRow)) return false;
            }
            
            // 상품정보 업데이트
            if (!UpdateProductMastTable(_dtRow)) return false;

            // 상품 단가 정보 업데이트
            if (!UpdateProductDetTable(_dtRow)) return false;

            // 모든사업장에 적용 체크시 타 사업장 키코드 테이블 상품정보 수정
            if (!UpdateRelationTable(_dtRow)) return false;

            // 볼 / 박스 수량 종속 컬럼 수량 업데이트
            if (!UpdateRelationBorn_X_Box(_dtRow)) return false;

            // Reached after four steps in order: the master row, this office's price row, the name
            // and spec copies in five detail tables, and the bundle quantity update. A false from
            // any step stops the rest.
            return true;
        }

        /// <summary>
        /// Row 수정, 성공 여부를 리턴합니다.
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        public bool UpdateRow_Mutil(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // Runs the same validation and the same four update steps in the same order as
            // UpdateRow.
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.EDIT, _dtRow)) return false;
            }

            // 상품정보 업데이트
            if (!UpdateProductMastTable(_dtRow)) return false;

            // 상품 단가 정보 업데이트
            if (!UpdateProductDetTable(_dtRow)) return false;

            // 모든사업장에 적용 체크시 타 사업장 키코드 테이블 상품정보 수정
            if (!UpdateRelationTable(_dtRow)) return false;

            // 볼 / 박스 수량 종속 컬럼 수량 업데이트
            if (!UpdateRelationBorn_X_Box(_dtRow)) return false;

            return true;
        }

        /// <summary>
        /// 재고시작 UPDATE
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        public bool UpdateRowStockBegin(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // Only the opening stock price is touched here. Master and price tables are left as
            // they are.
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.EDIT, _dtRow)) return false;
            }

            // 재고시작 정보

            if (!UpdateStockbeginTable(_dtRow)) return false;

            // Also true when buyprice is zero, because UpdateStockbeginTable then does nothing and
            // reports success.
            return true;
        }

        #endregion

       #region 협조 상품전체 저장시 사용하는 메서드

       /// <summary>
        /// 상품테이블 업테이트
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        private bool UpdateProductMastTable(DataRow _dtRow)
        {
            string sSql = string.Empty;
            StringBuilder sb = new StringBuilder();
            #region INSERT문 작성


            // Each UpdateAppend call adds one "column = value" item. Unlike the INSERT list, the
            // order of SET items does not matter.
            sSql = "UPDATE product_m SET ";
            #endregion


            #region 상품 마스터 테이블 정보 저장
            //상품코드
            if (_dtRow["code1"].ToString() != string.Empty)
                m_db.UpdateAppendA(sb, _dtRow, "code1");  // 상품코드1
            else m_db.UpdateAppendA(sb, "code1", null);

            // code2 is sent as given, while an empty code1 is turned into null just above.
            m_db.UpdateAppendA(sb, _dtRow, "code2"); // 관리코드

            m_db.UpdateAppendN(sb, _dtRow, "prod_cate_code");
            m_db.UpdateAppendN(sb, _dtRow, "prod_cate_code2");
            m_db.UpdateAppendN(sb, _dtRow, "prod_cate_code3");

            m_db.UpdateAppendA(sb, _dtRow, "name");//상품명
            m_db.UpdateAppendA(sb, _dtRow, "norm");//규격
            
            m_db.UpdateAppendA(sb, _dtRow, "pce_bcode1");//낱개 바코드1
            m_db.UpdateAppendA(sb, _dtRow, "pce_bcode2");
            m_db.UpdateAppendA(sb, _dtRow, "pce_bcode3"); // 낱개 바코드3


            m_db.UpdateAppendA(sb, _dtRow, "box_bcode1");//박스 바코드1
            m_db.UpdateAppendA(sb, _dtRow, "box_bcode2");
            m_db.UpdateAppendA(sb, _dtRow, "box_bcode3");//박스 바코드3
 
            m_db.UpdateAppendN(sb, _dtRow, "tax_yn");//과세 여부
            m_db.UpdateAppendN(sb, _dtRow, "packqty");//팩당 포장수량

            m_db.UpdateAppendA(sb, _dtRow, "unit");//단위
            m_db.UpdateAppendN(sb, _dtRow, "stock_mng_yn");//재고관리 여부
            m_db.UpdateAppendN(sb, _dtRow, "hidden");//숨김 여부
            m_db.UpdateAppendA(sb, _dtRow, "remarks");//비고

            m_db.UpdateAppendA(sb, _dtRow, "pic1");//이미지1
            m_db.UpdateAppendA(sb, _dtRow, "pic2");//이미지2
            m_db.UpdateAppendA(sb, _dtRow, "pic3");//이미지3
            m_db.UpdateAppendA(sb, _dtRow, "pic4");//이미지4
            m_db.UpdateAppendA(sb, _dtRow, "pic5");//이미지5
            m_db.UpdateAppendA(sb, _dtRow, "pic6");//이미지6

            m_db.UpdateAppendN(sb, _dtRow, "color_code");//색상 코드
            m_db.UpdateAppendA(sb, _dtRow, "color_name");//색상 명칭
            m_db.UpdateAppendA(sb, _dtRow, "maker_name");//제조사명
            m_db.UpdateAppendN(sb, _dtRow, "maker_code");//제조사코드
            m_db.UpdateAppendN(sb, _dtRow, "prod_wt");//상품 무게

            m_db.UpdateAppendN(sb, _dtRow, "eord_hidden");//e수발주 숨김
            m_db.UpdateAppendN(sb, _dtRow, "eord_stop_yn");//e수빌주 중지
            m_db.UpdateAppendA(sb, _dtRow, "eord_stop_reason");//e수발주 중지 사유

            m_db.UpdateAppendA(sb, _dtRow, "user_define1");//사용자 정의 필드
            m_db.UpdateAppendA(sb, _dtRow, "user_define2");
            m_db.UpdateAppendA(sb, _dtRow, "user_define3");
            m_db.UpdateAppendA(sb, _dtRow, "user_define4");
            m_db.UpdateAppendA(sb, _dtRow, "user_define5");
            m_db.UpdateAppendA(sb, _dtRow, "user_define6");
            m_db.UpdateAppendA(sb, _dtRow, "user_define7");
            m_db.UpdateAppendA(sb, _dtRow, "user_define8");
            // data_updater sits in the middle of the SET list. Its place has no effect on the
            // statement.
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");//updater
            m_db.UpdateAppendN(sb, _dtRow, "set_yn"); // 세트 상품여부
            m_db.UpdateAppendN(sb, _dtRow, "pos_main_yn"); // 주력상품
            //볼 코드
            if (_dtRow["boru_code"].ToString() != "" && _dtRow["boru_code"].ToString() != "0")
                m_db.UpdateAppendN(sb, _dtRow, "boru_code");
            else m_db.UpdateAppendN(sb, "boru_code", null);
            // Both an empty string and "0" in boru_code are stored as null. The insert path maps
            // only "0".
            m_db.UpdateAppendN(sb, _dtRow, "boru_qty"); // 볼수량
            //박스 코드
            if (_dtRow["box_code"].ToString() != "" && _dtRow["box_code"].ToString() != "0")
                m_db.UpdateAppendN(sb, _dtRow, "box_code");
            else m_db.UpdateAppendN(sb, "box_code", null);
            // box_code follows the same empty or "0" to null rule.
            m_db.UpdateAppendN(sb, _dtRow, "box_qty"); // 박스수량
            m_db.UpdateAppendN(sb, _dtRow, "boru_x_box_yn"); // 볼/박스 체크

            #endregion

            // The WHERE value comes from the row's code column. If no product has that code, zero
            // rows are affected and the update reports false.
            sb.AppendFormat(" WHERE {0}={1}", MAST_TABLE_PK, _dtRow[MAST_TABLE_PK]);
            sSql += sb.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 상품 단가 테이블 업테이트
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        private bool UpdateProductDetTable(DataRow _dtRow)
        {
            string sSql = string.Empty;
            StringBuilder sb = new StringBuilder();
            #region INSERT문 작성


            // Only the price row of the row's own office is changed. Other offices keep their
            // prices unless UpdateProductDetTable_TotalOffice is used.
            sSql = "UPDATE product_d SET ";
            
            m_db.UpdateAppendN(sb, _dtRow, "buyprice"); // 매입단가
            m_db.UpdateAppendN(sb, _dtRow, "saleprice"); // 매출단가
            m_db.UpdateAppendN(sb, _dtRow, "baseprice"); // 기본단가
            m_db.UpdateAppendN(sb, _dtRow, "sale_charge_code");//매출 담당자
            m_db.UpdateAppendN(sb, _dtRow, "pointrate");// 포인터 적용율

            // An empty or "0" default supplier code is stored as null.
            if (_dtRow["cust_buy_code_d"].ToString() != "" && _dtRow["cust_buy_code_d"].ToString() != "0") // 현재 사업장만
                m_db.UpdateAppendN(sb, _dtRow, "cust_buy_code_d"); // 기본매입처코드
            else m_db.UpdateAppendN(sb, "cust_buy_code_d", null);
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");

            #endregion


            // The office key comes from _dtRow["ocode"]. A product with no price row for that
            // office makes this return false and stops UpdateRow.
            sb.AppendFormat(" WHERE {0}={1} and {2}={3}", DET_TABLE_PK,
                _dtRow["code"], "ocode", _dtRow["ocode"]);
            sSql += sb.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        ///  재고시작 UPDATE 테이블  
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        private bool UpdateStockbeginTable(DataRow _dtRow)
        {
            string sSql = string.Empty;
            bool isSuccess = false;
            // A zero buyprice skips the update and counts as success. buyprice must parse as a
            // number, or double.Parse throws.
            if (double.Parse(_dtRow["buyprice"].ToString()) != 0)
            {   // 입력된 기존 재고시작 값이 잇으면 수정이 안되므로 분기
                sSql = "UPDATE stock_begin SET ";
                // The price is written quoted, as the row value's text.
                sSql += " price = '" + _dtRow["buyprice"] + "'"; // 매입단가
                sSql += " WHERE pcode = " + _dtRow["code"];
                sSql += " and yyyymm = 0";
                // Only opening rows still at price 0 are changed, and the WHERE has no office
                // condition, so such rows for every office are set. Example: buyprice 1200 sets an
                // opening row at 0 to 1200, while a row already at 900 stays at 900.
                sSql += " and price = 0";

                // The test is < 0, so matching no rows still counts as success.
                if (m_db.ExecuteNonQuery(sSql) < 0)
                {
                    isSuccess = false;
                }
                else
                {
                    isSuccess = true;
                }
            }
            else
            {
                isSuccess = true;
            }
            return isSuccess;
        }

        /// <summary>
        /// 다른 테이블에 상품코드 참조 하는 table 정보 UPDATE
        /// </summary>
        /// <returns></returns>
        private bool UpdateRelationTable(DataRow _dtRow)
        {
            string sSql = string.Empty;
            string sTableName = string.Empty;
            bool isSuccess = false;
            
            // Walks the five detail tables one by one. The switch picks the table name for each
            // pass.
            for (int i = 0; i < 5; i++ )
            {
                switch (i)
                {
                    case 0:
                        sTableName = "sale_d";
                        break;
                    case 1:
                        sTableName = "buy_d";
                        break;
                    case 2:
                        sTableName = "estimate_d";
                        break;
                    case 3:
                        sTableName = "sale_ord_d";
                        break;
                    case 4:
                        sTableName = "buy_ord_d";
                        break;
                }
                
                sSql = "UPDATE " + sTableName + " SET ";
                // Every detail line for this product gets the current name and spec. AddSlashes is
                // applied to both values before they are placed inside the quotes.
                sSql += " pname = '" + m_db.AddSlashes(_dtRow["name"].ToString()) + "'"; // 상품명
                sSql += ",pnorm = '" + m_db.AddSlashes(_dtRow["norm"].ToString()) + "'"; // 규격
                sSql += " WHERE pcode = " + _dtRow["code"];

                // Zero affected rows is fine here, since a product may have no lines in a table.
                // The loop ends at the first failing statement.
                if (m_db.ExecuteNonQuery(sSql) < 0)
                {
                    isSuccess = false;
                    break;
                }
                else
                {
                    isSuccess = true;
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// 볼 / 박스 종속 컬럼 수량 변경
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        private bool UpdateRelationBorn_X_Box(DataRow _dtRow)
        {
            string sSql = string.Empty;
            // Only products with set_yn 2 propagate quantities. set_yn must parse as an integer or
            // int.Parse throws.
            if (int.Parse(_dtRow["set_yn"].ToString()) != 2) return true;

            // When boru_x_box_yn is false, this product's boru_qty is copied to every product
            // whose boru_code points at it; otherwise its box_qty is copied to every product whose
            // box_code points at it. Example: product 50 with boru_qty 12 gives UPDATE product_m
            // SET boru_qty = 12 where boru_code = 50.
            if (!Convert.ToBoolean(_dtRow["boru_x_box_yn"]))
            {
                sSql = string.Empty;
                sSql = " UPDATE product_m SET ";
                sSql += " boru_qty = " + _dtRow["boru_qty"] + " where boru_code = " + _dtRow["code"];
            }
            else
            {
                sSql = string.Empty;
                sSql = " UPDATE product_m SET ";
                sSql += " box_qty = " + _dtRow["box_qty"] + " where box_code = " + _dtRow["code"];
            }

            // No dependent products means zero rows, which still counts as success.
            if (m_db.ExecuteNonQuery(sSql) < 0)
            {
                return false;
            }

            return true;
        }



        #endregion

        #region 숨김/표시 옵션사용시 수정메서드

        /// <summary>
        /// 숨김/표시 전체 사업장 적용시 수정
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <returns></returns>
        public bool UpdateProductDetTable_TotalHidden(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.EDIT, _dtRow)) return false;
            }

            string sSql = string.Empty;
            StringBuilder sb = new StringBuilder();
            #region INSERT문 작성

            // The WHERE has only pcode, so the hidden flag and updater are written to this
            // product's price row in every office.
            sSql = "UPDATE product_d SET ";

            m_db.UpdateAppendN(sb, _dtRow, "hidden"); // 숨김 여부

            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            #endregion

            // The key is read through KeyField, while the other price updates use _dtRow["code"].
            sb.AppendFormat(" WHERE {0}={1}", DET_TABLE_PK, _dtRow[KeyField]);
            sSql += sb.ToString();

            // Only a negative result fails, so a product with no price rows still returns true.
            if (m_db.ExecuteNonQuery(sSql) < 0)
            {
                return false;
            }

            return true;
        }


        #endregion




        #region 정보 변경 옵션사용시 수정메서드

        /// <summary>
        /// 단가 전체 사업장 적용시 수정
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <returns></returns>
        public bool UpdateProductDetTable_TotalOffice(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.EDIT, _dtRow)) return false;
            }
            DataTable dtOffice;
            string sSql = string.Empty;
            bool isSuccess = false;
            // Same office list as the insert path: one row per distinct office code.
            sSql = "select code from offices group by code";
            dtOffice = m_db.GetDataTable(sSql, true, false); // 사업장 정보

            if (dtOffice.Rows.Count == 0)
            {
                return false;
            }
            // Every office gets the same buy, sale and base price, sale charge and hidden flag.
            // Point rate and default supplier are not touched here.
            for (int i = 0; i < dtOffice.Rows.Count; i++)
            {
                DataRow dr = dtOffice.Rows[i];
                string sSql2 = string.Empty;
                StringBuilder sb2 = new StringBuilder();
                #region INSERT문 작성
                sSql2 = "UPDATE product_d SET ";
                m_db.UpdateAppendN(sb2, _dtRow, "buyprice"); // 매입단가
                m_db.UpdateAppendN(sb2, _dtRow, "saleprice"); // 매출단가
                m_db.UpdateAppendN(sb2, _dtRow, "baseprice"); // 기본단가
                m_db.UpdateAppendN(sb2, _dtRow, "sale_charge_code");//매출 담당자

                m_db.UpdateAppendN(sb2, _dtRow, "hidden"); // 숨김 여부
                m_db.UpdateAppendN(sb2, _dtRow, "data_updater");
                #endregion
                sb2.AppendFormat(" WHERE {0} = {1} and {2} = {3}", DET_TABLE_PK,
                        _dtRow["code"], "ocode", dr["code"]);
            
                sSql2 += sb2.ToString();
                // Unlike the single-office hidden update, zero rows is a failure here. An office
                // with no price row for this product stops the loop, and the offices updated
                // before it stay changed.
                if (m_db.ExecuteNonQuery(sSql2) <= 0)
                {
                    isSuccess = false;
                    break;
                }
                isSuccess = true;
            }
            // True only when the last statement run succeeded, and the loop always ran to the end
            // in that case.
            if (isSuccess) return true;
            else return false;
        }


        /// <summary>
        /// 낱개 바코드1만 모든 사업장 수정하기 위한 업데이트 
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <returns></returns>
        public bool UpdateProductDetTable_BcodeTotal(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.EDIT, _dtRow)) return false;
            }
            string sSql = string.Empty;
            StringBuilder sb = new StringBuilder();
            #region INSERT문 작성
            // Only pce_bcode1 and the updater are set on the master row. That row is matched by
            // code alone, with no office condition.
            sSql = "UPDATE product_m SET ";
            m_db.UpdateAppendA(sb, _dtRow, "pce_bcode1");//낱개 바코드1
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            #endregion
            sb.AppendFormat(" WHERE {0}={1}", MAST_TABLE_PK, _dtRow[MAST_TABLE_PK]);
            sSql += sb.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 상품 이동 grid 수정시 
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <returns></returns>
        public bool UpdateRow_Move(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.EDIT, _dtRow)) return false;
            }
            string sSql = string.Empty;
            StringBuilder sb = new StringBuilder();
            #region INSERT문 작성
            // Moving a product between categories changes only prod_cate_code. The other two
            // category codes are not touched.
            sSql = "UPDATE product_m SET ";
            m_db.UpdateAppendN(sb, _dtRow, "prod_cate_code");//상품 소분류
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            #endregion
            sb.AppendFormat(" WHERE {0}={1}", MAST_TABLE_PK, _dtRow[MAST_TABLE_PK]);
            sSql += sb.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 상품 숨김/표시 감시 
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <returns></returns>
        public bool UpdateProductHidden(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            if (!_isCheckedValidity)
            {
                if (!IsValidInput(SaveMode.EDIT, _dtRow)) return false;
            }
            string sSql = string.Empty;
            StringBuilder sb = new StringBuilder();
            #region INSERT문 작성
            // Writes this office's prices, point rate and hidden flag together. The WHERE uses the
            // row's pcode and ocode.
            sSql = "UPDATE product_d SET ";
            m_db.UpdateAppendN(sb, _dtRow, "buyprice"); // 매입단가
            m_db.UpdateAppendN(sb, _dtRow, "saleprice"); // 매출단가
            m_db.UpdateAppendN(sb, _dtRow, "baseprice"); // 기본단가
            m_db.UpdateAppendN(sb, _dtRow, "sale_charge_code");//매출 담당자
            m_db.UpdateAppendN(sb, _dtRow, "pointrate");// 기본 포인터 적용율
            m_db.UpdateAppendN(sb, _dtRow, "hidden"); // 숨김 여부
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");
            #endregion
            sb.AppendFormat(" WHERE {0} = {1} and {2} = {3}", DET_TABLE_PK,
                       _dtRow["code"], "ocode", _dtRow["ocode"]);
            sSql += sb.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region 상품삭제시 db 삭제 메서드

        /// <summary>
        /// Row 삭제, 성공 여부를 리턴합니다.
        /// </summary>
        /// <param name="_code"></param>
        /// <param name="_isCheckedValidity"></param>
        /// <returns></returns>
        public override bool DeleteRow(string _code, bool _isCheckedValidity = false)
        {
            int iCode;
            // A code that is not an integer returns false without any message and without touching
            // the database.
            if (!TryParseCode(_code, out iCode)) return false;
            // The parsed value is written back in invariant form, so the checks and DELETEs below
            // always see a plain integer. Example: " 007 " becomes "7".
            _code = iCode.ToString(CultureInfo.InvariantCulture);

            // The general delete checks can be skipped by the caller, but the bundle checks and
            // unlinking below always run.
            if (_isCheckedValidity == false && IsValidDelete(_code) == false)
                return false;

            // Stops the delete when this product's own bundle links fail the foreign key check.
            if (!IsValidDeleteBoru(_code)) return false;
            if (!IsValidDeleteBox(_code)) return false;
            // Clears links from other products before anything is deleted, so they are not left
            // pointing at a removed code.
            if(!UpdateMainProductBoru_Box(_code))
            {
                // The unlinking failure is reported here. The checks above report through their
                // own paths.
                MessageBox.Show("볼, 박스외래키 수정중 오류가 발생하였습니다.", "확인");
                return false;
            }
            // 재고시작 테이블 삭제
            m_db.ExecuteDeleteN("stock_begin", DET_TABLE_PK, _code);
            // 현재고 테이블 삭제
            m_db.ExecuteDeleteN("stock_current", DET_TABLE_PK, _code);
            // 세트상품 구성 테이블 삭제
            m_db.ExecuteDeleteN("product_set", "parent_pcode", _code);
            // 상품단가 테이블 삭제
            m_db.ExecuteDeleteN(DET_TABLE_NAME, DET_TABLE_PK, _code);
            // 상품 메인(마스터) 테이블 삭제
            if (m_db.ExecuteDeleteN(MAST_TABLE_NAME, MAST_TABLE_PK, _code) <= 0)
            {
                // Only the master delete's result is checked. The stock, set and price deletes
                // before it run first and their affected-row counts are ignored.
                MessageBox.Show(Properties.Resources.MSG_DEL_FAIL);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 삭제할려는 상품의 볼 코드를 다른 메인 상품이 쓰고 있는지 체크
        /// </summary>
        /// <param name="_code"></param>
        /// <returns></returns>
        private bool IsValidDeleteBoru(string _code)
        {
            string sMsg;
            // Reads this product's boru_code. The value is then checked as a product code against
            // product_m.code.
            string sFind = string.Format("SELECT boru_code FROM product_m WHERE code = {0}", _code);
            // An empty result, meaning no boru product, lets the delete go on without a check.
            if (m_db.ExecuteScalar(sFind, false) == "") return true;

            // The same query runs a second time to keep the value for the check.
            sMsg = m_db.ExecuteScalar(sFind, false);
            string[,] Tab_RefKey_Param = {
                                                   { MAST_TABLE_NAME, MAST_TABLE_PK, "볼관리" }
                                          };

            // The boru_code value, not the product's own code, is what goes to
            // IsOkForeignKeyChecks.
            if (!IsOkForeignKeyChecks(sMsg, Tab_RefKey_Param, true))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// 삭제할려는 상품의 박스 코드를 다른 메인 상품이 쓰고 있는지 체크
        /// </summary>
        /// <param name="_code"></param>
        /// <returns></returns>
        private bool IsValidDeleteBox(string _code)
        {
            string sMsg;
            // Same pattern as IsValidDeleteBoru, using box_code instead.
            string sFind = string.Format("SELECT box_code FROM product_m WHERE code = {0}", _code);
            if (m_db.ExecuteScalar(sFind, false) == "") return true;

            sMsg = m_db.ExecuteScalar(sFind, false);
            string[,] Tab_RefKey_Param = {
                                                   { MAST_TABLE_NAME, MAST_TABLE_PK, "박스관리" }
                                          };

            // The box_code value, not the product's own code, is what goes to the check.
            if (!IsOkForeignKeyChecks(sMsg, Tab_RefKey_Param, true))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 삭제하려는 상품의 볼과 박스의 메인 상품 수정
        /// </summary>
        /// <param name="_code"></param>
        /// <returns></returns>
        private bool UpdateMainProductBoru_Box(string _code)
        {
            // Only set_yn 2 products can be pointed at by others. For any other value the method
            // returns true without changes.
            string sSql = string.Format("SELECT set_yn FROM product_m WHERE code = {0}", _code);
            // The scalar text must parse as an integer, or int.Parse throws.
            if (int.Parse(m_db.ExecuteScalar(sSql, false).ToString()) != 2) return true;
            
            sSql = string.Empty;
            sSql = " UPDATE product_m SET ";
            // Every product that uses this one as its boru product loses the link, and its
            // quantity is reset to 0.
            sSql += " boru_code = null, boru_qty = 0 where boru_code = " + _code;

            // Zero matching rows counts as success, since the test is < 0.
            if (m_db.ExecuteNonQuery(sSql) < 0)
            {
                return false;
            }

            sSql = string.Empty;
            sSql = " UPDATE product_m SET ";
            // Same unlinking for products that use this one as their box product.
            sSql += " box_code = null, box_qty = 0 where box_code = " + _code;
            if (m_db.ExecuteNonQuery(sSql) < 0)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// 삭제 가능 여부를 메시지를 출력하고 결과를 리턴합니다. <br/>
        /// 삭제 예외 조건을 여기서 설정합니다.
        /// </summary>
        /// <param name="_code"></param>
        /// <returns></returns>
        public override bool IsValidDelete(string _code)
        {
            // The base class checks run first, and their failure ends the check.
            if (!base.IsValidDelete(_code)) return false;

            // Code 1 is protected from deletion. DeleteRow normalizes the code first, so "01"
            // arrives here as "1" and is refused too.
            if (_code == "1")
            {
                MessageBox.Show(Properties.Resources.MSG_DONT_DEL_DEF_DATA);
                return false;
            }




            // Each entry names a referencing table, its product column and a label for the
            // message. stock_begin, stock_current, product_set and product_d are not listed here
            // because DeleteRow deletes them itself.
            string[,] Tab_RefKey_Param = {
                  { "buy_d", DET_TABLE_PK, "매입관리" }
                   , { "buy_ord_d", DET_TABLE_PK, "발주관리" }
                   , { "customer_x_product", DET_TABLE_PK, "거래처별 상품 소분류 지정" }
                   , { "estimate_d", DET_TABLE_PK, "견적관리" }
                   , { "multi_price", DET_TABLE_PK, "다중단가관리" }
                   , { "sale_d", DET_TABLE_PK, "매출관리" }
                   , { "sale_ord_d", DET_TABLE_PK, "수주관리" }
                   , { "special_dc", DET_TABLE_PK, "특별할인관리" }
                   , { "special_price", DET_TABLE_PK, "특별단가관리" }
                   , { "stock_check", DET_TABLE_PK, "재고실사관리" }
                   , { "stock_edit", DET_TABLE_PK, "재고조정관리" }
                   , { "stock_move", DET_TABLE_PK, "재고이동관리" }
                };

            // Uses the normalized product code against all twelve tables listed above.
            if (!IsOkForeignKeyChecks(_code, Tab_RefKey_Param, true))
            {
                return false;
            }

            return true;
        }


        #endregion




        #region 입력체크

        /// <summary>
        /// 입력 가능 여부를 메시지를 출력하고 결과를 리턴합니다.
        /// </summary>
        /// <param name="_saveMode"></param>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        public override bool IsValidInput(SaveMode _saveMode, DataRow _dtRow)
        {
            // 필수 체크
            if (!base.IsValidInput(_saveMode, _dtRow)) return false;
            // Lengths are checked before required fields and uniqueness, so an over-long value is
            // reported first. Checks stop at the first failure.
            if (!IsValidFieldMaxLength(_dtRow)) return false;
            if (!IsValidCaseRequired("상품코드", "code1", _dtRow)) return false;
            if (!IsValidCaseRequired("상품명", "name", _dtRow)) return false;
            if (!IsValidCaseRequired("상품분류코드", "prod_cate_code", _dtRow)) return false;
            if (!IsValidCaseRequired("상품그룹1코드", "prod_cate_code2", _dtRow)) return false;
            if (!IsValidCaseRequired("상품그룹2코드", "prod_cate_code3", _dtRow)) return false;
            // buyprice and saleprice are required, which the stock methods rely on when they parse
            // buyprice.
            if (!IsValidCaseRequired("매입단가", "buyprice", _dtRow)) return false;
            if (!IsValidCaseRequired("매출단가", "saleprice", _dtRow)) return false;

            // code1 is checked with a different first flag than code2 and name.
            if (!IsValidCaseUniq("상품코드", "code1", _dtRow, false, true, _saveMode)) return false;
            if (!IsValidCaseUniq("관리코드", "code2", _dtRow, true, true, _saveMode)) return false;
            if (!IsValidCaseUniq("상품명", "name", _dtRow, true, true, _saveMode)) return false;

            // On ADDNEW the key is checked only when the row already has one. A DBNull key is left
            // for the database to assign.
            if (_saveMode == SaveMode.ADDNEW)
            {
                if (_dtRow[KeyField] != DBNull.Value)
                {
                    // A supplied key must fall between CODE_MIN and CODE_MAX and must not already
                    // exist. Example: a key of 1000001 is refused.
                    if (!IsValidCaseRange("코드", KeyField, _dtRow, CODE_MIN, CODE_MAX)) return false;
                    if (!IsValidCaseUniq("코드", KeyField, _dtRow, false, false, _saveMode)) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 각 필드의 최대 길이를 확인하여 결과를 리턴합니다.
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        private bool IsValidFieldMaxLength(DataRow _dtRow)
        {
            // The code1 limit of 6 is the same 6 passed to GetNextCodeNum in GetNewCode.
            if (!IsValidCaseMaxLength("코드", "code1", _dtRow, 6)) return false;
            if (!IsValidCaseMaxLength("관리코드", "code2", _dtRow, 30)) return false;
            if (!IsValidCaseMaxLength("상품명", "name", _dtRow, 100)) return false;
            if (!IsValidCaseMaxLength("규격", "norm", _dtRow, 100)) return false;
            if (!IsValidCaseMaxLength("낱개 바코드1", "pce_bcode1", _dtRow, 50)) return false;
            if (!IsValidCaseMaxLength("낱개 바코드2", "pce_bcode2", _dtRow, 50)) return false;
            if (!IsValidCaseMaxLength("낱개 바코드3", "pce_bcode3", _dtRow, 50)) return false;
            if (!IsValidCaseMaxLength("박스 바코드1", "box_bcode1", _dtRow, 50)) return false;
            if (!IsValidCaseMaxLength("박스 바코드2", "box_bcode2", _dtRow, 50)) return false;
            if (!IsValidCaseMaxLength("박스 바코드3", "box_bcode3", _dtRow, 50)) return false;
            if (!IsValidCaseMaxLength("단위", "unit", _dtRow, 10)) return false;
            if (!IsValidCaseMaxLength("비고", "remarks", _dtRow, 100)) return false;
            if (!IsValidCaseMaxLength("이미지1", "pic1", _dtRow, 250)) return false;
            if (!IsValidCaseMaxLength("이미지2", "pic2", _dtRow, 250)) return false;
            if (!IsValidCaseMaxLength("이미지3", "pic3", _dtRow, 250)) return false;
            if (!IsValidCaseMaxLength("이미지4", "pic4", _dtRow, 250)) return false;
            if (!IsValidCaseMaxLength("이미지5", "pic5", _dtRow, 250)) return false;
            if (!IsValidCaseMaxLength("이미지6", "pic6", _dtRow, 250)) return false;
            if (!IsValidCaseMaxLength("색상 명칭", "color_name", _dtRow, 50)) return false;
            if (!IsValidCaseMaxLength("메이커 명칭", "maker_name", _dtRow, 70)) return false;
            if (!IsValidCaseMaxLength("e수발주 중지 사유", "eord_stop_reason", _dtRow, 100)) return false;
            if (!IsValidCaseMaxLength("사용자 정의 필드1", "user_define1", _dtRow, 100)) return false;
            if (!IsValidCaseMaxLength("사용자 정의 필드2", "user_define2", _dtRow, 100)) return false;
            if (!IsValidCaseMaxLength("사용자 정의 필드3", "user_define3", _dtRow, 100)) return false;
            if (!IsValidCaseMaxLength("사용자 정의 필드4", "user_define4", _dtRow, 100)) return false;
            if (!IsValidCaseMaxLength("사용자 정의 필드5", "user_define5", _dtRow, 100)) return false;
            if (!IsValidCaseMaxLength("사용자 정의 필드6", "user_define6", _dtRow, 100)) return false;
            if (!IsValidCaseMaxLength("사용자 정의 필드7", "user_define7", _dtRow, 100)) return false;
            if (!IsValidCaseMaxLength("사용자 정의 필드8", "user_define8", _dtRow, 100)) return false;

            return true;
        }
        #endregion
        
        /// <summary>
        /// 새 레코드 정보를 설정합니다.
        /// </summary>
        /// <param name="_dtTable"></param>
        /// <returns></returns>
        public override DataRow GetNewRow(DataTable _dtTable)
        {
            // Adds nothing to the base behaviour.
            return base.GetNewRow(_dtTable);
        }

        /// <summary>
        /// 코드로 상품명을 조회합니다.
        /// </summary>
        /// <param name="_code"></param>
        /// <param name="_db"></param>
        /// <returns></returns>
        public static string GetName(string _code, Database _db)
        {
            int iCode;
            // A code that is not an integer returns an empty string without running a query.
            if (!TryParseCode(_code, out iCode)) return string.Empty;
            // The parsed integer is formatted with the invariant culture, so only digits and an
            // optional sign reach the SQL.
            string sSql = string.Format(CultureInfo.InvariantCulture, "select name from {0} where code = {1}", MAST_TABLE_NAME, iCode);
            return _db.ExecuteScalar(sSql, false);
        }

        private static bool TryParseCode(string _code, out int _value)
        {
            // NumberStyles.Integer accepts leading and trailing white space and a leading sign, so
            // " -5 " parses to -5. DeleteRow, GetName and GetSelectQuery all parse codes through
            // this method.
            return int.TryParse(_code, NumberStyles.Integer, CultureInfo.InvariantCulture, out _value);
        }

        /// <summary>
        /// 상품 분류검색 윈도우에서 콤보박스 목록을 채우기 위한 정보를 반환합니다.
        /// </summary>
        /// <returns></returns>
        public static FillComboBoxData GetFillComboBoxData()
        {
            // Lists categories with lv = 2, ordered by code2. Value is the category code and the
            // display text is its name.
            return new FillComboBoxData { TableName = CAT_TABLE_NAME, ValueField = "code", DisplayField = "name", SqlWhere = "lv = 2", SqlOrderBy = "code2 asc" };
        }
        /// <summary>
        /// 해당 상품의 모든 사업장의 각 단가의 배열 리턴
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_code"></param>
        /// <param name="_ocode"></param>
        /// <returns></returns>
        public static double[] GetAllPrices(Database _db, int _code, int _ocode)
        {
            // Returns zeros when the product has no price row in that office. Index 0 is buy, 1 is
            // sale and 2 is base price.
            double[] results = new double[3];
            string sql = "SELECT buyprice, saleprice, baseprice FROM product_d WHERE pcode = "
                + _code+ " AND ocode = " + _ocode;

            DataRow r = _db.GetDataRow(sql);
            if (r != null)
            {
                // The (double) casts unbox, so the columns must come back as double values.
                results[0] = (double)r["buyprice"];
                results[1] = (double)r["saleprice"];
                results[2] = (double)r["baseprice"];
            }
            return results;
        }
        /// <summary>
        /// 해당 상품의 가격을 리턴한다. _priceKind는 {"buyprice", "saleprice", "baseprice"}
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_code"></param>
        /// <param name="_ocode"></param>
        /// <param name="_priceKind"></param>
        /// <returns></returns>
        public static double GetPrice(Database _db, int _code, int _ocode, int _priceKind)
        {
            // _priceKind uses the same order as GetAllPrices. A value outside 0 to 2 throws
            // IndexOutOfRangeException before any query runs.
            string[] s = { "buyprice", "saleprice", "baseprice" };
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SELECT {0} FROM product_d", s[_priceKind]);
            sb.AppendFormat(" WHERE pcode = {0}", _code);
            sb.AppendFormat(" AND ocode = {0}", _ocode);
            
            object result = _db.ExecuteScalarObject(sb.ToString());
            // A null result, such as no price row, is returned as 0.
            if (result == null)
                return 0;

            return (double)result;
        }

        /// <summary>
        /// 새로운 관리코드를 얻음
        /// </summary>
        /// <returns></returns>
        public string GetNewCode()
        {
            // The next number is taken from code1, using the same width of 6 that
            // IsValidFieldMaxLength allows.
            return m_db.GetNextCodeNum(MAST_TABLE_NAME, "code1", 6, "");
        }

        /// <summary>
        /// 이름과 규격으로 상품을 찾아 상품코드를 리턴합니다.
        /// </summary>
        /// <param name="_name"></param>
        /// <param name="_norm"></param>
        /// <param name="_db"></param>
        /// <returns></returns>
        public static int GetPCodeByName(string _name, string _norm, Database _db)
        {
            // Name and spec must both match exactly. AddSlashes is applied to each value before it
            // is quoted.
            string sSql = string.Format("SELECT code FROM product_m WHERE name = '{0}' AND norm = '{1}'"
                , _db.AddSlashes(_name), _db.AddSlashes(_norm));
            string result = _db.ExecuteScalar(sSql, false);
            // No match returns 1, the default product that IsValidDelete protects and
            // GetManageList leaves out.
            if (result == string.Empty)
                return 1; // 검색되는 것이 없으면 '샘플'의 코드를 리턴

            return Convert.ToInt32(result); ;
            
        }

        /// <summary>
        /// 로컬 테이블에서 데이타 테이블로 재고에리스트를 보여준다.
        /// </summary>
        /// <returns></returns>
        public bool LoadDataTable(out DataTable dataTable,  string _code = "-1")
        {
            // Uses GVar.Db instead of this instance's m_db. @ocode is bound to the login office,
            // so the prices come from that office.
            dataTable = GVar.Db.GetDataTable(GetSelectQuery(_code), new[] { GVar.Db.CreateDbParameter("@ocode", GVar.LoginUser.OfficeCode) }, false);
            // A null table is reported as false, and dataTable is still assigned null.
            if (dataTable == null)
            {
                return false;
            }
            return true;
        }

        private string GetSelectQuery(string _code)
        {
            string sQry = string.Empty;
            // Besides all master columns and the office price columns, three constant placeholder
            // columns are added so the table has those fields.
            sQry += " select a.*, ";
            sQry += " b.pcode, b.ocode, b.buyprice, b.saleprice, b.baseprice,";
            sQry += " b.sale_charge_code, b.pointrate, b.cust_buy_code_d,  ";
            sQry += " '' as loadplace_d, cint(0) as min_optimum_qty_d, cint(0) as max_optimum_qty_d from ";
            sQry += "product_m as a ";
            // Prices are joined from the login office (@ocode), as ProductManageUC lists them.
            sQry += "inner join product_d as b on (a.code = b.pcode and b.ocode = @ocode) ";
            int iCode;
            // The default "-1" and any unparsable code both give WHERE a.code = -1. The query
            // still runs, and it returns rows only if a product has code -1.
            if (!TryParseCode(_code, out iCode)) iCode = -1;
            sQry += string.Format(CultureInfo.InvariantCulture, " WHERE a.code = {0}", iCode);

            return sQry;
        }

        /// <summary>
        /// 상품 목록(상품등록, 바코드 인쇄 화면) : 사업장(_ocode)의 단가와 분류명을 붙인 상품(기본상품 1 제외).
        /// _hideData 0 전체, 1 사용, 2 숨김. _findWhere 검색어 조건(없으면 ""). _code 0 이하면 모든 상품. _limit 0 이면 제한 없음.
        /// </summary>
        public static DataTable GetManageList(Database _db, int _ocode, int _hideData, string _findWhere, int _code = 0, int _limit = 0)
        {
            // The inner join keeps only products that have a price row in _ocode. The left join
            // keeps products whose category is missing, with a null prod_cate_name.
            string sql = "SELECT a.*, b.ocode, b.buyprice, b.saleprice, b.baseprice, c.name AS prod_cate_name"
                + " FROM (product_m AS a INNER JOIN product_d AS b ON (a.code = b.pcode AND b.ocode = @ocode))"
                + " LEFT JOIN product_category AS c ON a.prod_cate_code = c.code"
                + " WHERE a.code <> 1";
            var ps = new List<DbParameter> { _db.CreateDbParameter("@ocode", _ocode) };
            // A positive _code narrows the list to one product, bound as a parameter.
            if (_code > 0)
            {
                sql += " AND a.code = @code";
                ps.Add(_db.CreateDbParameter("@code", _code));
            }
            // _hideData 1 binds false and 2 binds true to a.hidden. Example: 2 lists only hidden
            // products.
            if (_hideData > 0)
            {
                sql += " AND a.hidden = @hidden";
                ps.Add(_db.CreateDbParameter("@hidden", _hideData == 2));
            }
            // The caller's condition is inserted as SQL text. The parentheses keep any OR inside
            // it from escaping the AND conditions before it.
            if (_findWhere != string.Empty)
                sql += " AND (" + _findWhere + ")";
            sql += " ORDER BY a.code";

            // ORDER BY is added before MakeSqlLimit wraps the query with _limit.
            return _db.GetDataTable(_db.MakeSqlLimit(sql, _limit), ps.ToArray(), false);
        }

        /// <summary>
        /// 유니트 리스트 박스에 aread to load 하기
        /// </summary>
        /// <returns></returns>
        public static FillComboBoxData GetFillComboBoxDataUnit()
        {
            FillComboBoxData fData = new FillComboBoxData();
            // Combines every unit already used in product_m with four fixed units. GROUP BY
            // removes duplicates, such as 'EA' appearing both from a product and from the fixed
            // list.
            string qry = " select a.unitvalue, a.unitdisplay from ";
            qry += " ( ";
            qry += " select unit as unitvalue, unit as unitdisplay from product_m ";
            qry += " union all ";
            // The fixed units are selected from the row with code 1, so they appear only while
            // that default product exists.
            qry += " select '세트' as unitvalue, '세트' as unitdisplay from product_m where code = 1 ";
            qry += " union all ";
            qry += " select 'EA' as unitvalue, 'EA' as unitdisplay from product_m where code = 1 ";
            qry += " union all ";
            qry += " select 'kg' as unitvalue, 'kg' as unitdisplay from product_m where code = 1 ";
            qry += " union all ";
            qry += " select 'mm' as unitvalue, 'mm' as unitdisplay from product_m where code = 1 ";
            qry += " ) a ";
            qry += " group by a.unitvalue, a.unitdisplay ";

            fData.FullSql = qry;
            fData.ValueField = "unitvalue";
            fData.DisplayField = "unitdisplay";

            return fData;
        }

        /// <summary>
        /// Row 수정, 성공 여부를 리턴합니다.
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        public bool UpdateRow_MutiPrice(DataRow _dtRow, bool _isCheckedValidity = false)
        {
            // IsValidInput_MutiPrice always runs and can show its messages. When
            // _isCheckedValidity is true its result is ignored.
            if (!IsValidInput_MutiPrice(_dtRow) && !_isCheckedValidity) return false;

            // 상품정보 업데이트
            if (!UpdateProductMastTable_MutiPrice(_dtRow)) return false;

            // 상품 단가 정보 업데이트
            if (!UpdateProductDetTable_MutiPrice(_dtRow)) return false;

            return true;
        }

        /// <summary>
        /// 다중 단가 수정시 입력 가능 여부를 확인합니다.
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        public bool IsValidInput_MutiPrice(DataRow _dtRow)
        {
            // Only code2 and pce_bcode1 are length-checked here. Their messages are shown directly
            // from LastInvalidErrMessage.
            if (!IsValidCaseMaxLength("관리코드", "code2", _dtRow, 30))
            {
                MessageBox.Show(LastInvalidErrMessage);
                return false;
            }
            if (!IsValidCaseMaxLength("낱개 바코드1", "pce_bcode1", _dtRow, 50))
            {
                MessageBox.Show(LastInvalidErrMessage);
                return false;
            }
            // Uniqueness of code2 is checked in EDIT mode, the only uniqueness check on this path.
            if (!IsValidCaseUniq("관리코드", "code2", _dtRow, true, true, SaveMode.EDIT)) return false;

            return true;
        }


        private bool UpdateProductMastTable_MutiPrice(DataRow _dtRow)
        {
            string sSql = string.Empty;
            StringBuilder sb = new StringBuilder();
            #region 업데이트 문 작성


            // Sets only the four fields edited in the multi-price grid, plus the updater, on the
            // master row.
            sSql = "UPDATE product_m SET ";
            #endregion
            m_db.UpdateAppendA(sb, _dtRow, "code2"); // 관리코드
 #region
            m_db.UpdateAppendA(sb, _dtRow, "norm");//규격
            
            m_db.UpdateAppendA(sb, _dtRow, "pce_bcode1");//낱개 바코드1
            m_db.UpdateAppendN(sb, _dtRow, "packqty");//팩당 포장수량
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");//updater
            #endregion
            sb.AppendFormat(" WHERE {0} = {1}", MAST_TABLE_PK, _dtRow[MAST_TABLE_PK]);
            sSql += sb.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 다중 단가 업데이트 그리드만 있는 테이블
        /// </summary>
        /// <param name="_dtRow"></param>
        /// <returns></returns>
        private bool UpdateProductDetTable_MutiPrice(DataRow _dtRow)
        {
            string sSql = string.Empty;
            StringBuilder sb = new StringBuilder();
            #region 업데이트
            // Sets the three prices for the row's own office. Zero matched rows fails the save
            // after the master update has already run.
            sSql = "UPDATE product_d SET ";
            m_db.UpdateAppendN(sb, _dtRow, "buyprice"); // 매입단가
            m_db.UpdateAppendN(sb, _dtRow, "saleprice"); // 매출단가
            m_db.UpdateAppendN(sb, _dtRow, "baseprice"); // 기본단가
            m_db.UpdateAppendN(sb, _dtRow, "data_updater");//updater

            #endregion


            sb.AppendFormat(" WHERE {0} = {1} and {2} = {3}", DET_TABLE_PK,
                _dtRow["code"], "ocode", _dtRow["ocode"]);
            sSql += sb.ToString();

            if (m_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 낱개 매입가, 매출가, 기본가를 저장함
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="_Amount"></param>
        /// <param name="_Pcode"></param>
        /// <param name="_BizMode"></param>
        /// <returns></returns>
        public static bool SaveBasePrice(Database _db, double _Amount, int _Pcode, BizMode _BizMode)
        {
            string sSql = string.Empty;
            bool isAllOffice;
            // The stored setting is compared with false.ToString(). The default is that same text,
            // so a missing setting means only this office, and any other stored value means all
            // offices.
            if (GMod.GetUserConfig("ProductSaveWindow", BizConfigLocation.UserConfig).GetValue("chkAllOffice", false.ToString()) == false.ToString())
            {
                isAllOffice = false;
            }
            else
            {

                isAllOffice = true;
            }
            int iOfficeCount = 0;
            OfficesTable offices = new OfficesTable(_db);
            // The office count is taken through GVar.Db, not through the _db passed in.
            iOfficeCount = GVar.Db.GetRowCount(offices.TableName, "", false);
            sSql = "UPDATE product_d SET ";
            if (_BizMode == BizMode.BUY)
            {
                // BUY sets buyprice, and any other mode sets saleprice. The base price is not
                // touched. _Amount is concatenated with the current culture's number format.
                sSql += " buyprice = " + _Amount;
            }
            else { sSql += " saleprice = " + _Amount; }
            sSql += " ,data_updater = " + GVar.LoginUser.UserCode;
            sSql += " where pcode = " + _Pcode;
            
            // In all-office mode there is no ocode filter. With more than one office a notice is
            // shown before the update runs.
            if (isAllOffice)
            {
                if (iOfficeCount > 1)
                {
                    MessageBox.Show("변경한 단가는 다른 사업장에도 적용됩니다.\n\n만약 변경을 원치 않을 경우 상품등록창의\n\n[모든 사업장에 적용]의 체크를 해제하세요.", "기본단가변경");
                }
            }
            else
            {
                // Example: amount 1500, BUY, product 42 in office 1 gives "... SET buyprice = 1500
                // ,data_updater = <user> where pcode = 42 and ocode = 1".
                sSql += " and ocode = " + GVar.LoginUser.OfficeCode;
            }
            
            // Zero updated rows, such as no price row for this office, returns false.
            if (_db.ExecuteNonQuery(sSql) <= 0)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// 세트 구성 수량
        /// </summary>
        /// <returns></returns>
        public static FillComboBoxData GetFillComboBoxDataCnt()
        {
            FillComboBoxData fData = new FillComboBoxData();
            // Offers the fixed counts 2 to 5, selected from dual. The values are strings.
            string qry = " select a.unitvalue, a.unitdisplay from ";
            qry += " ( ";
            qry += " select '2' as unitvalue, '2' as unitdisplay from dual ";
            qry += " union all ";
            qry += " select '3' as unitvalue, '3' as unitdisplay from dual ";
            qry += " union all ";
            qry += " select '4' as unitvalue, '4' as unitdisplay from dual ";
            qry += " union all ";
            qry += " select '5' as unitvalue, '5' as unitdisplay from dual ";
            qry += " ) a ";
            qry += " group by a.unitvalue, a.unitdisplay ";
          
            fData.FullSql = qry;
            fData.ValueField = "unitvalue";
            fData.DisplayField = "unitdisplay";

            return fData;
        }

        public static FillComboBoxData GetFillComboBoxDataCnt_Pda()
        {
            FillComboBoxData fData = new FillComboBoxData();
            // The PDA variant offers 1, 3, 5 and 7 in the same layout.
            string qry = " select a.unitvalue, a.unitdisplay from ";
            qry += " ( ";
            qry += " select '1' as unitvalue, '1' as unitdisplay from dual ";
            qry += " union all ";
            qry += " select '3' as unitvalue, '3' as unitdisplay from dual ";
            qry += " union all ";
            qry += " select '5' as unitvalue, '5' as unitdisplay from dual ";
            qry += " union all ";
            qry += " select '7' as unitvalue, '7' as unitdisplay from dual ";
            qry += " ) a ";
            qry += " group by a.unitvalue, a.unitdisplay ";

            fData.FullSql = qry;
            fData.ValueField = "unitvalue";
            fData.DisplayField = "unitdisplay";

            return fData;
        }


        private void UpLoadProd(DataRow _dtRow, bool _bMutilSaveYn = false)
        {

          
          
        }
        #region 검색 상자 구현

        /// <summary>
        /// 상품 검색상자에 관련된 구현 인터페이스입니다.
        /// </summary>
        internal class DataFind : IFindBox
        {
            /// <summary>
            /// ApplyPrice is static, so one value is shared by all DataFind instances. It starts at
            /// -1.
            /// </summary>
            public static double ApplyPrice
            {
                get { return _ApplyPrice; }
                set { _ApplyPrice = value; }
            }
            private static double _ApplyPrice = -1;

            /// <summary>
            /// BaseClasses.FindWindow 상속받은 Window를 만들어 리턴해줍니다.
            /// </summary>
            /// <param name="_parms"></param>
            /// <returns></returns>
            public Window GetFindWindow(object _parms)
            {
                // The caller's parameters are handed to the window unchanged.
                return new ProductFindWindow(_parms);
            }

            /// <summary>
            /// IfindBox 검색 조건 얻기
            /// </summary>
            /// <returns></returns>
            public FindWindowParamsBase GetFindParams()
            {
                // The default search parameters start with empty search text.
                return (new ProductFindWindow.Params(""));
            }
            /// <summary>
            /// FindWindow를 이용했을 경우 부른다.
            /// </summary>
            /// <param name="_code"></param>
            /// <param name="_name"></param>
            /// <param name="_dtRow"></param>
            public void SetFindedData(out string _code, out string _name, DataRow _dtRow)
            {
                // The selected row must have code and name columns. Both are returned as strings.
                _code = _dtRow["code"].ToString();
                _name = _dtRow["name"].ToString();
            }

            /// <summary>
            /// 코드로 명칭을 찾아 리턴합니다.
            /// </summary>
            /// <param name="_code"></param>
            /// <param name="_db"></param>
            /// <returns></returns>
            public string GetNameByCode(string _code, Database _db)
            {
                // Delegates to ProductTable.GetName, so a code that is not an integer yields an
                // empty name.
                return ProductTable.GetName(_code, _db);
            }
        }

        #endregion
    }
}
