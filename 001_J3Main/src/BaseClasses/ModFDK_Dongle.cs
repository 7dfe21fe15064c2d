/*
 * Wraps the FDK_Module.dll payment-terminal API, whose calls share an integer process id that
 * FDK_Creat returns and FDK_Destroy releases. A caller creates an id, may attach inputs with
 * FDK_Input, runs a work key with FDK_Execute, and then reads named result fields through
 * FDK_OutputSimple, which sizes and decodes each value. FDK_OutContent turns an Execute return
 * code into a Korean message followed by the terminal's Display text. SearchCAT releases its own
 * id before returning. FDK_CashBoxOpen instead stores its id in m_iProcID and leaves the release
 * to a one-shot 100 ms DispatcherTimer tick.
 */
using System;
using System.Text;
using System.Windows.Threading;
using System.Runtime.InteropServices;


namespace J3Main.BaseClasses
{
    #region << FDK 장비 >>
    public class ModFDK_Dongle
    {
        /// <summary>
        /// Single shared timer: SetTimer replaces it, and tmr_Tick stops it and sets it to null
        /// after firing once.
        /// </summary>
        private static DispatcherTimer tmr;
        /// <summary>
        /// Id from the most recent FDK_CashBoxOpen. tmr_Tick destroys whatever id is stored here at
        /// the moment it fires, so a newer call that overwrites the field changes which id gets
        /// released.
        /// </summary>
        public static int m_iProcID;
        [DllImport("FDK_Module.dll")]
        public static extern int FDK_Creat();
        [DllImport("FDK_Module.dll")]
        public static extern int FDK_Destroy(int iProcID);
        [DllImport("FDK_Module.dll")]
        public static extern int FDK_Input(int iProcID, string szKey, string szValue);
        [DllImport("FDK_Module.dll")]
        public static extern int FDK_Output(int iProcID, string szKey, byte[] pGetBuf, int iGetBufLen);
        [DllImport("FDK_Module.dll")]
        public static extern int FDK_Execute(int iProcID, string szWorkKey);        
        /// <summary>
        /// Returns the index of the first zero byte, or the array length if there is none. An empty
        /// array gives 0, and {65,66,0,67} gives 2.
        /// </summary>
        public static int Strlen(byte[] InSrc)
        {
            int iPos = 0;
            for (iPos = 0; iPos < InSrc.Length; iPos++)
            {
                if (InSrc[iPos] == 0)
                    break;
            }
            return iPos;
        }
        public static string FDK_OutputSimple(int iProcID, string strKey)
        {
            int iRet;
            string strResult;
            byte[] Output;

            //* 파라미터 길이 획득
            iRet = ModFDK_Dongle.FDK_Output(iProcID, strKey, null, 0);
            // The first FDK_Output call passes a null buffer to learn the value's length. Zero or
            // a negative result means no value could be read, and it is reported as the literal
            // "Error".
            if (0 >= iRet)
                return "Error";
            // One extra byte leaves room for a terminating zero, so a length of 5 gives a 6-byte
            // buffer. The second call counts as successful only when it returns 0.
            Output = new byte[iRet + 1];
            //* 파라미터 획득
            iRet = ModFDK_Dongle.FDK_Output(iProcID, strKey, Output, Output.Length);
            if (iRet == 0)
            {
                // ASCIIEncoding.Default is the static Encoding.Default reached through a derived
                // type, so the bytes are decoded with the default encoding rather than ASCII.
                // Strlen cuts the text at the first zero byte.
                strResult = System.Text.ASCIIEncoding.Default.GetString(Output, 0, ModFDK_Dongle.Strlen(Output));
            }
            else
                strResult = "Error";

            return strResult;
        }
        /// <summary>
        /// Builds the user message for a return code; iRet is the code FDK_Execute returned, not a
        /// length.
        /// </summary>
        public static string FDK_OutContent(int iProcID, int iRet)
        {
            // Display is read before the switch for every code. When that lookup fails it holds
            // "Error", which is non-empty and so gets appended as well.
            string getContent = FDK_OutputSimple(iProcID, "Display");
            string strResult = "";
            switch (iRet)
            {
                case -2001:
                    strResult = "알 수 없는 WorkKey 입니다.";
                    break;
                case -2002:
                    strResult = "필수 값 누락입니다.";
                    break;
                case -2003:
                    strResult = "존재하지 않는 키입니다.";
                    break;
                case -2004:
                    strResult = "키 중복입니다..";
                    break;
                case -2005:
                    strResult = "잘못된 값 입력입니다.";
                    break;
                case -2006:
                    strResult = "입력 버포 공간 부족입니다.";
                    break;
                case -2007:
                    strResult = "입력 필드 일관성 에러입니다.";
                    break;
                case -2016:
                    strResult = "과세/비과세 등, 입력 금액 합계가 잘못되었습니다.";
                    break;
                case -7004:
                    strResult = "장비 통신 POS에서 취소가 발생하였습니다.";
                    break;
                case -7015:
                    strResult = "장비 통신 포트 닫힘 에러가 발생하였습니다.";
                    break;
                case -7019:
                    strResult = "장비 통신 포트 오픈 에러가 발생하였습니다.";
                    break;
                case -1000:
                    strResult = "서버에서 거절된 거래입니다.";
                    break;
                case -1:
                    strResult = "실패한 결과 응답";
                    break;
                default:
                    // Codes without a fixed message fall back to the module's ErrorInfo text with
                    // the code in parentheses. For example, -3000 gives "<ErrorInfo> (-3000)".
                    strResult = FDK_OutputSimple(iProcID, "ErrorInfo") + " (" + iRet.ToString() + ")";
                    break;
            }                    
            if (getContent != string.Empty)
            {
                strResult += " (" + getContent + ")";
            }
            return strResult;
        }
        
        /// <summary>CAT 포트, 속도 찾기
        /// </summary>
        /// <param name="sPort">CAT 포트</param>
        /// <param name="sBaudrate">CAT 속도</param>
        /// <returns></returns>
        public static int SearchCAT(out string sPort, out string sBaudrate)
        {
            int iRetVal = 0;
            // Uses its own id rather than m_iProcID and destroys it before returning, so the timer
            // path plays no part here.
            int iMyProcID = ModFDK_Dongle.FDK_Creat();

            sPort = string.Empty;
            sBaudrate = string.Empty;
            //* 장비와 통신을 시작
            iRetVal = ModFDK_Dongle.FDK_Execute(iMyProcID, "PaymentTerminal/Util/SearchCAT");

            if (iRetVal == 0)
            {
                string strTime = string.Format("성공[{0}]\r\nResponse Code:\r\n{1}", iRetVal, ModFDK_Dongle.FDK_OutputSimple(iMyProcID, "Response Code"));
            }
            else if (-1000 == iRetVal)
            {
                string strTime = string.Format("실패[{0}]\r\nResponse Code:\r\n{1}", iRetVal, ModFDK_Dongle.FDK_OutputSimple(iMyProcID, "Response Code"));
            }
            else
            {
                string strTime = string.Format("에러[{0}]\r\nError:\r\n{1}", iRetVal, ModFDK_Dongle.FDK_OutputSimple(iMyProcID, "ErrorInfo"));
            }
            // Port and Baudrate are read for success (0) and for -1000. For any other code both
            // out values stay empty.
            if (iRetVal == 0 || -1000 == iRetVal)
            {
                sPort = ModFDK_Dongle.FDK_OutputSimple(iMyProcID, "Port");
                sBaudrate = ModFDK_Dongle.FDK_OutputSimple(iMyProcID, "Baudrate");
            }
            // No branch returns early, so every path reaches FDK_Destroy. The raw Execute code is
            // returned, and FDK_OutContent can turn it into text.
            ModFDK_Dongle.FDK_Destroy(iMyProcID);
            return iRetVal;
        }
        /// <summary>
        /// Stops any previous timer before creating a new 100 ms one, so only the newest timer can
        /// fire. A DispatcherTimer ticks on the dispatcher of the thread that created it.
        /// </summary>
        private static void SetTimer()
        {
            //Setup timer
            if (tmr != null)
                tmr.Stop();
            tmr = new DispatcherTimer();
            tmr = new DispatcherTimer();
            tmr.Interval = TimeSpan.FromMilliseconds(100);
            tmr.Tick += tmr_Tick;
            tmr.Start();
        }
        /// <summary>
        /// Fires once: it destroys the id held in m_iProcID, stops the timer and clears the field,
        /// so the next SetTimer finds null.
        /// </summary>
        private static void tmr_Tick(object sender, EventArgs e)
        {
            ModFDK_Dongle.FDK_Destroy(ModFDK_Dongle.m_iProcID);
            tmr.Stop();
            tmr = null;
        }

        /// <summary>
        /// Opens the cash box through the terminal and returns true whatever code Execute gives.
        /// </summary>
        public static bool FDK_CashBoxOpen() {
            int iMyProcID;
            int iRetVal;
            iRetVal = 0;
            iMyProcID = ModFDK_Dongle.FDK_Creat();
            m_iProcID = iMyProcID;
            // Inputs are attached to the id before Execute runs the work key; this one passes
            // "False" for StateView_Show.
            ModFDK_Dongle.FDK_Input(iMyProcID, "@/PaymentTerminal/StateView_Show", "False");
            // The id is stored and the release timer armed before Execute, so FDK_Destroy is
            // scheduled even though this method never calls it directly.
            SetTimer();
            iRetVal = ModFDK_Dongle.FDK_Execute(iMyProcID, "PaymentTerminal/Util/CashBoxOpen");           

            if (iRetVal == 0)
            {//*<<거래 결과 정상 끝>> */
                string strTime = string.Format("성공[{0}]\r\nResponse Code:\r\n{1}", iRetVal, ModFDK_Dongle.FDK_OutputSimple(iMyProcID, "Response Code"));
            }
            else if (-1000 == iRetVal)
            {//*<<카드사 응답 취소 또는 거절임>> */
                string strTime = string.Format("실패[{0}]\r\nResponse Code:\r\n{1}", iRetVal, ModFDK_Dongle.FDK_OutputSimple(iMyProcID, "Response Code"));
            }
            else
            {//*<<거래가 진행 중 오류로 실패 처리>> */
                string strTime = string.Format("에러[{0}]\r\nError:\r\n{1}", iRetVal, ModFDK_Dongle.FDK_OutputSimple(iMyProcID, "ErrorInfo"));
            }
            return true;
        }
    }
    #endregion
}
