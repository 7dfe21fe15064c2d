using System;
using System.Data;
using System.Text;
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
    /// <summary>
    /// Holds one serial port at a time. Every Open method replaces m_SerialPort, so the current
    /// port should be closed before the other one is opened. All writes go to whichever port was
    /// opened last.
    /// </summary>
    public static class ModSerialPrint
    {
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

            // POS_Van 1 or 3 always print on the receipt port; other values use it only when
            // POS_PrintYn is false.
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
                    // With POS_PrintYn true, printing goes out through the KCP port and rate.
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
                // On failure m_SerialPort keeps the unopened instance, so no write may follow a
                // false result.
                MessageBox.Show(e.Message, "SerialPort Open Error!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the KCP port whatever POS_Van and POS_PrintYn say.
        /// </summary>
        public static bool OpenKsNetPortSerial()
        {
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
            // Throws when no Open method has run yet; otherwise it always returns true.
            m_SerialPort.Close();

            return true;
        }

        public static void PrintInit()
        {
            string sReceiptTxt;
            byte[] buffer = null;

            // Sends the two bytes 0x1B 0x40 with no newline.
            sReceiptTxt = GetHexString(@"1B") + GetHexString(@"40");
            // Every writer encodes control bytes and text with code page 51949. An encoding change
            // must be made in all of them together.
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

            // Only POS_Van 0 with POS_PrintYn false uses the 1B 21 size prefixes. Every other
            // setup uses 1D 21 when bBigFont is true.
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
                    // Starts from 1B 21 01, adds the size sequences, and resends 1B 21 01 after
                    // the text so the next line starts in the same mode. With both flags set,
                    // three size sequences are sent in a row.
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

            // Every call ends with "\n", so one call prints one line. Text that itself contains
            // "\n" prints several.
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

            // Empty text writes nothing, not even the mode prefix.
            if (sTxt == "") return;


            // An iLen of -1 means the length of sTxt; any other value is sent as given.
            if (iLen == -1)
            {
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
                // Numeric arguments go through GetHexString as text and are read as hex. Hsize 60
                // is sent as byte 96, Wsize 2 as 2 and iNum 3 as 3.
                sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"68") + GetHexString(Hsize.ToString());
                sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"77") + GetHexString(Wsize.ToString());
                sReceiptTxt = sReceiptTxt + GetHexString(@"1D") + GetHexString(@"48") + GetHexString(iNum.ToString());
                // The length is sent as one character whose code is the length, followed by the
                // text. For example, 13 digits become character 13.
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
                    // Here the barcode text ends with two zero bytes instead of a length prefix,
                    // so iLen is not used. The 1B 61 setting is set back to 0 after the barcode.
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

            // Sent once at the end of a receipt, after the last line.
            sReceiptTxt = GetHexString(@"1B") + GetHexString(@"69") + "\n";

            buffer = System.Text.Encoding.GetEncoding(51949).GetBytes(sReceiptTxt);
            m_SerialPort.Write(buffer, 0, buffer.Length);
        }

        private static string GetHexString(string _sHex)
        {
            string sResult = string.Empty;
            // Parses hex text into one character, e.g. "1B" gives code 27 and "0" gives code 0.
            // Non-hex text throws FormatException.
            int iCode = Convert.ToInt32(_sHex, 16);
            sResult = char.ConvertFromUtf32(iCode);

            return sResult;
        }

        public static bool OpenPortCashSerial()
        {
            m_SerialPort = null;
            m_SerialPort = new SerialPort();

            int iGbn;
            iGbn = GVar.POS_Van;

            // Same port choice as OpenPortSerial, but with the drawer port settings.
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

            // Writes to the port opened last, so OpenPortCashSerial must run first. With
            // POS_PrintYn true and POS_Van other than 1 or 3, that is the KCP port.
            sReceiptTxt = GetHexString(@"1B") + GetHexString(@"70") + GetHexString(@"30") + GetHexString(@"5A") + GetHexString(@"5A");

            buffer = System.Text.Encoding.GetEncoding(51949).GetBytes(sReceiptTxt);
            m_SerialPort.Write(buffer, 0, buffer.Length);
        }
    }
}
