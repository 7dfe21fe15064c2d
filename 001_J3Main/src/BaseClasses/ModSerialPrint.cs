/*
 * Drives serial-port receipt printers, barcode label printers and cash drawers through one shared
 * static port. Each Open method replaces m_SerialPort with a new port and opens it, choosing the
 * port name and rate from GVar settings or arguments, and shows the error and returns false when
 * opening fails. The print methods and OpenCashDrawer write to whichever port was opened last, so
 * an Open call must come first and ClosePortSerial after. Receipt output is built from control
 * bytes made by GetHexString and encoded with code page 51949. Labels are either one command text
 * from GetLabelText or a series of receipt calls per label, all laid out from "바코드인쇄_" config
 * keys.
 */
using System;
using System.Data;
using System.Text;
using System.Globalization;
using System.Windows;
using System.IO.Ports;
using System.Security.Cryptography;
using Microsoft.Win32;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Printing;
using Newtonsoft.Json;
using MjLib;
using System.Drawing.Printing;

namespace J3Main.BaseClasses
{
    public static class ModSerialPrint
    {
        /// <summary>
        /// Shared by every method here and replaced by each Open call; writes go to the most
        /// recently opened port.
        /// </summary>
        public static SerialPort m_SerialPort;

        /// <summary>
        /// 시리얼 포트 열기
        /// </summary>
        public static bool OpenPortSerial()
        {
            m_SerialPort = null;
            m_SerialPort = new SerialPort();

            int iGbn;
            iGbn = GVar.POS_Van;

            // POS_Van 1 or 3 always uses the receipt port. Other values use the receipt port when
            // POS_PrintYn is false and the POS_KcpPort settings when it is true.
            if (iGbn == 1 || iGbn == 3)
            {
                m_SerialPort.PortName = GVar.POS_ReceiptPort;
                m_SerialPort.BaudRate = GVar.POS_ReceiptRate;
            }
            else
            {
                if (GVar.POS_PrintYn == false) // KCP 결제방식
                {
                    m_SerialPort.PortName = GVar.POS_ReceiptPort;
                    m_SerialPort.BaudRate = GVar.POS_ReceiptRate;
                }
                else
                {
                    m_SerialPort.PortName = GVar.POS_KcpPort;
                    m_SerialPort.BaudRate = GVar.POS_KcpRate;
                }
            }

            try
            {
                // Errors such as a busy or missing port are shown in a message box, and the method
                // returns false instead of throwing.
                m_SerialPort.Open();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "SerialPort Open Error!");
                return false;
            }

            return true;
        }

        public static bool OpenKsNetPortSerial()
        {
            // Always opens the POS_KcpPort name and rate, whatever POS_Van is.
            m_SerialPort = null;
            m_SerialPort = new SerialPort();

            m_SerialPort.PortName = GVar.POS_KcpPort;
            m_SerialPort.BaudRate = GVar.POS_KcpRate;

            try
            {
                m_SerialPort.Open();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "SerialPort Open Error!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 시리얼 포트 닫기
        /// </summary>
        public static bool ClosePortSerial()
        {
            // Throws if no Open call has created the port yet.
            m_SerialPort.Close();

            return true;
        }

        public static void PrintInit()
        {
            string sReceiptTxt;
            byte[] buffer = null;

            // PrintLabel sends this two-byte sequence at the start of every label.
            sReceiptTxt = GetHexString(@"1B") + GetHexString(@"40");
            buffer = System.Text.Encoding.GetEncoding(51949).GetBytes(sReceiptTxt);
            m_SerialPort.Write(buffer, 0, buffer.Length);
        }

        public static void PrintDrawText(string sTxt, bool bWidth = false, bool bHeight = false, bool bBigFont = true)
        {
            string sReceiptTxt;
            byte[] buffer = null;
            int iGbn;

            iGbn = GVar.POS_Van;

            sReceiptTxt = "";

            // POS_Van 0 with POS_PrintYn false uses the 1B 21 prefix with a byte chosen by bWidth
            // and bHeight (11 for both, 0 for neither). Every other setup goes to the bBigFont
            // choice below.
            if (iGbn == 0 && GVar.POS_PrintYn == false)
            {
                if (bWidth == true && bHeight == true)
                {
                    sReceiptTxt = sReceiptTxt + GetHexString(@"1B") + GetHexString(@"21") + GetHexString(@"11");
                }
                else if (bWidth == false && bHeight == false)
                {
                    sReceiptTxt = sReceiptTxt + GetHexString(@"1B") + GetHexString(@"21") + GetHexString(@"0");
                }
                else
                {
                    if (bWidth == true)
                    {
                        sReceiptTxt = sReceiptTxt + GetHexString(@"1B") + GetHexString(@"21") + GetHexString(@"10");
                    }
                    if (bHeight == true)
                    {
                        sReceiptTxt = sReceiptTxt + GetHexString(@"1B") + GetHexString(@"21") + GetHexString(@"10");
                    }
                }
                sReceiptTxt = sReceiptTxt + sTxt;
            }
            else
            {
                // The big-font path uses the 1D 21 prefix: 11 for both flags, 0 for neither, 10
                // for width alone, 1 for height alone.
                if (bBigFont == true)
                {
                    if (bWidth == true && bHeight == true)
                    {
                        sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"21") + GetHexString(@"11");
                    }
                    else if (bWidth == false && bHeight == false)
                    {
                        sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"21") + GetHexString(@"0");
                    }
                    else
                    {
                        if (bWidth == true)
                        {
                            sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"21") + GetHexString(@"10");
                        }
                        if (bHeight == true)
                        {
                            sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"21") + GetHexString(@"1");
                        }
                    }
                    sReceiptTxt = sReceiptTxt + sTxt;
                }
                else
                {
                    // The small-font path starts with 1B 21 01 and appends a further 1B 21
                    // sequence for each flag, ending with 31 when both are set. After the text it
                    // sends 1B 21 01 again.
                    sReceiptTxt = GetHexString(@"1B") + GetHexString(@"21") + GetHexString(@"1");
                    if (bWidth == true)
                    {
                        sReceiptTxt = sReceiptTxt + GetHexString(@"1B") + GetHexString(@"21") + GetHexString(@"21");
                    }
                    if (bHeight == true)
                    {
                        sReceiptTxt = sReceiptTxt + GetHexString(@"1B") + GetHexString(@"21") + GetHexString(@"11");
                    }
                    if (bWidth == true)
                    {
                        if (bHeight == true)
                        {
                            sReceiptTxt = sReceiptTxt + GetHexString(@"1B") + GetHexString(@"21") + GetHexString(@"31");
                        }
                    }
                    sReceiptTxt = sReceiptTxt + sTxt;
                    sReceiptTxt = sReceiptTxt + GetHexString(@"1B") + GetHexString(@"21") + GetHexString(@"1");
                }
            }

            // Each call prints one line; the newline is appended after any trailing control bytes.
            sReceiptTxt = sReceiptTxt + "\n";
            buffer = System.Text.Encoding.GetEncoding(51949).GetBytes(sReceiptTxt);
            m_SerialPort.Write(buffer, 0, buffer.Length);
        }

        public static void PrintBarCode(string sTxt, int iLen = -1, int Wsize = 2, int Hsize = 60, int iNum = 3)
        {
            string sReceiptTxt;
            int iCheckLen;
            int iGbn;

            iGbn = GVar.POS_Van;

            // Empty text prints nothing.
            if (sTxt == "") return;


            if (iLen == -1)
            {
                // With iLen -1 the length is the text's length, e.g. "8801234" sends the character
                // 7 before the data.
                iCheckLen = int.Parse(sTxt.Length.ToString());
            }
            else
            {
                iCheckLen = iLen;
            }

            byte[] buffer = null;

            sReceiptTxt = "";
            sReceiptTxt = sReceiptTxt + GetHexString(@"1B") + GetHexString(@"21") + GetHexString(@"1");

            if (iGbn == 1 || iGbn == 3)
            {
                // Numbers pass through GetHexString as their decimal text read as hex. For
                // example, the default Hsize 60 is sent as 0x60 (96), Wsize 2 as 2 and iNum 3 as
                // 3.
                sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"68") + GetHexString(Hsize.ToString());
                sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"77") + GetHexString(Wsize.ToString());
                sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"48") + GetHexString(iNum.ToString());
                sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"6B") + GetHexString(@"46") + char.ConvertFromUtf32(iCheckLen);
                sReceiptTxt = sReceiptTxt + sTxt + "\n";
            }
            else
            {
                if (GVar.POS_PrintYn == false)
                {
                    sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"68") + GetHexString(Hsize.ToString());
                    sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"77") + GetHexString(Wsize.ToString());
                    sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"48") + GetHexString(iNum.ToString());
                    sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"6B") + GetHexString(@"46") + char.ConvertFromUtf32(iCheckLen);
                    sReceiptTxt = sReceiptTxt + sTxt + "\n";
                }
                else
                {
                    // This variant centres with 1B 61 01, sends the parameters in another order,
                    // uses type 4 without a length byte, ends the data with two zero characters,
                    // and restores 1B 61 00.
                    sReceiptTxt = sReceiptTxt + GetHexString(@"1B") + GetHexString(@"61") + GetHexString(@"1");
                    sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"48") + GetHexString(iNum.ToString());
                    sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"68") + GetHexString(Hsize.ToString());
                    sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"77") + GetHexString(Wsize.ToString());
                    sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"6B") + GetHexString(@"4");
                    sReceiptTxt = sReceiptTxt + sTxt;
                    sReceiptTxt = sReceiptTxt + GetHexString(@"0") + GetHexString(@"0");
                    sReceiptTxt = sReceiptTxt + "\n";
                    sReceiptTxt = sReceiptTxt + GetHexString(@"1B") + GetHexString(@"61") + GetHexString(@"0");
                }
            }
            buffer = System.Text.Encoding.GetEncoding(51949).GetBytes(sReceiptTxt);
            m_SerialPort.Write(buffer, 0, buffer.Length);
        }

        public static void PrintEnd()
        {
            string sReceiptTxt;
            byte[] buffer = null;

            // Closes each receipt or label with this sequence followed by a newline.
            sReceiptTxt = GetHexString(@"1B") + GetHexString(@"69") + "\n";

            buffer = System.Text.Encoding.GetEncoding(51949).GetBytes(sReceiptTxt);
            m_SerialPort.Write(buffer, 0, buffer.Length);
        }

        private static string GetHexString(string _sHex)
        {
            // Reads the text as hexadecimal and returns the single character with that code. For
            // example, "1B" gives char 27 and "0" gives char 0. Code page 51949 writes characters
            // below 0x80 as that same single byte.
            int iCode = Convert.ToInt32(_sHex, 16);
            return char.ConvertFromUtf32(iCode);
        }

        /// <summary>
        /// 바코드 라벨 프린터 포트 열기 (바코드 인쇄 설정의 통신포트, 통신속도)
        /// </summary>
        public static bool OpenPortSerial(string _portName, int _baudRate)
        {
            // The port name and rate come from the barcode print settings; other port settings
            // keep the SerialPort defaults.
            m_SerialPort = new SerialPort(_portName, _baudRate);

            try
            {
                m_SerialPort.Open();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "SerialPort Open Error!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 상품 라벨 _qty 장 (BarCodePrintSetupWindow 가 _pc 에 저장한 바코드인쇄_* 설정대로).
        /// 프린터종류 1 은 라벨 명령(TSPL)으로 한 번에, 그 밖에는 영수증 명령으로 한 장씩 찍는다.
        /// _row : code1, code2, name, norm, saleprice, pce_bcode1 (바코드가 없으면 code1)
        /// </summary>
        public static void PrintLabel(IConfigManager _pc, int _printType, DataRow _row, int _qty)
        {
            string sTxt;
            byte[] buffer = null;

            if (_printType == 1)
            {
                // GetLabelText already holds the PRINT count, so one write covers all _qty labels.
                sTxt = GetLabelText(_pc, _row, _qty);
                buffer = System.Text.Encoding.GetEncoding(51949).GetBytes(sTxt);
                m_SerialPort.Write(buffer, 0, buffer.Length);
                return;
            }

            // PrintBarCode sends Hsize through GetHexString, which reads its digits as hex: the bar's dots go as their
            // hex digits (6 mm = 48 dots = 0x30, handed as 30). Digits alone reach 0x99 (153 dots, 19 mm): a higher bar
            // goes at that, and a hex letter in the last digit goes as 9 (the next lower height they can write).
            int iDots = Math.Min(153, (int)Math.Round(GetLabelValue(_pc, "바코드바높이", "6") * 8));
            // Writes the dot count's base-16 digits as a decimal number. For example, 48 dots
            // gives 3×10+0 = 30, sent as 0x30; 7.5 mm gives 60 dots, which becomes 3×10+min(9,12)
            // = 39, sent as 0x39 (57 dots).
            int iHeight = iDots / 16 * 10 + Math.Min(9, iDots % 16);
            // Each label starts fresh, prints each enabled item on its own line, then the barcode
            // with narrow width from "바코드바넓이" and number code 2 when digits are shown, else 0.
            for (int i = 0; i < _qty; i++)
            {
                PrintInit();
                foreach (string[] item in GetLabelItems(_row))
                    if (IsLabelOn(_pc, item[0] + "인쇄여부")) PrintDrawText(item[1]);
                PrintBarCode(GetLabelBarCode(_row), -1, (int)GetLabelValue(_pc, "바코드바넓이", "1"), iHeight, IsLabelOn(_pc, "숫자표시여부") ? 2 : 0);
                PrintEnd();
            }
        }

        /// <summary>
        /// TSPL 라벨 명령 : 좌표, 크기는 mm (203dpi, 8 dot/mm). 다단이면 한 줄에 여러 장, 상하2부면 라벨 아래 절반에 한 번 더.
        /// </summary>
        public static string GetLabelText(IConfigManager _pc, DataRow _row, int _qty)
        {
            // Defaults apply when a key is missing: 40×22 mm label, one column, font "K", size 1.
            StringBuilder sb = new StringBuilder();
            double dLength = GetLabelValue(_pc, "라벨길이", "22");
            // At least one column, so the PRINT division below never divides by zero.
            int iColumns = Math.Max(1, (int)GetLabelValue(_pc, "다단설정", "1"));
            int iNarrow = (int)GetLabelValue(_pc, "바코드바넓이", "1");
            string sFont = _pc.GetValue("바코드인쇄_폰트설정", "K");
            int iFontSize = (int)GetLabelValue(_pc, "폰트크기", "1");

            // Invariant culture keeps "." as the decimal mark in the mm values whatever the
            // machine's locale.
            sb.AppendFormat(CultureInfo.InvariantCulture, "SIZE {0} mm,{1} mm\r\n", GetLabelValue(_pc, "라벨폭", "40"), dLength);
            // A positive black-line height sends BLINE with height and margin; otherwise GAP sends
            // the label gap (default 3 mm).
            if (GetLabelValue(_pc, "블랙라인높이", "0") > 0)
                sb.AppendFormat(CultureInfo.InvariantCulture, "BLINE {0} mm,{1} mm\r\n", GetLabelValue(_pc, "블랙라인높이", "0"), GetLabelValue(_pc, "블랙라인여백", "0"));
            else
                sb.AppendFormat(CultureInfo.InvariantCulture, "GAP {0} mm,0 mm\r\n", GetLabelValue(_pc, "라벨간격", "3"));
            // Density is capped at 15, so the default "20" sends 15.
            sb.AppendFormat("DENSITY {0}\r\n", Math.Min(15, (int)GetLabelValue(_pc, "폰트농도", "20")));
            sb.AppendFormat("DIRECTION {0}\r\nCLS\r\n", IsLabelOn(_pc, "역방향인쇄여부") ? 1 : 0);

            for (int iCol = 0; iCol < iColumns; iCol++)
            {
                // With "상하2부" on, each column is drawn twice, the second time shifted down by half
                // the label length.
                for (int iHalf = 0; iHalf < (IsLabelOn(_pc, "상하2부") ? 2 : 1); iHalf++)
                {
                    // Columns shift right by column index times "한단폭" (default 0, so columns
                    // overlap until it is set). For example, with 한단폭 42, column 1 and X 1, x is
                    // (1+42)×8 = 344 dots; on a 22 mm label the lower half adds 11 mm to Y.
                    double dx = iCol * GetLabelValue(_pc, "한단폭", "0");
                    double dy = iHalf * dLength / 2;
                    foreach (string[] item in GetLabelItems(_row))
                    {
                        if (!IsLabelOn(_pc, item[0] + "인쇄여부")) continue;
                        // Font size is used as both multipliers. Double quotes in the text become
                        // apostrophes so the quoted field stays closed.
                        sb.AppendFormat("TEXT {0},{1},\"{2}\",0,{3},{3},\"{4}\"\r\n", GetLabelDot(_pc, item[0] + "X좌표", "1", dx),
                            GetLabelDot(_pc, item[0] + "Y좌표", "10", dy), sFont, iFontSize, item[1].Replace("\"", "'"));
                    }
                    // Bar height is converted without offset (6 mm gives 48 dots); the wide bar is
                    // twice the narrow one.
                    sb.AppendFormat("BARCODE {0},{1},\"{2}\",{3},{4},0,{5},{6},\"{7}\"\r\n", GetLabelDot(_pc, "바코드X좌표", "1", dx),
                        GetLabelDot(_pc, "바코드Y좌표", "15", dy), _pc.GetValue("바코드인쇄_바코드종류1", "128"), GetLabelDot(_pc, "바코드바높이", "6", 0),
                        IsLabelOn(_pc, "숫자표시여부") ? 1 : 0, iNarrow, iNarrow * 2, GetLabelBarCode(_row));
                }
            }

            // Labels per row are rounded up, e.g. qty 5 over 2 columns gives (5+1)/2 = 3 rows,
            // which prints 6 labels.
            sb.AppendFormat("PRINT {0}\r\n", (_qty + iColumns - 1) / iColumns);
            return sb.ToString();
        }

        private static string[][] GetLabelItems(DataRow _row)
        {
            return new[] {
                new[] { "관리코드", _row["code2"].ToString() },
                new[] { "상품명", _row["name"].ToString() },
                new[] { "규격", _row["norm"].ToString() },
                new[] { "단가", Convert.ToDouble(_row["saleprice"]).ToString("#,##0") } };
        }

        private static string GetLabelBarCode(DataRow _row)
        {
            // A null barcode reads as empty through DBNull.ToString, so it also falls back to
            // code1.
            return (_row["pce_bcode1"].ToString() != string.Empty) ? _row["pce_bcode1"].ToString() : _row["code1"].ToString();
        }

        private static double GetLabelValue(IConfigManager _pc, string _key, string _default)
        {
            // All keys get the "바코드인쇄_" prefix; non-numeric stored text makes double.Parse throw
            // FormatException.
            return double.Parse(_pc.GetValue("바코드인쇄_" + _key, _default), CultureInfo.InvariantCulture);
        }

        private static int GetLabelDot(IConfigManager _pc, string _key, string _default, double _offset)
        {
            // Converts mm plus offset to dots at 8 per mm, rounded; for example, 1.5 mm gives 12.
            return (int)Math.Round((GetLabelValue(_pc, _key, _default) + _offset) * 8);
        }

        private static bool IsLabelOn(IConfigManager _pc, string _key)
        {
            // A missing key reads as "False" (off). Any other stored text counts as on, including
            // "false" in lower case.
            return _pc.GetValue("바코드인쇄_" + _key, false.ToString()) != false.ToString();
        }

        public static bool OpenPortCashSerial()
        {
            m_SerialPort = null;
            m_SerialPort = new SerialPort();

            int iGbn;
            iGbn = GVar.POS_Van;

            // Same choice as OpenPortSerial, but the POS_BoxPort settings replace the receipt
            // port.
            if (iGbn == 1 || iGbn == 3)
            {
                m_SerialPort.PortName = GVar.POS_BoxPort;
                m_SerialPort.BaudRate = GVar.POS_BoxRate;
            }
            else
            {
                if (GVar.POS_PrintYn == false) // KCP 결제방식
                {
                    m_SerialPort.PortName = GVar.POS_BoxPort;
                    m_SerialPort.BaudRate = GVar.POS_BoxRate;
                }
                else
                {
                    m_SerialPort.PortName = GVar.POS_KcpPort;
                    m_SerialPort.BaudRate = GVar.POS_KcpRate;
                }
            }

            try
            {
                m_SerialPort.Open();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "SerialPort Open Error!");
                return false;
            }

            return true;
        }

        public static void OpenCashDrawer()
        {
            string sReceiptTxt;
            byte[] buffer = null;

            // Written to whichever port is open, normally the one from OpenPortCashSerial.
            sReceiptTxt = GetHexString(@"1B") + GetHexString(@"70") + GetHexString(@"30") + GetHexString(@"5A") + GetHexString(@"5A");

            buffer = System.Text.Encoding.GetEncoding(51949).GetBytes(sReceiptTxt);
            m_SerialPort.Write(buffer, 0, buffer.Length);
        }
    }
}
