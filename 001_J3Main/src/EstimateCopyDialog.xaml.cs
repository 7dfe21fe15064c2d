/*
 * Copies an existing estimate, meaning its master row and detail rows, into a new estimate with a
 * chosen date and, if wanted, a different customer. The constructor sets the target customer to
 * the source customer, and InitControls shows that customer in the finder. On OK, DoCopy reads the
 * controls into the fields, checks them with IsValid, then calls DataCopyMain, which inserts the
 * master and then every detail row that points to it. NewMasterIndex holds the new master's midx,
 * or -1 if the copy failed. DialogResult is set true only when the copy succeeds.
 */
using DevExpress.Xpf.Editors;
using J3Main.DbObject;
using J3Main.Modules;
using MjLib;
using MjWpfControls;
using MjWpfForms;
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace J3Main
{
	//------------------------------------------------------------------------------------
	/// <summary>
	/// EstimateCopyDialog.xaml에 대한 상호 작용 논리
	/// </summary>
	//------------------------------------------------------------------------------------
	public partial class EstimateCopyDialog : Window
	{
		/// <summary>
		/// Loaded in the constructor by class name and handed to the shared load and closing
		/// handlers, so the same per-user settings are restored and saved.
		/// </summary>
		private IConfigManager m_cfgForm = null;
		private DataRow m_mastRow = null;
		private DataTable m_detTable = null;

		/// <summary>
		/// The From fields record the source customer, and the To fields begin with the same
		/// values. DoCopy overwrites the To fields from the finder, and a code of 0 means no
		/// registered customer was chosen.
		/// </summary>
		private int m_custCodeFrom = 0;
		private string m_custNameFrom = "";
		private DateTime m_estiDate;
		private int m_custCodeTo = 0;
		private string m_custNameTo = "";

		//--------------------------------------------------------------------------------
		public int NewMasterIndex { get; private set; }

		//--------------------------------------------------------------------------------
		public EstimateCopyDialog(DataRow _mastRow, DataTable _detTable)
		{
			InitializeComponent();

			m_mastRow = _mastRow;
			m_detTable = _detTable;

			// A null ccode becomes 0, which the rest of the class treats as a free-typed customer
			// name with no customer record.
			m_custCodeFrom = (_mastRow["ccode"] == DBNull.Value)? 0: (int)_mastRow["ccode"];
			m_custNameFrom = _mastRow["comp_name"].ToString();

			m_custCodeTo = m_custCodeFrom;
			m_custNameTo = m_custNameFrom;

			m_cfgForm = GMod.GetUserConfig(GetType().Name, BizConfigLocation.UserConfig);
		}

		#region 이벤트--------------------------------------------------------------------
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// If the shared load step fails, the window closes before InitControls runs.
			if(GMod.WindowLoadedCommon(this, m_cfgForm) == false)
			{
				Close();
				return;
			}

			InitControls();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			GMod.WindowClosingCommon(this, m_cfgForm);
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// On failure the dialog stays open, and any pending changes on the caller's detail
			// table are rolled back.
			if(DoCopy() == false)
			{
				m_detTable.RejectChanges();
				return;
			}
			DialogResult = true;
		}
		#endregion

		#region 프라이빗 메서드-----------------------------------------------------------
		private bool InitControls()
		{
			dtpDate.ToDay();

			CustomersFindWindow.Params findPara = new CustomersFindWindow.Params("");
			findPara.BizMode = BizMode.SALE;
			findPara.IsAllowAddNew = true;
			fbCustomer.Parms = findPara;
			// A registered customer is shown with both code and name, while a free-typed one is
			// shown as name text only.
			if(m_custCodeTo > 0)
			{
				fbCustomer.SetTextCode(m_custCodeTo, m_custNameTo);
			}
			else
			{
				fbCustomer.Text = m_custNameTo;
			}

			return true;
		}

		private bool IsValid()
		{
			// A date on or before the last closing date is refused. For example, if the closing
			// date is the 31st, an estimate dated the 31st fails this check, while one dated the
			// 1st of the next month passes.
			if(m_estiDate.CompareTo(GVar.ConfigDB.LastClosingDate) <= 0)
			{
				MsgBox.ShowInformation(String.Format("견적일자가 마감된 일자입니다.\n마감일자:{0}", DateTimeUtil.GetDate(GVar.ConfigDB.LastClosingDate)));
				return false;
			}

			if(fbCustomer.Text == string.Empty)
			{
				MsgBox.ShowInformation("거래처가 입력되지 않았습니다.");
				return false;
			}

			// A code of 0 with non-empty text means a name was typed without picking a registered
			// customer, so the user must confirm this or the copy stops.
			if(fbCustomer.GetCodeToInt(0) == 0)
			{
				if(MsgBox.ShowYesNo("정말 임의 거래처를 입력하시겠습니까?\n\n" +
					"거래처명 입력후 엔터를 치면 등록된 거래처를 선택할 수 있습니다.") == MessageBoxResult.No)
				{
					return false;
				}
			}
			return true;
		}

		private bool DoCopy()
		{
			// These fields have to be read before IsValid, because IsValid checks m_estiDate, and
			// DataCopyMain reads the To fields.
			m_estiDate = dtpDate.DateTime;
			m_custCodeTo = fbCustomer.GetCodeToInt(0);
			m_custNameTo = fbCustomer.Text;

			if(IsValid() == false)
			{
				return false;
			}
			NewMasterIndex = DataCopyMain();
			if(NewMasterIndex == -1)
			{
				return false;
			}
			return true;
		}

		private int DataCopyMain()
		{
			DataRow dtRowCust = null;

			// Contact details are looked up only for a registered customer. When the code is 0,
			// dtRowCust stays null and DataCopyMaster takes those values from the source master
			// row instead.
			if(m_custCodeTo > 0)
			{
				StringBuilder aSql = new StringBuilder();
				aSql.Append("select c.telno, c.faxno, c.email, c.charge_code");
				aSql.Append(" from customers c");
				aSql.AppendFormat(" where c.code = {0}", m_custCodeTo);
				dtRowCust = GVar.Db.GetDataRow(aSql.ToString());
			}

			TableBase tbMast = new EstimateMstTable(GVar.Db);
			DataTable dtMast = GVar.Db.GetEmptyDataTable(tbMast.TableName);
			DataRow dtRowMast = tbMast.GetNewRow(dtMast);

			// The master is inserted first because every detail row needs its midx. Both go in one
			// transaction, so a detail row that fails leaves no part of the copy behind.
			int mastIdx = -1;
			// If the transaction body returns false, the method returns -1, and mastIdx is not
			// used.
			if(GVar.Db.RunInTransaction(() =>
			{
				mastIdx = DataCopyMaster(tbMast, dtRowMast, dtRowCust);
				if(mastIdx == -1)
				{
					return false;
				}

				TableBase tbDet = new EstimateDetTable(GVar.Db);

				return DataCopyDetail(mastIdx, dtRowMast, tbDet);
			}) == false)
			{
				return -1;
			}
			return mastIdx;
		}

		private int DataCopyMaster(TableBase _dbMst, DataRow _dtRowMst, DataRow _dtRowCust)
		{
			_dtRowMst["estidate"] = m_estiDate;
			_dtRowMst["deliverydate"] = m_estiDate;

			// The phone, fax, email and charge_code values come from either the source estimate or
			// the customer record, depending on whether a registered customer was chosen.
			if(m_custCodeTo == 0)
			{
				_dtRowMst["ccode"] = DBNull.Value;
				_dtRowMst["telno"] = m_mastRow["telno"];
				_dtRowMst["faxno"] = m_mastRow["faxno"];
				_dtRowMst["email"] = m_mastRow["email"];
				_dtRowMst["charge_code"] = m_mastRow["charge_code"];
			}
			else
			{
				_dtRowMst["ccode"] = m_custCodeTo;
				_dtRowMst["telno"] = _dtRowCust["telno"];
				_dtRowMst["faxno"] = _dtRowCust["faxno"];
				_dtRowMst["email"] = _dtRowCust["email"];
				_dtRowMst["charge_code"] = _dtRowCust["charge_code"];
			}
			// The name is always taken from the finder text, whether or not a customer code is
			// attached.
			_dtRowMst["comp_name"] = m_custNameTo;

			// The new estimate belongs to the logged-in user's office, not to the source
			// estimate's office.
			_dtRowMst["ocode"] = GVar.LoginUser.OfficeCode;
			_dtRowMst["input_type"] = DataInputPath.BASIC_COPY;
			_dtRowMst["vattype"] = m_mastRow["vattype"];
			_dtRowMst["refer"] = m_mastRow["refer"];
			_dtRowMst["validate"] = m_mastRow["validate"];
			_dtRowMst["title"] = m_mastRow["title"];
			_dtRowMst["paytype"] = m_mastRow["paytype"];
			_dtRowMst["gcode"] = m_mastRow["gcode"];
			_dtRowMst["remarks"] = m_mastRow["remarks"];
			_dtRowMst["extra1"] = m_mastRow["extra1"];
			_dtRowMst["extra2"] = m_mastRow["extra2"];

			_dtRowMst["data_creator"] = GVar.LoginUser.UserCode;
			_dtRowMst["data_updater"] = GVar.LoginUser.UserCode;

			// A validation failure shows the table's message, or a generic one if that is empty,
			// and returns -1, which makes the transaction body return false.
			if(_dbMst.IsValidInput(SaveMode.ADDNEW, _dtRowMst) == false)
			{
				if(_dbMst.LastInvalidErrMessage != string.Empty)
				{
					MessageBox.Show(_dbMst.LastInvalidErrMessage);
				}
				else
				{
					MessageBox.Show("알 수 없는 오류 발생!");
				}
				return -1;
			}
			if(_dbMst.InsertRow(_dtRowMst, true) == false)
			{
				return -1;
			}

			// The new key is read from the row after the insert.
			return (int)_dtRowMst["midx"];
		}

		private bool DataCopyDetail(int _mastIndex, DataRow _dtRowMst, TableBase _dbDet)
		{
			DataTable dtDet = GVar.Db.GetEmptyDataTable(_dbDet.TableName);

			// Only these columns are carried over from the source rows. Other columns keep the
			// values that GetNewRow gives them.
			string[] cols = { "pcode", "pname", "pnorm", "unit", "qty", "price",
									"sup_amt", "vat", "tot_amt", "tax_type",
									"box_qty", "pce_qty", "remarks" };
			ProgressDialog dlgProg = new ProgressDialog();
			dlgProg.Show(this.Owner, "복사중...", m_detTable.Rows.Count);

			for(int i = 0; i < m_detTable.Rows.Count; i++)
			{
				DataRow dtRow = _dbDet.GetNewRow(dtDet);
				for(int ii = 0; ii < cols.Length; ii++)
				{
					dtRow[cols[ii]] = m_detTable.Rows[i][cols[ii]];
				}

				dtRow["midx"] = _mastIndex;
				// seq is renumbered from 1 in the order of the source table. For example, three
				// rows get 1, 2 and 3 whatever their original seq values were.
				dtRow["seq"] = i + 1;
				dtRow["input_type"] = DataInputPath.BASIC_COPY;
				dtRow["data_creator"] = GVar.LoginUser.UserCode;
				dtRow["data_updater"] = GVar.LoginUser.UserCode;

				if(_dbDet.IsValidInput(SaveMode.ADDNEW, dtRow) == false)
				{
					if(_dbDet.LastInvalidErrMessage != string.Empty)
					{
						MessageBox.Show(_dbDet.LastInvalidErrMessage);
					}
					else
					{
						MessageBox.Show("알 수 없는 오류 발생!");
					}
					return false;
				}
				// The master row is passed along with the detail row, and a failed insert ends the
				// loop with false.
				if(_dbDet.InsertRow(dtRow, _dtRowMst, true) == false)
				{
					return false;
				}

				dlgProg.Increase();
			}

			dlgProg.Close();
			// This is shown only after every detail row has been inserted.
			FloatMsg.Show("처리가 완료되었습니다.", this);

			return true;
		}
		#endregion
	}
}
