// Stand-in: the KICC card-terminal (보안단말기) module, a vendor device library that is not available here.
// Every request fails, as with no terminal connected; KLoad leaves its error text in the message buffer.
using System;
using System.Text;

namespace J3Main.BaseClasses
{
    /// <summary>KICC 보안단말기 연동 (결과가 0 미만이면 실패)</summary>
    public static class ModKicc_Dongle
    {
        private const int FAIL = -1;

        public static int KLoad(int _port, int _rate, byte[] _message)
        {
            byte[] msg = Encoding.Default.GetBytes("KICC 단말기 모듈을 사용할 수 없습니다.");
            Array.Clear(_message, 0, _message.Length);
            Array.Copy(msg, _message, Math.Min(msg.Length, _message.Length));
            return FAIL;
        }

        public static int KUnLoad() { return 0; }

        public static int KReqReset() { return FAIL; }

        public static int KReqCmd(int _cmd, int _param1, int _param2, string _data, byte[] _message) { return FAIL; }

        public static int KWaitCmdN(ref int _cmd, ref int _param1, ref int _param2, ref int _param3, byte[] _recvData, byte[] _recvExtra,
            int _timeout, int _option, string _displayMsg, byte[] _message) { return FAIL; }

        public static int KGetEvent(ref int _cmd, ref int _param, ref int _event, ref int _eventInfo, byte[] _status, byte[] _data) { return FAIL; }
    }
}
