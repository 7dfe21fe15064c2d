/*
 * Drives a card terminal through ksnetcomm.dll, using the serial port and baud rate held in
 * GVar.POS_KcpPort and GVar.POS_KcpRate. SearchPort probes each serial port with a fixed 8-byte
 * frame and returns the first port whose reply starts with byte 6. CAT_ConectYn checks that port
 * against the configured one. OpenCAT selects the configured port and opens asynchronous
 * communication bound to a window handle. WriteToCAT and TextSend then send control and data
 * frames through CATAsyncWrite. Each frame ends with an XOR checksum over all bytes between its
 * first and last.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace J3Main.BaseClasses
{
    #region << ksNet - 시그넷KCP >>
    public static class ModksNet_Dongle
    {
        [DllImport(@"ksnetcomm.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CATSerialPort(int portNum, int baudrate);
        [DllImport(@"ksnetcomm.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CATWriteRead(Byte[] readData, Byte[] writeData, int writeLength);
        [DllImport(@"ksnetcomm.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CATAsyncOpen(IntPtr window);
        [DllImport(@"ksnetcomm.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CATAsyncClose();
        [DllImport(@"ksnetcomm.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CATAsyncWrite(Byte[] telegram, int telegramLength);
        [DllImport(@"ksnetcomm.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CATLogPath(Byte[] path, int telegramLength);
        [DllImport(@"ksnetcomm.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CATLogDeletion(int days);
        [DllImport(@"ksnetcomm.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int KSCATApproval(byte[] responseTelegram, string ip, int port, string requestTelegram, int RequestLen, int option);

        /// <summary>CAT 포트 검색
        /// </summary>
        /// <returns></returns>
        public static string SearchPort()
        {
            string sPort = "-1";
            string[] strPorts = System.IO.Ports.SerialPort.GetPortNames();
            // The baud rate is turned into text and parsed back for every port. Convert.ToInt32
            // below throws FormatException for any port name that is not COM followed by digits.
            string strBaudrate = GVar.POS_KcpRate.ToString();
            for (int i = 0; i < strPorts.Length; i++)
            {
                string strPort = strPorts[i];
                int iPort = Convert.ToInt32(strPort.Replace("COM", ""));
                // CATSerialPort selects the port and speed. The probe then goes out synchronously
                // through CATWriteRead, not through the async channel that OpenCAT opens.
                CATSerialPort(iPort, int.Parse(strBaudrate));
                Byte[] txData = new Byte[8];
                txData[0] = 0x02;
                txData[1] = 0x30;
                txData[2] = 0x30;
                txData[3] = 0x30;
                txData[4] = 0x32;
                txData[5] = 0x05;
                txData[6] = 0x03;
                byte CheckSumByte = 0x00;
                // XOR covers indices 1 to 6 while index 7 is still zero. With these bytes the
                // result is 0x04, which is then stored in the last slot.
                for (int j = 1; j < txData.Length - 1; j++) CheckSumByte ^= txData[j];
                txData[7] = CheckSumByte;
                Byte[] rxData = new Byte[8];
                int Ret = CATWriteRead(rxData, txData, txData.Length);
                // A port counts as found only when bytes came back and the first one is 6. The
                // loop then stops, so later ports are not probed.
                if (Ret > 0)
                {
                    byte cResponseCode = rxData[0];
                    if (cResponseCode == 6)
                    {
                        sPort = "COM" + iPort;
                        break;
                    }
                }
                // The failure message appears only after the last port fails. With no serial ports
                // at all the loop never runs, no message is shown and "-1" is returned.
                if (i == strPorts.Length - 1)
                {
                    MessageBox.Show("포트 자동 검색 실패\n\n해당 장비가 없거나 통신속도가 올바르지 않을 수 있습니다."
                        , "확인");
                }
            }
            return sPort;
        }
        /// <summary>
        /// Returns true only when a port was found and its number equals the configured one.
        /// Configured "COM3" with a found COM3 gives true; a found COM5 shows a message and returns
        /// false.
        /// </summary>
        public static bool CAT_ConectYn()
        {
            string sPort = SearchPort();
            int iGlobarPort = 1;
            // A configured value without "COM" falls back to port 1.
            if (GVar.POS_KcpPort.Contains("COM")) { iGlobarPort = Convert.ToInt32(GVar.POS_KcpPort.Replace("COM", "")); }
            if (sPort == "-1")
            {
                return false;
            }
            else
            {
                if (int.Parse(sPort.Replace("COM", "")) != iGlobarPort)
                {
                    MessageBox.Show("CAT장비 포트가 올바르지 않습니다.", "확인");
                    return false;
                }
            }

            return true;
        }
        public static bool OpenCAT(IntPtr _win)
        {
            //CAT 시리얼 포트와 통신속도 설정
            bool bRetYn = true;
            int iPort = 1;
            if (GVar.POS_KcpPort.Contains("COM")) { iPort = Convert.ToInt32(GVar.POS_KcpPort.Replace("COM", "")); }
            int iBaudrate = GVar.POS_KcpRate;
            // Port and speed are set first, then CATAsyncOpen receives the window handle; only a
            // return of 0 counts as success.
            CATSerialPort(iPort, iBaudrate);

            //CAT 통신포트 열기
            int openRet = CATAsyncOpen(_win);

            if (openRet == 0)
            {
                bRetYn = true;
            }
            else
            {
                MessageBox.Show("CAT장비 열기가 실패하였습니다.", "확인");
                // On failure the message is shown, the async channel is closed again, and false is
                // returned.
                CATAsyncClose();
                bRetYn = false;
            }
            return bRetYn;
        }
        /// <summary>CAT 통신 데이터 전송
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static int WriteToCAT(byte cmd)
        {
            //담당 구분자
            byte[] DLE = new byte[1];
            DLE[0] = 0x02;

            //변경할수없는 부분
            byte[] sMemberNo = new byte[4]; //서식별회원번호
            byte[] sFormat = new byte[1]; //ETX
            sMemberNo[0] = 0x30;
            sMemberNo[1] = 0x30;
            sMemberNo[2] = 0x30;
            sMemberNo[3] = 0x32;
            sFormat[0] = 0x03;

            //전문제어명령
            byte[] sCtrType = new byte[1];
            sCtrType[0] = cmd;

            byte[] ComData = new byte[8];
            Array.Copy(DLE, 0, ComData, 0, DLE.Length);
            Array.Copy(sMemberNo, 0, ComData, 1, sMemberNo.Length);
            Array.Copy(sCtrType, 0, ComData, 5, sCtrType.Length);
            Array.Copy(sFormat, 0, ComData, 6, sFormat.Length);

            /*' 2~ETX까지 XOR연산(1APDU 3~ETX) */
            byte CheckSumByte = 0x00;
            for (int j = 1; j < ComData.Length - 1; j++) CheckSumByte ^= ComData[j];
            ComData[7] = CheckSumByte;

            int wRet = CATAsyncWrite(ComData, ComData.Length);

            // The CATAsyncWrite result is returned unchanged, without the error handling that
            // TextSend applies.
            return wRet;
        }
        /*
        * 명세서 프로토콜 3. 업무 구분자
        * 전문길이(0001~9999) AN 4 필수 구분자(DLE) 데이터 ETX키 ETX
        */
        public static bool TextSend(string _sText)
        {
            // The prefix is the code page 949 byte count plus 1, padded to four digits, so "ABC" becomes
            // "0004ABC". It grows to five digits above 9998 bytes.
            string strData = "";
            /* 총 길이가 4자리보다 작을시 나머지 자리수에 0 입력 */
            /* ' 출력결과의 포맷을 작업함. */
            strData = string.Format("{0:0000}", System.Text.Encoding.GetEncoding(949).GetByteCount(_sText) + 1) + _sText;
            /* 앞에 문자 자리 만큼 0이 붙음 */
            /* String.Format("{0:0000}", 13000) 결과값이 "13000" */
            /* String.Format("{0:0000}", 130) 결과값이 "0130" */

            byte[] Buffer = System.Text.Encoding.GetEncoding(949).GetBytes(strData);

            //업무 구분자
            byte[] DLE = new byte[1];
            DLE[0] = 0x02;

            //ETX키
            byte[] ETX = new byte[1];
            ETX[0] = 0x03;

            // Three bytes beyond the payload hold DLE, ETX and the checksum. A 7-byte buffer gives
            // a 10-byte frame: DLE at 0, data at 1 to 7, ETX at 8 and the checksum at 9, with the
            // XOR covering 1 to 8.
            byte[] ComData = new byte[(Buffer.Length + 3)];
            Array.Copy(DLE, 0, ComData, 0, DLE.Length);
            Array.Copy(Buffer, 0, ComData, 1, Buffer.Length);
            Array.Copy(ETX, 0, ComData, ComData.Length - 2, ETX.Length);

            /*' 2~ETX까지 XOR연산(1APDU 3~ETX) */
            byte CheckSumByte = 0x00;
            for (int j = 1; j < ComData.Length - 1; j++) CheckSumByte ^= ComData[j];
            ComData[ComData.Length - 1] = CheckSumByte;

            int wRet = CATAsyncWrite(ComData, ComData.Length);
            // A negative write result shows the code and closes the async channel before returning
            // false. Zero or a positive result counts as sent.
            if (wRet < 0)
            {
                MessageBox.Show("오류[" + wRet + "]");
                CATAsyncClose();
                return false;
            }
            else
            {
                return true;
            }

        }
    }
    #endregion
}
